namespace RoboCritters
{
	using System;
	using System.Linq;
	using System.Collections.Generic;
	using Microsoft.Xna.Framework;
	using Microsoft.Xna.Framework.Audio;
	using Microsoft.Xna.Framework.Graphics;
	using Microsoft.Xna.Framework.Input;
	using Microsoft.Xna.Framework.Net;

	/// <summary>
	/// Represents a Projectile in the game (Bombs, missiles etc.)
	/// </summary>
	public class ProjectileSprite : Sprite, ICollidable
	{
		#region Constructor

		/// <summary>
		/// A null creator lets the main constructor fill in the local primary client in network
		/// games.
		/// </summary>
		public ProjectileSprite(ProjectileType pProjectileType, Vector2 pPosition, Vector2 pVelocity,
			Facing pFacing, int pPlayerPos, int networkProjIndex)
            : this(pProjectileType, pPosition, pVelocity, pFacing, pPlayerPos, networkProjIndex, null)
		{ }

        /// <summary>
        /// This turns false in setInactive, at the same time the sprite is queued for deletion.
        /// </summary>
        public bool active = true;


        /// <summary>
        /// The position before the latest move. getPosGroundCollision interpolates between it and
        /// the current position.
        /// </summary>
        public Vector2 oldPos = Vector2.Zero; //For hotpotato

        /// <summary>
        /// -1 means no cluster merv network id has been assigned.
        /// </summary>
        public int clusterMervNetId = -1;

