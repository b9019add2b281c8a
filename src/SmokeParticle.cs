/*
 * Drifting smoke puffs that add themselves to Game1.smokeParticles when built, then on each update
 * wobble sideways from a shared sine table, rise, move by velocity and count lifetime down. Alpha
 * fades in over the first hundredth of life when doIntro is set and fades out below outroTime,
 * while scale shrinks with the life left. Once lifetime falls below endTime the puff queues itself
 * on Game1.deleteList.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace RoboCritters
{
    public class SmokeParticle : Sprite
    {
        private Size size;
        public float startingLifetime;
        public float lifetime;
        public Color color;
        public bool isActive;
        public Vector2 position;
        public Vector2 velocity;
        public Color transparencyColor;
        public float scale = 0.6f;
        public float rotation;
        public int movementAngle = 0;
        public float movementUpwardsAmount = 0;
        public bool doIntro;
        private const float tinySmokeScaleRatio = 0.2f;
        private float introTime;
        private float introPeriod;
        private float outroTime;
        private float outroPeriod;
        private float endTime;
        private const int twoHundredPi = 628;
        private const int angleAdder = 10;
        private static Vector2[] quickWobbleSineVectors;

        public SmokeParticle(Vector2 pPosition, Vector2 pVelocity, float pSpeed, float pLifetime, Color pColor, Size pSize)
            : this(pPosition, pVelocity, pSpeed, pLifetime, pColor, pSize, false)
        { }

        /// <summary>
        /// Must run after lifetime, doIntro and size are set. The intro spans the top 1% of
        /// lifetime, and the outro runs from outroTime down to endTime. For example, a non-tiny
        /// lifetime of 4 gives outroTime 2, endTime 1 and outroPeriod 1.
        /// </summary>
        private void preCalc()
        {
            if (doIntro)
            {
                introTime = 0.99f * lifetime;
                introPeriod = lifetime - introTime;
            }
            endTime = size == Size.tiny ? 0.35f : 1f;
            outroTime = (size == Size.tiny ? 0.65f : 0.5f) * lifetime;
            outroPeriod = outroTime - endTime;
        }

        /// <summary>
        /// Precomputes 629 sideways offsets, entry i being 0.1·sin(i/100), so indices 0 to 628
        /// cover one full sine turn of about 2π.
        /// </summary>
        static SmokeParticle()
        {
            quickWobbleSineVectors = new Vector2[629];
            for (int i = 0; i <= 628; i++)
            {
                quickWobbleSineVectors[i] = new Vector2((float)Math.Sin((double)i / 100) * 0.1f, 0);
            }
        }
        public SmokeParticle(Vector2 pPosition, Vector2 pVelocity,
            float pSpeed, float pLifetime, Color pColor, Size pSize, bool doIntro)
        {
            position = pPosition;
            velocity = pVelocity;
            // Jitters lifetime to 75–100% of pLifetime, so 4 becomes 3 to 4; startingLifetime
            // keeps this value for the scale ratio.
            lifetime = (pLifetime * 0.75f) + (float)Game1.random.NextDouble() * (pLifetime * 0.25f);
            startingLifetime = lifetime;
            color = pColor;
            transparencyColor = color;
            transparencyColor.A = (byte)(doIntro ? 0 : 255);
            this.doIntro = doIntro;
            isActive = true;
            size = pSize;

            if (size == Size.small)
            {
                scale = 0.6f;
            }
            else if (size == Size.medium)
            {
                scale = 0.7f;
            }
            else if (size == Size.large)
            {
                scale = 0.9f;
            }
            else if (size == Size.tiny)
            {
                scale = 0.5f;
            }
            else
            {
                scale = 1.2f;
            }
            movementUpwardsAmount = 0.05f + (float)Game1.random.NextDouble() * 0.1f;
            movementAngle = Game1.random.Next(twoHundredPi);
            preCalc();
            Game1.smokeParticles.Add(this);
        }
        public void update(float delta)
        {
            // Stepping 10 from a random start and wrapping at 628 keeps the index inside the table
            // and completes one wobble in about 63 updates.
            movementAngle += angleAdder;
            if (movementAngle >= twoHundredPi)
                movementAngle -= twoHundredPi;
            position += quickWobbleSineVectors[movementAngle];
            position.Y -= movementUpwardsAmount;
            position += velocity;
            lifetime -= delta;
            if (lifetime < endTime)
                setInactive();
            if (doIntro && lifetime > introTime)
            {
                // Intro alpha is 0 when lifetime equals startingLifetime and reaches 255 once
                // lifetime drops to introTime.
                transparencyColor = new Color(
                    (int)color.R,
                    (int)color.G,
                    (int)color.B,
                    (byte)(255 * (1 - (lifetime - introTime) / introPeriod)));
            }
            else if (lifetime < outroTime)
            {
                // Outro alpha falls linearly to 0 as lifetime reaches endTime; with outroPeriod 1
                // and lifetime 1.5 it is 127.
                transparencyColor = new Color(
                    (int)color.R,
                    (int)color.G,
                    (int)color.B,
                    (byte)(255 * (lifetime - endTime) / outroPeriod));
            }
            // Tiny puffs scale from absolute remaining lifetime at 0.2 per unit, not from the
            // fraction left. Other sizes shrink from their base scale in proportion, so a medium
            // puff at half life draws at 0.35.
            if (size == Size.tiny)
            {
                scale = lifetime * tinySmokeScaleRatio;
            }
            else if (size == Size.small)
            {
                scale = lifetime / startingLifetime * 0.6f;
            }
            else if (size == Size.medium)
            {
                scale = lifetime / startingLifetime * 0.7f;
            }
            else if (size == Size.large)
            {
                scale = lifetime / startingLifetime * 0.9f;
            }
            else
            {
                scale = lifetime / startingLifetime * 1.2f;
            }
        }

        public void setInactive()
        {
            Game1.deleteList.Add(this);
            isActive = false;
        }

    }
}
