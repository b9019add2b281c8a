/*
 * Runs a fixed-size pool of particles as a drawable game component, spawning, moving and drawing
 * short-lived sprites. Initialize asks the subclass for its tuning values, then allocates every
 * particle once and queues them all as free. The spawn methods take particles off that queue and
 * randomize them from the min/max fields. Update advances the active particles and returns expired
 * ones to the queue. Draw renders each active particle, fading and resizing it by its age.
 * Spawning, updating and drawing all lock the instance, so they never interleave.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace RoboCritters.Particles {
    /// <summary>
    /// Subclasses supply their tuning through InitializeConstants, and the texture is named in the
    /// constructor.
    /// </summary>
    public abstract class ParticleSystem : DrawableGameComponent {
        private Game1 game;
        private Texture2D texture;
        private Vector2 origin;
        protected abstract void InitializeConstants();
        /// <summary>
        /// Number of effects the pool must hold at full size at once, each of up to maxNumParticles
        /// particles.
        /// </summary>
        private int howManyEffects;

        private Particle[] particles;
        private Queue<Particle> freeParticles;

        /// <summary>
        /// When set, particles ignore the random direction and speed range. They accelerate along
        /// accDirection and start with a velocity drawn per axis from minAltVel to maxAltVel.
        /// </summary>
        public bool doAltMovement = false;
        public Vector2 accDirection = new Vector2();
        public Vector2 minAltVel = new Vector2();
        public Vector2 maxAltVel = new Vector2();
        public bool doBounceOffLand = false;
        public bool doDieOnLand = false;
        public ParticleFadeEffect fadeEffect = ParticleFadeEffect.None;
        public const int AlphaBlendDrawOrder = 100;
        public const int AdditiveDrawOrder = 200;
        protected BlendState spriteBlendMode;

        public int minNumParticles;
        public int maxNumParticles;
        public float friction;
        public float minLightness;
        public float maxLightness;
        public string textureFilename;
        public float minInitialSpeed;
        public float maxInitialSpeed;
        public float minAcceleration;
        public float maxAcceleration;
        public float minRotationSpeed;
        public float maxRotationSpeed;
        public float minLifetime;
        public float maxLifetime;
        public float minScale;
        public float maxScale;

        public int FreeParticleCount { get { return freeParticles.Count; } }
        public Color color = Color.White;

        protected ParticleSystem(Game1 game, int howManyEffects, string textureFileName) : base(game) {
            this.game = game;
            this.howManyEffects = howManyEffects;
            this.textureFilename = textureFileName;
        }

        /// <summary>
        /// Initializes the component.
        /// </summary>
        public override void Initialize() {
            InitializeConstants();
            // InitializeConstants must run first, because the pool size reads maxNumParticles. For
            // example, 3 effects at 20 particles give 60 particles.
            particles = new Particle[howManyEffects * maxNumParticles];
            freeParticles = new Queue<Particle>(howManyEffects * maxNumParticles);
            for (int i = 0; i < particles.Length; i++) {
                particles[i] = new Particle();
                freeParticles.Enqueue(particles[i]);
            }
            base.Initialize();
        }

        /// <summary>
        /// Loads this particle system's graphics.
        /// </summary>
        protected override void LoadContent() {
            texture = game.Content.Load<Texture2D>(textureFilename);
            // Integer division puts the origin at the texture centre, rounded down for odd sizes.
            // A 33-pixel width gives 16.
            origin.X = texture.Width / 2;
            origin.Y = texture.Height / 2;
            base.LoadContent();
        }

        /// <summary>
        /// Spawns new particles into the pool of usable particles.
        /// </summary>
        public void AddParticles(Vector2 where, float scale) {
            // Callers pass a size where 150 means normal. An input of 150 becomes scale 1, which
            // spawns four times the usual count. An input of 300 becomes 2 and spawns the usual
            // count.
            scale /= 150f;
            AddParticles_WithScale(where, scale, scale == 1f ? 4 : 1, 1f);
        }
        public void AddParticles_WithScale(Vector2 where, float scale, float numMultiplier, float life) {
            lock (this) {
                // Random.Next excludes its upper bound, so the base count is minNumParticles+1
                // through maxNumParticles. The loop stops early once the pool runs dry.
                var numToSpawn = (int)Math.Round(numMultiplier * Game1.random.Next(minNumParticles + 1, maxNumParticles + 1));
                for (var i = 0; i < numToSpawn && freeParticles.Count > 0; i++) {
                    //grab a particle from the freeParticles queue, and Initialize it.
                    var particle = freeParticles.Dequeue();
                    InitializeParticle(particle, scale, life, where);
                }
            }
        }
        public void AddParticles_WithScale_AndVelocity(Vector2 where, float scale, float numMultiplier, float life, Vector2 velocity) {
            lock (this) {
                // This variant draws the base count from minNumParticles through
                // maxNumParticles-1.
                var numToSpawn = (int)Math.Round(numMultiplier * Game1.random.Next(minNumParticles, maxNumParticles));
                for (var i = 0; i < numToSpawn && freeParticles.Count > 0; i++) {
                    //grab a particle from the freeParticles queue, and Initialize it.
                    var particle = freeParticles.Dequeue();
                    InitializeParticle(particle, scale, life, where);
                    // The caller's velocity is added after the random velocity, so the burst
                    // travels with the source.
                    particle.velocity += velocity;
                }
            }
        }

        /// <summary>
        /// Picks a random direction in which to eject a particle.
        /// </summary>
        protected virtual Vector2 PickRandomDirection() {
            float angle = RandomBetween(0, MathHelper.TwoPi);
            return new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle));
        }

        /// <summary>
        /// Returns a random value between min and max.
        /// </summary>
        public static float RandomBetween(float min, float max) {
            // Uses Game1.draw_random, while the spawn count above uses Game1.random.
            return min + (float)Game1.draw_random.NextDouble() * (max - min);
        }

        protected virtual void InitializeParticle(Particle p, float pscale, Vector2 where) {
            InitializeParticle(p, pscale, 1f, where);
        }

        /// <summary>
        /// The life value multiplies the random lifetime, and pscale multiplies the scale range and
        /// the normal speed range.
        /// </summary>
        protected virtual void InitializeParticle(Particle p, float pscale, float life, Vector2 where) {
            Vector2 direction = PickRandomDirection();
            var accelleration = RandomBetween(minAcceleration, maxAcceleration);
            float lifetime = RandomBetween(minLifetime, maxLifetime) * life;
            float scale = RandomBetween(minScale * pscale, maxScale * pscale);
            float rotationSpeed = RandomBetween(minRotationSpeed, maxRotationSpeed);
            // Unit-scale spawns, such as those from AddParticles with 150, live 20% longer and are
            // drawn 20% smaller.
            if (pscale == 1f) {
                lifetime *= 1.2f;
                scale *= 0.8f;
            }
            Vector2 acceleration = doAltMovement ? accelleration * accDirection : accelleration * direction;
            Vector2 velocity = (doAltMovement) ?
                    new Vector2(RandomBetween(minAltVel.X, maxAltVel.X), RandomBetween(minAltVel.Y, maxAltVel.Y))
                    : RandomBetween(minInitialSpeed * pscale, maxInitialSpeed * pscale) * direction;

            float lightness = RandomBetween(minLightness, maxLightness);

            p.Initialize(where, velocity, acceleration, lifetime, scale, rotationSpeed, friction, lightness);
            // These flags and the colour are copied per particle, so later changes to the system
            // affect only new spawns.
            p.doBounceOffLand = doBounceOffLand;
            p.doDieOnLand = doDieOnLand;
            p.color = color;

        }

        /// <summary>
        /// Updates the positions and provides instructions to free any dead particles.
        /// </summary>
        public override void Update(GameTime gameTime) {
            lock (this) {
                var elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;

                foreach (Particle p in particles) {
                    if (p.Active) {
                        p.Update(elapsed);
                        // Only a particle that goes from active to inactive during this update is
                        // queued. This keeps each free particle in the queue once.
                        if (!p.Active) {
                            freeParticles.Enqueue(p);
                        }
                    }
                }

                base.Update(gameTime);
            }
        }

        /// <summary>
        /// Draws the particle system.
        /// </summary>
        public override void Draw(GameTime gameTime) {
            lock (this) {
                foreach (Particle p in particles) {
                    if (p.Active) {
                        // Age as a fraction of lifetime, 0 at spawn and 1 at the end.
                        var normLife = p.timeSinceStart / p.lifetime;

                        float fade, scale;
                        switch (fadeEffect) {
                            case ParticleFadeEffect.Standard:
                                fade = 4 * normLife * (1 - normLife);
                                // Alpha rises linearly over the first 5% of life and holds at 1
                                // until halfway. It then falls linearly to 0 at the end, so
                                // normLife 0.75 gives 0.5.
                                if (normLife < 0.05f) {
                                    fade = normLife / 0.05f;
                                }
                                else if (normLife > 0.5f) {
                                    fade = 1 - (normLife - 0.5f) * 2;
                                }
                                else {
                                    fade = 1;
                                }
                                // The sprite grows from 75% to full size over its life.
                                scale = p.scale * (0.75f + 0.25f * normLife);
                                break;
                            case ParticleFadeEffect.QuickAtEnd:
                                // Fully opaque until 80% of life, then eased to 0. At normLife 0.9
                                // this gives 0.5^0.6, about 0.66.
                                var softFade = normLife < 0.8f ? 1 : (float)Math.Pow(1 - (normLife - 0.8f) / 0.2f, 0.6f);
                                fade = softFade;
                                // Size follows the fade, shrinking from full to half size.
                                scale = p.scale * 0.5f * (1 + softFade);
                                break;
                            default:
                                fade = 1;
                                scale = p.scale;
                                break;
                        }
                        // Lightness scales the RGB channels, and fade becomes alpha.
                        var col = new Color(new Vector4(p.lightness * p.color.ToVector3(), fade));
                        // Calls spriteBatch.Draw directly, so the batch must already be begun when
                        // this component draws.
                        game.spriteBatch.Draw(texture, p.position, null, col,
                            p.rotation, origin, scale, SpriteEffects.None, 0f);
                    }
                }
                
                base.Draw(gameTime);
            }
        }
    }
}
