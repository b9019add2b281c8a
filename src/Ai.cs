/*
 * Drives one computer-controlled tank per Ai instance, using static influence maps that all
 * instances share. Init or Reset builds the maps: explosive, screen edge, landscape, chase, then
 * one sprite-avoidance map per tank. Each instance needs resetVars and initialiseWeightings after
 * the static tanks array is set, because both size their arrays from it. UpdateMovement sums the
 * weighted maps around the tank, picks a nearby low-score cell, and writes move and jetpack
 * commands to the tank. It then picks a target: a close mine first, otherwise the highest-threat
 * tank. UpdateAim sweeps launch speeds, simulates each shot path step by step under gravity, and
 * writes aim, power and fire commands.
 */
using Microsoft.Xna.Framework;
using System;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;

namespace RoboCritters
{
    public class Ai
    {
        #region constants
        /// <summary>
        /// Count of shared maps. Reset fills indexes 0 to 3 with these, so the per-tank avoidance
        /// maps start at index 4, and weightings uses the same layout.
        /// </summary>
        public const int NO_OF_MAPS = 4;
        /// <summary>
        /// Each influence map cell covers 16 by 24 pixels. Pixel positions are divided by these to
        /// get a cell index, and Reset divides the screen size by them to get map dimensions.
        /// </summary>
        public const int MAP_CHUNK_SIZE_X = 16;
        public const int MAP_CHUNK_SIZE_Y = 24;
        /// <summary>
        /// UpdateMovement multiplies these by 2, so (cell + 0.5) * 8 * 2 is the cell centre in
        /// pixels. For example, column 5 gives 88.
        /// </summary>
        public const int HALF_MAP_CHUNK_SIZE_X = 8;
        public const int HALF_MAP_CHUNK_SIZE_Y = 12;
        /// <summary>
        /// UpdateThreatLevels adds to each threat, then multiplies by this. With a constant input c
        /// per call, a threat settles at c * 0.98 / 0.02, which is 49c.
        /// </summary>
        public const float THREAT_DECAY_RATE = 0.98f;
        /// <summary>
        /// aimCounter counts down once per UpdateAim call. A shot is computed when it reads
        /// PREAIM_DELAY (turret only) and again at 0 (turret and fire).
        /// </summary>
        public const int INITIAL_AIM_DELAY = 120;
        /// <summary>
        /// After a failed aim the counter restarts here, so a pre-aim happens 10 calls later and a
        /// firing attempt 25 calls later.
        /// </summary>
        public const int REAIM_DELAY = 25;
        /// <summary>
        /// Also used in UpdateMovement as a 1 in 15 chance per call of re-choosing the target tank.
        /// </summary>
        public const int PREAIM_DELAY = 15;
        /// <summary>
        /// Added to the target's threat when no shot to it is found, so another tank becomes
        /// likelier to be chosen.
        /// </summary>
        public const float THREAT_NO_AIM = -30f;
        public const float THREAT_DIST = 2f;
        public const float THREAT_HEALTH = 1f;
        public const int WEAPON_CHANGE_DELAY = 6; //Only change weapons once every 6 frames
        #endregion

        #region statics
        /// <summary>
        /// One weight per shared map, in index order: explosive 0.5, screen edge 1, landscape 999,
        /// chase 4.
        /// </summary>
        public static readonly float[] DEFAULT_WEIGHTINGS = {0.5f,1,999,4};
        /// <summary>
        /// Squared diagonal of a 1600 by 900 area: 2,560,000 + 810,000 = 3,370,000. It scales the
        /// distance term of the threat score.
        /// </summary>
        private readonly float MAX_SCREEN_DIST_SQRD = new Vector2(1600f,900f).LengthSquared();
        public static InfluenceMap[] maps;
        /// <summary>
        /// Index into maps of the map drawn in full by Draw.
        /// </summary>
        private static int drawnMap = landscapeMap; //What map should be drawn when drawing the AI debug overlay
        private static int screenX,screenY;
        public static Texture2D mapTexture;
        public const int ExplosiveMap = 0;
        public const int ScreenEdgeMap = 1;
        public const int landscapeMap = 2;
        public const int chaseMap = 3;
        public static InfluenceMap_Landscape landscapeInfluence;
        /// <summary>
        /// UpdateMovement adds the chosen cell here on each call. Draw renders the points and then
        /// clears them.
        /// </summary>
        public static List<Vector2> drawPoints = new List<Vector2>();
        /// <summary>
        /// Reset places this list inside the explosive map's deathly lists. UpdateAI refills this
        /// same instance under a lock, so that map sees the tanks that are currently hurling.
        /// </summary>
        public static List<Sprite> hurlingArray = new List<Sprite>();
        public static List<Sprite> mineArray = new List<Sprite>();
        /// <summary>
        /// Largest maxValue of any map seen by Draw. It only ever grows.
        /// </summary>
        private static float maxValue = float.MinValue;
        #endregion

