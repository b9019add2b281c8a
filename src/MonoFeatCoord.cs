/*
 * Holds a feature number, a width and height, a Point coordinate and a randDir value. All are set
 * by the constructor and can be changed through matching properties.
 */
using System.Xml.Serialization;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace RoboCritters
{
    class MonoFeatCoord
    {
        private int featureNum;
        private int width;
        private int height;
        private Point coord;
        private int randDir;


        public int FeatureNum { get { return featureNum; } set { featureNum = value; } }
        public int Width { get { return width; } set { width = value; } }
        public int Height { get { return height; } set { height = value; } }
        public Point Coords { get { return coord; } set { coord = value; } }
        public int RandDir { get { return randDir; } set { randDir = value; } }


        /// <summary>
        /// Stores the arguments exactly as given, with no checks.
        /// </summary>
        public MonoFeatCoord(int featureNum, int width, int height, Point coord, int randDir)
        {
            this.featureNum = featureNum;
            this.width = width;
            this.height = height;
            this.coord = coord;
            this.randDir = randDir;
        }

    }
}
