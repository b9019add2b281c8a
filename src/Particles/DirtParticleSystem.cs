/*
 * Sets up dirt. The particles are sandy brown, fall along positive Y and bounce off the landscape
 * rather than vanishing on contact.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace RoboCritters.Particles {
	public class DirtParticleSystem : ParticleSystem {
        public DirtParticleSystem(Game1 game, int howManyEffects, string textureFileName) : base(game, howManyEffects, textureFileName) { }

        protected override void InitializeConstants() {
            accDirection = new Vector2(0, 1);
            // No minAltVel or maxAltVel is set, so both stay at the zero default and the particles
            // start from rest, unless velocity is added through
            // AddParticles_WithScale_AndVelocity.
            doAltMovement = true;
            minAcceleration = 350;
            maxAcceleration = 370;
            minLifetime = 0.75f;
            maxLifetime = 1.5f;
            minScale = 0.7f;
            maxScale = 1.2f;
            friction = 0.995f;
            minLightness = 0.5f;
            maxLightness = 1f;
            // Because min and max are equal, the pool holds exactly howManyEffects particles.
            minNumParticles = 1;
            maxNumParticles = 1;
            minRotationSpeed = 0;
            maxRotationSpeed = 0;
            spriteBlendMode = BlendState.NonPremultiplied;
            DrawOrder = AlphaBlendDrawOrder;
            fadeEffect = ParticleFadeEffect.QuickAtEnd;

            color = Color.SandyBrown;
            doBounceOffLand = true;
            doDieOnLand = false;
        }
    }
}