        #region fields
        public TankSprite tank;
        public static TankSprite[] tanks;
        /// <summary>
        /// Indexed like tanks. It is allocated by resetVars and initialiseWeightings, and is null
        /// until one of them runs.
        /// </summary>
        public float[] tankThreat;
        public Sprite target;
        /// <summary>
        /// Each shot component is scaled by a random factor in (1 - accuracy/2, 1 + accuracy/2].
        /// For example, 0.2 gives a factor between 0.9 and 1.1.
        /// </summary>
        public float accuracy; //0 = perfect accuracy
        public Landscape landscape;
        /// <summary>
        /// The first 4 entries weight the shared maps. Each later entry weights one tank's
        /// avoidance map: 0 for this tank's own map, 1 for the others.
        /// </summary>
        public float[] weightings;
        /// <summary>
        /// Static but assigned by every constructor, so the last one constructed sets the texture
        /// Draw uses for drawPoints.
        /// </summary>
        public static Texture2D texture;
        /// <summary>
        /// Reused as the wanted aim on every call that does not compute a new shot.
        /// </summary>
        private Vector2 lastAim = Vector2.Zero;
        private int aimCounter = INITIAL_AIM_DELAY; //how long it takes to aim after changing targets
        /// <summary>
        /// Weapon index chosen by chooseWantedWeapon. UpdateMovement steps currentWeapon toward it
        /// one command at a time.
        /// </summary>
        private int wantedWeapon = 0;
        private int weaponChangeCounter = WEAPON_CHANGE_DELAY;
        #endregion

        /// <summary>
        /// Allocates neither tankThreat nor weightings. resetVars and initialiseWeightings must
        /// follow, after the static tanks array is set.
        /// </summary>
        public Ai(TankSprite ptank, Landscape landscape, Texture2D ptexture)
        {
            tank = ptank;
            this.landscape = landscape;
            texture = ptexture;

        }

        /// <summary>
        /// Needs a non-empty tanks array. The starting target tanks[0] may be this tank itself, and
        /// UpdateMovement then drops it.
        /// </summary>
        public void resetVars()
        {
            tankThreat = new float[tanks.Length];
            target = tanks[0];
            lastAim = Vector2.Zero;
            aimCounter = INITIAL_AIM_DELAY;
            wantedWeapon = 0;
            weaponChangeCounter = WEAPON_CHANGE_DELAY;
        }

        /// <summary>
        /// Sets the influence map weightings to defaults and sets tankThreat to 0.
        /// </summary>
        public void initialiseWeightings()
        {
            // The length, 4 + tanks.Length, matches the map count built by Reset. UpdateMovement
            // indexes weightings by map index, so the two must stay in step.
            weightings = new float[4 + tanks.Length];
            for (int i = 0; i < 4; i++)
            {
                weightings[i] = DEFAULT_WEIGHTINGS[i];
            }
            for (int i = 0; i < tanks.Length; i++)
            {
                // A weight of 0 means the tank ignores its own avoidance map.
                weightings[4 + i] = tanks[i] == tank ? 0 : 1;
            }
            tankThreat = new float[tanks.Length];
        }

