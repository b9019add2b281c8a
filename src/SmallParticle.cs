namespace RoboCritters
{
	using System;
	using Microsoft.Xna.Framework;
	using Microsoft.Xna.Framework.Graphics;
	using Microsoft.Xna.Framework.Input;

	/// <summary>
	/// Provides the sparks effect
	/// </summary>
	public class SmallParticle : Sprite
	{
		#region Constructor

		/// <summary>
		/// Construct a new small particle
		/// </summary>
		/// <param name="Position">Position of the particle</param>
		/// <param name="velocity">Velocity of the particle</param>
		/// <param name="lifetime">Lifetime of the particle</param>
		public SmallParticle(Vector2 pPosition, Vector2 pVelocity, float pLifetime, Color pColor)
		{
			// Scale and lifetime are written twice. The later assignments, from the caller's
			// lifetime, are the ones that hold.
			this.scale = 0.6f;
			this.lifetime = 0.5f + (float)Game1.random.NextDouble() * 0.5f;
			this.scale = 0.6f;
			this.position = pPosition;
			this.direction = pVelocity;
			this.lifetime = pLifetime;
			color = pColor;
			// Each channel is scaled by a random factor from 0.9 to 1.0, giving a variation of at
			// most 10%.
			this.color = new Color((this.color.ToVector3()) * ((float)Game1.random.NextDouble() * 0.1f + 0.9f)); // Give slight color randomness.
			this.isActive = true;
			// The particle registers itself, so callers never keep the instance.
			Game1.smallParticles.Add(this);
		}

		#endregion

		#region Methods

		/// <summary>
		/// Set this particle as not active
		/// </summary>
		public void setInactive()
		{
			// Add to delete list
			Game1.deleteList.Add(this);

			// setInactive only queues the particle for deletion. The caller removes it later.
			this.isActive = false;
		}

		/// <summary>
		/// Update the small particle
		/// </summary>
		/// <param name="delta">Delta time - used to update timers</param>
		public void update(float delta)
		{
			// If the lifetime has run out, or is off screen or not visible, delete
			if (this.lifetime < 0 || this.position.X < -15f ||
				this.position.X >= 1615f || Game1.isInsideLandscape(this.position))
			{
				// The particle still moves for the rest of this frame after being marked inactive.
				this.setInactive();
			}

			// Update position
			this.position += this.direction;
			// Gravity is added to the position and not to direction, so the fall speed stays
			// constant instead of accelerating.
			this.position.Y += GameVariables.Gravity; // So we have a smooth, non choppy arc like effect.

			// Update timer
			this.lifetime -= delta;

			// Update scale
			this.scale = this.lifetime / 0.5f * 0.6f;
		}

		#endregion

		#region Data

		/// <summary>
		/// The color of the particle
		/// </summary>
		public Color color;

		/// <summary>
		/// Is the particle currently active
		/// </summary>
		public Boolean isActive;

		/// <summary>
		/// The direction the particle is going
		/// </summary>
		public Vector2 direction;

		#endregion
	}
}
