namespace RoboCritters
{
	using System;
	using System.Linq;
	using Microsoft.Xna.Framework;
	using Microsoft.Xna.Framework.Graphics;
	using Microsoft.Xna.Framework.Input;
	using Microsoft.Xna.Framework.Audio;

	/// <summary>
	/// A plane that flies over the screen periodically
	/// </summary>
	public class Plane : Sprite
	{
		#region Contructor

		/// <summary>
		/// Construct a new plane
		/// </summary>
		/// <param name="pMaxDistanceFromTop">The max distance the plane can travel from the top of the screen</param>
		/// <param name="pRandom">Random number generator</param>
		public Plane(float pMaxDistanceFromTop, Random pRandom, Texture2D pTexture)
		{
			// Make the plane inactive for now
			this.isActive = false;

			// Init the bounding spheres
			this.crashingBoundSpheres = new BoundingSphere[CRASHING_BSPHERES_COUNT];

			// Every slot is filled up front because setCollisionBounds writes Center and Radius
			// into existing entries and never allocates them.
			for (int i = 0; i < CRASHING_BSPHERES_COUNT; i++)
			{
				this.crashingBoundSpheres[i] = new BoundingSphere();
			}

			// Record the max distance the plane can travel from the top of the screen,
			// we have taken some pixels off this because the landscapes can fluctuate
			// from frame to frame
			this.maxDistanceFromTop = pMaxDistanceFromTop - 50;

			// Set the chance timer, which controls how often the plane flies across
			this.chanceTimer = new Timer(GameVariables.SecondsPerChance, true);

			// Set the timer that controls the time between drops
			this.timeBetweenDropsTIMER = new Timer(GameVariables.TimeBetweenDrops, true);

			// This timer is created stopped; it only starts once a crossing has been granted,
			// which gives the warning its lead time before setActive runs.
			this.appearanceTimer = new Timer(4.1f, false);

			// Set the velocity to default as 0,0 until it is initialised
			this.velocity = new Vector2(0, 0);

			// Set the 'X' position to the far right of the screen
			// so the plane doesn't appear in gameplay immediately
			this.position.X = 1576;

			// Set the texture (do this here so the collision
			// bounds below are setup correctly)
			this.texture = pTexture;

			// Set the collision bounds
			this.setCollisionBounds();

			// Also init these, passed to the collision detector proj-plane check function.
			this.width = 65;
			// These fixed sizes, not the texture size, set the box that setInactive rebuilds
			// around the parked plane.
			this.height = 25;
		}

		#endregion

		#region Collision bound methods

		/// <summary>
		/// Set the collision bounds
		/// </summary>
		private void setCollisionBounds()
		{
			// The collision box is used by ProjectileSprites and
			// TankSprites to check for hits

			// Set the top left
			this.boundingBox.Min = new Vector3(
				this.position.X - this.texture.Width/2 + 10,
				this.position.Y - (this.texture.Height/5),
				0);

			// Set the bottom right
			this.boundingBox.Max = new Vector3(
				this.position.X + this.texture.Width/2 - 10,
				this.position.Y + (this.texture.Height/5),
				0);

			// The spheres are only refreshed while crashing. In the normal state they keep stale
			// centres, and neither isCollision overload reads them then.
			if (this.planeState == PlaneState.Crashing)
			{
				// The bounding spheres are used by ProjectileSprites and
				// TankSprites to check for hits

				// Rotate existing normalized vector 90 degrees
				Vector3 normal = new Vector3((float)Math.Sin((Math.PI * 2.5f) - this.rotation),
					(float)Math.Cos((Math.PI * 2.5f) - this.rotation),
					0);

				// Divide the width by the bounding sphere amount (taking the scale of the plane into account)
				float pad = (float)(this.width*1.2f) / this.CRASHING_BSPHERES_COUNT;

				// Sphere i sits (i - 2) pads along the plane's axis, so with five spheres the
				// offsets run -2..2 and the middle one sits on the plane's centre. With width 65
				// the pad is 65 * 1.2 / 5 = 15.6, so the chain spans about ±31 pixels plus the
				// radius.
				for (int i = 0; i < this.CRASHING_BSPHERES_COUNT; i++)
				{
					// Set the center to that of the plane
					this.crashingBoundSpheres[i].Center = new Vector3(this.position.X, this.position.Y, 0);

					// Move it back by the normal, then multiply that by the pad (with an offset (i - 2) to re-center it)
					this.crashingBoundSpheres[i].Center -= normal * pad * (i - 2);

					// The radius is the same for every sphere. With a pad of 15.6 and a radius of
					// 11, neighbouring spheres overlap and leave no gaps along the body.
					this.crashingBoundSpheres[i].Radius = this.CRASHING_BSPHERES_RADIUS;
				}
			}
		}