        #region Updates
        /// <summary>
        /// The bulk of the AI. Chooses where to move to.
        /// </summary>
        public void UpdateMovement()
        {
            // A dead tank issues no new commands, so the values written earlier stay on the tank.
            if (!tank.Dead)
            {
                Vector2 newMovement = Vector2.Zero;
                // The position is cast to int before dividing. For example, X 200 gives column 12
                // and Y 300 gives row 12. Division truncates toward zero, so -5 also gives 0.
                int xChunkPos = (int)tank.position.X / MAP_CHUNK_SIZE_X;
                int yChunkPos = (int)tank.position.Y / MAP_CHUNK_SIZE_Y;

                //Combines multiple influence maps into one final map using our 'system of weightings'
                #region loop through adjacent positions
                float[,] positionValues = new float[7,7]; //The 'score' for each position near the tank
                // Scores a 7 by 7 window of cells centred on the tank. Offsets -3 to 3 are stored
                // at array indexes 0 to 6.
                for (int rx = -3; rx <= 3; rx++)
                {
                    for (int ry = -3; ry <= 3; ry++)
                    {
                        // Bounds come from maps[0]. Reset builds every map with the same
                        // dimensions.
                        if (xChunkPos + rx >= 0 && xChunkPos + rx < maps[0].mapValues.GetLength(0) && yChunkPos + ry >= 0 && yChunkPos + ry < maps[0].mapValues.GetLength(1))
                        {
                            for (int i = 0; i < maps.Length; i++)
                            {
                                // A cell's score is the sum over all maps of weight times map
                                // value, so a lower score is a better place.
                                positionValues[rx + 3, ry + 3] += weightings[i] * maps[i].mapValues[xChunkPos + rx, yChunkPos + ry];
                            }
                        }
                        else
                        {
                            // An off-map cell scores the largest possible float, so any in-bounds
                            // cell with a lower score beats it.
                            positionValues[rx + 3, ry + 3] = float.MaxValue; //outside the map, make these places a no-go
                        }
                    }
                }
                #endregion

                #region find the danger free area nearby
                // If no cell passes, the offsets stay 0 and the tank aims to stay in its own cell.
                int bestX = 0;
                int bestY = 0;
                float bestValue = float.MaxValue;

                //Jetpacks make paths up much more accessible for influence mapping, so if the tank has a jetpack and fuel, search for there instead
            if (tank.jetPackFuel > 0 || tank.weaponsInStock[6] > 0 || tank.weaponsInStock[6] == -1)
                {
                    // The full window is searched only when the tank can fly: it has jetpack fuel,
                    // or weapon slot 6 in stock holds a positive count or -1.
                    for (int rx = -3; rx <= 3; rx++)
                    {
                        // Rows run from +3 down to -3, so lower cells on screen (screen Y grows
                        // downward) are met first.
                        for (int ry = 3; ry >= -3; ry--)
                        {
                            // Centre of the candidate cell in pixels. For example, xChunkPos 12
                            // with rx 1 gives (12 + 1 + 0.5) * 16 = 216.
                            Vector2 p = new Vector2((xChunkPos + rx + 0.5f) * HALF_MAP_CHUNK_SIZE_X * 2, (yChunkPos + ry + 0.5f) * HALF_MAP_CHUNK_SIZE_Y * 2);
                            if (positionValues[rx + 3, ry + 3] < bestValue)
                            {
                                // Straight-line reach test in 5-pixel steps from the turret. A
                                // null result means the walk came within 10 pixels (closeness 100
                                // is squared) or left the screen, and either counts as clear.
                                if (findCollisionPointOnPathNoGravity(tank.turretOrigin, Vector2.Normalize(p - tank.turretOrigin) * 5, p, 100) == null)
                                {
                                    bestY = ry;
                                    bestX = rx;
                                    bestValue = positionValues[rx + 3, ry + 3];
                                    // Skips the tie check for the cell just taken, since its score
                                    // now equals bestValue.
                                    continue;
                                }
                            }
                            // On a tied score, a larger ry (lower on screen) wins, then the rx
                            // closer to 0.
                            if (positionValues[rx + 3, ry + 3] == bestValue) 
                            {
                                if (findCollisionPointOnPathNoGravity(tank.turretOrigin, Vector2.Normalize(p - tank.turretOrigin) * 5, p, 100) == null)
                                {
                                    if (ry > bestY)
                                    {
                                        bestY = ry;
                                        bestX = rx;
                                    }
                                    else if (ry == bestY && Math.Abs(rx) < Math.Abs(bestX))
                                    {
                                        bestY = ry;
                                        bestX = rx;
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Without flight, only the tank's own row is scored. A strictly lower score is
                    // needed to replace the best, so among equal scores the leftmost reachable
                    // cell wins.
                    for (int rx = -3; rx <= 3; rx++)
                    {
                        int ry = 0;
                        Vector2 p = new Vector2((xChunkPos + rx + 0.5f) * HALF_MAP_CHUNK_SIZE_X * 2, (yChunkPos + ry + 0.5f) * HALF_MAP_CHUNK_SIZE_Y * 2);
                        if (positionValues[rx + 3, ry + 3] < bestValue)
                        {
                            if (findCollisionPointOnPathNoGravity(tank.turretOrigin, Vector2.Normalize(p - tank.turretOrigin) * 5, p, 100) == null)
                            {
                                bestX = rx;
                                bestValue = positionValues[rx + 3, ry + 3];
                            }
                        }
                    }
                }
                #endregion

                // Debug marker at the top-left corner of the chosen cell.
                drawPoints.Add(new Vector2((bestX + xChunkPos) * MAP_CHUNK_SIZE_X, (bestY + yChunkPos) * MAP_CHUNK_SIZE_Y));

                #region gets the tank to move in the right direction
                // When the best cell is the current column, thrust is applied against the current
                // horizontal velocity to brake; on the ground, where walking sets the speed outright,
                // the stick is let go instead. Otherwise the tank pushes toward the target until
                // it is moving that way faster than 10, then coasts.
                if (bestX == 0)
                {
                    newMovement = new Vector2(tank.tankstate == TankState.normal ? 0 : -Math.Sign(tank.velocity.X), 0);
                }
                else if (Math.Sign(bestX) != Math.Sign(tank.velocity.X) || Math.Abs(tank.velocity.X) < 10)
                {
                    // Example: bestX 2 with velocity.X -3 has differing signs, so the tank pushes
                    // +1 to the right.
                    newMovement = new Vector2(Math.Sign(bestX), 0);
                }
                else
                {
                    newMovement = Vector2.Zero;
                }
                tank.commandMoveDirection = newMovement;
                #endregion

                #region Applies upwards or downwards jetpack lift to get the tank to move in the right direction
                float jetpackLift = 0;
                // The final lift is jetpackLift + 0.53, so the value here decides a total of 0,
                // 0.53 or 1.06.
                if (bestY == 0)
                {
                    // Staying in the same row gives a total lift of 0 in any of these cases: the
                    // cell below is off-map or has a positive landscape value, the tank is on the
                    // ground, or its vertical speed is under 0.5. Otherwise the total is 0.53 +
                    // 0.53 * sign(velocity.Y).
                    if (xChunkPos < 0 || xChunkPos >= maps[landscapeMap].mapValues.GetLength(0) || yChunkPos + 1 < 0 || yChunkPos + 1 >= maps[landscapeMap].mapValues.GetLength(1) || 
                        maps[landscapeMap].mapValues[xChunkPos, yChunkPos + 1] > 0 || tank.tankstate == TankState.normal || Math.Abs(tank.velocity.Y) < 0.5f)
                    {
                        jetpackLift = -0.53f;
                    }
                    else
                    {
                        jetpackLift = 0.53f * Math.Sign(tank.velocity.Y);
                    }
                }
                else if (Math.Sign(tank.velocity.Y) != Math.Sign(bestY) || Math.Abs(tank.velocity.Y) < 2)
                {
                    // Unless the tank is already moving toward the target row at speed 2 or more,
                    // lift is pushed against bestY. For example, bestY -1 (higher) gives 1.06
                    // total and bestY +2 gives 0. When the tank is already moving that way, the
                    // total stays at 0.53.
                    jetpackLift = 0.53f * -Math.Sign(bestY);
                }
                tank.commandJetpackLift = jetpackLift + 0.53f;
                #endregion

                //updates how threatening each tank is to this tank
                UpdateThreatLevels();

                #region update the target, trying to find mines first, then choosing the most threatening tank
                // Only tank targets are checked here. A mine target is kept whatever its state.
                if (target is TankSprite)
                {
                    if (((TankSprite)target).Dead || (TankSprite)target == tank)
                    {
                        target = null;
                    }
                }
                // A mine within sqrt(20000), about 141 pixels, overrides the target. The closest
                // such mine wins.
                float bestMineDistSqrd = 20000f;
                foreach (Sprite m in mineArray)
                {
                    float dist = (m.position - tank.position).LengthSquared();
                    if (dist < bestMineDistSqrd)
                    {
                        bestMineDistSqrd = dist;
                        target = m;
                    }
                }
                // The tank choice can replace a mine target too. The strict comparison means the
                // first tank with the highest threat wins.
                if (target == null || Game1.random.Next(PREAIM_DELAY) == 0)
                {
                    float bestThreat = float.MinValue;
                    for (int i = 0; i < tanks.Length; i++)
                    {
                        if (tanks[i] != tank && !tanks[i].Dead && tankThreat[i] > bestThreat)
                        {
                            target = tanks[i];
                            bestThreat = tankThreat[i];
                        }
                    }
                }
                #endregion

                #region update the weapon change commands
                // At most one weapon step command every 6 calls. Each step sets one direction flag
                // and clears the other.
                if (weaponChangeCounter > 0) weaponChangeCounter--;
                if (wantedWeapon != tank.currentWeapon && weaponChangeCounter == 0)
                {
                    if (wantedWeapon < tank.currentWeapon)
                    {
                        tank.commandWeaponChageBackward = true;
                        tank.commandWeaponChangeForward = false;
                    }
                    else
                    {
                        tank.commandWeaponChangeForward = true;
                        tank.commandWeaponChageBackward = false;
                    }
                    weaponChangeCounter = WEAPON_CHANGE_DELAY;
                }
                #endregion
            }
        }

        /// <summary>
        /// Ballistic walk. The caller's Y is taken as upward, so it is negated for screen
        /// coordinates. Each step adds gravity and then moves. It returns null on reaching within
        /// sqrt(closeness) of endPos or on leaving the left, right or bottom edge. Otherwise it
        /// returns the first point at or below the top edge that lies inside the landscape.
        /// </summary>
        public Vector2? findCollisionPointOnPath(Vector2 startPos, Vector2 vel, Vector2 endPos, float closeness)
        {
            vel.Y = -vel.Y;
            do
            {
                vel.Y += GameVariables.Gravity;
                startPos += vel;
                if ((startPos - endPos).LengthSquared() < closeness)
                {
                    return null;
                }
                if (startPos.X < 0 || startPos.X >= 1600f || startPos.Y >= 900f) return null;
            }
            while (startPos.Y < 0 || !Game1.isInsideLandscape(startPos));
            return startPos;
        }

        /// <summary>
        /// Tests the path between two points to see if the pathway is obscured
        /// </summary>
        /// <param name="startPos">start position</param>
        /// <param name="vel">velocity of the projectile</param>
        /// <param name="endPos">end position</param>
        /// <param name="closeness">how close the projectile has to be to assume that it's a hit (distance squared)</param>
        /// <returns>the first okay collision point, or null if the path is free</returns>
        public Vector2? findCollisionPointOnPathNoGravity(Vector2 startPos, Vector2 vel, Vector2 endPos, float closeness)
        {
            // Same walk as above but in a straight line. UpdateMovement uses it for its reach
            // test.
            do
            {
                startPos += vel;
                if ((startPos - endPos).LengthSquared() < closeness)
                {
                    return null;
                }
                if (startPos.X < 0 || startPos.X >= 1600f || startPos.Y >= 900f) return null;
            }
            while (startPos.Y < 0 || !Game1.isInsideLandscape(startPos));
            return startPos;
        }

        /// <summary>
        /// Flies the ballistic path through terrain instead of stopping at it. Every step inside
        /// the landscape adds one collision, so a thick wall counts more than a thin one. valid is
        /// true only when the path reaches endPos, and points above the screen top are never
        /// tested.
        /// </summary>
        public void countCollisionsOnPath(Vector2 startPos, Vector2 vel, Vector2 endPos, float closeness, out int steps, out int collisions, out bool valid)
        {
            vel.Y = -vel.Y;
            steps = 0;
            collisions = 0;
            while (true)
            {
                vel.Y += GameVariables.Gravity;
                startPos += vel;           
                steps++;
                if ((startPos - endPos).LengthSquared() < closeness)
                {
                    valid = true;
                    return;
                }
                if (startPos.X < 0 || startPos.X >= 1600f || startPos.Y >= 900f)
                {
                    valid = false;
                    return;
                }
                if (startPos.Y >= 0)
                {
                    if (Game1.isInsideLandscape(startPos)) collisions++;
                }
            }
        }

        /// <summary>
        /// An iterative method of finding the inverse square root of a number
        /// Found on http://stackoverflow.com/questions/5706044/which-is-faster-math-function-or-custom-function
        /// Taken from Quake
        /// </summary>
        private unsafe float InvSqrt(float x)
        {
            float xhalf = 0.5f * x;
            int i = *(int*)&x; // get bits for floating value
            i = 0x5f3759df - (i >> 1); // gives initial guess y0
            x = *(float*)&i; // convert bits back to float
            x *= (1.5f - xhalf * x * x); // Newton step, repeating increases accuracy
            return x;
        }

        /// <summary>
        /// Approximate square root built on one Newton step of InvSqrt. UpdateAim uses it on the
        /// discriminant.
        /// </summary>
        private float Sqrt(float x)
        {
            return 1f / InvSqrt(x);
        }

        /// <summary>
        /// Each call adds a distance term, THREAT_DIST * (1 - d²/max), and a damage term,
        /// THREAT_HEALTH * lost health fraction, then decays the total. For example, a tank 800
        /// pixels away at half health adds 2 * 0.81 + 0.5 = 2.12.
        /// </summary>
        public void UpdateThreatLevels()
        {
            for (int i = 0; i < tankThreat.Length; i++)
            {
                if (tanks[i] != tank)
                {
                    tankThreat[i] += THREAT_DIST * (MAX_SCREEN_DIST_SQRD - Vector2.DistanceSquared(tanks[i].position, tank.position)) / MAX_SCREEN_DIST_SQRD;
                    tankThreat[i] += THREAT_HEALTH * (GameVariables.tankHealth - tanks[i].health) / GameVariables.tankHealth;
                    tankThreat[i] *= THREAT_DECAY_RATE;
                }
            }
        }
        public void UpdateAim()
        {
            // While fireWaitTimer is above delay - 0.5, each call has a 1 in 30 chance of picking
            // a new wanted weapon.
            float delay = GameConstants.WaitTimes[(int)tank.selectedWeapon] * GameVariables.FireWaitWeight;
            if (tank.fireWaitTimer > delay - 0.5f)
            {
                if (Game1.random.Next(30) == 0)
                {
                    chooseWantedWeapon();
                }
            }

            // A dead or hurling tank does not aim. It keeps holding lastAim.
            if (!tank.Dead && tank.tankstate != TankState.hurling)
            {
                if (aimCounter > 0) aimCounter--;
                bool aimAtTarget = false;
                if (target != null)
                {
                    // Shots are computed only on the pre-aim pass (counter 15) and the firing pass
                    // (counter 0).
                    if (aimCounter == 0 || aimCounter == PREAIM_DELAY)
                    {

                        float power;
                        bool valid = false;
                        float shootPower = 0;
                        // Despite its name, vel holds the displacement from the turret to the
                        // target.
                        Vector2 vel = target.position - tank.turretOrigin;
                        bool finished = false;
                        Vector2 wantedShot = Vector2.Zero;
                        int steps = int.MaxValue;
                        int collisions = int.MaxValue;
                        Vector2 bestShot = Vector2.Zero;
                        float bestPower = 0;
                        Vector2 tv = target is TankSprite ? ((TankSprite)target).actualVelocity : target.velocity;
                        // Sweeps vertical launch speed from 3 * ShotPower down to -3 * ShotPower
                        // in steps of 0.15 * ShotPower, which gives 41 candidates.
                        for (power = GameVariables.ShotPower * 3; !finished && power >= -GameVariables.ShotPower * 3; power -= (GameVariables.ShotPower * 3) * 2 / 40)
                        {
                            wantedShot = new Vector2(0, power - tank.actualVelocity.Y);
                            // This is the discriminant of the projectile's vertical motion. When
                            // it is negative, no flight time reaches the target height, so the
                            // candidate is skipped.
                            float determinant = wantedShot.Y * wantedShot.Y + 2 * GameVariables.Gravity * vel.Y;
                            if (determinant >= 0)
                            {
                                // The fraction g * dx / (-vy + √disc) is the horizontal
                                // displacement divided by the flight time. It is combined with the
                                // target's X velocity.
                                wantedShot.X = tv.X - GameVariables.Gravity * vel.X / (-wantedShot.Y + Sqrt(determinant));//This is counting on gravity being positive in the wrong direction, thus the - sign

                                // If the result points away from the target, both components are
                                // mirrored.
                                if (Math.Sign(target.position.X - tank.turretOrigin.X) != Math.Sign(wantedShot.X))
                                {
                                    wantedShot.X *= -1;
                                    wantedShot.Y *= -1;
                                }
                                // The tank's own velocity (screen Y is down) is removed because the
                                // projectile inherits it.
                                wantedShot = wantedShot - new Vector2(tank.actualVelocity.X, -tank.actualVelocity.Y);
                                shootPower = wantedShot.Length();
                                // Only speeds in the range (ShotPower, 3 * ShotPower] are kept,
                                // matching the power range 1 to 3 used below.
                                if (shootPower > 1 * GameVariables.ShotPower && shootPower <= GameVariables.ShotPower * 3 && wantedShot != Vector2.Zero)
                                {
                                    int pathSteps, pathCollisions;

                                    bool pathValid;
                                    // The tank's velocity is added back for the simulation. A hit
                                    // is a pass within 10 pixels of the target.
                                    countCollisionsOnPath(tank.turretOrigin, wantedShot + new Vector2(tank.actualVelocity.X, -tank.actualVelocity.Y), target.position, 100f, out pathSteps, out pathCollisions, out pathValid);
                                    if (pathValid)
                                    {
                                        // Prefers the fewest steps inside terrain, then the
                                        // shortest flight.
                                        if (pathCollisions < collisions || (pathCollisions == collisions && pathSteps < steps))
                                        {
                                            collisions = pathCollisions;
                                            steps = pathSteps;
                                            bestShot = wantedShot;
                                            bestPower = shootPower;
                                            valid = true;
                                        }
                                    }
                                }
                            }
                        }
                        wantedShot = bestShot;
                        shootPower = bestPower;
                        if (valid)
                        {
                            // Converts speed to the power scale. For example, 2 * ShotPower gives
                            // 2.
                            shootPower /= GameVariables.ShotPower;
                            wantedShot.X *= 1 + accuracy / 2 - (float)(Game1.random.NextDouble() * accuracy);
                            wantedShot.Y *= 1 + accuracy / 2 - (float)(Game1.random.NextDouble() * accuracy);
                            
                            shootPower *= 1 + accuracy / 2 - (float)(Game1.random.NextDouble() * accuracy);
                            
                            if (!wantedShot.Equals(Vector2.Zero)) wantedShot.Normalize();
                            

                            // Jitter can push the power above 3. Only the upper bound is clamped.
                            if (shootPower > 3)
                            {
                                shootPower = 3;
                            }

                            if (!wantedShot.Equals(Vector2.Zero)) wantedShot.Normalize();
                            // The aim length encodes power as (power - 1) / 2. Power 1 gives 0, 2
                            // gives 0.5, and 3 gives 1.
                            wantedShot *= (shootPower - 1) / 2;

                            tank.commandWantedAim = wantedShot;
                            lastAim = wantedShot;
                            // Firing happens only on the counter-0 pass. Resetting to 15 means the
                            // next firing attempt comes 15 calls later.
                            if (aimCounter != PREAIM_DELAY)
                            {
                                aimCounter = PREAIM_DELAY;
                                if (tank.fireWaitTimer < 0)
                                {
                                    // Converts the aim vector into the turret angle. The power, 1
                                    // to 3, goes into shotPower.X.
                                    tank.turretAngle = (float)(Math.PI - Math.Atan2(wantedShot.Y, wantedShot.X));
                                    tank.shotPower.X = shootPower;
                                    tank.commandShoot = true;
                                }
                            }
                            aimAtTarget = true;
                        }
                        
                        // With no valid shot, the tank keeps its last aim and retries: a pre-aim
                        // comes 10 calls later, and the full attempt 25 calls later.
                        if (!aimAtTarget)
                        {
                            tank.commandWantedAim = lastAim;
                            aimCounter = REAIM_DELAY;
                            for (int i = 0; i < tanks.Length; i++)
                            {
                                if (tanks[i] == target)
                                {
                                    // Only tank targets appear in tanks, so a mine target gets no
                                    // threat penalty.
                                    tankThreat[i] += THREAT_NO_AIM;
                                }
                            }
                        }
                    }
                    else
                    {
                        tank.commandWantedAim = lastAim;
                    }
                }
                else
                {
                    tank.commandWantedAim = lastAim;
                }
            }
            else
            {
                tank.commandWantedAim = lastAim;
            }
        }
        #endregion

        #region static methods
        /// <summary>
        /// Must run before any instance updates, since it sets the screen size that Reset uses for
        /// map dimensions.
        /// </summary>
        public static void Init(int pscreenX, int pscreenY, Texture2D pmapTexture, List<Sprite> mines, TankSprite[] ptanks, List<Sprite> bombs, Landscape landscape, List<Sprite> largeBombs, List<Sprite> missiles, List<Sprite> nukes, List<Sprite> merv, Sprite plane)
        {
            screenX = pscreenX;
            screenY = pscreenY;
            mapTexture = pmapTexture;
            Reset(mines, ptanks, bombs, landscape, largeBombs, missiles, nukes, merv, plane);
        }

        /// <summary>
        /// Ends each existing map's thread, then forces a garbage collection.
        /// </summary>
        public static void killAllMapThreads()
        {
            if (maps != null)
            {
                for (int i = 0; i < maps.Length; i++)
                {
                    if (maps[i] != null) maps[i].endThread();
                }
            }
            GC.Collect();
        }

        /// <summary>
        /// Finalising any one instance ends the threads of the static maps that every instance
        /// shares.
        /// </summary>
        ~Ai()
        {
            killAllMapThreads();
        }

        /// <summary>
        /// Replaces the static tank and mine references, stops the old maps, and builds a new set.
        /// Instances must then call resetVars and initialiseWeightings again to match the new tanks
        /// array.
        /// </summary>
        public static void Reset(List<Sprite> mines, TankSprite[] ptanks, List<Sprite> bombs, Landscape landscape, List<Sprite> largeBombs, List<Sprite> missiles, List<Sprite> nukes, List<Sprite> merv, Sprite plane)
        {
            tanks = ptanks;
            mineArray = mines;
            // Holds only the plane. It becomes one of the explosive map's immune lists.
            List<Sprite> hurlList = new List<Sprite>();
            hurlList.Add(plane);
            killAllMapThreads();
            // Must be created before the explosive map is built, because that map receives this
            // exact list instance.
            hurlingArray = new List<Sprite>();

            // 4 shared maps plus one per tank, the same count initialiseWeightings uses for
            // weightings.
            maps = new InfluenceMap[NO_OF_MAPS + tanks.Length];
            for (int i = 0; i < NO_OF_MAPS; i++)
            {
                switch (i)
                {
                    case ExplosiveMap:
                        // The deathly lists are mines, large bombs, nukes, merv, bombs and hurling
                        // tanks. The immune lists are mines and the plane list. Missiles are
                        // passed separately.
                        List<List<Sprite>> deathlyMaps = new List<List<Sprite>>();
                        List<List<Sprite>> immunes = new List<List<Sprite>>();
                        deathlyMaps.Add(mines);
                        immunes.Add(mines);
                        deathlyMaps.Add(largeBombs);
                        deathlyMaps.Add(nukes);
                        deathlyMaps.Add(merv);
                        immunes.Add(hurlList);
                        deathlyMaps.Add(bombs);
                        deathlyMaps.Add(hurlingArray);
                        maps[i] = new InfluenceMap_Common(screenX / MAP_CHUNK_SIZE_X, screenY / MAP_CHUNK_SIZE_Y, mapTexture, missiles, deathlyMaps, immunes, landscape, tanks);
                        break;
                    case ScreenEdgeMap:
                        maps[i] = new InfluenceMap_ScreenEdge(screenX / MAP_CHUNK_SIZE_X, screenY / MAP_CHUNK_SIZE_Y, mapTexture);
                        break;
                    case landscapeMap:
                        // Also stored in landscapeInfluence so other code can reach the landscape
                        // map directly.
                        maps[i] = landscapeInfluence = new InfluenceMap_Landscape(screenX / MAP_CHUNK_SIZE_X, screenY / MAP_CHUNK_SIZE_Y, mapTexture, landscape);
                        break;
                    case chaseMap:
                    default:
                        // The chase map is a plain map that decays at THREAT_DECAY_RATE.
                        maps[i] = new InfluenceMap(screenX / MAP_CHUNK_SIZE_X, screenY / MAP_CHUNK_SIZE_Y, THREAT_DECAY_RATE, mapTexture, 0);
                        break;
                }
            }
            for (int i = 0; i < tanks.Length; i++)
            {
                // Map 4 + i watches tanks[i], so weightings[4 + i] selects it.
                maps[i + NO_OF_MAPS] = new InfluenceMap_SpriteAvoidance(screenX / MAP_CHUNK_SIZE_X, screenY / MAP_CHUNK_SIZE_Y, mapTexture, new Sprite[] { tanks[i] });
            }
        }

        /// <summary>
        /// Runs each update. It sets every map's runThread flag back to true, undoing
        /// pauseMaps(true). The tanks parameter hides the static field.
        /// </summary>
        public static void UpdateAI(TankSprite[] tanks)
        {
            for (int i = 0; i < maps.Length; i++)
            {
                maps[i].runThread = true;
            }
            lock (hurlingArray)
            {
                hurlingArray.Clear();
                for (int i = 0; i < tanks.Length; i++)
                {
                    if (tanks[i].tankstate == TankState.hurling) hurlingArray.Add(tanks[i]);
                }
            }
        }
        #endregion

        public void chooseWantedWeapon()
        {
            // values[i] is the relative weight of weapon i: 25, 20, 16, 11, 7 and 3.
            int[] values = {
                               REAIM_DELAY,20,MAP_CHUNK_SIZE_X,11,7,3
                           };
            //                0,1,2,3,4,5
            List<KeyValuePair<int, int>> weaponOptions = new List<KeyValuePair<int, int>>();
            // The last stock slot is never offered. A slot qualifies with a positive count or -1.
            for (int i = 0; i < tank.weaponsInStock.Length - 1; i++)
            {
                if (tank.weaponsInStock[i] > 0 || tank.weaponsInStock[i] == -1)
                {
                    weaponOptions.Add(new KeyValuePair<int, int>(i, values[i]));
                }
            }
            // With a single option, wantedWeapon is left as it is.
            if (weaponOptions.Count == 1) return; //No need to change
            wantedWeapon = Game1.theGame.weightedRandom(weaponOptions, null);
        }

        /// <summary>
        /// The pause lasts only until the next UpdateAI call, which sets every flag back to true.
        /// </summary>
        public static void pauseMaps(bool pause)
        {
            for (int i = 0; i < maps.Length; i++)
            {
                maps[i].runThread = !pause;
            }
        }

        /// <summary>
        /// Draws the selected map in full, then every map with the 5f argument, then the movement
        /// markers. Clearing the markers afterward makes each show for one draw only.
        /// </summary>
        public static void Draw(SpriteBatch batch)
        {
            
            maps[drawnMap].draw(batch);
            foreach (InfluenceMap m in maps)
            {
                if (m.maxValue > maxValue) maxValue = m.maxValue;
            }
            foreach (InfluenceMap m in maps)
            {
                m.draw(batch, 5f);
            }
            foreach (Vector2 p in drawPoints)
            {
                batch.Draw(texture, p, Color.Green);
            }
            drawPoints.Clear();
        }

    }
}