        /// <summary>
        /// Constructs a new projectile
        /// </summary>
        /// <param name="pProjectileType">Type of Projectile (ProjectileType enum)</param>
        /// <param name="pPosition">Position of the projectile when first created</param>
        /// <param name="pVelocity">Velocity of the projectile</param>
        /// <param name="pFacing">Direction the projectile is pointing</param>
        /// <param name="pPlayerPos">Position in the tank lists/arrays of the player</param>
        /// <param name="networkProjIndex">The index this projectile should take if it is a network projectile (-1 if its a client projectile or not network game)</param>
		public ProjectileSprite(ProjectileType pProjectileType, Vector2 pPosition, Vector2 pVelocity,
			Facing pFacing, int pPlayerPos, int networkProjIndex, NetGamer pnetCreator)
		{
			// In network games a missing creator defaults to this machine's primary client.
			if( (pnetCreator == null) && NetworkMgr.IsNetworkGame )
			{
				this.netCreator = NetworkMgr.NetMap.PrimaryClient;
			}
			else
			{
				this.netCreator = pnetCreator;
			}

			// There is one flag per tank, so the array length must match Game1.tanks at creation
			// time.
			this.collisionApplicability = new bool[Game1.tanks.Length];

			if (NetworkMgr.IsNetworkGame)
			{
				// -1 means this machine is creating the projectile and takes the next auto id. Any
				// other value is an id received from the host.
				if (networkProjIndex == -1) // NORMAL SITUATION
				{
					// Set me as the owner - my machine is creating this projectile
					this.projNetID = NetworkMgr.CurProjAutoIndex;
					// The creator's node type is recorded, so a projectile made on a client is
					// owned by that client.
					this.nodeOwner = NetworkMgr.NetMap.NodeType;
				}
				else
				{
					// Set as owner HOST, not me
					this.projNetID = networkProjIndex;
					// Projectiles with an id supplied from the network are always treated as
					// host-owned.
					this.nodeOwner = NodeType.HOST;
				}
			}

			// So we dont recreate instantly
			this.recentlyBouncedTimer = new Timer(NETWORK_BOUNCE_DELAY_TIME, false);

			// Missiles use half this interval, 0.005 seconds.
			this.smokeCreationTimer = 0.01f;

			// Less smoke for missiles as there is a high velocity so there will already be a massive trail
			if (pProjectileType == ProjectileType.missile)
				this.smokeCreationTimer = 0.005f;

			// This interval is so small that it is always used up after the first frame.
			this.smallParticleCreationTimer = 0.0000000005f;

			//The current projectile type
			this.projectileType = pProjectileType;

			// Types not listed here leave the texture null, and the texture size read just below
			// would then fail.
			switch (projectileType)
			{
				case ProjectileType.bomb:
					{
						this.scale = .85f;
						this.craterSize = CraterSize.small;
						this.texture = Game1.bombPIC;
						break;
					}
				case ProjectileType.largeBomb:
					{
						this.scale = 1.1f;
						this.craterSize = CraterSize.smallish;
						this.texture = Game1.bombPIC;
						break;
					}
				case ProjectileType.merv:
					{
						this.scale = .8f;
						this.craterSize = CraterSize.medium;
						this.texture = Game1.mervPIC;
						break;
					}
				case ProjectileType.mine:
					{
						this.scale = .8f;
						this.craterSize = CraterSize.medium;
						this.texture = Game1.minePIC;
						break;
					}
				case ProjectileType.missile:
					{
						this.scale = .8f;
						this.craterSize = CraterSize.medium;
						this.texture = Game1.missilePIC;
						break;
					}
				case ProjectileType.nuke:
					{
						this.scale = .8f;
						this.craterSize = CraterSize.large;
						this.texture = Game1.nukePIC;
						break;
					}
			}

			// The size is taken from the unscaled texture, while drawing uses scale.
			this.height = this.texture.Height;
			this.width = this.texture.Width;

			this.playerPos = pPlayerPos;

			this.position = pPosition;
			this.prevPosition = pPosition;

			this.facing = pFacing;
			this.velocity = pVelocity;

			// The host snapshot starts from the spawn state.
			this.hostPos = this.position;
			this.hostVel = this.velocity;

			this.prevVelocity = this.velocity;

			this.drawPosition = pPosition;

			// Create bounding box for collision detection
			if (projectileType == ProjectileType.nuke)
			{
				// The radius is the mean of width and height, halved and then scaled. For a 20x30
				// texture: (30 + 20) / 2 / 2 * 0.95 = 11.875.
				this.boundingSphere = new BoundingSphere(new Vector3(this.position.X, this.position.Y,0 ), 
					(this.height + this.width) / 2 / 2 * 0.95f);
			}
			else if (projectileType == ProjectileType.missile)
			{
				// This uses the same 0.95 factor as the nuke.
				this.boundingSphere = new BoundingSphere(new Vector3(this.position.X, this.position.Y, 0),
					(this.height + this.width) / 2 / 2 * 0.95f);
			}
			else if (projectileType == ProjectileType.largeBomb)
			{
				// Large bombs use a radius factor of 0.98.
				this.boundingSphere = new BoundingSphere(new Vector3(this.position.X, this.position.Y, 0),
                    (this.height + this.width) / 2 / 2 * 0.98f);
			}
			else
			{
				// All other types use a tighter factor of 0.75. For a 20x30 texture this gives a
				// radius of 9.375.
				this.boundingSphere = new BoundingSphere(new Vector3(this.position.X, this.position.Y, 0), 
					(this.height + this.width) / 2 / 2 * 0.75f);
			}

			//determines whether this projectile needs networkSmoothing or not
			if (this.nodeOwner == NodeType.CLIENT && projectileType != ProjectileType.missile)
			{
				// Client-owned non-missile projectiles start with full smoothing. updateDrawPos
				// then eases this value toward the configured rate.
				this.networkSmoothing = 1.0f;
			}
			else
			{
				this.networkSmoothing = 0.0f;
			}

			// Set direction (in radians) using Atan2
			this.directionInRadians = (float)Math.Atan2(this.velocity.Y, this.velocity.X);
			// The sprite's orientation starts along the launch velocity.
			this.rotation = (float)Math.Atan2(this.velocity.Y, this.velocity.X);

			// The owner list is resolved after projectileType is set, since it depends on the
			// type.
			this.ownerList = getOwnerList(this);
		}

		#endregion

		#region Update, Death and Draw methods

        /// <summary>
        /// This overload runs a full, non-simulation update.
        /// </summary>
        public void update(GameTime gametime)
        {
            update(gametime, false);
        }
        