		/// <summary>
		/// Check if a position collides with this plane
		/// </summary>
		/// <param name="projectile">Position of projectile</param>
		/// <returns>Returns true if collision has occurred</returns>
		public bool isCollision(ProjectileSprite projectile)
		{
			// Save a reference to the projectiles collison sphere
			BoundingSphere chk = projectile.boundingSphere;

			// Mine specific reference
			MineProjectileSprite mineP = null;
			// Only mines are cast. The cast relies on every mine-typed projectile being a
			// MineProjectileSprite.
			if(projectile.projectileType == ProjectileType.mine)
			{
				mineP = (MineProjectileSprite)projectile;
			}

			// In the normal state a single axis-aligned box is enough because the plane only tilts
			// slightly. Once it is crashing and rotating, the sphere chain follows the tilted body
			// instead.
			if (this.planeState == PlaneState.Normal)
			{
				// Check against bounding box
				return chk.Intersects(this.boundingBox);
			}
			else // Crashing!
			{
				// Level mines close to their detonation time can't hit the crashing plane
				if (mineP != null && mineP.playerPos == -1 && mineP.mineDetonationTimer.totalTime - mineP.mineDetonationTimer.currentTime <= 0.4f)
					return false;

				// A hit on any one sphere counts, so the loop stops at the first one.
				bool hit = false;

				// Check against bounding spheres
				foreach (BoundingSphere planePart in this.crashingBoundSpheres)
				{
					if (chk.Intersects(planePart))
					{
						hit = true;
						break;
					}
				}

				return hit;
			}
		}

		/// <summary>
		/// Check if a tank hit the plane
		/// </summary>
		/// <param name="tank">TankSprite</param>
		/// <returns>Returns true if collision has occurred</returns>
		public bool isCollision(TankSprite tank)
		{
			// Save a reference to the tanks collison sphere
			BoundingSphere chk = tank.boundingSphere;

			// This uses the same state split as the projectile overload, but with no mine
			// exception.
			if (this.planeState == PlaneState.Normal)
			{
				// Check against bounding box
				return chk.Intersects(this.boundingBox);
			}
			else // Crashing!
			{
				bool hit = false;

				// Check against bounding spheres
				foreach (BoundingSphere planePart in this.crashingBoundSpheres)
				{
					if (chk.Intersects(planePart))
					{
						hit = true;
						break;
					}
				}

				return hit;
			}
		}

		/// <summary>
		/// Debug method to draw the planes bounding box
		/// </summary>
		/// <param name="spriteBatch">Game spritebatch</param>
		/// <param name="tankCheckSpotsPIC">Pixel for drawing the square</param>
		public void drawBounds(SpriteBatch spriteBatch, Texture2D tankCheckSpotsPIC)
		{
			// Draw outlines
			if (this.planeState == PlaneState.Normal)
			{
				// Draw outline bounding box
				Game1.drawBoundDebug(spriteBatch, this.boundingBox);
			}
			else // Draw the bounding spheres
			{
				foreach (BoundingSphere planePart in this.crashingBoundSpheres)
				{
					Game1.drawBoundDebug(spriteBatch, planePart);
				}
			}
		}

		/// <summary>
		/// Draw the plane.
		/// </summary>
		/// <param name="spriteBatch">Game spritebatch</param>
		public override void draw(SpriteBatch spriteBatch)
		{
			base.draw(spriteBatch);
		}

		#endregion

