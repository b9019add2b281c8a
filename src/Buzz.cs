/*
 * Draws a texture centred on the position of the sprite it follows, using its own rotation and its
 * scale times a factor the caller passes in. Nothing is drawn while the followed sprite is a dead
 * TankSprite.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace RoboCritters
{
    class Buzz
    {
        public Sprite follow;
        public float scale;
        public float rotation;

        public Buzz(Sprite spr, float scale, float rotation)
        {
            this.follow = spr;
            this.scale = scale;
            this.rotation = rotation;
        }

        public void Draw(SpriteBatch batch, Texture2D texture, float scaleMod, Color col)
        {
            // Sprites that are not tanks are always drawn, and the cast runs only after the is
            // check has passed.
            if (!(follow is TankSprite) || !((TankSprite)follow).Dead)
            batch.Draw(texture,
                       follow.position,
                        null, col,
                        rotation,
                        new Vector2(texture.Width, texture.Height) / 2, // origin (default is top left corner)
                        scale * scaleMod,
                        SpriteEffects.None, 0);
        }

    }
}
