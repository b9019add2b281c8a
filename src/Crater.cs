/*
 * Crater records a projectile sprite, the position where the crater forms, its size and whether
 * the impact should play a sound.
 */
using Microsoft.Xna.Framework;

namespace RoboCritters
{
    public struct Crater
    {
        public Sprite proj;
        public Vector2 craterPosition;
        public CraterSize craterSize;
        public bool playSound;

        /// <summary>
        /// This shorter constructor always sets playSound to true. The four-argument overload lets
        /// the caller choose.
        /// </summary>
        public Crater(Sprite proj, Vector2 pCraterPosition, CraterSize pCraterSize)
        {
            this.craterPosition = pCraterPosition;
            this.craterSize = pCraterSize;
            this.playSound = true;
            this.proj = proj;

        }

        public Crater(Sprite proj, Vector2 pCraterPosition, CraterSize pCraterSize, bool playSound)
        {
            this.craterPosition = pCraterPosition;
            this.craterSize = pCraterSize;
            this.playSound = playSound;
            this.proj = proj;
        }
    }
}