		#region Update methods

		/// <summary>
		/// Update the plane
		/// </summary>
		/// <param name="gameTime">Game time</param>
		public void update(GameTime gameTime, bool simulationRun)
		{
			// Simulation runs skip all timers and spawn decisions so that the live game state is
			// not changed. Only motion is advanced.
			if (simulationRun == false)
			{				
				// Update the time between drops timer
				this.timeBetweenDropsTIMER.update(gameTime);

				// Update the chance timer
				this.chanceTimer.update(gameTime);

				// Update the appearance timer
				this.appearanceTimer.update(gameTime);

				// Only the host, or a local game, decides when the plane appears. Clients learn of
				// it through the host's network commands.
				bool netGameAndIAmHostOrNoNetGame = !NetworkMgr.IsNetworkGame || (NetworkMgr.IsNetworkGame && NetworkMgr.NetMap.NodeType == NodeType.HOST);

                // Check for plane flying across
                if (!isActive)
                {
                    // Caverns never get a plane. The chance timer is only reset once it has
                    // actually fired, so on a client it keeps running while it waits.
                    if (netGameAndIAmHostOrNoNetGame && chanceTimer.timeUp() && !Landscape.isLevelCavern())
                    {
                        // Reset the timer
                        this.chanceTimer.reset();
                        // Networked games with more than 10 mines skip this chance entirely,
                        // presumably to limit network traffic.
                        if (!(NetworkMgr.IsNetworkGame && Game1.theGame.mines.Count > 10))
                        {
                            // Survival mode always proceeds. Otherwise Next(0, 101) gives 0..100,
                            // so 77 of the 101 values pass, about 76%.
                            if (Game1.isCurrentlySurvivalMode() || Game1.random.Next(0, 101) < 77)
                            {
                                // The warning is only shown if setActive would accept the same
                                // drop range: the highest landscape point minus 70 must exceed 25.
                                maxDistanceFromTop = Landscape.getHighestPointFromLandscapeData();
                                maxDistanceFromTop -= 70;

                                if (maxDistanceFromTop > 25)
                                {
                                    if (NetworkMgr.IsNetworkGame)
                                    {
                                        // The client is told to show the warning text at the same
                                        // moment the host starts its own countdown.
                                        NetworkMgr.host_gameScreen_command_planeText();
                                    }

                                    // Start the timer that will display the text for 5 seconds
                                    this.appearanceTimer.start();
                                    Game1.theGame.planeWarningSW.reset();
                                }
                            }
                        }
                    }

                    // If the timer is up, plane will appear
                    if (appearanceTimer.timeUp() && netGameAndIAmHostOrNoNetGame)
                    {
                        // Resetting and stopping together means timeUp stays false until the next
                        // start, so the plane activates once per warning.
                        appearanceTimer.reset();
                        appearanceTimer.stop();

                        // Set the plane active
                        this.setActive();

                        // This runs inside the host-only branch, so a network game here always
                        // means this node is the host.
                        if (NetworkMgr.IsNetworkGame && NetworkMgr.NetMap.NodeType == NodeType.HOST)
                        {
                            NetworkMgr.host_gameScreen_command_planeActivate();
                        }
                    }

                }
			}

			// Update while active
			if (this.isActive)
			{
				// Propeller animation
				this.propAnim = (this.propAnim + 0.2f) % 1;

				// The two halves of the propeller texture alternate. propAnim steps by 0.2 and
				// wraps at 1, giving three frames on the first half and two on the second.
				if (this.propAnim < 0.5f)
					this.PropRect = new Rectangle(0, 0, Game1.planePropPIC.Width, Game1.planePropPIC.Height/2);
				else
					this.PropRect = new Rectangle(0, Game1.planePropPIC.Height/2, Game1.planePropPIC.Width, Game1.planePropPIC.Height/2);
                
				// Check if out of screen
				if (simulationRun == false)
				{
					// Only the host removes an off-screen plane. Clients wait for the host's
					// state.
					if (!NetworkMgr.IsNetworkGame || (NetworkMgr.IsNetworkGame && NetworkMgr.NetMap.NodeType == NodeType.HOST))
					{
						// Check Left
						if (this.flyingDirection == Facing.LEFT && this.position.X < -300)
						{
							// Make the plane inactive again
							if (this.planeState == PlaneState.Crashing)
							{
								// Fix to stop crash sound bug for when the plane goes off the screen left or right, stop the plane's sounds
								SoundMgr.stopSpriteSounds(this, false);
								// The looping crash sounds are stopped first, and a single impact
								// sound then stands in for the crash that happened off-screen.
								SoundMgr.slidingPlaySound(SoundEffectType.mediumHit, position.X);
							}
							// The limit of -300 lies beyond the spawn margin on the far side (2200
							// / -600), so the whole crossing is completed before removal.
							this.setInactive();
						}
						// Check Right
						else if (this.flyingDirection == Facing.RIGHT && this.position.X > 1876)
						{
							// Make the plane inactive again
							if (this.planeState == PlaneState.Crashing)
							{
								// Fix to stop crash sound bug for when the plane goes off the screen left or right, stop the plane's sounds
								SoundMgr.stopSpriteSounds(this, false);
								// This mirrors the left edge: crash sounds are cut and one impact
								// sound is played.
								SoundMgr.slidingPlaySound(SoundEffectType.mediumHit, position.X);
							}
							// The right edge is 1876; the plane entering from the left starts at
							// -600, well outside it.
							this.setInactive();
						}
					}
				}

				// Remember where the plane used to be
				this.prevPosition = this.position;

				// Update the plane's position state
				this.position += this.velocity;

				// Update collision bounds
				this.setCollisionBounds();

				// The bounds were set before this Y adjustment, so they lag the drawn position by
				// the sine offset for one frame.
				if (this.planeState == PlaneState.Normal)
				{
					// Set the y movement (the sin is used to have the plan go up and down by a little bit)
					this.position.Y = (this.originalPosition.Y +
						(float)Math.Sin(this.position.X * Math.PI / 1600) * 50);

					// Rotate the plane so it flies towards its end direction
					Vector2 dir = this.position - this.prevPosition;
					
					// For a left-flying plane the sprite is turned by PI so it is not drawn upside
					// down. The opposite 0.05 offsets tilt the nose the same way on screen for
					// both directions.
					if (this.flyingDirection == Facing.LEFT)
					{
						this.rotation = (float)(Math.PI + Math.Atan2(dir.Y, dir.X) + (0.05));
					}
					else
					{
						this.rotation = (float)(Math.Atan2(dir.Y, dir.X) - (0.05));
					}
				}
				else if (this.planeState == PlaneState.Crashing) // crashing!
				{
					// Move the plane so it appears to be crashing to the ground
					this.velocity.Y += 0.05f;

					if (this.flyingDirection == Facing.LEFT)
					{
						// The crash angle follows velocity, which gains 0.05 downward each frame,
						// so the nose drops steadily as it falls.
						this.rotation = (float)(Math.PI + Math.Atan2(this.velocity.Y, this.velocity.X));
					}
					else
					{
						this.rotation = (float)(Math.Atan2(this.velocity.Y, this.velocity.X));
					}

					// Make the plane produce smoke
					for (int i = 0; i < 2; i++)
					{
						// This picks one of the two perpendiculars to the velocity at random, so
						// smoke spreads on both sides of the path.
						Vector2 randomDirection;

						// Next(2) returns 0 or 1, an even split between the two sides.
						if (Game1.random.Next(2) == 0)
						{
							randomDirection = new Vector2(-this.velocity.Y, this.velocity.X);
						}
						else
						{
							randomDirection = new Vector2(this.velocity.Y, -this.velocity.X);
						}

						// Normalize its direction - if not null vector
						if (!randomDirection.Equals(Vector2.Zero))
						{
							// A zero velocity would make Normalize divide by zero, hence the
							// Equals guard above.
							randomDirection.Normalize();
						}

						if (simulationRun == false)
						{
							// The offset is up to 12 pixels (3 * 4) along the chosen
							// perpendicular.
							new SmokeParticle(new Vector2(this.position.X, this.position.Y) + randomDirection * 
							(float)(Game1.random.NextDouble() * 3 * 4), Vector2.Zero, 0, 5, Color.Gray, Size.large);
						}
					}

					// Create explosions
					if (Game1.random.Next(8) == 0)
					{
						// Next(8) == 0 gives an explosion on about one frame in eight while
						// crashing.
						Game1.theGame.ExplosionEffect(this.position, CraterSize.medium);
					}
				}
			}

			if (simulationRun == false)
			{
				// Update the draw position
				this.updateDrawPos();
			}
		}

