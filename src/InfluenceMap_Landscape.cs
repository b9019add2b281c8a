/*
 * Keeps a grid of terrain occupancy that is rebuilt from the landscape on each update. A cell
 * reads 100 when every pixel in it lies inside the landscape, and 0 as soon as one pixel does not.
 * Two arrays take turns, and the newly filled one is then assigned to base.mapValues, so the array
 * being rebuilt is never the one mapValues currently refers to. collisionAtPoint reads this grid.
 */
namespace RoboCritters
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using System.Threading;

    public class InfluenceMap_Landscape : InfluenceMap
    {
        /// <summary>
        /// Index 0 starts as the base's own array and index 1 as a new array of the same size;
        /// currentMapBuffer names the array that mapValues refers to after each update.
        /// </summary>
        public float[][,] mapValuesBuffer;
        public int currentMapBuffer;
        public Landscape landscape;

        public InfluenceMap_Landscape(int dimensionsX, int dimensionsY, Texture2D texture, Landscape landscape)
            : base(dimensionsX, dimensionsY, 1f, texture, 120)
        {
            this.landscape = landscape;
            this.mapValuesBuffer = new float[2][,];
            this.mapValuesBuffer[0] = base.mapValues;
            this.mapValuesBuffer[1] = new float[base.mapValues.GetLength(0), base.mapValues.GetLength(1)];
        }

        /// <summary>
        /// The same 17 ms polling loop as the other maps, here overriding the base method.
        /// </summary>
        protected override void threadMethod()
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

        /// <summary>
        /// Coordinates are divided by the cell size and truncated toward zero, so points between
        /// minus one cell size and 0 map to cell 0, and points further off the grid make the array
        /// index throw.
        /// </summary>
        public bool collisionAtPoint(Vector2 point)
        {
            // Compares with exactly 100, the value update writes for solid cells.
            return (base.mapValues[(int)(point.X / Ai.MAP_CHUNK_SIZE_X), (int)(point.Y / Ai.MAP_CHUNK_SIZE_Y)] == 100f);
        }

        public override bool update()
        {
            if (base.update())
            {
                if (this.currentMapBuffer == 0)
                {
                    this.currentMapBuffer = 1;
                }
                else
                {
                    this.currentMapBuffer = 0;
                }
                for (int i = 0; i < base.mapValues.GetLength(0); i++)
                {
                    for (int j = 0; j < base.mapValues.GetLength(1); j++)
                    {
                        bool foundOpenPixel = false;
                        // Each cell starts solid and is cleared by the first open pixel found; the
                        // !foundOpenPixel conditions then end both scans early, so only a fully
                        // solid cell needs a test of every pixel.
                        this.mapValuesBuffer[this.currentMapBuffer][i, j] = 100f;
                        for (int k = i * Ai.MAP_CHUNK_SIZE_X; (k < ((i + 1) * Ai.MAP_CHUNK_SIZE_X)) && !foundOpenPixel; k++)
                        {
                            for (int m = j * Ai.MAP_CHUNK_SIZE_Y; (m < ((j + 1) * Ai.MAP_CHUNK_SIZE_Y)) && !foundOpenPixel; m++)
                            {
                                if (!Game1.isInsideLandscape(new Vector2((float)k, (float)m)))
                                {
                                    foundOpenPixel = true;
                                    this.mapValuesBuffer[this.currentMapBuffer][i, j] = 0f;
                                }
                            }
                        }
                    }
                }
                base.mapValues = this.mapValuesBuffer[this.currentMapBuffer];
                return true;
            }
            return false;
        }
    }
}