        /// <summary>
		/// Update for the ProjectileSprite
		/// </summary>
		/// <param name="gametime">The gametime object - used for timing</param>
		public void update(GameTime gametime, bool simulationRun) // FOR simulation runs only - update the pos and draw pos only! Don't animate!
		{
            // The position is captured before this frame's move so that ground-hit interpolation
            // has the segment it needs.
            oldPos = position; //Hotpotato still

			// update timer
			if (this.recentlyBouncedTimer.timeUp())
				this.recentlyBouncedTimer.stop();
			else
				this.recentlyBouncedTimer.update(gametime);

			// Move the projectile
			// Mines and missles dont have gravity affecting them
			if (this.projectileType != ProjectileType.mine && this.projectileType != ProjectileType.missile)
			{
				// Gravity is added before the speed cap, so a falling projectile cannot exceed the
				// cap either.
				this.velocity.Y += GameVariables.Gravity;
			}

			// Pad to cap the projectiles speed
			if (this.velocity.LengthSquared() > 600f)
			{
				// A squared length above 600 already rules out zero, so this guard never skips.
				if (this.velocity != Vector2.Zero)
					this.velocity = Vector2.Normalize(this.velocity);

				// Speed is capped at sqrt(600), about 24.5 pixels per frame, and direction is
				// kept.
				this.velocity *= (float)Math.Sqrt(600);
			}

			// Update the position
			this.position += this.velocity;

			// Update the draw position
			if (simulationRun == false)
			{
				// Simulation runs keep the draw position where it is.
				this.updateDrawPos();
			}

			if (NetworkMgr.IsNetworkGame)
			{
				// Save prevPos for network smoothing
				this.prevPosition = this.position;               
			}
			else
			{
				// Save prevPos for drawing effect
				this.prevPosition = this.position;
			}


			// The sphere follows the new position. Collision checks run after update.
			this.boundingSphere.Center = new Vector3(this.position.X, this.position.Y, 0);

			if(simulationRun == false)
			{
				// Update the timers
				this.smokeCreationTimer -= (float)gametime.ElapsedGameTime.TotalSeconds;
				// These timers only count down in real updates, so simulations spawn no particles.
				this.smallParticleCreationTimer -= (float)gametime.ElapsedGameTime.TotalSeconds;
			}




			// Rotate bombs, or spin nukes
			if (this.projectileType == ProjectileType.bomb || this.projectileType == ProjectileType.largeBomb)
			{
				if (this.velocity.X < 0)
				{
					// Bombs spin in their direction of travel, faster as they move faster: a
					// quarter radian per pixel of speed per frame.
					this.rotation -= this.velocity.Length() / 4;
				}
				else
				{
					this.rotation += this.velocity.Length() / 4;
				}
			}
            else if (this.projectileType == ProjectileType.nuke || (this.projectileType == ProjectileType.merv && !this.mervDeactivated))
            {
                // Nukes and active mervs point along their path. Subtracting PI suits a texture
                // drawn facing left.
                this.rotation = (float)Math.Atan2(this.velocity.Y, this.velocity.X);
                this.rotation -= (float)Math.PI;
            }
            else if (this.projectileType == ProjectileType.merv && this.mervDeactivated)
            {
                // slow down and tumble
                this.velocity *= 0.99f;

                if (this.velocity.X >= 0)
                {
                    // A deactivated merv tumbles in proportion to its vertical speed, turning with
                    // its horizontal heading.
                    this.rotation += Math.Abs(this.velocity.Y * (float)Math.PI * 0.01f);
                }
                else if (this.velocity.X < 0)
                {
                    this.rotation -= Math.Abs(this.velocity.Y * (float)Math.PI * 0.01f);
                }
            }
            
		}

		/// <summary>
		/// Simple method to check all collisions for this projectile
		/// Makes the update method neater
		/// </summary>
		public void checkCollisions()
		{
			// Check if this projectile is colliding with other projectiles
			Game1.collisionChecker.checkProjProj(this);

			// Check for landscape collision
			Game1.collisionChecker.checkProjLScape(this);

			// Check if this projectile is colliding with a plane
			Game1.collisionChecker.checkProjPlane(this);

			// Check if this projectile is colliding with a crate
			Game1.collisionChecker.checkProjAgainstCrates(this);
		}