		/// <summary>
		/// Set last player to hit the plane, switch when hit, allows us to reset kill count if one player hits it first with a mine
		/// this will stop other player owners of the mines setting off the explosion which they shouldn't get kills from
		/// </summary>
		/// <param name="index">Index to set to</param>
		public void setLastPlayerToHitPlane(int index)
		{
			// -1 means no player, for example a level-owned mine. The tank array is indexed only
			// when a real player is given.
			this.lastPlayerToHit = index;

			// I have killed the plane, so reset hitsGainedFromKilledPlanesMines to 0. All players get no hits for mines which kill planes
			if (index != -1)
				Game1.tanks[index].hitsGainedFromKilledPlanesMines = 0;
		}

		/// <summary>
		/// Get the last player to hit the plane
		/// </summary>
		/// <returns>Returns the index of player</returns>
		public int getLastPlayerToHitPlane()
		{
			// This returns -1 after setInactive or before any player has hit the plane.
			return this.lastPlayerToHit;
		}

		/// <summary>
		/// Set the plane as active - only works if the drop area is further down than 25
		/// </summary>
		public void setActive()
		{
			// Without a landscape collision map, a fixed drop depth of 200 is used.
			if (Landscape.theLandscape.collisionMap != null)
			{
                maxDistanceFromTop = Landscape.getHighestPointFromLandscapeData();

				maxDistanceFromTop -= 70;
			}
			else
			{
				maxDistanceFromTop = 200;
			}

			// If this test fails the plane stays inactive. The appearance timer has already been
			// stopped, so no retry happens until the next chance.
			if (maxDistanceFromTop > 25)
			{
				// Limit the drop range
				maxDistanceFromTop = MathHelper.Clamp(maxDistanceFromTop, 25, 350);

				// The clamp to 25..350 keeps the Y range passed to Random.Next below valid and no
				// lower than 350.
				this.isActive = true;

				//  Play the looping plane engine sound
                if (!Game1.replayRequestEnd)
				SoundMgr.slidingPlaySoundFromSprite(SoundEffectType.plane, position.X, this, true);

				// Pick a direction for the plane to fly across the screen
				int dir = 0;

				// Next(-1, 2) yields -1, 0 or 1, and 0 is rejected. This relies on Facing.LEFT and
				// Facing.RIGHT being -1 and 1.
				while (dir == 0)
				{
					dir = Game1.random.Next(-1, 2); // so left or right
				}

				this.flyingDirection = (Facing)dir;

				// Start the timer for between drops
				this.timeBetweenDropsTIMER.start();

				// Set the planes position
                if (flyingDirection == Facing.LEFT)
                {
                    // The plane starts well off-screen on its entry side. At 4 pixels per frame,
                    // the 600-pixel margin delays its arrival by about 150 frames.
                    this.position.X = 2200;
                }
                else
                {
                    this.position.X = -600;
                }
				// Random.Next excludes its upper bound, so Y falls in 25..maxDistanceFromTop-1.
				// That range is non-empty because maxDistanceFromTop is greater than 25 here.
				this.position.Y = Game1.random.Next(25, (int)maxDistanceFromTop);

				// Y is still drawn at random above, so the random sequence is consumed the same
				// way with or without a map.
				if (Landscape.theLandscape.collisionMap == null)
				{
					this.position.Y = 200;
				}

				// To make the plane wait for a period before dropping, this has to be taken into account
				this.lastStartPos = (int)this.position.Y;

                // Set the plane's movement speeds
				if (this.flyingDirection == Facing.LEFT)
                {
                    // Speed is constant in X. Y is derived from the sine path in update, not from
                    // velocity.
                    this.velocity = new Vector2(-PlaneXSpeed, 0);
                }
                else
                {
                    this.velocity = new Vector2(PlaneXSpeed, 0);
                }
				// The rotation is reset because a crash may have left the sprite tilted.
				this.rotation = 0f;

				// This is the centre line for the sine bob in update: Y = original + sin(X * PI /
				// 1600) * 50, a swing of ±50 pixels.
				this.originalPosition = new Vector2(position.X, position.Y);
			}
		}

