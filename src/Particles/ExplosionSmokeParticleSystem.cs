/*
 * Sets up explosion smoke. The particles spread in random directions at 40 to 100 (times the spawn
 * scale), have no acceleration, slow through friction and live 3 to 5 seconds.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace RoboCritters.Particles {
	/// <summary>
	/// A particle system representing the smoky part of
	/// a explosion.
	/// </summary>
	public class ExplosionSmokeParticleSystem : ParticleSystem {
        public ExplosionSmokeParticleSystem(Game1 game, int howManyEffects, string textureFileName) : 
            base(game, howManyEffects, textureFileName) { }

        protected override void InitializeConstants() {
            minInitialSpeed = 40;
            maxInitialSpeed = 100;
            minAcceleration = 0;
            maxAcceleration = 0;
            minLifetime = 3f;
            maxLifetime = 5f;
            minScale = 0.8f;
            maxScale = 1.5f;
            // Friction multiplies velocity once per Particle.Update call. At 60 updates a second,
            // speed after one second is 0.995^60 ≈ 0.74 of its start.
            friction = 0.995f;
            minLightness = 0.7f;
            maxLightness = 1f;
            minNumParticles = 4;
            maxNumParticles = 5;
            minRotationSpeed = -0.35f;
            maxRotationSpeed = 0.35f;
            spriteBlendMode = BlendState.NonPremultiplied;
            // DrawOrder 100 places smoke before the additive systems at 200.
            DrawOrder = AlphaBlendDrawOrder;
        }
    }
}
