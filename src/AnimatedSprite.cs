/*
 * Plays a horizontal sprite-sheet animation. The texture is split into numberOfFrames columns of
 * equal width, update advances a fractional frame counter by elapsed time, and the draw methods
 * cut out the column at the truncated counter, trimmed by gutterSize on each side. setFromProfile
 * swaps in a frame range and speed and moves the counter into the new range. A sprite that does
 * not loop queues itself on Game1.deleteList once the counter leaves its range. The origin depends
 * on texture width, frame count and gutter, so it has to be recomputed after any of them changes.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace RoboCritters
{
    /// <summary>
    /// An inclusive frame range and a playback speed in frames per second, applied to a sprite
    /// through setFromProfile.
    /// </summary>
    public struct AnimationProfile
    {
        public int firstFrame, lastFrame;
        public float animationSpeed;

        public AnimationProfile(int firstFrame, int lastFrame, float animationSpeed)
        {
            this.firstFrame = firstFrame;
            this.lastFrame = lastFrame;
            this.animationSpeed = animationSpeed;
        }
    }

    public class AnimatedSprite : Sprite
    {
        public List<AnimatedSprite> ownerList;

        public float currentFrame;
        public int numberOfFrames;
        public float animationSpeed;
        bool loop;

        public Color color;

        public int gutterSize;

        public int firstFrame, lastFrame;

        /// <summary>
        /// Sets up a single frame covering the whole texture, looping at 7 frames per second, drawn
        /// untinted with a zero origin.
        /// </summary>
        public AnimatedSprite()
        {
            loop = true;
            currentFrame = 0;
            animationSpeed = 7;
            origin = Vector2.Zero;
            color = Color.White;
            numberOfFrames = 1;
            position = position;
            velocity = Vector2.Zero;
            rotation = rotation;
            ownerList = null;
            firstFrame = 0;
            lastFrame = numberOfFrames - 1;

        }

        /// <summary>
        /// The origin is the centre of one frame, found with integer division: a texture 256 wide
        /// with 4 frames gives frames 64 wide and origin X 32. gutterSize is still zero here, so no
        /// gutter is subtracted.
        /// </summary>
        public AnimatedSprite(int pHeight, int pWidth, float pScale, Texture2D pTexture, int pNumberOfFrames, List<AnimatedSprite> ownerList) : base(pHeight, pWidth, pScale, pTexture)
        {
            loop = true;
            currentFrame = 0;
            numberOfFrames = pNumberOfFrames;
            animationSpeed = 7;
            origin = new Vector2(texture.Width / numberOfFrames / 2, texture.Height / 2);
            color = Color.White;
            position = position;
            velocity = Vector2.Zero;
            rotation = rotation;
            this.ownerList = ownerList;
            firstFrame = 0;
            lastFrame = numberOfFrames - 1;
        }

        /// <summary>
        /// Goes back to frame 0 with the whole sheet as the range. The texture argument is only
        /// used to compute the origin, and the sprite's own texture field is not changed. Example:
        /// width 256, 4 frames and gutter 2 give origin X 64 / 2 - 2 = 30.
        /// </summary>
        public void reinitialise(int pNumberOfFrames, int gutterSize, Texture2D texture)
        {
            numberOfFrames = pNumberOfFrames;
            currentFrame = 0;
            origin = new Vector2((texture.Width / numberOfFrames / 2) - gutterSize, (texture.Height / 2) - gutterSize);
            firstFrame = 0;
            lastFrame = numberOfFrames - 1;
            this.gutterSize = gutterSize;
        }

        /// <summary>
        /// Same as the overload above, using the sprite's current texture.
        /// </summary>
        public void reinitialise(int pNumberOfFrames, int gutterSize)
        {
            reinitialise(pNumberOfFrames, gutterSize, texture);
        }

        public AnimatedSprite(Vector2 position, float rotation, int pHeight, int pWidth, int pNumberOfFrames, float pAnimationSpeed, bool pLoop, Texture2D pTexture, List<AnimatedSprite> ownerList) 
            : base(pHeight, pWidth, 1, pTexture)
        {
            loop = pLoop;
            currentFrame = 0;
            numberOfFrames = pNumberOfFrames;
            animationSpeed = pAnimationSpeed;
            color = Color.White;
            this.position = position;
            velocity = Vector2.Zero;
            this.rotation = rotation;
            this.ownerList = ownerList;
            firstFrame = 0;
            lastFrame = numberOfFrames - 1;
            // gutterSize is still zero here, so the origin lands at the centre of one whole frame.
            recalculateOrigin(); 
        }

        /// <summary>
        /// The supplied origin is kept as given and recalculateOrigin is not called.
        /// </summary>
        public AnimatedSprite(Vector2 position, float rotation, int pHeight, int pWidth, int pNumberOfFrames, float pAnimationSpeed, bool pLoop, Texture2D pTexture, Vector2 pOrigin, List<AnimatedSprite> ownerList)
            : base(pHeight, pWidth, 1, pTexture)
        {
            loop = pLoop;
            currentFrame = 0;
            numberOfFrames = pNumberOfFrames;
            animationSpeed = pAnimationSpeed;
            origin = pOrigin;
            color = Color.White;
            this.position = position;
            velocity = Vector2.Zero;
            this.rotation = rotation;
            this.ownerList = ownerList;
            firstFrame = 0;
            lastFrame = numberOfFrames - 1;
        }

        /// <summary>
        /// Call this after changing numberOfFrames or gutterSize. The origin is the centre of the
        /// trimmed frame, measured from inside the gutter.
        /// </summary>
        public void recalculateOrigin()
        {
            //Recalculate the origin
            origin = new Vector2((texture.Width / numberOfFrames / 2) - gutterSize, (texture.Height / 2) - gutterSize);
        }

        /// <summary>
        /// Adds seconds times animationSpeed to the counter: at 7 frames per second and 60 updates
        /// per second, each call adds about 0.117. If a looping sprite goes above lastFrame + 1, or
        /// below firstFrame (a negative speed plays backwards), the counter wraps by one span.
        /// Example: with range 2 to 5, a counter of 6.1 becomes 6.1 - 4 = 2.1. A sprite that does
        /// not loop is added to the delete list instead.
        /// </summary>
        public override void update(GameTime gametime)
        {
            currentFrame += (float)gametime.ElapsedGameTime.TotalSeconds * animationSpeed;

            if (currentFrame >= lastFrame + 1)
            {
                if (loop)
                {
                    currentFrame -= lastFrame + 1 - firstFrame;
                }
                else
                {
                    removeFromList();
                }
            }
            else if (currentFrame < firstFrame)
            {
                if (loop)
                {
                    currentFrame += lastFrame + 1 - firstFrame;
                }
                else
                {
                    removeFromList();
                }
            }
        }

        /// <summary>
        /// If the counter is already inside the new range it keeps its place, so switching between
        /// overlapping ranges does not restart the animation. Otherwise it jumps to firstFrame. The
        /// upper test is against lastFrame itself, so a counter of 5.4 with lastFrame 5 is kept and
        /// drawn as frame 5.
        /// </summary>
        public void setFromProfile(AnimationProfile profile)
        {
            firstFrame = profile.firstFrame;
            lastFrame = profile.lastFrame;
            animationSpeed = profile.animationSpeed;

            if (currentFrame < firstFrame || currentFrame > lastFrame)
            {
                currentFrame = firstFrame;
            }
        }

        public void setPos(Vector2 pos)
        {
            position = pos;
        }


        /// <summary>
        /// Only queues the sprite on the game-wide Game1.deleteList; this method removes nothing
        /// from ownerList.
        /// </summary>
        public void removeFromList()
        {
            Game1.deleteList.Add(this);
        }

        /// <summary>
        /// The destination sits at position with width and height times scale. The source is column
        /// (int)currentFrame of width texture.Width / numberOfFrames, moved right and down by
        /// gutterSize and shrunk by twice the gutter. Example: frame 2, frame width 64 and gutter 2
        /// give source X 130 and width 60.
        /// </summary>
        public override void draw(SpriteBatch spriteBatch)
        {
            Rectangle destination = new Rectangle((int)position.X, (int)position.Y, (int)(scale * width), (int)(scale * height));
            Rectangle source = new Rectangle((int)(currentFrame) * (texture.Width / numberOfFrames) + gutterSize, gutterSize, (texture.Width / numberOfFrames) - gutterSize * 2, texture.Height - gutterSize * 2);

            spriteBatch.Draw(texture, destination, source, color, rotation, origin, effect, 0);
        }

        /// <summary>
        /// Builds the same rectangles and makes the same draw call as draw.
        /// </summary>
        public void drawWithScale(SpriteBatch spriteBatch)
        {
            Rectangle destination = new Rectangle((int)position.X, (int)position.Y, (int)(width * scale), (int)(height * scale));
            Rectangle source = new Rectangle((int)(currentFrame) * (texture.Width / numberOfFrames) + gutterSize, gutterSize, (texture.Width / numberOfFrames) - gutterSize * 2, texture.Height - gutterSize * 2);

            spriteBatch.Draw(texture, destination, source, color, rotation, origin, effect, 0);
        }

        /// <summary>
        /// The given texture and position replace the sprite's own. Frame count, gutter, current
        /// frame and origin still come from this sprite. The destination is the trimmed frame size
        /// with no scaling, and originOffset is added to the stored origin.
        /// </summary>
        public void drawWithParams(Texture2D texture, Vector2 position, Color color, float rotation, float depth, SpriteEffects effects, Vector2 originOffset, SpriteBatch spriteBatch)
        {
            int width = (texture.Width / numberOfFrames) - gutterSize * 2;
            int height = texture.Height - gutterSize * 2;

            Rectangle destination = new Rectangle((int)position.X, (int)position.Y, width, height);

            Rectangle source = new Rectangle((int)(currentFrame) * (texture.Width / numberOfFrames) + gutterSize, gutterSize, (texture.Width / numberOfFrames) - gutterSize * 2, texture.Height - gutterSize * 2);

            spriteBatch.Draw(texture, destination, source, color, rotation, origin + originOffset, effects, depth);
        }
    }
}
