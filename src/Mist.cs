/*
 * Moves a mist sprite sideways each update at a speed set by its ordering, and once it drifts past
 * the far edge, puts it back just beyond the edge it came in from at a random height.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace RoboCritters {
	class Mist : Sprite {
		float ordering;

		
		Facing direction = Facing.RIGHT;
		public Mist(Random pRandom, float pOrdering, Facing direction) {
			ordering = pOrdering;
			this.direction = direction;
			// The starting X spans the whole width, so mist is already spread across the screen at
			// the start, and Y falls between 30 and 861.
			position.X = Game1.random.Next(-100, 1876);
			position.Y = 30 + Game1.random.Next(832);

			initialise(false);
		}

		public void update(GameTime gameTime) {
			position += velocity;
			if (direction == Facing.LEFT) {
				if (position.X < -200) {
					initialise(true);
				}
			} else if (direction == Facing.RIGHT) {
				if (position.X > 1976) {
					initialise(true);
				}
			}
		}


		public void initialise(bool initPos) {
			if (initPos) {
				if (direction == Facing.LEFT) {
					position.X = Game1.random.Next(1776, 1926);
					position.Y = 30 + Game1.random.Next(832);
				} else {
					position.X = Game1.random.Next(-300, -200);
					position.Y = 30 + Game1.random.Next(832);
				}
			}
			scale = 1f;
			if (direction == Facing.LEFT) {
				// Speed grows with the square of ordering, so an ordering of 2 gives 6 pixels per
				// update.
				velocity.X = -(ordering * ordering) * 1.5f;
			} else {
				velocity.X = (ordering * ordering) * 1.5f;
			}
		}
	}
}