		/// <summary>
		/// Set the plane as inactive
		/// </summary>
		public void setInactive()
		{
			// The state is restored to Normal, so the next appearance uses box collision and
			// normal flight.
			this.planeState = PlaneState.Normal;

			// Reset health - need this for when plane respawns - health is modified highest when planes have been hit by super rockets!
			this.health = 4f;

			// Clearing the last hitter means a previous plane's credit cannot carry over to the
			// next one.
			this.lastPlayerToHit = -1;

			// Stop the planes engine
			SoundMgr.stopSpriteSounds(this, false); 

			// Clearing this flag stops movement and animation updates in update.
			this.isActive = false;

			// Stop the timer between drop countdown
			this.timeBetweenDropsTIMER.stop();

			// Reset the time between drops timer
			this.timeBetweenDropsTIMER.reset();

			// Reset the collision box
			this.boundingBox.Min = new Vector3(this.position.X - this.width/2, this.position.Y - this.height/2, 0);
			// The rebuilt box sits around the parked position, which is off-screen.
			this.boundingBox.Max = new Vector3(this.position.X + this.width/2, this.position.Y + this.height/2, 0);
		}

		#endregion

		#region Data

		/// <summary>
		/// The health of the plane
		/// </summary>
		public float health = 4f;

		/// <summary>
		/// Last player index to damage the plane - used so we can lose kill count if another player destroys a plane we have hit first
		/// </summary>
		private int lastPlayerToHit = -1;