		/// <summary>
		/// Draw the projectile
		/// </summary>
		/// <param name="spriteBatch">spriteBatch so we can draw</param>
		public override void draw(SpriteBatch spriteBatch)
		{
			// The texture is drawn around its centre, which matches the sphere centred on
			// position.
			spriteBatch.Draw(this.texture, this.drawPosition, null, Color.White, this.rotation,
				new Vector2(this.texture.Width / 2, this.texture.Height / 2), this.scale,
				SpriteEffects.None, 0);
		}

		/// <summary>
		/// Update the rendering position of this projectile
		/// </summary>
		protected void updateDrawPos()
		{
			// Remote projectiles are drawn ahead by velocity and then pulled toward the
			// authoritative position, which hides network jumps.
			if (NetworkMgr.IsNetworkGame && !NetworkMgr.isProjLocal(this))
			{
				// Draw position always extrapolate draw
				this.drawPosition += this.velocity;

				// Adjust smoothing rate
				float smoothingRate = 
					(this.projectileType == ProjectileType.mine ? NetworkMgr.NETWORK_DRAW_SMOOTHING_MINES : NetworkMgr.NETWORK_SMOOTHING);

				// The smoothing factor itself eases toward the type's rate, so a newly arrived
				// projectile starts soft and settles.
				this.networkSmoothing = Game1.smoothToward(this.networkSmoothing, smoothingRate, 0.95f);
				this.drawPosition = Game1.smoothToward(this.drawPosition, this.position, this.networkSmoothing);
			}
			else
			{
				// Local projectiles are drawn exactly where they are.
				this.drawPosition = this.position;
			}
		}

		/// <summary>
        /// Get the position of where a projectile actually hit the ground so the collision effect can be drawn at the right place
        /// Algebraic method used
        /// </summary>
        /// <returns></returns>
        public Vector2 getPosGroundCollision()
        {
            // 890 is treated as the ground line. The X where the path crosses it is interpolated
            // linearly.
            float placeToStopY = 890f;
            // With oldPos.Y = 880 and position.Y = 900, the ratio is 0.5. If both Y values are
            // equal this divides by zero.
            float ratio = (placeToStopY - this.oldPos.Y) / (this.position.Y - this.oldPos.Y);

            float placex = this.oldPos.X + ratio * (this.position.X - this.oldPos.X);
            return new Vector2(placex, placeToStopY);
        }

		/// <summary>
		/// Set this projectile as inactive
		/// </summary>
		public virtual void setInactive(bool directHit)
		{
			// The default allows the client-side recreate delay.
			this.setInactive(directHit, false);
		}

		public virtual void setInactive(bool directHit, bool netClientDisableRecreate)
		{
			// Level-owned mervs (-1) have no tank to clear.
			if (projectileType == ProjectileType.merv && playerPos != -1)
			{
				Game1.tanks[this.playerPos].activeMerv = null;
			}


			// Add to delete list
			Game1.deleteList.Add(this);

			// Set not active
			this.active = false;

			// The id is queued for both local and remote projectiles, since either kind can be
			// deactivated here.
			if (NetworkMgr.IsNetworkGame)
			{
				// remove from collision so it doesn't get created as new.
				// do this outside of next case as these can be set on network game by local tanks, so ID could be mine! Or his! in networkgame!
				NetworkMgr.recentlyDeletedProjIds.Enqueue(projNetID);

				// If network game, create a delay so the recently inactive network projectile doesnt create again for a while to remove flicker.
				if (NetworkMgr.NetMap.NodeType == NodeType.CLIENT && netClientDisableRecreate == false && !NetworkMgr.isProjLocal(this))
				{
					// Only clients add the delay, and only for projectiles created remotely. This
					// keeps a late update from bringing the projectile back.
					NetworkMgr.projDirHitIdRemovers.Add(new Timer(NetworkMgr.PROJ_HIT_ERROR_RECREATE_TIME, true, this.projNetID));
				}
			}

			// Also need to set the nearProj variable in the tank to null
			for (int i = 0; i < Game1.tanks.Length; ++i)
			{				
				// Reference comparison is used, so only this exact instance is cleared from each
				// tank.
				if (Object.ReferenceEquals(Game1.tanks[i].nearProj, this))
				{
					// Remove it
					Game1.tanks[i].nearProj = null;
				}
			}
		}

