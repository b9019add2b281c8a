/*
 * Weights where the sprites are now, with no path prediction; the marks are added only when
 * base.update() returns true, and that result is returned.
 */
namespace RoboCritters
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using System.Threading;

    /// <summary>
    /// Adds 1 to the cells covered by each sprite's box, one column and one row at a time.
    /// </summary>
    internal class InfluenceMap_SpriteAvoidance : InfluenceMap
    {
        /// <summary>
        /// Locked during update; a null entry would throw when its position is read.
        /// </summary>
        public Sprite[] sprites;

        public InfluenceMap_SpriteAvoidance(int dimensionsX, int dimensionsY, Texture2D texture, Sprite[] sprites)
            : base(dimensionsX, dimensionsY, 0.98f, texture, 10)
        {
            this.sprites = sprites;
        }

        /// <summary>
        /// Polls every 17 ms, calling update while runThread is set and returning once abortThread
        /// is set.
        /// </summary>
        protected virtual void threadMethod()
        {
            while (!base.abortThread)
            {
                if (base.runThread)
                {
                    this.update();
                }
                Thread.Sleep(0x11);
            }
        }

        public override bool update()
        {
            if (base.update())
            {
                lock (this.sprites)
                {
                    foreach (Sprite sprite in this.sprites)
                    {
                        // The loop bounds are cell indices, so every cell the box touches is marked.
                        for (int i = ((int)sprite.position.X) / Ai.MAP_CHUNK_SIZE_X; i <= ((int)(sprite.position.X + sprite.width)) / Ai.MAP_CHUNK_SIZE_X; i++)
                        {
                            for (int j = ((int)sprite.position.Y) / Ai.MAP_CHUNK_SIZE_Y; j <= ((int)(sprite.position.Y + sprite.height)) / Ai.MAP_CHUNK_SIZE_Y; j++)
                            {
                                // Off-grid cells are skipped. Because the upper limits include
                                // position + width and position + height, a box 16 wide at X = 0
                                // marks two columns when MAP_CHUNK_SIZE_X is 16. A box less than
                                // one cell left of the grid truncates to column 0.
                                if ((((i >= 0) && (i < base.mapValues.GetLength(0))) && (j >= 0)) && (j < base.mapValues.GetLength(1)))
                                {
                                    base.mapValues[i, j] += 1f;
                                }
                            }
                        }
                    }
                }
                return true;
            }
            return false;
        }
    }
}
