/*
 * Shared helpers for the game's partial Game1 class, grouped around a few concerns: enum
 * reflection, text wrapping for on-screen overlays, tank balance scoring, off-screen mine queries,
 * explosion push physics, spawn placement, the lobby polling thread, cached landscape normals,
 * music choice, suicide explosions and the move from one round to the next. Most methods read or
 * change shared game state: tanks, mines, landscape, gamemode and the static random generator.
 * Round flow depends on the order of calls: finishRound and initiateGameFromHostScreen reseed
 * random before doLevelGenerate so that a replay can rebuild the same level from replayRandomSeed.
 * The lobby thread and forceLobbyThreadClose coordinate only through the static
 * requestStopLobbySearch flag.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Graphics.PackedVector;
using Steamworks;
using System.Text;
using System.Threading;
using System.Reflection;
using Color = Microsoft.Xna.Framework.Color;
using log4net;
using Ionic.Zip;

using System.Windows.Forms;

namespace RoboCritters
{
    public partial class Game1 : Game
    {

        /// <summary>
        /// Reflection lists the enum's members: public static fields that are literal (const) are
        /// exactly the named enum members, and the instance field holding the value is left out by
        /// the Static flag. Names sharing one value each give their own entry.
        /// </summary>
        public static T[] GetEnumValues<T>()
        {
            Type enumType = typeof(T);

            // Can't use generic type constraints on value types,
            // so have to do check like this
            if (enumType.BaseType != typeof(Enum))
            {
                // Any T whose direct base type is not System.Enum, such as int or a class, fails
                // here before any reflection runs.
                throw new ArgumentException("Type '" + enumType.Name + "' is not an enum");
            }

            return enumType.GetFields(BindingFlags.Static | BindingFlags.Public)
                                .Where(field => field.IsLiteral)
                                .Select(field => (T)field.GetValue(null))
                                .ToArray();
        }


        /// <summary>
        /// Uses the same field query as GetEnumValues but projects names instead of values, so it
        /// has the same enum-only precondition.
        /// </summary>
        public static string[] GetEnumStrings<T>()
        {
            Type enumType = typeof(T);

            // Can't use generic type constraints on value types,
            // so have to do check like this
            if (enumType.BaseType != typeof(Enum))
            {
                throw new ArgumentException("Type '" + enumType.Name + "' is not an enum");
            }

            return enumType.GetFields(BindingFlags.Static | BindingFlags.Public)
                                .Where(field => field.IsLiteral)
                                .Select(field => field.Name)
                                .ToArray();
        }

        /// <summary>
        /// Word-wrap a piece of text to fit within a given pixel width
        /// </summary>
        /// <param name="spriteFont"></param>
        /// <param name="text"></param>
        /// <param name="maxLineWidth"></param>
        /// <returns></returns>
        public List<string> WrapText(SpriteFont spriteFont, string text, float maxLineWidth)
        {
            // Greedy wrapping: words go onto the current line while its running width plus the
            // word's width stays strictly below maxLineWidth. For example, with max 100, a space
            // of 5 and words 40, 40 and 30 wide, the line reaches 45, then 90, and 90+30 fails, so
            // the third word starts a new line.
            List<string> lineList = new List<string>();

            // Splitting on single spaces means a run of spaces yields empty words; each measures
            // zero width but still appends a space to the line.
            string[] words = text.Split(' ');

            StringBuilder actualLine = new StringBuilder();
            float actualWidth = 0;

            // Each placed word is followed by a space, so the space width counts toward the
            // running width and every line string ends in a space.
            float spaceWidth = spriteFont.MeasureString(" ").X;

            foreach (var item in words)
            {
                Vector2 size = spriteFont.MeasureString(item);
                // The test leaves out this word's own trailing space, so a line can end up as much
                // as one space wider than maxLineWidth.
                if (actualWidth + size.X < maxLineWidth)
                {
                    actualLine.Append(item + " ");
                    actualWidth += size.X + spaceWidth;
                }
                else
                {
                    // The overflowing word opens the next line, so the width restarts at that word
                    // plus its space rather than at zero.
                    actualWidth = size.X + spaceWidth;
                    // If the very first word is already at least maxLineWidth wide, this branch
                    // runs with an empty builder, so the list starts with an empty string.
                    lineList.Add(actualLine.ToString());
                     
                    actualLine.Length = 0;
                    // With Length already zero, setting Capacity to zero is allowed and shrinks
                    // the builder's buffer before it is reused.
                    actualLine.Capacity = 0;

                    actualLine.Append(item + " ");
                }
            }

            // The final partial line is always added, so the result is never empty; empty text
            // gives one line holding a single space.
            lineList.Add(actualLine.ToString());

            return lineList;
        }
        


        /// <summary>
        /// Wraps the message at a fixed 375-pixel width using parseText and sets the three overlay
        /// fields together, so the flag and content always change as one.
        /// </summary>
        public void showOverlay(string heading, string message)
        {
            showOverlayMessage = true;
            overlayMesssage = parseText(message);
            overlayHead = heading;   
        }
        private void hideOverlay()
        {
            showOverlayMessage = false;
            // Clears to an empty list rather than null, so code that reads overlayMesssage after
            // hiding can still iterate it.
            overlayMesssage = new List<string>();
            overlayHead = "";
        }
        
        /// <summary>
        /// Unlike WrapText, this tests the whole line plus the new word, and it compares the length
        /// of the measured vector, which includes text height, instead of its X. A line measuring
        /// (300, 40) counts as about 302.7, so lines break earlier than a width-only check would.
        /// </summary>
        private List<string>  parseText(string text)
        {
            //function to split up overlay text into lines of max 375 pixels wide

            string line = string.Empty;
            string[] words = text.Split(' ');
            List<string> returnList = new List<string>();

            foreach (string word in words)
            {
                // The break happens before the word is added, so the word that overflows moves to
                // the next line. If the first word alone is too wide, an empty line is emitted
                // ahead of it.
                if (cartoonFONT.MeasureString(line + word).Length() > 375)
                {
                    returnList.Add(line);
                    line = string.Empty;
                }

                line = line + word + ' ';
            }

            // The trailing line is always appended, so the list holds at least one entry.
            returnList.Add(line);
            return returnList;
        }

        /// <summary>
        /// Scores each tank's strength from its stock, jetpack and health, then returns the tanks
        /// that fall well behind the strongest one. All scores are also handed back through the out
        /// parameter.
        /// </summary>
        private List<TankSprite> getDisadvantagePlayers(out Dictionary<TankSprite, float> advantWeights)
        {
            // ensure infinite weapons are only as good as 5x
            int infWeaponLim = 5;

            List<TankSprite> disadvantageTanks = new List<TankSprite>();
            Dictionary<TankSprite, float> advantageWeightings = new Dictionary<TankSprite, float>();

            foreach (TankSprite t in tanks)
            {
                float advantageWeighting = 0;
                // weaponsInStock and GameConstants.weaponAdvantageWeights are indexed together, so
                // the weights array must be at least as long as every tank's stock array.
                for (int i = 0; i < t.weaponsInStock.Length; i++)
                {
                    int quantity = t.weaponsInStock[i];

                    // adjust for infinites
                    if (quantity == -1) quantity = infWeaponLim;
                    else if (quantity == -2) quantity = 0;

                    advantageWeighting += GameConstants.weaponAdvantageWeights[i] * quantity;
                }

                // Any remaining jetpack fuel adds a fixed bonus taken from slot 6 of the weights
                // table, no matter how much fuel is left.
                if (t.jetPackFuel > 0) advantageWeighting += GameConstants.weaponAdvantageWeights[6];

                float healthMod = t.health / GameVariables.tankHealth;

                // Half the score is kept whatever the health, and the other half scales with the
                // health ratio. A raw score of 20 at half health becomes 10 + 5 = 15; at zero
                // health it becomes 10.
                advantageWeighting = (advantageWeighting / 2) + (advantageWeighting * healthMod / 2);

                // Dictionary.Add throws if the same tank object appears twice in tanks.
                advantageWeightings.Add(t, advantageWeighting);
            }

            // give back weightings for AI, if wanted (for shop buying choices)
            advantWeights = advantageWeightings;


            // first find largest advantage weight
            float largestWeighting = -1;
            // Starting from -1 means the first non-negative score sets the maximum; an empty tanks
            // array leaves no entries, so an empty list comes back.
            foreach (KeyValuePair<TankSprite,Single> kv in advantageWeightings)
            {
                if (kv.Value > largestWeighting)
                     largestWeighting = kv.Value;             
            }

            // define disadvantage cut off
            float cutOff = largestWeighting * 0.4f;

            // then find those players that are worths less than the cut off
            foreach (KeyValuePair<TankSprite, Single> kv in advantageWeightings)
            {
                // A tank counts as disadvantaged when it trails the leader by more than 40% of the
                // leader's score, which means scoring below 60% of it. With a leader at 50 the
                // cut-off gap is 20: a tank at 29 is included and one at 30 is not. When every
                // score is zero, no gap exceeds zero and the list is empty.
                if (largestWeighting - kv.Value > cutOff)
                    disadvantageTanks.Add(kv.Key);
            }
             
            return disadvantageTanks;
        }
      

        /// <summary>
        /// Returns true at the first mine lying more than MINE_BUBBLE_SCREEN_BUFF beyond the chosen
        /// edge: left of zero for LEFT, right of RENDER_AREA_X for RIGHT. Any other facing value
        /// gives false.
        /// </summary>
        public bool minesOffScreen(Facing facing)
        {
            foreach (MineProjectileSprite mine in mines)
            {
                if (facing == Facing.LEFT)
                {
                    if (mine.position.X < 0 - MINE_BUBBLE_SCREEN_BUFF)
                    {
                        return true;
                    }
                }
                else if (facing == Facing.RIGHT)
                {
                    if (mine.position.X > (RENDER_AREA_X + MINE_BUBBLE_SCREEN_BUFF))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public static int oneOrMinusOne()
        {
            // Random.Next's upper bound is exclusive, so this draws 0 or 1 with equal odds.
            if (random.Next(0, 2) == 0)
            {
                return -1;
            }

            return 1;
        }

        public static bool isCurrentlySurvivalMode()
        {
            // In Shuffle mode the round's real mode is lastShuffledGameMode, so a shuffle that
            // landed on either survival mode also counts.
            return (gamemode == Gamemode.Shuffle && (lastShuffledGameMode == Gamemode.Basic_Survival || lastShuffledGameMode == Gamemode.Survival))
                     || gamemode == Gamemode.Survival
                     || gamemode == Gamemode.Basic_Survival;
            
        }

        public Vector2 getAvgOffScreenMine(Facing facing)
        {
            // Collects mines using the same side test as minesOffScreen, then takes the
            // component-wise mean of their positions.
            List<Vector2> mineloc = new List<Vector2>();

            foreach (MineProjectileSprite mine in mines)
            {
                if (facing == Facing.LEFT)
                {
                    if (mine.position.X < (0 - MINE_BUBBLE_SCREEN_BUFF))
                    {
                        mineloc.Add(mine.position);
                    }

                }
                else if (facing == Facing.RIGHT)
                {
                    if (mine.position.X > (RENDER_AREA_X + MINE_BUBBLE_SCREEN_BUFF))
                    {
                        mineloc.Add(mine.position);
                    }
                }
            }

            Vector2 average = Vector2.Zero;

            foreach (Vector2 v in mineloc)
            {
                average += v;
            }

            average /= mineloc.Count;

            return average;
        }

        /// <summary>
        /// Finds the off-screen mine nearest the screen on the given side: the largest X on the
        /// left and the smallest X on the right. If none qualifies, the sentinel (-99999, -99999)
        /// is returned.
        /// </summary>
        public Vector2 getClosestOffScreenMine(Facing facing)
        {
            bool mineFound = false;
            Vector2 returnpos = new Vector2(-99999, -99999);

            foreach (MineProjectileSprite mine in mines)
            {
                if (facing == Facing.LEFT)
                {
                    if (mine.position.X < (0 - MINE_BUBBLE_SCREEN_BUFF))
                    {
                        if (!mineFound || mine.position.X > returnpos.X)
                        {
                            mineFound = true;
                            returnpos = mine.position;
                        }
                    }

                }
                else if (facing == Facing.RIGHT)
                {
                    if (mine.position.X > (RENDER_AREA_X + MINE_BUBBLE_SCREEN_BUFF))
                    {
                        // mineFound is what lets the first right-side mine be taken at all: the
                        // sentinel X of -99999 is smaller than any right-side X, so the < test
                        // alone would never pass.
                        if (!mineFound || mine.position.X < returnpos.X)
                        {
                            mineFound = true;
                            returnpos = mine.position;
                        }
                    }
                }
            }

            return returnpos;
        }

        /// <summary>
        /// This function gets all the landheights (rounded to 80px) of all mines that are offscreen
        /// </summary>
        /// <param name="facing"></param>
        /// <returns></returns>
        public List<int> getOffScreenMineLandHeights(Facing facing)
        {
            // For each off-screen mine, samples the land height in the screen's edge column (x = 1
            // on the left, x = 1599 on the right) at the mine's Y. The right-side test uses the
            // literal 1599 rather than RENDER_AREA_X.
            List<int> mineLandLocs = new List<int>();

            foreach (MineProjectileSprite mine in mines)
            {
                if (facing == Facing.LEFT)
                {
                    if (mine.position.X < (0 - MINE_BUBBLE_SCREEN_BUFF))
                    {
                        int landHeight = landscape.getLandHeight(new Vector2(1, mine.position.Y));
                        mineLandLocs.Add(landHeight);
                    }

                }
                else if (facing == Facing.RIGHT)
                {
                    if (mine.position.X > (1599 + MINE_BUBBLE_SCREEN_BUFF))
                    {
                        int landHeight = landscape.getLandHeight(new Vector2(1599, mine.position.Y));
                        mineLandLocs.Add(landHeight);
                    }
                }
            }

            // Thins the heights in order: a height is kept only if it is at least 80 away from
            // every height kept so far. Heights 300, 350 and 420 keep 300, drop 350 (50 apart) and
            // keep 420 (120 from 300).
            List<int> returnLandLocs = new List<int>();
            foreach (int y in mineLandLocs)
            {
                bool canAdd = true;

                foreach (int n in returnLandLocs)
                {
                    if (Math.Abs(y - n) < 80)
                    {
                        canAdd = false;
                        break;
                    }
                }

                if (canAdd) returnLandLocs.Add(y);
            }

            return returnLandLocs;
        }


        public static void pushGameObject(Sprite obj_pushee, Sprite obj_pusher, Vector2 pusherPos, int explosionSize, float forceMod, bool directHit)
        { 
            // The blast reaches 2.5 times the explosion size and is kept squared to match the
            // squared distance used later. Size 40 gives a 100 px radius, so 10000.
            float blastRadiusSqrd = (float)(explosionSize * 2.5 * explosionSize * 2.5);
            pushGameObject(obj_pushee, obj_pusher, pusherPos, explosionSize, blastRadiusSqrd, forceMod, directHit, false);
        }

        /// <summary>
        /// Applies one explosion impulse: picks a strength by object type, picks a direction (the
        /// pusher's travel or away from the blast centre), scales it down linearly by squared
        /// distance, sets state flags for tanks and mines, then adds the result to the velocity and
        /// caps it.
        /// </summary>
        public static void pushGameObject(Sprite obj_pushee, Sprite obj_pusher, Vector2 pusherPos, int explosionSize,  float blastRadiusSqrd, float forceMod, bool directHit, bool isWave)
        {

            // A live pusher's own position always overrides the passed pusherPos, so the position
            // argument only matters when obj_pusher is null.
            if (obj_pusher != null) pusherPos = obj_pusher.position;

            // An exact type comparison, so only objects whose runtime type is TankSprite itself
            // take the tank path.
            bool isTank = (obj_pushee.GetType() == typeof(TankSprite));

            // pretend we didn't hit if on the top of the tank and were a disruptor, makes them bounce off a bit
            TankSprite tnk = null;
            Vector2 upVec = Vector2.Zero;
            if (isTank)
            {
                tnk = (TankSprite)obj_pushee;
                // The tank's local up direction is needed twice below: for reflecting direct hits
                // off its top and for adding lift.
                upVec = tnk.getVectorUpwardsRelativeToTank();
            }
            
            // get range mod
            float rangeMod;
            // At the same explosion size, mines receive about 2.6 times the impulse tanks do (0.17
            // against 0.065); size 50 gives 8.5 for a mine and 3.25 for a tank.
            if (obj_pushee.GetType() == typeof(MineProjectileSprite))
            {
                rangeMod = (float)(0.17 * explosionSize);  // 0.17 ~ 50 as explsion size is
            }
            else
            {
                // A disrupter landing near the tank that fired it, without a direct hit, pushes at
                // a tenth of the normal strength. No weapon is a disrupter now (-1 is no type).
                if (!directHit && isTank && obj_pusher is ProjectileSprite && (int)((ProjectileSprite)obj_pusher).projectileType == -1 && ((ProjectileSprite)obj_pusher).playerPos == tnk.tankPos)
                {
                    rangeMod = (float)(0.065 * explosionSize * 0.1);   // take into account bounce, 0.1 should change to ratio of the image resize
                }
                else
                {
                    rangeMod = (float)(0.065 * explosionSize);  // 0.065 ~ 130 as explosion size is 
                }
            }

            // forceMod scales the final impulse linearly, so 0.5 halves every push from this call.
            rangeMod *= forceMod;

            // get velocity
            Vector2 gProj;
            // A direct hit from a moving pusher pushes along the pusher's path. Otherwise the push
            // points from the blast centre toward the pushee.
            if (directHit && obj_pusher != null && obj_pusher.velocity != Vector2.Zero)
            {
                gProj = obj_pusher.velocity;
            }
            else
            {
                gProj = (obj_pushee.position - pusherPos);
            }

            // On a direct hit gProj is the pusher's velocity, so this value is its squared speed,
            // and the falloff below is then driven by that speed rather than by distance.
            float dist = gProj.LengthSquared();

            // "Normalize" the projection velocity
            Vector2 dProj = gProj;

            // Normalizing a zero vector would give NaN components. With this guard, a pushee
            // sitting exactly on the blast centre gets a zero direction and so no push.
            if (dProj != Vector2.Zero) dProj.Normalize();

            // bounce if we hit the upVec
            if (isTank && directHit && tnk.tankstate == TankState.normal && Vector2.Dot(dProj, upVec) < 0)
            {
                // A direct hit travelling against the tank's up vector is mirrored about that
                // vector so the tank bounces off. The bounce keeps a random 60–85% of its X and
                // 85–100% of its Y.
                dProj = Vector2.Reflect(dProj, upVec);
                dProj.X *= randFloat(0.6f, 0.85f);
                dProj.Y *= randFloat(0.85f, 1f);
            }

            // Linear falloff over squared distance: for a tank hit by a size-40 blast with
            // forceMod 1, rangeMod is 2.6. A pushee 50 px away gives 1 − 2500/10000 = 0.75, so an
            // impulse of 1.95. At 100 px or more the factor clamps to 0.
            Vector2 vecPart = ((rangeMod) * MathHelper.Clamp((float)(1.0f - dist / blastRadiusSqrd), 0.0f, 1.0f) * dProj);

            // Wave pushes and zero impulses only add velocity; they never change tank or mine
            // state.
            if (!isWave && vecPart != Vector2.Zero)
            {
                if (isTank)
                {

                    //if bomb came from below, add upwards velocity to bubble object
                    if (vecPart.Y < 0)
                    {
                        // Y grows downward, so a negative Y impulse means an upward push. Any
                        // current downward speed is cancelled first so the fall does not swallow
                        // the lift.
                        if (obj_pushee.velocity.Y > 0)
                            obj_pushee.velocity.Y = 0;

                        // The extra lift follows the tank's own up direction, not screen-up, so
                        // tilted tanks are thrown along their tilt.
                        vecPart += upVec * 1.25f;
                    }

                    // don't change state to hurled because is accumulating
                    if (tnk.tankstate != TankState.hurling)
                    {
                        // Tanks already hurling keep that state; all others switch to falling and
                        // are lifted one pixel.
                        tnk.tankstate = TankState.falling;
                        tnk.position.Y -= 1;
                    }

                    // dist < explosionSize² marks the inner core, a radius of explosionSize. For a
                    // size-40 blast that is 40 px, against the 100 px push radius.
                    if (dist < explosionSize * explosionSize)
                    {
                        if (tnk.tankstate == TankState.flying)
                        {
                            tnk.knockOutOfSky();
                        }

                        // Inside the core any dash being charged is interrupted.
                        tnk.interuptDashIfCharging();
                    }

                }
                else if (obj_pushee.GetType() == typeof(MineProjectileSprite))
                {
                    ((MineProjectileSprite)obj_pushee).Settled = false;
                    ((MineProjectileSprite)obj_pushee).position.Y -= 1;
                }


            }

            // apply force
            obj_pushee.velocity += vecPart;
            // The capped velocity replaces the summed one, so stacked pushes in one frame cannot
            // exceed the cap.
            obj_pushee.velocity = checkClampVel(obj_pushee.velocity);
        }

        public static float randFloat(float min, float max)
        {
            // Uniform value in [min, max); NextDouble never returns 1, so max itself is never
            // produced.
            return (min + (float)(random.NextDouble() * (max - min)));
        }

        private static Vector2 checkClampVel(Vector2 vel)
        {
            // Any velocity whose squared length reaches 280 is rescaled, in the same direction, to
            // length 17.3205; slower velocities pass through unchanged.
            if (vel.LengthSquared() >= 280f)
            {
                if (vel != Vector2.Zero)
                    vel.Normalize();
                return vel * 17.3205f;
            }

            return vel;
        }

        /// <summary>
        /// For each tanks starting position, this function looks for the nearest valid position via floodfill
        /// </summary>
        /// <param name="tankStartingPositions"></param>
        /// <returns></returns>
        private Vector2[] doTankPosFloodFillCheck(Vector2[] tankStartingPositions)
        {
            // start by finding distances away.
            int reqDistFromOthers = 30;

            // Each round of random sampling starts with a half-width of 30 px and 15 samples.
            // Every later round adds 20 px and 15 more samples: ±30 with 15, then ±50 with 30,
            // then ±70 with 45.
            int noOfTries = 30;
            // search space up to 30px away from starting pos and then goes up after that
            if(gamemode == Gamemode.Nuke_DogFight || (gamemode == Gamemode.Shuffle && lastShuffledGameMode == Gamemode.Nuke_DogFight))
                //start further away in these gamemodes
                reqDistFromOthers = 40;


            int spaceInc = 15;

            float reqTransRatio = 0.82f;

            // initialise, so can do checks
            TankSprite tankModel = new TankSprite(18, 22, Color.White, gamemode, null);

            // Positions are changed in place in the passed array, and that same array is returned.
            for (int i = 0; i < tankStartingPositions.Length; i++)
            {
                Vector2 startPos = new Vector2(tankStartingPositions[i].X, tankStartingPositions[i].Y);

                Vector2 testPos = Vector2.Zero;

                // Candidates are keyed by squared distance from the start point; ordering by
                // squared distance matches ordering by distance without square roots.
                List<KeyValuePair<float, Vector2>> distPosList = new List<KeyValuePair<float, Vector2>>();

                // first check the orginal location
                bool hasTankCheckPoints = (isInsideLandscape(tankModel.getTankCheckPoint(TankCheckPoint.BOTTOM, startPos)) ||
                                                           isInsideLandscape(tankModel.getTankCheckPoint(TankCheckPoint.UGROUND_CHCK_LOWER, startPos)) ||
                                                           isInsideLandscape(tankModel.getTankCheckPoint(TankCheckPoint.UGROUND_CHCK_UPPER, startPos)));

                // if doesn't overlap, then we're all set
                if (hasTankCheckPoints || !hasEnoughSpace(startPos, reqDistFromOthers, reqTransRatio))
                {

                    // The do-while only ends once a round has produced at least one candidate, so
                    // the first round with any hit decides the result.
                    int loopspace = noOfTries;
                    int loopinc = spaceInc;
                    // keep widening the search until a spot is found
                    do
                    {
                        for (int j = 0; j < loopinc; j++)
                        {

                            // Random.Next excludes its upper bound. The results are clamped to
                            // 10–1590 on X and 10–890 on Y, so samples past an edge collapse onto
                            // that border value.
                            float x = MathHelper.Clamp((random.Next((int)startPos.X - loopspace, (int)startPos.X + loopspace)), 10, 1590);
                            float y = MathHelper.Clamp((random.Next((int)startPos.Y - loopspace, (int)startPos.Y + loopspace)), 10, 890);

                            testPos = new Vector2(x, y);

                            hasTankCheckPoints = hasTankCheckPoints = (isInsideLandscape(tankModel.getTankCheckPoint(TankCheckPoint.BOTTOM, testPos)) ||
                                                                       isInsideLandscape(tankModel.getTankCheckPoint(TankCheckPoint.UGROUND_CHCK_LOWER, testPos)) ||
                                                                       isInsideLandscape(tankModel.getTankCheckPoint(TankCheckPoint.UGROUND_CHCK_UPPER, testPos)));

                            // A sample qualifies only if it has the required space and none of its
                            // three check points is inside land.
                            if (hasEnoughSpace(testPos, reqDistFromOthers, reqTransRatio) && !hasTankCheckPoints)
                            {
                                float dist = Vector2.DistanceSquared(startPos, testPos);
                                // found one, add it to list
                                distPosList.Add(new KeyValuePair<float, Vector2>(dist, testPos));
                            }
                        }
                        // increase tolerance
                        loopspace += 20;
                        loopinc += 15;

                    } while (distPosList.Count == 0);

                    // sort and pull nearest
                    distPosList.Sort((kv1, kv2) => Comparer<float>.Default.Compare(kv1.Key, kv2.Key));
                    // Sorting ascending by squared distance takes the valid sample closest to the
                    // original start.
                    tankStartingPositions[i] = distPosList[0].Value;
                }


                // Every position, accepted as is or moved, is dropped to the land height at its
                // point.
                tankStartingPositions[i].Y = landscape.getLandHeight(tankStartingPositions[i]);
            }

            return tankStartingPositions;
        }

 
        /// <summary>
        /// Function to rotate thread for checking if network lobby
        /// </summary>
        public void lobbyUpdateThreadAsync()
        {
            // Runs until a stop is requested (by flag or by pad 0's Back button) or the game
            // leaves the lobby screen. It refreshes the game list only when no search is in
            // progress, then waits about 4.5 s before polling again.
            bool lobbyRequestStop = false;

            do
            {
                if(!NetworkMgr.isCurrentlySearchingLobbies())
                    NetworkMgr.updateAvailableGames();

                if (requestStopLobbySearch || Input.GpadStates[0].IsButtonDown(Buttons.Back))
                {
                    lobbyRequestStop = true;
                    // The flag is consumed here so a later lobby thread does not stop as soon as
                    // it starts.
                    requestStopLobbySearch = false;
                }

                if(!lobbyRequestStop)
                    lobbyRequestStop = lobbySleepLoop(100, 4500);


            } while (!lobbyRequestStop && gameState == GameState.lobbyScreen);
        }


        public bool lobbySleepLoop(int loops, int totalMillis)
        {
            // Integer division splits the wait into short slices: 4500/100 gives 45 ms, so a stop
            // request is seen within about 45 ms instead of 4.5 s. Any remainder is dropped.
            int singleSleep = totalMillis / loops;
            for (int i = 0; i < loops; i++)
            {
                if (requestStopLobbySearch)
                    return true;

                Thread.Sleep(singleSleep);
            }
            return false;

        }

        /// <summary>
        /// Blocks the caller, polling every 5 ms, until the lobby thread has exited. The flag is
        /// cleared afterward so the next thread starts without a pending stop.
        /// </summary>
        public static void forceLobbyThreadClose()
        {
            if (lobbyThread != null)
            {
                // wait for it to close
                requestStopLobbySearch = true;
                while (lobbyThread.IsAlive)
                    Thread.Sleep(5);
            }

            requestStopLobbySearch = false;

        }

        /// <summary>
        /// Gets the normal at a specified point on the landscape.
        /// </summary>
        /// <param name="position"></param>
        /// <returns></returns>
        public static Vector2 getLandNormal(Vector2 position)
        {
            // Radius represents the size of our "standard" 
            // normal-calculation "area".
            int Radius = GameConstants.StdNormCalcWidth; // pixel-radius of the square area.

            // First check if the vector is above the landscape
            if (position.Y < 0)
            {
                // Points above the top of the screen have no normal.
                return Vector2.Zero;
            }
            else
            {
                // If the vector is outside the screen (but still above it)
                if (position.Y >= 900 || position.X < 0 || position.X >= 1600)
                {
                    // Compute going straight up.
                    return new Vector2(0, -1);
                }
            }

            // Current vector
            int xInt = (int)Math.Round(position.X);
            // The point is rounded to the nearest pixel before lookup and scanning.
            int yInt = (int)Math.Round(position.Y);

            // use the local landscape bitmap in the normal cache (for performance)
            int cacheMapI = xInt / 2;
            // The cache works at half resolution: pixels (100,56) and (101,57) both map to cell
            // [50,28] and share one normal.
            int cacheMapJ = yInt / 2;

            // Indices past the cache's bounds clamp to its last row or column.
            if (cacheMapI >= Landscape.theLandscape.normalCache.GetLength(0))
                cacheMapI = Landscape.theLandscape.normalCache.GetLength(0) - 1;

            if (cacheMapJ >= Landscape.theLandscape.normalCache.GetLength(1))
                cacheMapJ = Landscape.theLandscape.normalCache.GetLength(1) - 1;

            // Nullable entries let null mean "not yet computed", so a cached Vector2.Zero is a
            // real result and is not recalculated.
            Vector2? cacheMap = Landscape.theLandscape.normalCache[cacheMapI, cacheMapJ];

            if (cacheMap == null)
            {
                cacheMap = Vector2.Zero;

                float dX = 0.0f;
                float dY = 0.0f;

                // Scans a (2·Radius+1)² square around the point. Each open (non-land) neighbour
                // adds its offset divided by its squared Manhattan distance, so the sum points
                // toward open air and nearby pixels dominate. Offset (1,0) adds 1 to X; offset
                // (2,1) adds 2/9 to X and 1/9 to Y.
                float startX = xInt - Radius;

                for (int i = -Radius; i <= Radius; ++i)
                {
                    float startY = yInt - Radius;
                    for (int j = -Radius; j <= Radius; ++j)
                    {
                        // Make sure we are not dealing with the same point
                        if (!(i == 0 && j == 0))
                        {

                            // If the point is NOT transparent (because we're dealing
                            // with an alpha inversed mask), we apply the necessary calculations 
                            // to include it into the normal-calculation.
                            if (!isInsideLandscape(new Vector2(startX, startY)))
                            {
                                // First determine how far the iteration is from the center of the
                                // "normal-calculation area", and square it.
                                // Closer pixels to the center will have a greater impact on
                                // the normal than those farther away from it.
                                int len = Math.Abs(i) + Math.Abs(j);
                                len *= len;

                                // Then move the scanner accordingly so that closer points
                                // have a greater impact on the normal.
                                dX += (float)i / (float)len;
                                dY += (float)j / (float)len;
                            }
                        }
                        startY += 1;
                    }
                    startX += 1;
                }

                // A point buried in land, or with open space balanced on all sides, yields zero
                // rather than a normalized NaN.
                if (dX == 0.0f && dY == 0.0f)
                {
                    cacheMap = Vector2.Zero;
                }
                else
                {
                    cacheMap = Vector2.Normalize(new Vector2(dX, dY));
                }

                // The normal computed for the first pixel asked about is stored for the whole 2×2
                // cell and returned for its other pixels too.
                Landscape.theLandscape.normalCache[cacheMapI, cacheMapJ] = cacheMap;
                return cacheMap.Value;

            }

            return cacheMap.Value;

        }




        //picks music depending on landscape chosen
        public String getInGameMusicStr()
        {
            // Starts from the landscape's last track, so unless a special track is picked, the
            // reroll loop below always runs. Aerial modes have a 1-in-7 chance of "Music-Aerial",
            // and any mode a 1-in-666 chance of "Music-DemonStep".
            string musicstr = previousTrack[GameVariables.landscapeType];

            if (gamemode == Gamemode.Mayhem ||
                gamemode == Gamemode.Jet_Skirmish ||
                gamemode == Gamemode.DogFight    ||
                gamemode == Gamemode.Nuke_DogFight ||
                gamemode == Gamemode.Flying_Lottery )
            {
                if (random.Next(7) == 0)
                {
                    musicstr = "Music-Aerial";
                }
            }

            if (random.Next(666) == 0)
            {
                musicstr = "Music-DemonStep";
            }

            //just in case there is nothing else
            while (musicstr == "" || musicstr.Equals(previousTrack[GameVariables.landscapeType]) )
            {
                // Builds a numbered track from the landscape enum name, from 1 up to that
                // landscape's count inclusive; with Gothic and a count of 3 this gives
                // "Music-Gothic-1" to "Music-Gothic-3". It rerolls until the choice differs from
                // the previous track.
                musicstr = "Music-" + Enum.GetName(typeof(LandscapeType), GameVariables.landscapeType) + "-" + random.Next(1, GameConstants.musicLandscapeCounts[(int)GameVariables.landscapeType] + 1);
                
            }
            // The previous track is recorded before the replay override, so playing "Music-Replay"
            // never becomes a landscape's previous track.
            previousTrack[GameVariables.landscapeType] = musicstr;

            if (replayMode)
                musicstr = "Music-Replay";


            return musicstr;
        }


        public void doSuicideBomb(int tankPos)
        {
            // The position is captured first and later reused as the centre for the spawned bombs.
            Vector2 tankPosa = tanks[tankPos].position;

            if (isOnScreen(tankPosa))
                addInterestingEventToReplay(INTEREST_DEAD_TANK);

            tanks[tankPos].Dead = true;
            tanks[tankPos].KnockedDown = false;
            tanks[tankPos].health = 0;

            // Explosion checks on tanks run locally unless this is a network game configured to
            // leave them to the host and this machine is a client.
            if (!NetworkMgr.IsNetworkGame || !NetworkMgr.ONLY_CHECK_TANK_ON_EXPLOSION_HOST || NetworkMgr.NetMap.NodeType == NodeType.HOST)
            {
                foreach (TankSprite t in tanks)
                {
                    // Every tank is checked, including the one exploding.
                    t.checkTankOnExpolosion(tanks[tankPos], CraterSize.medium, false, tankPos);
                }
            }

            CollisionChecker.checkMinesOnExplosion(true, tanks[tankPos], CraterSize.medium);
            // Mines are disturbed and the crater is made at the tank's position before any network
            // message is sent.
            makeCrater(CraterSize.medium, tanks[tankPos].position, true, tanks[tankPos], false, true, -1);

            // send message to clients that they had died by removing the tank AFTER the crater and sfx
            if (NetworkMgr.IsNetworkGame)
            {
                // The host broadcasts the death itself; a client instead reports the suicide.
                if (NetworkMgr.NetMap.NodeType == NodeType.HOST)
                    NetworkMgr.host_send_gameScreen_command_tankDeath(tanks[tankPos]);
                else
                    NetworkMgr.client_send_gameScreen_command_suicide(tanks[tankPos]);
                
            }
            
            // create 7 bombs with a circular dispersion and a slight variation in radii
            int noOfBombs = 7;
            // A random starting phase rotates the whole ring so each suicide's bombs point
            // differently; the seven bombs are then spaced 2π/7 apart (about 51.4°).
            float anglePhase = (float)(random.NextDouble() * Math.PI * 2f);
            for (int i = 0; i < noOfBombs; i++)
            {
                float dispRad = 18f;
                float angle = anglePhase + ((float)(2 * Math.PI) / noOfBombs * i);
                float minRad = 1.4f; 
                float maxRad = 4.6f; 
                if (angle > Math.PI * 2) angle -= (float)(Math.PI * 2);

                // sin(π/2 + 2π − a) equals cos a and cos(π/2 + 2π − a) equals sin a, so this is
                // the unit vector (cos a, sin a) for the bomb's angle.
                Vector2 angleVel = new Vector2((float)(Math.Sin(Math.PI / 2 + Math.PI * 2 - angle)), (float)(Math.Cos(Math.PI / 2 + Math.PI * 2 - angle)));

                // Each bomb spawns 18 px out along its direction, moving at randMinMax(1.4, 4.6)
                // plus half the tank's velocity. One draw in three makes a small bomb and the rest
                // are large bombs.
                if (random.Next(3) == 0)
                    bombs.Add(new ProjectileSprite(ProjectileType.bomb, tankPosa + angleVel * dispRad, angleVel * randMinMax(minRad, maxRad) + tanks[tankPos].velocity / 2, tanks[tankPos].facing, tankPos, -1));

                else
                    largeBombs.Add(new ProjectileSprite(ProjectileType.largeBomb, tankPosa + angleVel * dispRad, angleVel * randMinMax(minRad, maxRad) + tanks[tankPos].velocity / 2, tanks[tankPos].facing, tankPos, -1));
            }

            tanks[tankPos].networkHasSuicided = true; // so don't blow up twice
        }

        /// <summary>
        /// Finishes the round by winning and resetting all variables.
        /// This function will also generate the next level and move to the landscape screen, ready for the next one.
        /// It will also move to the winner screen if we've reached the max cycles for the game.
        /// </summary>
        /// <param name="gameTime"></param>
        public void finishRound(GameTime gameTime, int? customSeed)
        {


            // Round teardown comes first: pending craters, plane and missile sounds, music (kept
            // only while a replay that is not ending is running), bloom preset, tank vibrations
            // and jetpack noises, and the shop timer.
            landscape.cratersToFinalise.Clear();

            SoundMgr.stopSpriteSounds(plane, false);
            if (!replayMode || (replayMode && replayRequestEnd))
                SoundMgr.stopCurrentMusic(false);

            bloom.ActiveSettings = BloomSettings.PresetSettings[5];

            foreach (MissileProjectileSprite msl in missiles)
                SoundMgr.stopSpriteSounds(msl, false);

            for (int a = 0; a < numberOfPlayers; a++)
            {
                tanks[a].resetVibrations();
                tanks[a].stopAllJetpackNoises(false);
                tanks[a].hurlingCount = 0;
            }

            shopScreenTimer.reset();
            shopScreenTimer.stop();

            SoundMgr.reset();

            // A replay starts only once per round: after it plays, replayMode is already true, so
            // the next finishRound takes the else branch and clears the replay flags.
            if (replayOptedIn && !replayMode && GameVariables.ReplayModeEnabled)
            {
                SoundMgr.stopSpriteSounds(plane, false);
                processReplayInterest();
                replayMode = true;
                replayRequestEnd = true;

                replaySkipVotes.Clear();
                replayOptInVotes.Clear();

                nukeFlashTimer.reset();
                nukeFlashTimer.start();
                nukeFlashActive = true;
                SoundMgr.slidingPlaySound(SoundEffectType.nukeHit, 800);
            }
            else
            {

                if (replayRequestEnd)
                {
                    replayRequestEnd = false;
                    replayMode = false;
                }
                
            }

            // The replay path resets every tank and reseeds random with replayRandomSeed, so
            // doLevelGenerate rebuilds the same level. It returns before numberOfRoundsPlayed is
            // increased, so the replay does not count as a round.
            if (replayMode)
            {

                replayFrameNo = 0;
                currentReplayInterest = 0;
                replayLostParity = false;

                replayRequestEnd = true;


                for (int j = 0; j < numberOfPlayers; j++)
                {
                    tanks[j].resetVibrations();
                    tanks[j].shopScreenCurrentChoice = 0;
                    tanks[j].knockOffJump();

                    tanks[j].replayControls.Clear();

                    tanks[j].tankstate = TankState.normal;
                    tanks[j].Dead = false;

                    tanks[j].isDashCharging = false;

                    tanks[j].isRolling = false;

                    tanks[j].suiPos = 0;
                    tanks[j].suicideTimer.stop();
                    tanks[j].beepsDone = new bool[tanks[j].beepArray.Length];
                    

                }

                random = new Random(replayRandomSeed);

                doLevelGenerate();

                startPlayingOnChosenLandscape(gameTime);
                return;

            }
            else
            {
                replayOptInVotes.Clear();

                replayInterest.Clear();
                currentReplayInterest = 0;

                // Only a real round end reaches here, so the counter advances once per played
                // round.
                numberOfRoundsPlayed++;


                replayFrameNo = 0;
                replayLostParity = false;

                replayGameTimes.Clear();
                replayParityInts.Clear();

                if (numberOfRoundsPlayed < GameVariables.NumberOfRoundsPerGame)
                {
                    for (int j = 0; j < numberOfPlayers; j++)
                    {
                        tanks[j].resetVibrations();
                        tanks[j].shopScreenCurrentChoice = 0;
                        tanks[j].knockOffJump();

                        tanks[j].replayControls.Clear();

                        tanks[j].tankstate = TankState.normal;
                        tanks[j].Dead = false;

                        tanks[j].isDashCharging = false;

                        tanks[j].isRolling = false;

                        tanks[j].suiPos = 0;
                        tanks[j].suicideTimer.stop();
                        tanks[j].beepsDone = new bool[tanks[j].beepArray.Length];
                    }

                    // Survival modes and Jet_Skirmish are not set up again between rounds here.
                    if (gamemode != Gamemode.Basic_Survival && gamemode != Gamemode.Survival && gamemode != Gamemode.Jet_Skirmish)
                        setupGamemode(gamemode, customSeed);


                    // Jet_Skirmish with shopping on, and both survival modes, go to the shop;
                    // network games also restart the setup-screen timer.
                    if ((GameVariables.shopping && gamemode == Gamemode.Jet_Skirmish) || (gamemode == Gamemode.Basic_Survival || gamemode == Gamemode.Survival))
                    {
                        SoundMgr.playMusic(MusicType.OPTIONS);
                        
                        // go straight into the shops for NETWORK games
                        if (NetworkMgr.IsNetworkGame)
                        {
                            networkSetupScreensTmr.reset();
                            networkSetupScreensTmr.start();          
                        }
                        
                        activateTransition(GameState.shopScreen);
                    }
                    else
                    {
                        // A fresh seed is stored before reseeding, so a replay of the coming round
                        // can regenerate its level from replayRandomSeed.
                        replayRandomSeed = random.Next();
                        random = new Random(replayRandomSeed);

                        if (GameVariables.autoLevelGen)
                        {
                            Logger.Info("Autogenerating next level..");

                            GameVariables.typeOfLevel = TypeOfLevel.Custom;

                            // With automatic level generation, about one round in four uses a
                            // preset level.
                            if (random.NextDouble() < 0.25)
                            {
                                GameVariables.typeOfLevel = TypeOfLevel.Preset;
                            }

                            randomiseLandscape(false, customSeed);

                            doLevelGenerate(customSeed);

                            startPlayingOnChosenLandscape(gameTime);
                            SoundMgr.stopCurrentMusic(false);



                        }
                        else
                        {
                            Logger.Info("Moving to landscape gen screen..");


                            doLevelGenerate(customSeed);

                            setupLevelSelectEffects();

                            activateTransition(GameState.levelSelectScreen);

                            currentlySelectedOption = 0;
                            SoundMgr.playMusic(MusicType.OPTIONS);
                        }
                    }
                }


                else
                {
                    // Once the configured round count is reached, the game goes to the winner
                    // screen instead of another level.
                    SoundMgr.playMusic(MusicType.ENDING);
                    activateTransition(GameState.winnerScreen);
                }
            }
        }


        public void initiateGameFromHostScreen(GameTime gameTime, int? customSeed = null)
        {
            // Builds the tanks from the occupied lobby slots in slot order, so every machine holds
            // the same tank list, then sets up the gamemode and either starts directly or goes to
            // level select.
            prevLandscapeType = LandscapeType.Gothic;

            finaliseOptionScreenVariables();

            // finally if it is a network game the host needs top inform everyone to start their sessions
            // host info is shared through tanks to clients

            // now NetworkMgr is full we can initialise tankSprites.

            numberOfPlayers = NetworkMgr.numPlayers();

            // tankRandom is seeded from customSeed when one is given; here it only decides the
            // one-in-eight preset-level chance.
            Random tankRandom = new Random(customSeed ?? random.Next());

            // go from lowest to highest from the ordering to ensure local, host, remote everyone is the same list of tanks
            List<LobbyRoomSlot> tankSlots = NetworkMgr.getOccupiedSlots();
            tanks = new TankSprite[numberOfPlayers];
            for (int i = 0; i < numberOfPlayers; i++)
            {
                tanks[i] = new TankSprite(18, 22, tankSlots[i].TankColor, gamemode, null);

                
                // is it a remote player?
                if (NetworkMgr.isLocalPlayer(tankSlots[i].Gamer.GamerName))
                    tanks[i].playerIndex = ((LocalNetGamer)(tankSlots[i].Gamer)).controllerNum;
                else
                    tanks[i].playerIndex = (PlayerIndex)(- 1); // remote player, don't look for input for them on the host

                // these next few lines need to be the same for all machines
                tanks[i].tankPos = i;
                // The colour's index in tankColors is cast to the emote character; a colour
                // missing from the array gives -1.
                int colourIndex = Array.IndexOf(tankColors, tankSlots[i].TankColor);

                tanks[i].setTankNameAndColour(tankSlots[i].gamertag, tankSlots[i].TankColor, (EmoteCharacterType)colourIndex);

                tanks[i].netGamer = NetworkMgr.getNetGamer(tankSlots[i].gamertag);

                // set roundWinner to know who the host is
                if (NetworkMgr.isHost(tanks[i].playerName))
                    roundWinner = i;

            }

            // setup interrupt observers
            if (!NetworkMgr.IsNetworkGame)
            {
                // AI is set up only for non-network games, and only tanks that have an ai object
                // get their weightings initialised.
                Ai.Init(RENDER_AREA_X, RENDER_AREA_Y, tankCheckSpotsPIC, mines, tanks, bombs, landscape, largeBombs, missiles, nukes, mervs, plane);

                foreach (TankSprite t in tanks)
                {
                    if(t.ai != null)
                        t.ai.initialiseWeightings();


                }
            }


            // allow setup of tank shields and initial positioning
            setupGamemode(gamemode, customSeed);

            if (GameVariables.autoLevelGen)
            {
                GameVariables.typeOfLevel = TypeOfLevel.Custom;

                if (tankRandom.Next(8) == 0)
                {
                    GameVariables.typeOfLevel = TypeOfLevel.Preset;
                }

                randomiseLandscape(false, customSeed);

                doLevelGenerate(customSeed);

                SoundMgr.stopCurrentMusic(false);
                startPlayingOnChosenLandscape(gameTime);

            }
            else
            {

                randomiseLandscape(false, customSeed);

                doLevelGenerate(customSeed);

                activateTransition(GameState.levelSelectScreen);

            }
        }

        /// <summary>
        /// Gives placeholder text in grey.
        /// </summary>
        /// <param name="text"></param>
        /// <param name="inColor"></param>
        /// <returns></returns>
        private string shufSet(string text, Color inColor, out Color color)
        {

            // Both inputs are ignored: the result is always "???" in gray.
            color = Color.Gray;
            return "???";
        }

        public static bool isCollisionWithLandscape(Vector2 pos, out bool bottom)
        {
            // Anything below y = 888 counts as hitting the ground, with bottom set to true;
            // otherwise bottom is false and a collision is any pixel that isTrans reports as not
            // transparent.
            if (pos.Y > 888)
            {
                bottom = true;
                return true;
            }

            bottom = false;

            // The casts truncate toward zero, so x = -0.5 samples column 0.
            return !Landscape.isTrans((int)pos.X, (int)pos.Y, RENDER_AREA_X, theGame.landscape.collisionMap);
        }

        public static bool isInsideLandscape(Vector2 pos)
        {
            if (pos.Y > 888)
            { 
                // Uses the same rule as isCollisionWithLandscape but without reporting the bottom
                // case.
                return true;
            }

            return !Landscape.isTrans((int)pos.X, (int)pos.Y, RENDER_AREA_X, theGame.landscape.collisionMap);
        }

        /// <summary>
        /// Returns true if the position is land with empty space below it for checkDist (no of pixels), and returns false otherwise.
        /// </summary>
        /// <param name="pos"></param>
        /// <param name="checkDist"></param>
        /// <returns></returns>
        public static bool isLandCeiling(Vector2 pos, int checkDist)
        {
            // The point itself must be land; an open point fails at once.
            if(Landscape.isTrans((int)pos.X, (int)pos.Y, RENDER_AREA_X, theGame.landscape.collisionMap))
                return false;

            // Checks the pixels from Y+1 up to but not including Y+checkDist, which is checkDist −
            // 1 pixels. With Y = 100 and checkDist 5 these are rows 101–104. Since Y grows
            // downward they lie beneath the point, and any land among them fails the test.
            for (int i = (int)pos.Y + 1; i < pos.Y + checkDist; i++)
            { 
                    if (!Landscape.isTrans((int)pos.X, i, RENDER_AREA_X, theGame.landscape.collisionMap))
                    return false;

            }

            return true;
        }



    }


}
