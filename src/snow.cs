/*
 * Snowflakes that fall across a 1600-wide field, wrapping sideways and respawning above the top
 * once they pass y 920 or sit in the landscape too long. initialise sets each flake's random size,
 * spin and fall speed. A per-flake ordering weight scales how strongly random jitter and the
 * shared static wind push that flake.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace RoboCritters
{
    class Snow : Sprite
    {
        private const float WindChangeAmount = 0.013f;
        private const float MaxWindSpeed = 0.025f;
        private const float MaxSnowflakeXVelocityUniqueness = 0.04f;
        private const float snowRandomMovement = 0.03f;
        private const float snowMaxYVelocity = 0.35f;
        private const float snowMaxSize = 4f;
        private const float snowMaxRotationSpeed = 0.02f;
        private const float amountOfFrontalFlakes = 0.8f;
        private const float numberOfLandHitsToKill = 6f;

        private float ordering;
        private Facing rotationDirection;
        private float rotationSpeed;
        private int landHitCount;
        public static float wind;

        public Snow(Random pRandom)
        {
        }

        public void update(GameTime gameTime)
        {
            // Random jitter in ±0.03 plus wind, weighted by ordering, is damped by 0.999 each
            // update so sideways speed settles instead of accumulating.
            velocity.X += ((float)((Game1.random.NextDouble() - 0.5) * 2 * snowRandomMovement) + wind) * ordering;
            velocity.X *= 0.999f;
            position += velocity;
            // Only front flakes, those with ordering above 0.8, count updates spent inside the
            // landscape; six such updates respawn them, while smaller flakes pass through land.
            if (ordering > amountOfFrontalFlakes && Game1.isInsideLandscape(position))
            {
                landHitCount++;
            }
            rotation += rotationSpeed * (int)rotationDirection;
            if (position.X > 1600)
                position.X = 0;
            else if (position.X < 0)
                position.X = 1600;
            if (position.Y > 920)
                reinitialise();
            if (landHitCount >= numberOfLandHitsToKill)
                reinitialise();
        }
        /// <summary>
        /// A random walk shared by all flakes: each call moves wind up or down by up to 0.013 and
        /// clamps it to ±0.025.
        /// </summary>
        public static void updateWind()
        {
            int i = Game1.random.Next(0, 2);
            if (i == 0)
                i = -1;
            wind += (float)Game1.random.NextDouble() * i * WindChangeAmount;
            wind = MathHelper.Clamp(wind, -MaxWindSpeed, MaxWindSpeed);
        }
        public void reinitialise()
        {
            position.X = Game1.random.Next(0, 1600);
            position.Y = Game1.random.Next(-150, -10);
            landHitCount = 0;
        }

        /// <summary>
        /// Picks a start point anywhere from 300 above the top to the bottom edge, retrying until
        /// it lies outside the landscape.
        /// </summary>
        public void initialise()
        {
            do
            {
                position.X = Game1.random.Next(0, 1600);
                position.Y = Game1.random.Next(-300, 920);
            } while (Game1.isInsideLandscape(position));
            rotation = (float)(Game1.random.NextDouble() * Math.PI * 2);
            if (Game1.random.Next(0, 2) == 0)
                rotationDirection = Facing.LEFT;
            else
                rotationDirection = Facing.RIGHT;
            rotationSpeed = 0.01f + (float)(Game1.random.NextDouble() * snowMaxRotationSpeed / 2);
            // For example, base 3 squares to 9, /40 gives 0.225, ordering 0.5625, drawn scale
            // 0.5625 and fall speed 0.39375. Bases from 2 to 4 give ordering and scale from 0.25
            // to 1.
            scale = 2 + ((float)Game1.random.NextDouble() * snowMaxSize / 2);
            scale *= scale;
            scale /= 40;
            ordering = scale / 0.4f;
            scale *= 2.5f;
            velocity.X = 0;
            velocity.Y = snowMaxYVelocity * (ordering * 2);
            landHitCount = 0;
            // Wind is static, so this resets it for every flake.
            wind = 0;
        }

        private bool withinBounds(int index, int length)
        {
            if (index > 0 && index < length)
                return true;
            return false;
        }
    }
}
