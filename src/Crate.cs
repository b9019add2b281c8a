/*
 * Crate delivery and settling: a crate optionally waits behind a Portal, then falls on a jetpack
 * until its bottom touches the landscape, where it rests and tilts to match the ground. On a
 * network client, update blends position and velocity toward the host's values until the crate
 * settles. The Portal drives the crate's isInThisDimention and hasStartedMaterialising flags and
 * clears its portal field when finished. The static helpers pick a random projectile type, test or
 * search for free space for crates and portals, and decide which crate types each game mode
 * allows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace RoboCritters
{
    /// <summary>
    /// Crates drop onto the map, optionally arriving through a portal, descend on a jetpack and settle on the landscape.
    /// </summary>
    public class Crate : Sprite
    {
        private const float STD_DESCEND_RATE = 1.2f;
        private const int JETFLAME_WIDTH = 31;
        private const int JETFLAME_HEIGHT = 35;
        /// <summary>
        /// Portal completed weight after which the crate counts as materialising, is drawn fading
        /// in, and gets a visible buzz from an EMP.
        /// </summary>
        public const float CRATE_APPEAR_TIME_WEIGHT = 0.5f;

        private bool isActive;
        public bool IsActive
        {
            get { return isActive; }
        }
        /// <summary>
        /// Starts false when the crate arrives through a portal; Portal.update sets it true once
        /// its completed weight passes 0.7.
        /// </summary>
        public bool isInThisDimention;
        public bool hasStartedMaterialising;
        public int crateNetID;
        public CrateType crateType;

        /// <summary>
        /// Portal.update sets portal to null when its timer runs out, which ends portalling.
        /// </summary>
        public bool isPortalling
        {
            get { return portal != null; }
        }
        /// <summary>
        /// Set when the checkpoint near the crate's bottom is inside the landscape, and cleared
        /// again if the ground under it disappears.
        /// </summary>
        public bool settled = false;

        private AnimatedSprite jetPackFlame;
        /// <summary>
        /// Set to 1 here and only used below to scale the flame size.
        /// </summary>
        private float descentSpeedModifier;
        /// <summary>
        /// Once cleared by landing, nothing shown sets it back, so a crate whose ground is removed
        /// falls under gravity instead of hovering down.
        /// </summary>
        public bool jetpackOperational = true;
        public Portal portal = null;

        public Crate(Vector2 position, Texture2D pTexture, bool doPortal, int netCrateIndex, CrateType type) : base(1, 1, 1, pTexture)
        {
            // An index of -1 means the crate was created locally, so it takes the auto index;
            // otherwise it keeps the ID it was given.
            if (netCrateIndex == -1)
                crateNetID = NetworkMgr.CurCrateAutoIndex;
            else
                crateNetID = netCrateIndex;

            // Starts at full weight on the host values and decays toward
            // NetworkMgr.NETWORK_SMOOTHING in update.
            this.networkSmoothing = 1f;
            if (doPortal)
			{
                portal = new Portal(position, this);
                this.isInThisDimention = false;

                SoundMgr.slidingPlaySound(SoundEffectType.portal, position.X);
            }
            else
                this.isInThisDimention = true;
            
            this.position = position;
            this.height = pTexture.Height;
            this.width = pTexture.Width;
            this.crateType = type;
            jetPackFlame = new AnimatedSprite(position, 0,
                JETFLAME_WIDTH, JETFLAME_HEIGHT,
                25,
                142,
                true,
                Game1.flamePIC,
                new Vector2(Game1.flamePIC.Width / 25 / 2, 3), null);
            descentSpeedModifier = 1f;

            // The collision radius is 41% of the texture width, so a 32-pixel crate gets a radius
            // of about 13.1.
            this.boundingSphere = new BoundingSphere(new Vector3(position.X, position.Y, 0), pTexture.Width * 0.41f);

            this.isActive = true;
            hasStartedMaterialising = false;
        }

        public void update(GameTime gameTime)
        {
            if (this.portal != null) portal.update(gameTime);

            if (this.IsActive)
            {
                // Position is the crate's centre, since draw uses the texture centre as origin, so
                // half the height reaches the bottom edge.
                Vector2 bottomOfCrate = position + new Vector2(0, height / 2);
                // The landing test point sits 4 pixels above the bottom edge, so the crate counts
                // as landed once its bottom is 4 pixels into the ground.
                Vector2 checkPointOffset = bottomOfCrate + new Vector2(0, -4);
                float targetAngle = 0f;

                // Clients dead-reckon the host position with the host velocity, then blend toward
                // it; the weight moves 5% per update from 1 toward NETWORK_SMOOTHING, so the crate
                // follows the host closely at first.
                if (!settled && NetworkMgr.IsNetworkGame && NetworkMgr.NetMap.NodeType == NodeType.CLIENT)
                {
                    hostPos += hostVel;
                    networkSmoothing = networkSmoothing * 0.95f + NetworkMgr.NETWORK_SMOOTHING * 0.05f;
                    position = hostPos * networkSmoothing + position * (1f - networkSmoothing);
                    velocity = hostVel * networkSmoothing + velocity * (1f - networkSmoothing);
                }


                bool isCollidingWithTerrain = Game1.isInsideLandscape(checkPointOffset);
                // Landing moves the crate up out of the ground once and switches the jetpack off
                // for good.
                if (!settled && isCollidingWithTerrain)
                {
                    settled = true;
                    moveBackFromLand(checkPointOffset);
                    jetpackOperational = false; // Kinda sad.
                }
                else if (settled && !isCollidingWithTerrain)
                    settled = false;

                // Order matters: a portalling crate is held still even if settled, and a settled
                // crate gets no gravity or jetpack speed.
                if (isPortalling)
                    velocity = Vector2.Zero;
                else if (settled)
                {
                    velocity.Y = 0;
                    Vector2 landNormal = Game1.getLandNormal(bottomOfCrate);
                    // atan2(nx, -ny) gives 0 for a normal pointing straight up (0, -1), so flat
                    // ground leaves the crate upright.
                    targetAngle = (float)Math.Atan2(landNormal.X, -landNormal.Y);
                }
                else if (jetpackOperational)
                {
                    // X speed is cleared and Y moves one 21st of the way toward 1.2 each update;
                    // from rest the first step gives 1.2 / 21 ≈ 0.057.
                    velocity = new Vector2(0, velocity.Y * 20 + STD_DESCEND_RATE) / 21;
                }
                else
                {
                    velocity.Y += GameVariables.Gravity;
                }

                // With a modifier of 2, rotation covers half the remaining gap to the target on
                // each update.
                float rotModifier = 2f;

                // When the gap is π or more, the target is shifted by 2π so the crate turns the
                // short way round.
                if (Math.Abs(targetAngle - rotation) < Math.PI)
                    rotation = (rotation * (rotModifier - 1f) + targetAngle) / rotModifier;
                else if (targetAngle < rotation)
                    rotation = (rotation * (rotModifier - 1f) + targetAngle + (float)Math.PI * 2) / rotModifier;
                else
                    rotation = (rotation * (rotModifier - 1f) + targetAngle - (float)Math.PI * 2) / rotModifier;

                // Random extra width of up to 5 and height of up to 5.8 pixels makes the flame
                // flicker from frame to frame.
                jetPackFlame.width = (int)(JETFLAME_WIDTH * descentSpeedModifier + Game1.random.NextDouble() * 5);
                jetPackFlame.height = (int)(JETFLAME_HEIGHT * descentSpeedModifier + Game1.random.NextDouble() * 5.8f);


                jetPackFlame.setPos(position);

                jetPackFlame.update(gameTime);

                // The sphere is rebuilt from the new position so EMP and hit tests use the current
                // centre.
                boundingSphere.Center = new Vector3(position.X, position.Y, 0f);
            }

            base.update(gameTime);
        }

        public void setInactive()
        {
            // Only a network client records the removal: the ID is queued once, since the Contains
            // check skips duplicates, and a timer carrying the ID is added to
            // crateDirHitIdRemovers.
            if (NetworkMgr.IsNetworkGame && NetworkMgr.NetMap.NodeType == NodeType.CLIENT)
            {
                if (!NetworkMgr.recentlyDeletedCrates.Contains(crateNetID))
                    NetworkMgr.recentlyDeletedCrates.Enqueue(crateNetID);

                NetworkMgr.crateDirHitIdRemovers.Add(new Timer(NetworkMgr.CRATE_HIT_ERROR_RECREATE_TIME, true, crateNetID));
            }
            this.isActive = false;
        }

        public void moveBackFromLand(Vector2 checkPoint)
        {
            // Moves the crate up one pixel at a time until the test point is clear, then back down
            // one pixel. With the point 3 pixels deep, the loop runs 3 times and the net lift is
            // 2, which leaves the point one pixel inside the ground so the next update still reads
            // the crate as settled.
            while (Game1.isInsideLandscape(checkPoint))
            {
                checkPoint.Y -= 1;
                position.Y -= 1;
            }
            position.Y += 1;
        }



        public override void draw(SpriteBatch spriteBatch)
        {
            if (this.IsActive)
            {
                Texture2D textureInUse = null;
                // The texture comes from the crate type; the texture passed to the constructor
                // only sets size and the draw origin.
                switch (crateType)
                {
                    case CrateType.ENERGY:
                        textureInUse = Game1.crate_energy;
                            break;
                    case CrateType.HEALTH:
                        textureInUse = Game1.crate_health;
                            break;
                    case CrateType.WEAPON:
                        textureInUse = Game1.crate_weapon;
                            break;
                    case CrateType.MONEY:
                        textureInUse = Game1.crate_money;
                            break;
                }

                if (jetpackOperational && !settled)
                {
                    // While a portal is open, the flame shows only in the last 10% of its time,
                    // after the crate has started to fade in.
                    if (!isPortalling || portal.timer.getCompletedWeight() > 0.9f)
                        jetPackFlame.draw(spriteBatch);
                }

                if (isPortalling)
                {
                    if (portal.timer.getCompletedWeight() > Crate.CRATE_APPEAR_TIME_WEIGHT) // Fade-in from 0.5 to 1
                    {
                        // time1 is the first part of the portal time, up to the appear weight, and
                        // time2 is the rest; the alpha scales their difference with the timer's
                        // current time into a 0 to 255 value.
                        float time1 = (float)(Crate.CRATE_APPEAR_TIME_WEIGHT * portal.timer.totalTime);
                        float time2 = (float)portal.timer.totalTime - time1;
                        float effectiveCompletedWeight = (time1 - (float)portal.timer.currentTime) / time2;

                        // The origin is half the base texture's size, so the sprite is centred on
                        // position and rotates about its middle.
                        spriteBatch.Draw(textureInUse,
                            position,
                            null,
                            new Color(255, 255, 255, (int)(effectiveCompletedWeight * 255)),
                            rotation,
                            new Vector2(texture.Width, texture.Height) / 2f,
                            scale,
                            SpriteEffects.None,
                            0f);
                    }
                }
                else
                {
                    spriteBatch.Draw(textureInUse,
                        position,
                        null,
                        Color.White,
                        rotation,
                        new Vector2(texture.Width, texture.Height) / 2f,
                        scale,
                        SpriteEffects.None,
                        0f);
                }
            }
        }


        /// <summary>
        /// Weights sum to 38, so a bomb is picked 18/38 of the time, a large bomb 12/38, mine 6/38
        /// and MERV 2/38.
        /// </summary>
        public static ProjectileType chooseRandomProj()
        {
            // Keys are projectile types cast to int, and the key that weightedRandom returns is
            // cast back to a ProjectileType.
            List<KeyValuePair<int, int>> prefProjDistri = new List<KeyValuePair<int, int>>();

            prefProjDistri.Add(new KeyValuePair<int, int>((int)ProjectileType.bomb, 18)); // STD_HOMING
            prefProjDistri.Add(new KeyValuePair<int, int>((int)ProjectileType.mine, 6)); // STD_MINE
            prefProjDistri.Add(new KeyValuePair<int, int>((int)ProjectileType.merv, 2)); // STD_MERV
            prefProjDistri.Add(new KeyValuePair<int, int>((int)ProjectileType.largeBomb, 12)); // STD_CONTROLLABLE

            return (ProjectileType)Game1.theGame.weightedRandom(prefProjDistri, null);
        }

        public static bool isClear(Point point)
        {
            // Scans every pixel of a crate-sized box centred on the point and fails on the first
            // one inside the landscape; every type is measured with the energy crate's size.
            int width = Game1.crate_energy.Width; // These are an estimate.
            int height = Game1.crate_energy.Height; // These are an estimate.

            // With an even width of 32, i runs from x - 16 to x + 15; an odd width loses one
            // column, since 31 / 2 is 15.
            for (int i = point.X - width / 2; i < point.X + width / 2; i++)
            {
                for (int j = point.Y - height / 2; j < point.Y + height / 2; j++)
                {
                    if (Game1.isInsideLandscape(new Vector2(i, j)))
                        return false;
                }
            }
            return true;
        }

        public static List<Vector2> getViableTelepLocs()
        {
            // Tries 8 random columns with 3 random heights each, so it returns between 0 and 24
            // points, and repeats are possible.
            int divisions = 8;
            int checkDistance = 3;
            int checkRad = 40;
            int minHeightPos = 50;

            List<Vector2> result = new List<Vector2>();

            for (int i = 0; i < divisions; i += 1)
            {
                // Random.Next excludes its upper bound, so x lies in 50 to 973 and y in 50 to 739.
                int x = Game1.random.Next(50, 974);
                for (int j = 0; j < checkDistance; ++j)
                {
                    int y = Game1.random.Next(minHeightPos, 740); // Y component. Also leaves distance for portal graphics.

                    // Each candidate must have a clear vertical strip 40 pixels tall through it in
                    // the landscape collision map.
                    if (isFreeSpace(new Point(x, y), checkRad, Game1.theGame.landscape.collisionMap))
                    {
                        result.Add(new Vector2(x, y));
                    } 
                }
            }

            return result;
        }

        public static bool isCrateAllowed(CrateType type, Gamemode gamemode)
		{
            // Energy and health crates are allowed in every mode, weapon crates only in the listed
            // modes, and money crates only in Skirmish, Survival and Jet_Skirmish.
            switch (type)
            {
                case CrateType.ENERGY: return true;
                case CrateType.WEAPON:
                    switch (gamemode)
                    {
                        case Gamemode.Pure: return true;
                        case Gamemode.Basic_Survival: return true;
                        case Gamemode.Flying_Lottery: return true;
                        case Gamemode.Jet_Skirmish: return true;
                        case Gamemode.Lottery: return true;
                        case Gamemode.Mirror_Lottery: return true;
                        case Gamemode.Missile_Madness: return true;
                        case Gamemode.Skirmish: return true;
                        case Gamemode.Survival: return true;
					    default: return false;
                    }
                case CrateType.HEALTH: return true;
                case CrateType.MONEY:
                    switch (gamemode)
                    {
                        case Gamemode.Skirmish: return true;
                        case Gamemode.Survival: return true;
                        case Gamemode.Jet_Skirmish: return true;
                        default: return false;
                    }
            }

            // Reached only by a crate type that no case above handles, which is then allowed.
            return true;
        }

        public static bool isFreeSpace(Point pos, int checkDist, bool[] gData)
        {
            // Only the single column at pos.X is tested, from Y - checkDist / 2 up to but not
            // including Y + checkDist / 2; checkDist 40 at y = 100 tests rows 80 to 119, and a
            // checkDist of 0 or 1 tests nothing and returns true.
            for (int checkY = pos.Y - checkDist / 2; checkY < pos.Y + checkDist / 2; checkY++)
            {
                if (!Landscape.isTrans(pos.X, checkY, Game1.RENDER_AREA_X, gData))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
