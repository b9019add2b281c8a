/*
 * Base class for moving game objects. It holds position, velocity, rotation, scale and texture,
 * moves by velocity once per update and draws its texture centred on drawPosition. In network
 * games drawPosition is extrapolated by velocity and smoothed toward position; otherwise it copies
 * position. moveBackFromLand pushes a sprite out of the landscape along the land normal.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using RoboCritters;
using System;

namespace RoboCritters
{
    public class Sprite
    {
        public BoundingSphere boundingSphere;
        public SonicWave sonicWaveInvulnerability;
        public Vector2 position;
        public Vector2 velocity;
        public Vector2 prevVelocity;
        public Vector2 prevPosition;
        public Vector2 origin;
        public SpriteEffects effect;
        public Color color = Color.White;
        public float networkSmoothing;
        public Vector2 drawPosition;
        public Vector2 hostPos;

        private Vector2 _hostVel;

        public Vector2 hostVel
        {
            get
            {
                return _hostVel;
            }
            set
            {
                _hostVel = value;
            }
        }

        public float rotation;
        public float scale;
        public int height;
        public int width;
        public Texture2D texture;
        public float lifetime;

        public Sprite(int pHeight, int pWidth, float pScale,
            Texture2D pTexture)
        {
            networkSmoothing = NetworkMgr.NETWORK_SMOOTHING;
            position = new Vector2(99999, 99999);
            rotation = 0;
            velocity = new Vector2(0, 0);
            height = pHeight;
            width = pWidth;
            scale = pScale;
            origin = new Vector2(0, 0);
            boundingSphere = new BoundingSphere();
            texture = pTexture;
        }
        public Sprite()
        {
            networkSmoothing = NetworkMgr.NETWORK_SMOOTHING;
            position = new Vector2(99999, 99999);
            rotation = 0;
            velocity = new Vector2(0, 0);
            height = 20;
            width = 20;
            scale = 1;
            origin = new Vector2(0, 0);
            boundingSphere = new BoundingSphere();
        }

        protected virtual void updateDrawPos()
        {
            if (NetworkMgr.IsNetworkGame)
            {
                // Extrapolates by velocity first, then pulls toward the simulated position using
                // NetworkMgr.NETWORK_SMOOTHING rather than the networkSmoothing field.
                drawPosition += velocity;
                drawPosition = Game1.smoothToward(drawPosition, position, NetworkMgr.NETWORK_SMOOTHING);
            }
            else
            {
                drawPosition = position;
            }
        }

        public virtual void update(GameTime gametime)
        {
            position += velocity;
        }
        public void setRotation(float rot)
        {
            // Wraps the angle into [0, 2π) one turn per iteration, so −π/2 becomes 3π/2.
            for (; rot >= MathHelper.TwoPi; rot -= MathHelper.TwoPi) { }
            for (; rot < 0; rot += MathHelper.TwoPi) { }
            if (rotation != rot)
                rotation = rot;
        }

        //Takes the current rotation" to the facing sprite and makes the 
        //velocity a value in that direction
        public void setDirection()
        {
            // sin(5π/2 − r) equals cos r and cos(5π/2 − r) equals sin r, so velocity becomes the
            // unit vector (cos r, sin r). An angle of 0 moves along +X, and π/2 along +Y.
            velocity.X = (float)Math.Sin((5 * Math.PI / 2) -
                rotation);
            velocity.Y = (float)Math.Cos((5 * Math.PI / 2) - rotation);
        }
        public virtual void draw(SpriteBatch spriteBatch)
        {
            // Origin is the texture centre, so rotation and scale pivot around drawPosition.
            spriteBatch.Draw(
                texture,
                drawPosition,
                null,
                color,
                rotation,
                new Vector2(texture.Width / 2, texture.Height / 2), 
                scale, 
                effect, 
                0.0f);
        }

        /// <summary>
        /// Moves checkPoint and position together by the normal each step, so checkPoint should be
        /// a point tied to the sprite. The loop stops once checkPoint is out of land or after 60
        /// steps.
        /// </summary>
        public void moveBackFromLand(Vector2 checkPoint, bool doFriction) {
            int i = 0;   // Nothing can escape if it has to travel more than 30px to escape
            Vector2 norm = Vector2.Zero; // There's been a few instances of norm going into infinity causing objects to fly to another dimension/plane of existence/something.
            while (Game1.isInsideLandscape(checkPoint) && i < 60) {
                norm = Game1.getLandNormal(checkPoint);
                // Where the land gives no normal, the sprite backs out against its previous
                // velocity; if that is also zero, the step adds nothing.
                if (norm == Vector2.Zero && prevVelocity != Vector2.Zero) {
                    norm = -Vector2.Normalize(prevVelocity);
                }
                checkPoint += norm;
                position += norm;
                i++;
            }
            // Friction applies once after the loop, whether or not any step was taken.
            if (doFriction)
                velocity *= 0.85f;
        }
    }
}
