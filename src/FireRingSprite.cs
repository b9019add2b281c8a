/*
 * A sprite that is redrawn at a new random rotation on each update, with its opacity proportional
 * to its lifetime field.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace RoboCritters
{

    class FireRingSprite : Sprite
    {
        private float rotation;
        private byte transparency = 255;


        public FireRingSprite(int pHeight, int pWidth, float pScale, Texture2D pTexture, Random pRandom) : base(pHeight, pWidth, pScale, pTexture) { }

        public override void update(Microsoft.Xna.Framework.GameTime gametime)
        {
            // A fresh angle in [0, π) is chosen every update, so the ring jitters instead of
            // spinning smoothly.
            this.rotation = (float)(Game1.random.NextDouble() * 3.1415926535897931);
            base.update(gametime);
        }

        public void draw(SpriteBatch spriteBatch)
        {
            // Opacity maps lifetime over 1.5 onto 0 to 255. For example, a lifetime of 0.75 gives
            // 127.
            this.transparency = (byte)(this.lifetime / 1.5f * 255f);
            spriteBatch.Draw(texture, position, null, new Color(255, 255, 255, (int)transparency), rotation, new Vector2(texture.Width / 2, texture.Height / 2), scale, SpriteEffects.None, 0.0f);
        }
    }
}
