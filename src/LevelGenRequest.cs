/*
 * Bundles the parameters for one level-generation request: a seed, level type, landscape type, a
 * float value, plateau and hilliness settings and an amount of features. The constructor sets all
 * seven fields, and every property reads or writes its field directly, with no checks.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Ionic.Zip;
using System.Xml.Serialization;

namespace RoboCritters
{
    public class LevelGenRequest
    {
        private int seed;
        private TypeOfLevel type;
        private LandscapeType landType;
        private float monoNum;
        private PlateudnessType plateudness;
        private HillynessType hillyness;
        private AmountOfFeatures featureAmount;

        public int Seed
        {
            get { return seed; }
            set { seed = value; }
        }
        public TypeOfLevel Type
        {
            get { return type; }
            set { type = value; }
        }
        public LandscapeType LandType
        {
            get { return landType; }
            set { landType = value; }
        }
        public float MonoNum
        {
            get { return monoNum; }
            set { monoNum = value; }
        }
        public PlateudnessType Plateudness
        {
            get { return plateudness; }
            set { plateudness = value; }
        }

        public HillynessType Hillyness
        {
            get { return hillyness; }
            set { hillyness = value; }
        }
        public AmountOfFeatures FeatureAmount
        {
            get { return featureAmount; }
            set { featureAmount = value; }
        }

        /// <summary>
        /// The parameter order differs from the field order: the type comes before the float, and
        /// the landscape type is last. Positional callers have to follow this list.
        /// </summary>
        public LevelGenRequest(int pSeed, TypeOfLevel pType, float pMonoNum, PlateudnessType pPlateudness, HillynessType pHillyness, AmountOfFeatures pfeatureAmount, LandscapeType pLandType)
        {
            seed = pSeed;
            monoNum = pMonoNum;
            type = pType;
            plateudness = pPlateudness;
            hillyness = pHillyness;
            featureAmount = pfeatureAmount;
            landType = pLandType;
        }
    }
}
