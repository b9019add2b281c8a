/*
 * Draws the current frame of an animated fire strip at a fixed offset from a tank position. It
 * reuses the frame state kept by AnimatedSprite and centres the origin on a single frame.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace RoboCritters
{

    public class FireAnimatedSprite : AnimatedSprite
    {
        public FireAnimatedSprite(Vector2 position, float rotation, int pHeight, int pWidth, int pNumberOfFrames, float pAnimationSpeed, bool pLoop, Texture2D pTexture, List<AnimatedSprite> ownerList) : base(position, rotation, pHeight, pWidth, pNumberOfFrames, pAnimationSpeed, pLoop, pTexture, ownerList) {}

        public void draw(SpriteBatch spriteBatch, Vector2 tankPosition)
        {
            Rectangle destinationRectangle = new Rectangle((int) tankPosition.X + 2, (int) tankPosition.Y - 20, this.width, this.height);
            // Frames sit side by side in one texture. With a 400 pixel wide texture and 8 frames,
            // each frame is 50 wide, so frame 3 starts at x 150.
            Rectangle value = new Rectangle((int) this.currentFrame * (this.texture.Width / this.numberOfFrames), 0, this.texture.Width / this.numberOfFrames, this.texture.Height);
            spriteBatch.Draw(this.texture, destinationRectangle, new Microsoft.Xna.Framework.Rectangle?(value), Color.White, this.rotation, new Vector2(this.texture.Width / this.numberOfFrames / 2, this.texture.Height / 2), SpriteEffects.None, 0.0f);
        }
    }
}