		/// <summary>
		/// The direction the plane is flying
		/// </summary>
		public Facing flyingDirection;

		/// <summary>
		/// The state of the plane
		/// </summary>
		public PlaneState planeState;

		/// <summary>
		/// The planes speed while flying
		/// </summary>
		public const float PlaneXSpeed = 4;

		/// <summary>
		/// The maximum distance the plane can fly
		/// from the top of the screen
		/// </summary>
		public float maxDistanceFromTop;

		/// <summary>
		/// The last Y start position of the plane
		/// </summary>
		public int lastStartPos;

		/// <summary>
		/// Timer for the plane between chances to appear
		/// </summary>
		public Timer chanceTimer;

		/// <summary>
		/// Timer for the plane appearance and message messsage
		/// </summary>
		public Timer appearanceTimer;

		/// <summary>
		/// Timer for planes between the time it takes to drop something
		/// </summary>
		public Timer timeBetweenDropsTIMER;

		/// <summary>
		/// The orignal position of the plane - used to stop it wiggling off course
		/// because of the sine wave effect used on the movement
		/// </summary>
		public Vector2 originalPosition;

		/// <summary>
		/// Collision box for the plane (only valid in normal state)
		/// </summary>
		private BoundingBox boundingBox;

		/// <summary>
		/// The number of bounding spheres that are used when the plane is crashing
		/// </summary>
		private int CRASHING_BSPHERES_COUNT = 5;

		/// <summary>
		/// The collision spheres used when the plane is crashing
		/// </summary>
		private BoundingSphere[] crashingBoundSpheres;

		/// <summary>
		/// The radius of the crashing bounding spheres
		/// </summary>
		private int CRASHING_BSPHERES_RADIUS = 11;

		/// <summary>
		/// Is this plane currently active
		/// </summary>
		public bool isActive;

		/// <summary>
		/// The propeller rect
		/// </summary>
		public Rectangle PropRect;

		/// <summary>
		/// The current frame of animation for the propellers
		/// </summary>
		public float propAnim;

		#endregion

	}
}
