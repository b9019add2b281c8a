using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace RoboCritters.Particles {
    /// <summary>
    /// Represents a particle image.
    /// </summary>
    public class Particle {
        #region Fields

        /// <summary>
        /// Current 2D position of the particle.
        /// </summary>
        public Vector2 position;

        /// <summary>
        /// Current velocity of the particle.
        /// </summary>
        public Vector2 velocity;

        /// <summary>
        /// Current acceleration of the particle.
        /// </summary>
        public Vector2 acceleration;

        /// <summary>
        /// Length of time in seconds before this particle should be removed.
        /// </summary>
        public float lifetime;

        /// <summary>
        /// Amount of time in seconds that the particle has been alive.
        /// </summary>
        public float timeSinceStart;

        /// <summary>
        /// Current scale of the particle. Note that this is the not the actual draw scale, but the scale that will be multiplied with the Texture2D by the draw scale.
        /// </summary>
        public float scale;

        /// <summary>
        /// The current rotation of the particle, in radians.
        /// </summary>
        public float rotation;

        /// <summary>
        /// The rate at which the particle should rotate.
        /// </summary>
        public float rotationSpeed;
        /// <summary>
        /// Velocity is multiplied by this once per Update, not per second. At 60 updates a second,
        /// 0.995 leaves about 74% of the speed after one second.
        /// </summary>
        public float friction = 1.0f;
        public float lightness = 1.0f;
        public bool doBounceOffLand = false;
        public bool doDieOnLand = false;
        public Color color = Color.White;

#endregion

        #region Properties

        /// <values>
        /// True when the particle is alive. The particle system uses this to determine whether the Particle may be freed.
        /// </values>
        public bool Active {
            // A newly constructed particle has lifetime and timeSinceStart both 0, so it counts as
            // inactive until Initialize gives it a positive lifetime.
            get { return timeSinceStart < lifetime; }
        }

        #endregion

        /// <summary>
        /// Set the particle's starting position, velocity, age, and per-frame acceleration.
        /// </summary>
        public void Initialize(Vector2 position, Vector2 velocity, Vector2 acceleration,
                               float lifetime, float scale, float rotationSpeed,
                               float friction, float lightness) {
            this.position = position;
            this.velocity = velocity;
            this.acceleration = acceleration;
            this.lifetime = lifetime;
            this.scale = scale;
            this.rotationSpeed = rotationSpeed;
            this.friction = friction;
            this.lightness = lightness;

            timeSinceStart = 0.0f;
            // Every particle starts at a random angle, whatever its system.
            rotation = ParticleSystem.RandomBetween(0, MathHelper.TwoPi);
        }

        /// <summary>
        /// Performs a per-frame update on this particle.
        /// </summary>
        public void Update(float dt) {
            // Velocity is updated before position, so this frame's acceleration and friction
            // already affect this frame's move.
            velocity += acceleration * dt;
            velocity *= friction;
            position += velocity * dt;
            rotation += rotationSpeed * dt;
            timeSinceStart += dt;

            if (doBounceOffLand && Game1.isInsideLandscape(position)) {
                // Step back out of the ground before reading the normal, then reflect and keep 40
                // to 60% of each velocity component.
                position -= velocity * dt;
                Vector2 normal = Game1.getLandNormal(position);
                velocity = Vector2.Reflect(velocity, normal);
                velocity.X *= ParticleSystem.RandomBetween(0.4f, 0.6f);
                velocity.Y *= ParticleSystem.RandomBetween(0.4f, 0.6f);
                rotationSpeed *= ParticleSystem.RandomBetween(0.4f, 0.6f);
                float prevRot = rotation;
                // A rotSpeed of 2 moves the angle halfway toward the surface direction. The amount
                // turned is added to the spin so the particle keeps rolling that way.
                rotateTowardVector_Gradual(new Vector2(normal.X, -normal.Y), 2);
                rotationSpeed += (rotation - prevRot);
            }
            if (doDieOnLand && Game1.isInsideLandscape(position)) {
                // Setting the age to the lifetime makes Active false, so the owning system
                // requeues the particle on this same update.
                timeSinceStart = lifetime;
            }
        }


        /// <summary>
        /// Rotates towards a point specified by the given vector.
        /// </summary>
        /// <param name="vec">The point to rotate the caller towards.</param>
        /// <param name="rotSpeed">Higher numbers mean slower turns; 1 turns straight to the target.</param>
        public void rotateTowardVector_Gradual(Vector2 vec, float rotSpeed) {
            // Compute direction.
            float direction = (float)System.Math.Atan2(vec.X, vec.Y);

            // Rotation is never wrapped, so the raw difference decides which way to turn. A gap of
            // π or more shifts the target by 2π to take the short way. With rotation 3, direction
            // -3 and rotSpeed 2, the target becomes 3.28 and rotation becomes 3.14.
            if (System.Math.Abs(direction - rotation) < System.Math.PI) {
                rotation = (rotation * (rotSpeed - 1) + direction) / rotSpeed;
            } else {
                if (direction < rotation) {
                    rotation = (rotation * (rotSpeed - 1) +
                                direction + (float)System.Math.PI * 2.0f) / rotSpeed;
                } else {
                    rotation = (rotation * (rotSpeed - 1) +
                                direction - (float)System.Math.PI * 2.0f) / rotSpeed;
                }
            }
        }
    }
}
