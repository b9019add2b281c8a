/*
 * Influence map that only passes its dimensions, texture and fixed values 0.96 and 20 to the base.
 */
namespace RoboCritters
{
    using Microsoft.Xna.Framework.Graphics;

    internal class InfluenceMap_Explosive : InfluenceMap
    {
        public InfluenceMap_Explosive(int dimensionsX, int dimensionsY, Texture2D texture)
            : base(dimensionsX, dimensionsY, 0.96f, texture, 20)
        {
        }
    }
}
