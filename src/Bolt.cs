/*
 * Builds one straight segment of a lightning bolt, either by a random step from a seed point
 * toward a target or between two given points, and draws it as a yellow or black line. The random
 * constructor reports through its out parameter whether the segment landed close enough to the
 * target to end the chain.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace RoboCritters
{
    class Bolt
    {
        #region Fields

        public Vector2 seedPos;
        public Vector2 targetPos;
        public Vector2 endPos;
        public Vector2 dir;
        public float length;
        public float scale;
        public Texture2D tex;

        #endregion
        
        /// <summary>
        /// Redraws direction and length until the arc cosine of the dot product between the target
        /// offset and the new segment is no more than a right angle. The dot product is taken on
        /// unnormalized vectors.
        /// </summary>
        public Bolt(Vector2 seedPos, Vector2 targetPos, Vector2 pDir, Random rnd, out bool end, float scale, Texture2D tex)
        {
            this.seedPos = seedPos;
            this.targetPos = targetPos;

            this.tex = tex;

            do
            {
                // Each component of the previous direction is nudged by up to 0.6 either way. A
                // zero sum is left as it is, because it has no length to normalize by.
                dir = pDir + new Vector2((float)(rnd.NextDouble() - 0.5) * 1.2f, (float)(rnd.NextDouble() - 0.5) * 1.2f);
                if (dir != Vector2.Zero)
                    dir.Normalize();

                // Segment length falls between 10 and 100 units.
                length = (float)rnd.NextDouble() * 90 + 10;

                
                endPos = seedPos + length * dir;
            } while (Math.Acos(Vector2.Dot(targetPos - seedPos, endPos - seedPos)) > Math.PI / 2);

            // 10000 is 100 squared, so end is set when the endpoint lands within 100 units of the
            // target.
            if ((endPos - targetPos).LengthSquared() < 10000)
                end = true;
            else
                end = false;

            this.scale = scale;
        }

        public Bolt(Vector2 seedPos, Vector2 endPos, float scale, Texture2D tex)
        {
            this.seedPos = seedPos;
            this.endPos = endPos;
            this.scale = scale;
            this.tex = tex;
        }

        #region Methods

        public void Draw(SpriteBatch batch, float trans)
        {
            EMP.drawLine(batch, seedPos, endPos, new Color(255, 255, 0, 255), this.scale, tex);
        }

        /// <summary>
        /// Dark bolt
        /// </summary>
        public void Draw2(SpriteBatch batch, float trans)
        {
            EMP.drawLine2(batch, seedPos, endPos, Color.Black, this.scale, tex);

        }

        #endregion
    }
}