		#endregion
		#region Static methods

		// Provides a list of all projectiles that the system knows about.
		// Defaults to all projectiles, otherwise if bool parameter is set true will only return CLIENT owned projectiles
		public static List<Sprite> getAllProjectiles(bool clientOwnedOnly, bool createdLocallyOnly,
            List<int> typesToIgnore, bool doUdpPacketOptimise)
		{
			// The type order here sets the order of the combined list.
			List<Sprite> result = new List<Sprite>();

			// The literal ignore codes must match the ProjectileType numbering, for example 0 for
			// bomb and 2 for mine.
			if (!typesToIgnore.Contains(0)) result.AddRange(ProjUdpGetList(Game1.theGame.bombs, ProjectileType.bomb, doUdpPacketOptimise));
			if (!typesToIgnore.Contains(1)) result.AddRange(ProjUdpGetList(Game1.theGame.largeBombs, ProjectileType.largeBomb, doUdpPacketOptimise));
            // Missiles, nukes and mervs are never thinned for the UDP packet and are always sent
            // whole.
            if (!typesToIgnore.Contains(3)) result.AddRange(ProjUdpGetList(Game1.theGame.missiles, ProjectileType.missile, false));
            if (!typesToIgnore.Contains(5)) result.AddRange(ProjUdpGetList(Game1.theGame.nukes, ProjectileType.nuke, false));
            if (!typesToIgnore.Contains(4)) result.AddRange(ProjUdpGetList(Game1.theGame.mervs, ProjectileType.merv, false));
			if (!typesToIgnore.Contains(2)) result.AddRange(ProjUdpGetList(Game1.theGame.mines, ProjectileType.mine, doUdpPacketOptimise));

			// This keeps only client-owned projectiles by removing the host-owned ones.
			if (clientOwnedOnly)
			{
				List<Sprite> removeList = new List<Sprite>();

				// The cast assumes every list holds only ProjectileSprite instances.
				foreach (ProjectileSprite proj in result)
				{
					if (proj.nodeOwner == NodeType.HOST)
						removeList.Add(proj);
				}

				foreach (ProjectileSprite proj in removeList)
					result.Remove(proj);
			}

			// If we want proj not created locally, remove
			if (createdLocallyOnly)
			{
				List<Sprite> removeList = new List<Sprite>();

				foreach (ProjectileSprite proj in result)
				{
					if (!NetworkMgr.ProjCreatedLocally(proj))
						removeList.Add(proj);
				}

				foreach (ProjectileSprite proj in removeList)
					result.Remove(proj);
			}

			return result;
		}

		/// <summary>
		/// There is one rotating start index per projectile type, shared by every call.
		/// </summary>
		public static int[] udpProjCounters = new int[Enum.GetValues(typeof(ProjectileType)).Length];

		public static List<Sprite> ProjUdpGetList(List<Sprite> fullList, ProjectileType projType, bool doUdpPacketOptimise)
		{
            // This is the cap on how many projectiles of each type a thinned packet carries.
            int maximumProjs = NetworkMgr.MAX_PROJ_PER_TYPE_HOST_UDP;

			List<Sprite> finalList = new List<Sprite>();

			if (doUdpPacketOptimise && fullList.Count > 0)
			{
				// Each call resumes where the last one stopped, so a large list is sent in turns
				// across packets.
				int counterStart = udpProjCounters[(int)projType];
                int? failsafeIndex = null;

				// Get up-to max packets.
				for (int mod = counterStart, loops = 0; (loops < maximumProjs); mod++)
				{
					// Avoid infinite loop!
					int index = mod % fullList.Count;
					// The loop stops on wrapping back to the first index, so a list shorter than
					// the cap yields each item once.
					if (failsafeIndex != null && index == failsafeIndex)
						break;

					// Set fail-safe to first loops index.
					if (failsafeIndex == null)
                        failsafeIndex = index;

					finalList.Add(fullList[index]);

					// The stored counter can exceed the list size; the modulo wraps it on the next
					// call.
					udpProjCounters[(int)projType] = index + 1;

					loops++;
				}
			}
			else 
				finalList = fullList;

			return finalList;
		}

