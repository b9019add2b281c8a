/*
 * An expanding pulse fired from a tank. For its first 0.5 of accumulated game time it stays on the
 * firing tank and draws as shrinking stacked layers. After that it grows into a ring of 44
 * spinning particles that fades and removes itself past radius 2000. A per-sprite counter, used
 * through isSpriteHit, registerHit, registerAsInvulnerable and getSpriteHitDurationRatio, lets a
 * sprite be hit again only for a limited number of registered hits.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;

namespace RoboCritters
{
    public class SonicWave : Sprite
    {
        /// <summary>
        /// One ring particle has a fixed unit direction from the centre and a spin angle that
        /// update re-rolls each frame once the ring expands.
        /// </summary>
        private struct SonicParticle {
            public Vector2 direction;
            public float rotation;

            public SonicParticle(Vector2 direction) {
                this.direction = direction;
                rotation = (float)Game1.random.NextDouble() * (float)(2 * Math.PI);
            }
        }
        private const int PARTICLES = 44;
        public const int TANK_VULNERABILITY_TIME = 15;
        private const float IN_PULSE_TIME = 0.5f;
        private SonicParticle[] particles = new SonicParticle[PARTICLES];

        /// <summary>
        /// An absent key means never hit yet, and a positive value means hits are still allowed,
        /// counting down per registered hit. Zero means immune for the rest of this wave.
        /// </summary>
        private Dictionary<Sprite, int> spriteInvulnerabilityCounters = new Dictionary<Sprite, int>();

        //The time the pulse has been visible
        private float timeAlive = 0;

        //this is how far the bullet has spread (not where the edge is)
        public float radius;
        private const float initialRadius = 6f;
        public const float OFFSET = 45f; // The distance the waves start from the tank, to give it a chance to escape.
        public const float OFFSET_TANKS = 200f; // The distance the waves start from the tank, to give it a chance to escape.
        //The waves originate from all 360 degrees around the tank.
        private Texture2D EMPTex;
        private Texture2D SonicWaveTex;
        public int firedBy;
        private Color color;
        private float rotation;

        private float inPulseCount;

        public SonicWave(Texture2D EMPTex, Texture2D SonicWaveTex, Random rand, Vector2 position, int firedBy) {
            this.SonicWaveTex = SonicWaveTex;
            this.EMPTex = EMPTex;
            scale = 0;
            this.position = position;
            radius = 0;
            this.firedBy = firedBy;
            color = Game1.tanks[firedBy].color;
            // Blends the tank colour ten parts to one part white, lightening it slightly.
            color = new Color((color.ToVector3()*10 + new Vector3(1, 1, 1))/11);
            for (int i = 0; i < PARTICLES; i++) {
                // 44 directions evenly spaced by 2π/44, with sin on X and cos on Y, so index 0
                // points along +Y.
                float angle = MathHelper.TwoPi * i / PARTICLES;
                Vector2 dir = Vector2.Zero;
                dir.X = (float)Math.Sin(angle);
                dir.Y = (float)Math.Cos(angle);
                particles[i] = new SonicParticle(dir);
            }
            inPulseCount = 0;
            SoundMgr.slidingPlaySoundFromSprite(SoundEffectType.SonicWave, Game1.tanks[firedBy].position.X, Game1.tanks[firedBy], true);

            Game1.addInterestingEventToReplay(0.65f);
        }

        /// <summary>
        /// A zero counter, set by registerAsInvulnerable or reached by counting down, makes this
        /// return false.
        /// </summary>
        public bool isSpriteHit(Sprite spr, float dist, float rad, float rad2) {
            if (!spriteInvulnerabilityCounters.ContainsKey(spr)) {
                return (dist < rad && dist > rad2); // If the pulse wave is hitting this object for the first time
            }
            return (spriteInvulnerabilityCounters[spr] > 0 && dist < rad);   // If the pulse wave is hitting a sprite for a subsequent time, and that sprite is no longer invulnerable.
        }

        public bool isSpriteVulnerable(Sprite spr) {
            return (!spriteInvulnerabilityCounters.ContainsKey(spr) || spriteInvulnerabilityCounters[spr] > 0);
        }

        // Only registers a hit if isSpriteHit just returned true.
        public void registerHit(Sprite spr) {
            // The first registered hit stores 15 and each later one subtracts 1. A sprite can
            // therefore take 16 registered hits before its counter reaches 0 and isSpriteHit stops
            // returning true.
            if (spriteInvulnerabilityCounters.ContainsKey(spr)) {
                spriteInvulnerabilityCounters[spr]--;
            } else {
                spriteInvulnerabilityCounters[spr] = TANK_VULNERABILITY_TIME;
            }
        }

        public void registerAsInvulnerable(Sprite spr) {
            spriteInvulnerabilityCounters[spr] = 0;
        }

        /// <summary>
        /// Gives the fraction of remaining hits: 1 right after the first hit, 10/15 ≈ 0.67 after
        /// six, and 0 for untouched or immune sprites.
        /// </summary>
        public float getSpriteHitDurationRatio(Sprite spr) {
            if (!spriteInvulnerabilityCounters.ContainsKey(spr))
                return 0;
            return (float)(spriteInvulnerabilityCounters[spr]) / TANK_VULNERABILITY_TIME;
        }

        public void setInactive() {
            spriteInvulnerabilityCounters.Clear();
            Game1.deleteList.Add(this);
        }

        //Update, checks how long the bullets been alive, removes the wave when out of time
        public void update(GameTime gameTime) {
            inPulseCount += (float)gameTime.ElapsedGameTime.TotalSeconds;

            // While charging, the wave's centre follows the tank, so the ring starts wherever the
            // tank is when charging ends.
            if (inPulseCount <= IN_PULSE_TIME) 
                position = Game1.tanks[firedBy].position;

            if (inPulseCount > IN_PULSE_TIME) {
                // Scale grows 230 per second and radius is 6 times that, so the ring widens about
                // 1380 per second and passes 2000 roughly 1.45 after charging ends.
                scale += (float)gameTime.ElapsedGameTime.TotalSeconds * 230f;
                radius = initialRadius * scale;
                if (radius > 2000) {
                    setInactive();
                }
                for (int i = 0; i < PARTICLES; i++) {
                    particles[i].rotation = (float)Game1.random.NextDouble() * (float)(2 * Math.PI);
                }
            }

            rotation = (float)Game1.random.NextDouble();
        }

        //Draw the pulse ball
        public void draw(SpriteBatch spriteBatch) {
            if (inPulseCount <= IN_PULSE_TIME) {
                // Five layers with scale ((0.5 − t)/0.5)^i · i. Layer 0 has scale 0; at t 0.25,
                // layers 1 to 4 draw at 0.5, 0.5, 0.375 and 0.25, all shrinking to 0 as charging
                // ends.
                for (int i = 0; i < 5; i++) {
                    spriteBatch.Draw(
                        EMPTex,
                        Game1.tanks[firedBy].position,
                        null,
                        color,
                        rotation * i,
                        new Vector2(EMPTex.Width / 2, EMPTex.Height / 2),
                        (float)Math.Pow((IN_PULSE_TIME - inPulseCount) / IN_PULSE_TIME, i) * i,
                        SpriteEffects.None,
                        0.0f);
                }
                return;
            }
            // Alpha falls as (1 − radius/2000)², so radius 1000 gives 63.
            Color colorr = new Color((int)color.R, (int)color.G, (int)color.B, (byte)(255 * Math.Pow((1 - radius / 2000), 2)));
            spriteBatch.Draw(
                EMPTex,
                position,
                null,
                colorr,
                rotation,
                new Vector2(EMPTex.Width / 2, EMPTex.Height / 2),
                radius / 74f,
                SpriteEffects.None,
                0.0f);
            // Particles sit on the ring edge at direction × radius and grow with it.
            for (int i = 0; i < PARTICLES; i++) {
                spriteBatch.Draw(
                    SonicWaveTex,
                    position + particles[i].direction*radius,
                    null,
                    colorr,
                    particles[i].rotation,
                    new Vector2(SonicWaveTex.Width / 2, SonicWaveTex.Height / 2),
                    radius * 0.0008f,
                    SpriteEffects.None,
                    0.0f);
            }
        }
    }
}
