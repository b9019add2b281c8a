/*
 * Holds a Point position and a float radius. MonoLevelData builds these from its cheese lists,
 * converting each integer radius to float.
 */
using Microsoft.Xna.Framework;

namespace RoboCritters
{
    class CheeseHole
    {
        private Point pos;
        private float holeRadius;


        public Point Pos { get { return pos; } set { pos = value; } }
        public float HoleRadius { get { return holeRadius; } set { holeRadius = value; } }


        public CheeseHole(Point pos, float holeRadius)
        {
            this.pos = pos;
            this.holeRadius = holeRadius;
        }
    }
}