		public static bool isProjHostOwned(int id)
		{
			// If the id is unknown or -1 this lookup returns null and the property access throws.
			if (getProjByNetId(id).nodeOwner == NodeType.HOST)
				return true;
			else
				return false;
		}

		/// <summary>
		/// This is a linear search over every projectile list. Ids are not indexed.
		/// </summary>
		public static ProjectileSprite getProjByNetId(int id)
		{
			
			if (id == -1)
				return null;

			// The search uses no filters and no UDP thinning, so every live projectile is
			// considered.
			foreach (ProjectileSprite proj in getAllProjectiles(false, false, new List<int>(), false))
			{
				if (proj.projNetID == id)
				{
					return proj;
				}
			}

			return null;
		}

		/// <summary>
		/// The returned list is the game's live collection for the type, not a copy.
		/// </summary>
		public static List<Sprite> getOwnerList(ProjectileSprite proj)
		{
			switch (proj.projectileType)
			{
				case (ProjectileType.bomb):
					{
						return Game1.theGame.bombs;
					}

				case (ProjectileType.largeBomb):
					{
						return Game1.theGame.largeBombs;
					}

				case (ProjectileType.merv):
					{
						return Game1.theGame.mervs;
					}

				case (ProjectileType.mine):
					{
						return Game1.theGame.mines;
					}

				case (ProjectileType.missile):
					{
						return Game1.theGame.missiles;
					}

				case (ProjectileType.nuke):
					{
						return Game1.theGame.nukes;
					}
			}

			// Types with no list case return null.
			return null;
		}
		#endregion
		#region Data

		/// <summary>
		/// Delay before a recently bounced network projectile may be recreated
		/// </summary>
		private const float NETWORK_BOUNCE_DELAY_TIME = 0.32f;

		public List<Sprite> ownerList;

		/// <summary>
		/// The player pos
		/// This lets us know what player created the bomb
		/// -1 means it is was created by the "Level"
		/// </summary>
		public int playerPos;

		/// <summary>
		/// The projectile type
		/// </summary>
		public ProjectileType projectileType;

		/// <summary>
		/// Timer for smoke effect
		/// </summary>
		public float smokeCreationTimer;

		/// <summary>
		/// Timer for small particle effect
		/// </summary>
		public float smallParticleCreationTimer;

		/// <summary>
		/// The size of the crater left behind by the projectile
		/// </summary>
		public CraterSize craterSize;

		/// <summary>
		/// The direction the projectile is travelling (in radians)
		/// </summary>
		private float directionInRadians;

		/// <summary>
		/// The direction the projectile is pointing
		/// </summary>
		private Facing facing;

		/// <summary>
		/// Array of tanks - decides if this projectile can hit this tank (which tanks the owning player exlcludes)
		/// </summary>
		public bool[] collisionApplicability; 

		/// <summary>
		/// The position used for drawing
		/// </summary>
        public Vector2 drawPosition;
        /// <summary>
        /// Set when the projectile came from a merv; left null otherwise.
        /// </summary>
        public ProjectileSprite fromMerv;
        /// <summary>
        /// When set, a merv stops aiming along its path and slows while tumbling in update.
        /// </summary>
        public bool mervDeactivated;

		/// <summary>
		/// The unique network id (projectiles will get fired faster than they can be destroyed - so it's a hellish number)
		/// </summary>
		public int projNetID;

		/// <summary>
		/// Flag whether we have recently bounced off the landscape. It's throwing off our calcs.
		/// </summary>
		public Timer recentlyBouncedTimer;

		/// <summary>
		/// The node_type we were when we were created. A projectile is created from one side, is sent to it's destination, 
		/// and will be destroyed at a reletive time to that place. This lets us know who created it, and how long it should live.
		/// </summary>
		public NodeType nodeOwner;
		/// <summary>
		/// In network games this is never null when the creator is null, since the constructor
		/// falls back to the primary client.
		/// </summary>
		public NetGamer netCreator;

		#endregion
	}
}
