/*
 * Sets up crate debris. Each particle starts with a random velocity picked per axis, falls under a
 * steady acceleration toward positive Y, bounces off the landscape, and fades out quickly near the
 * end of its life.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace RoboCritters.Particles {
	public class CrateParticleSystem : ParticleSystem {
        public CrateParticleSystem(Game1 game, int howManyEffects, string textureFileName) : base(game, howManyEffects, textureFileName) { }

        protected override void InitializeConstants() {
            accDirection = new Vector2(0, 1);
            doAltMovement = true;
            // With doAltMovement set, X is taken from -80 to 80 and Y from -190 to -30, so each
            // particle starts moving against the downward acceleration.
            maxAltVel = new Vector2(80, -30);
            minAltVel = new Vector2(-80, -190);
            minAcceleration = 350;
            maxAcceleration = 370;
            minLifetime = 3f;
            maxLifetime = 5f;
            minScale = 0.8f;
            maxScale = 1.5f;
            friction = 0.995f;
            minLightness = 0.5f;
            maxLightness = 1f;
            // The base class sizes its pool as howManyEffects × 11 from maxNumParticles.
            minNumParticles = 9;
            maxNumParticles = 11;
            minRotationSpeed = -8;
            maxRotationSpeed = 8;
            spriteBlendMode = BlendState.NonPremultiplied;
            DrawOrder = AlphaBlendDrawOrder;
            fadeEffect = ParticleFadeEffect.QuickAtEnd;
            doBounceOffLand = true;
        }
    }
}
