/*
 * A fixed grid, filled once in the constructor, that weights the cells along the left, right and
 * top edges and leaves all others at 0.
 */
namespace RoboCritters
{
    using Microsoft.Xna.Framework.Graphics;

    internal class InfluenceMap_ScreenEdge : InfluenceMap
    {
        public const int EDGE_SIZE_X = 4;
        public const int EDGE_SIZE_Y = 3;

        public InfluenceMap_ScreenEdge(int dimensionsX, int dimensionsY, Texture2D texture)
            : base(dimensionsX, dimensionsY, 1f, texture, 0)
        {
            // Left columns 0 to 3 get 1, 0.75, 0.5 and 0.25. The last three columns get 0.75, 0.5
            // and 0.25 from the outside in. Top rows 0 to 2 are raised to at least 1, 0.67 and
            // 0.33, and the bottom rows keep their column value.
            for (int i = 0; i < dimensionsX; i++)
            {
                for (int j = 0; j < dimensionsY; j++)
                {
                    if (i < 4)
                    {
                        base.mapValues[i, j] = ((float)(4 - i)) / 4f;
                    }
                    if ((dimensionsX - i) < 4)
                    {
                        base.mapValues[i, j] = ((float)(4 - (dimensionsX - i))) / 4f;
                    }
                    if ((j < 3) && ((((float)(3 - j)) / 3f) > base.mapValues[i, j]))
                    {
                        base.mapValues[i, j] = ((float)(3 - j)) / 3f;
                    }
                }
            }
        }
    }
}
