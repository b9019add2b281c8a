using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace RoboCritters.Particles {
	/// <summary>
	/// A particle system representing the fiery part of
	/// a explosion.
	/// </summary>
	public class ExplosionParticleSystem : ParticleSystem {
        public ExplosionParticleSystem(Game1 game, int howManyEffects, string textureFileName) :
                base(game, howManyEffects, textureFileName) { }

        protected override void InitializeConstants() {
            // doAltMovement stays false, so each particle flies out in a random direction at 10 to
            // 100 times the spawn scale.
            minInitialSpeed = 10;
            maxInitialSpeed = 100;
            minAcceleration = 0;
            maxAcceleration = 0;
            minLifetime = 1.0f;
            maxLifetime = 2.0f;
            friction = 0.99f;
            minLightness = 1f;
            maxLightness = 1f;
            minScale = 1.0f;
            maxScale = 2.0f;
            minNumParticles = 4;
            maxNumParticles = 4;
            // Spin is at most a quarter turn per second either way.
            minRotationSpeed = -MathHelper.PiOver4;
            maxRotationSpeed = MathHelper.PiOver4;
            // The additive draw order of 200 puts the fire after the alpha-blended smoke and
            // debris at 100.
            spriteBlendMode = BlendState.Additive;
            DrawOrder = AdditiveDrawOrder;
        }

        protected override void InitializeParticle(Particle p, float scale, Vector2 where) {
            base.InitializeParticle(p, scale, where);
            // we want each particle's acceleration to equal -velocity / lifetime, so
            // the particle will slow down and stop when it's at the end of its life.
            p.acceleration = -p.velocity / p.lifetime;
        }
    }
}
