/*
 * Advances one frame of RoboCritters gameplay. It first works out how many simulation steps this
 * call should run, which depends on the replay speed. Each step then updates weather, particles
 * and smoke, the bomber plane, crate spawning, firing, tanks, projectiles, crate pickups,
 * collisions, explosions, and the timers for the round start and round end. Recording and playback
 * share replayGameTimes, replayInterest and replayParityInts, all indexed by replayFrameNo, so a
 * replay only stays in step if both modes draw from random in the same order. In network games
 * only the host spawns crates, drops plane mines and applies pickups, and clients get those
 * results through NetworkMgr. A few warning and flasher animations run once per call, after the
 * step loop, whatever the playback speed.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Media;
using Ionic.Zlib;
using System.Xml.Serialization;
using Microsoft.Xna.Framework.Input;
using Steamworks;
using log4net;

namespace RoboCritters
{
    //Main class for RoboCritters (game title) gameplay
    public partial class Game1 : Microsoft.Xna.Framework.Game
    {
        /// <summary>
        /// Runs zero or more simulation steps, then a short tail that runs once per call. The
        /// number of steps comes from updateLoops, which keeps fractional steps from one call to
        /// the next.
        /// </summary>
        private void updateGame(GameTime gameTime)
        {
            // Ticks once per call, before the step loop, so the replay-skip countdown runs at real
            // speed even when a replay is slowed down or sped up.
            skipReplayCountdownTimer.update(gameTime);

            // Rate passed to the crate timer below. A value of 1 means normal speed.
            float generalMultiplier = 1;

            // Multiple the general rate of time in survival mode
            if (isCurrentlySurvivalMode())
            {
                // Passed as the crate timer's rate, so crates come sooner in survival. For
                // example, a 14 second wait at rate 1.4 would run out after 10 seconds of play.
                generalMultiplier = 1.4f;
            }
            
            // Only increment the crate timer when we are in the game and the level has finished 
            // initialising. i.e. don't create a crate under the tanks starting position.
            if (gameBegun)
            {
                // gameBegun is only set when roundBeginTimer drops below zero further down in this
                // method. Until then the crate timer stays frozen.
                timeBetweenCrates.update(gameTime, generalMultiplier);
            }

            // In live play each call adds exactly one step. In a replay, the interest recorded for
            // the current frame becomes the speed, and past the end of the recording the last
            // value is reused. So replayInterest must hold at least one entry whenever replayMode
            // is set.
            float playbackMultiplier = 1f;
            if (replayMode)
            {
                if (replayFrameNo < replayInterest.Count)
                {
                    playbackMultiplier = replayInterest[replayFrameNo];
                }
                else
                {
                    playbackMultiplier = replayInterest[replayInterest.Count - 1];
                }
            }
            
            // Example with a multiplier of 0.5, starting from 0: updateLoops becomes 0.5, one step
            // runs and leaves -0.5. The next call brings it back to 0 and runs no step, so steps
            // happen on every other call. With 2.0 a call runs two steps. With 1.5 calls alternate
            // between two steps and one step.
            updateLoops += playbackMultiplier;
            playbackSpeed = playbackMultiplier;
            // While replayRequestEnd is set the counter is not consumed, so the loop keeps running
            // steps inside this one call and fast-forwards the rest of a skipped replay. In this
            // method the flag is cleared only when the countdown sets gameBegun.
            while (updateLoops > 0 || replayRequestEnd)
            {
                if (!replayRequestEnd)
                {
                    updateLoops -= 1;
                }

                // In a replay each step uses the recorded GameTime, so timers and physics see the
                // same elapsed times as when the round was played. In live play a copy of this
                // frame's times is appended instead, which builds the list the replay will read.
                if (replayMode)
                {
                    if (replayFrameNo < replayGameTimes.Count)
                    {
                        gameTime = replayGameTimes[replayFrameNo];
                    }
                    else
                    {
                        // Replay has ended. Mark every tank as dead, give it no health, and 
                        // start the hurling state
                        foreach (TankSprite tank in tanks)
                        {
                            // Setting Dead makes the dead count below reach numberOfPlayers.
                            // Because the hurling count skips dead tanks, no tank counts as
                            // hurling, so shopScreenTimer starts and the normal end-of-round path
                            // runs.
                            tank.Dead = true;
                            tank.health = 0f;
                            tank.tankstate = TankState.hurling;
                        }
                    }
                }
                else
                {
                    replayGameTimes.Add(new GameTime(gameTime.TotalGameTime, gameTime.ElapsedGameTime));
                }


                
                //Pause on disconnect.

                if (roundBeginTimer.currentTime >= 0d)
                {
                    // In network games roundBeginTimer stays frozen until startGameSyncTimer goes
                    // below zero, which gives the machines a lead-in before the countdown moves.
                    // Local games move the countdown straight away. In both cases the countdown
                    // runs at 1.5 times the step's elapsed time.
                    startGameSyncTimer -= ((float)gameTime.ElapsedGameTime.TotalSeconds) * 1.5f;//reduce count 1sec(normal) at 1.5sec time slot

                    if (!NetworkMgr.IsNetworkGame || startGameSyncTimer < 0) roundBeginTimer.update(gameTime, 1.5f);
                }

                // Pausing on a controller disconnect only applies to local games, and only once
                // the countdown has finished, meaning roundBeginTimer is below zero.
                if (!NetworkMgr.IsNetworkGame && roundBeginTimer.currentTime < 0d)
                {
                    pauseOnControllerDisconnect();
                }

                // AI runs at the start of every step, before particles, firing and tank updates.
                Ai.UpdateAI(tanks);

                updateParticles(gameTime);

                //update cloud position
                if (GameVariables.landscapeType == LandscapeType.Woodland)
                {
                    // Each landscape animates only its own weather. Woodland clouds are given
                    // their index. Gothic mist and winter snow are updated per item, and winter
                    // then moves the shared Snow wind once per step, after all the flakes.
                    for (int i = 0; i < clouds.Length; i++)
                    {
                        clouds[i].update(gameTime, i);
                    }
                }

                if (GameVariables.landscapeType == LandscapeType.Gothic)
                {
                    for (int i = 0; i < mist.Length; i++)
                    {
                        mist[i].update(gameTime);
                    }
                }

                if (GameVariables.landscapeType == LandscapeType.Winter)
                {
                    for (int i = 0; i < snow.Length; i++)
                    {
                        snow[i].update(gameTime);
                    }
                    Snow.updateWind();
                }

                //update explosions
                for (int i = 0; i < smokeParticles.Count; i++)
                {
                    // Only active particles are advanced. Inactive entries stay in the lists and
                    // are skipped. Elapsed time is passed as float seconds.
                    if (smokeParticles[i].isActive)
                        smokeParticles[i].update((float)gameTime.ElapsedGameTime.TotalSeconds);
                }
                for (int i = 0; i < smallParticles.Count; i++)
                {
                    if (smallParticles[i].isActive)
                        smallParticles[i].update((float)gameTime.ElapsedGameTime.TotalSeconds);
                }
                //nuke flash
                if (nukeFlashTimer.timeUp())
                {
                    // The flash started by the doNukeEffects block further down ends when
                    // nukeFlashTimer runs out.
                    nukeFlashActive = false;
                }

                // Missile smoke is only emitted for the missile its owner is steering (the tank's
                // activeMissile) and only once its smokeCreationTimer has gone below zero. The
                // timer is then re-armed to a random 0.00375 to 0.005 seconds. Missiles with
                // playerPos -1 are skipped before tanks is indexed.
                foreach (MissileProjectileSprite missile in missiles)
                {
                    if (missile.active && missile.playerPos != -1)
                        if (tanks[missile.playerPos].activeMissile == missile && missile.smokeCreationTimer < 0)
                        {
                            missile.smokeCreationTimer = 0.00375f + (float)random.NextDouble() * 0.00125f;

                            Vector2 missileOffset, vel;

                            // Turning the velocity 90 degrees one way or the other picks a random
                            // side of the flight path. For velocity (3, 4) the two choices are
                            // (-4, 3) and (4, -3). The result is normalized to length 1 unless the
                            // velocity is zero, since a zero vector has no direction.
                            if (random.Next(2) == 0)
                            {
                                vel = new Vector2(-missile.velocity.Y, missile.velocity.X);
                            }
                            else
                            {
                                vel = new Vector2(missile.velocity.Y, -missile.velocity.X);
                            }

                            if (!vel.Equals(Vector2.Zero))
                                vel.Normalize();

                            Color color;

                            if (missile.playerPos >= 0)
                            {
                                // Averaging the owner's colour with white gives a paler tint. A
                                // red tank, (1, 0, 0), produces smoke of (1, 0.5, 0.5).
                                color = new Color(((tanks[missile.playerPos].color.ToVector3() + new Vector3(1, 1, 1)) / 2));
                            }
                            else
                            {
                                color = Color.LightGray;
                            }

                            missileOffset = new Vector2(missile.drawPosition.X, missile.drawPosition.Y);
                            // Moves the puff up to 3 pixels to the chosen side of the drawn
                            // position.
                            missileOffset += vel * (float)(random.NextDouble() * 3);

                            Vector2 norm = Vector2.Zero;
                            // sin(pi/2 + 2pi - r) equals cos r, and cos(pi/2 + 2pi - r) equals sin
                            // r, so norm is (cos r, sin r), the unit direction of the missile's
                            // rotation. Subtracting 8 times it puts the puff 8 pixels behind the
                            // nose. At rotation 0 that is 8 pixels to the left.
                            norm.X += (float)Math.Sin(Math.PI / 2d + Math.PI * 2 - missile.rotation);
                            norm.Y += (float)Math.Cos(Math.PI / 2d + Math.PI * 2 - missile.rotation);
                            norm.Normalize();

                            missileOffset -= norm * 8;
                            new SmokeParticle(missileOffset, Vector2.Zero, 0, 5, color, Size.small);
                        }
                }

                foreach (ProjectileSprite bomb in bombs)
                {

                    // Bombs emit at half the missile rate, with a random 0.0075 to 0.01 seconds
                    // between puffs, and have no steering check. A bomb with playerPos below zero
                    // gets plain light grey smoke instead of a tint.
                    if (bomb.smokeCreationTimer < 0)
                    {
                        // The random part spreads the puffs so that bombs fired together don't
                        // emit on the same steps.
                        bomb.smokeCreationTimer = 0.0075f + (float)random.NextDouble() * 0.0025f;

                        Vector2 bombOffset, vel;

                        if (random.Next(2) == 0)
                        {
                            vel = new Vector2(-bomb.velocity.Y, bomb.velocity.X);
                        }
                        else
                        {
                            vel = new Vector2(bomb.velocity.Y, -bomb.velocity.X);
                        }

                        if (!vel.Equals(Vector2.Zero))
                            vel.Normalize();

                        bombOffset = new Vector2(bomb.drawPosition.X, bomb.drawPosition.Y);
                        bombOffset += vel * (float)(random.NextDouble() * 3);

						Color color;
		
						if (bomb.playerPos >= 0)
						{
							color = new Color(((tanks[bomb.playerPos].color.ToVector3() + new Vector3(1, 1, 1)) / 2));
						}
						else
						{
							color = Color.LightGray;
						}
			
                        

                        new SmokeParticle(bombOffset, new Vector2(0, 0), 0, 5, color, Size.small);
                    }
                }

                foreach (ProjectileSprite largeBomb in largeBombs)
                {

                    if (largeBomb.smokeCreationTimer < 0)
                    {
                        // Large bombs use the same timing, jitter and tint rules as plain bombs.
                        // Only the puff size depends on where they came from.
                        largeBomb.smokeCreationTimer = 0.0075f + (float)random.NextDouble() * 0.0025f;

                        Vector2 largeBombOffset, vel;

                        if (random.Next(2) == 0)
                        {
                            vel = new Vector2(-largeBomb.velocity.Y, largeBomb.velocity.X);
                        }
                        else
                        {
                            vel = new Vector2(largeBomb.velocity.Y, -largeBomb.velocity.X);
                        }

                        if (!vel.Equals(Vector2.Zero))
                            vel.Normalize();

						Color color;
		
						if (largeBomb.playerPos >= 0)
						{
							color = new Color(((tanks[largeBomb.playerPos].color.ToVector3() + new Vector3(1, 1, 1)) / 2));
						}
						else
						{
							color = Color.LightGray;
						}
			
                        largeBombOffset = new Vector2(largeBomb.drawPosition.X, largeBomb.drawPosition.Y);
                        largeBombOffset += vel * (float)(random.NextDouble() * 3);

                        // Large bombs that came from a MERV (fromMerv is set, or clusterMervNetId
                        // is not -1) leave small puffs. A large bomb fired directly leaves medium
                        // puffs.
                        if(largeBomb.fromMerv != null || largeBomb.clusterMervNetId != -1)
                        {
                            new SmokeParticle(largeBombOffset, new Vector2(0, 0), 0, 5, color, Size.small);
                        }
                        else
                        {
                            new SmokeParticle(largeBombOffset, new Vector2(0, 0), 0, 5, color, Size.medium);
                        }

                        

                        
                    }
                }

                foreach (ProjectileSprite merv in mervs)
                {
                    if (merv.smokeCreationTimer < 0)
                    {
                        // MERVs use the bomb timing, but their smoke is moved 8 pixels back along
                        // the velocity direction before the sideways jitter, so it trails behind
                        // the shell instead of around it.
                        merv.smokeCreationTimer = 0.0075f + (float)random.NextDouble() * 0.0025f;

                        Vector2 mervOffset, vel;

                        if (random.Next(2) == 0)
                        {
                            vel = new Vector2(-merv.velocity.Y, merv.velocity.X);
                        }
                        else
                        {
                            vel = new Vector2(merv.velocity.Y, -merv.velocity.X);
                        }

                        if (!vel.Equals(Vector2.Zero))
                            vel.Normalize();

						Color color;
		
						if (merv.playerPos >= 0)
						{
							color = new Color(((tanks[merv.playerPos].color.ToVector3() + new Vector3(1, 1, 1)) / 2));
						}
						else
						{
							color = Color.LightGray;
						}
			
                        mervOffset = new Vector2(merv.drawPosition.X, merv.drawPosition.Y);
                        Vector2 normMervVel = merv.velocity;
                        normMervVel.Normalize();
                        mervOffset -= normMervVel * 8;
                        mervOffset += vel * (float)(random.NextDouble() * 3);


                        new SmokeParticle(mervOffset, new Vector2(0, 0), 0, 5, color, Size.medium);
                    }
                }

                foreach (ProjectileSprite nuke in nukes)
                {
                    Vector2 nukeDirection;

                    // nukeDirection ends up 8 pixels back along the flight path. A nuke with zero
                    // velocity keeps a zero offset, because its velocity is used as is rather than
                    // normalized.
                    if (nuke.velocity == Vector2.Zero)
                    {
                        nukeDirection = nuke.velocity;
                    }
                    else
                    {
                        nukeDirection = Vector2.Normalize(nuke.velocity);
                    }

                    nukeDirection *= -8;


                    if (nuke.smokeCreationTimer < 0)
                    {
                        nuke.smokeCreationTimer = 0.0075f + (float)random.NextDouble() * 0.0025f;

                        Vector2 nukeOffset, vel;

                        if (random.Next(2) == 0)
                        {
                            vel = new Vector2(-nuke.velocity.Y, nuke.velocity.X);
                        }
                        else
                        {
                            vel = new Vector2(nuke.velocity.Y, -nuke.velocity.X);
                        }

                        if (!vel.Equals(Vector2.Zero))
                            vel.Normalize();

						Color color;
		
						if (nuke.playerPos >= 0)
						{
							// Nuke smoke is darker than the owner's colour, three quarters of each
							// channel, so (1, 0.4, 0) becomes (0.75, 0.3, 0). Adding the zero
							// vector leaves it unchanged. Nukes without an owner use
							// MediumVioletRed.
							color = new Color((((tanks[nuke.playerPos].color.ToVector3() * 3) + new Vector3(0, 0, 0)) / 4));
						}
						else
						{
							color = Color.MediumVioletRed;
                            
						}
			
                        // The puff starts 8 pixels behind the drawn position, moves up to 3 pixels
                        // sideways, then 3 more pixels back along the velocity. That puts it 11
                        // pixels behind along the line of flight.
                        nukeOffset = new Vector2(nuke.drawPosition.X, nuke.drawPosition.Y) + nukeDirection;
                        nukeOffset += vel * (float)(random.NextDouble() * 3);
                        Vector2 normBombVel = nuke.velocity;
                        normBombVel.Normalize();
                        nukeOffset -= normBombVel * 3;

                        new SmokeParticle(nukeOffset, new Vector2(0, 0), 0, 5, color, Size.large);
                    }
                }

                // dir is declared once and overwritten for every spark, so no value carries over
                // between missiles.
                Vector2 dir = Vector2.Zero;
                foreach (MissileProjectileSprite missile in missiles)
                {
                    // Exhaust sparks only come from missiles still under control. The timer is
                    // re-armed to about a billionth of a second, so the next burst comes as soon
                    // as the timer is below zero again. Each burst emits three sparks.
                    if (missile.smallParticleCreationTimer < 0 && missile.controlAllowed)
                    {
                        missile.smallParticleCreationTimer = 0.0000000005f + (float)(random.NextDouble() * 0.0000000005f);
                        for (int i = 0; i < 3; i++)
                        {
                            float angle = missile.drawRotation;
                            //normalize worked out vector then take away random angle so it shoots out behind missile

                            Vector2 normdot = new Vector2((float)Math.Sin((3.0f / 2.0f) * Math.PI - angle), (float)Math.Cos((3.0f / 2.0f) * Math.PI - angle));

                            // normdot above works out to (-cos a, -sin a), which is the reverse of
                            // the drawn heading. The spark's start point uses a heading jittered
                            // by up to 0.12 pi radians (about 21.6 degrees) either way. Since
                            // sin(5pi/2 - x) is cos x and cos(5pi/2 - x) is sin x, dir is 0.3
                            // times (cos, sin) of that angle, and partPos sits 13.5 pixels behind
                            // the missile.
                            float randAngle = (float)(random.NextDouble() * (0.12f * MathHelper.Pi));
                            

                            if (random.Next(0, 2) == 0)
                                randAngle *= -1;

						
							float angleOffset = missile.drawRotation + randAngle;

                            dir.X = (float)(Math.Sin((30.0f / 12.0f) * Math.PI - (angleOffset)) * 0.3f);
                            dir.Y = (float)Math.Cos((30.0f / 12.0f) * Math.PI - (angleOffset)) * 0.3f;


                            Vector2 partPos = new Vector2();
                            partPos = missile.drawPosition - dir * 45;

                            // Sparks keep the missile's velocity plus 5 to 10 units backwards, and
                            // get a random 0.5 to 1.0 as the third argument.
                            new SmallParticle(partPos, missile.velocity + normdot * (5 + (float)(random.NextDouble() * 5)),
                                              0.5f + (float)(random.NextDouble() * 0.5), (new Color(255, overlayTextboxHeight, 150)));                                      
                        }

                    }
                }

                // The plane only moves once the countdown has finished. Its drop, crash and damage
                // rules below run only on the host or in local games, so clients don't create
                // their own mines or craters.
                if (gameBegun)
                    plane.update(gameTime);
                if (!NetworkMgr.IsNetworkGame || NetworkMgr.NetMap.NodeType == NodeType.HOST)
                {
                    if (plane.isActive) //if alive
                    {
                        // The drop timer is reset whether or not a mine was released, so an
                        // off-screen or crashing plane still waits a full interval for its next
                        // chance. The mine's x offset is -55 times the integer value of
                        // flyingDirection. It gets 0.6 of the plane's velocity, no owner (-1) and
                        // the current GameVariables.MineFuseTime.
                        if (plane.timeBetweenDropsTIMER.timeUp()) //if allowed to drop
                        {
                            if (isOnScreen(plane.position) && plane.planeState != PlaneState.Crashing) //if on screen drop mine
                            {
                                lock (mines)
                                {
                                    mines.Add(new MineProjectileSprite(ProjectileType.mine, plane.position + new Vector2(55, 0) * new Vector2(-(int)plane.flyingDirection, 1), plane.velocity * 0.6f, Facing.LEFT, -1, GameVariables.MineFuseTime, null, -1, true, -1));

                                }
                            }
                            plane.timeBetweenDropsTIMER.reset();
                        }
                        // The plane blows up once it is inside the landscape and is either
                        // crashing or on screen. The blast hits living tanks, credited to
                        // getLastPlayerToHitPlane, then mines. It then cuts a medium crater and
                        // scatters the plane's contents before the plane is set inactive.
                        if ((plane.planeState == PlaneState.Crashing || isOnScreen(plane.position)) && isInsideLandscape(plane.position))  //kaboom mines explode! (crash) ))
                        {

                            addInterestingEventToReplay(0.5f);
                            // Tank damage is checked here unless the network game limits that
                            // check to the host and this machine is a client.
                            if (!NetworkMgr.IsNetworkGame || !NetworkMgr.ONLY_CHECK_TANK_ON_EXPLOSION_HOST || NetworkMgr.NetMap.NodeType == NodeType.HOST)
                            {
                                //check to see if explosion from plane effects tanks
                                foreach (TankSprite tank in tanks)
                                {
                                    if (!tank.Dead)
                                    {
                                        tank.checkTankOnExpolosion(plane, CraterSize.medium, false, plane.getLastPlayerToHitPlane());
                                    }
                                }
                            }
                            //check to see if explosion from plane effects mines
                            CollisionChecker.checkMinesOnExplosion(false, plane, CraterSize.medium);

                            makeCrater(CraterSize.medium, plane.position, true, null, false, true, -1);
                            planeDropsContentsOnExplosion(plane.getLastPlayerToHitPlane(), null);
                            plane.setInactive();
                            SoundMgr.slidingPlaySoundFromSprite(SoundEffectType.mediumHit, plane.position.X, plane, true);
                        }
                        // A plane shot down to zero health also blows up, with the same crater,
                        // contents drop and sound, but without the tank and mine checks above.
                        if (plane.health <= 0f)
                        {
                            if (!NetworkMgr.IsNetworkGame || NetworkMgr.NetMap.NodeType == NodeType.HOST)
                            {
                                addInterestingEventToReplay(0.5f);
                                makeCrater(CraterSize.medium, plane.position, true, null, false, true, -1);
                                planeDropsContentsOnExplosion(plane.getLastPlayerToHitPlane(), null);
                                plane.setInactive();
                                SoundMgr.slidingPlaySoundFromSprite(SoundEffectType.mediumHit, plane.position.X, plane, true);
                            }
                        }
                        // Health in the range (0, 2] starts the crash. Setting planeState to
                        // Crashing stops this branch from running again. The crash sound is
                        // skipped while a replay is being fast-forwarded to its end.
                        if (plane.health <= 2 && plane.health > 0 && plane.planeState != PlaneState.Crashing)
                        {
                            addInterestingEventToReplay(0.45f);
                            SoundMgr.playCrowd(CrowdEvent.plane_begin_crash, 1f, null);
                            SoundMgr.stopSpriteSounds(plane);
                            if (!replayRequestEnd)
                                SoundMgr.slidingPlaySoundFromSprite(SoundEffectType.planeCrashing, plane.position.X, plane, true);
                            plane.planeState = PlaneState.Crashing;
                        }
                    }
                }

                //timer for when to make new crate appear
                int maxCratesOnScreen = 10;
                // Live crates are capped at 10 locally and 5 in network games. No crate spawns
                // while the plane is flying or its appearance timer is running.
                if (NetworkMgr.IsNetworkGame) maxCratesOnScreen = 5;

                bool planeIsActiveOrAppearing = (plane.isActive || plane.appearanceTimer.isRunning);

                // Only the host or a non-network game should control spawning crates
                if ((!NetworkMgr.IsNetworkGame || NetworkMgr.NetMap.NodeType == NodeType.HOST) && timeBetweenCrates.timeUp() && !planeIsActiveOrAppearing)
                {
                    if (crates.Count < maxCratesOnScreen)
                    {
                        Dictionary<TankSprite, float> disadvantageReasons = new Dictionary<TankSprite, float>();
                        // getDisadvantagePlayers supplies the tanks that crate placement leans
                        // towards.
                        List<TankSprite> disPlayers = getDisadvantagePlayers(out disadvantageReasons);
                        Vector2? cratePos = null;

                        bool doTeleportCrate = true;
                        // Repeats until a teleport location is found. If any disadvantaged tank
                        // exists, then with probability 0.75 the x is drawn within 200 pixels of
                        // one of them, clamped to 15..1009. A tank at x = 100 gives
                        // random.Next(15, 300). Otherwise x is any value from 15 to 1008, because
                        // Next excludes its upper bound.
                        do
                        {
                            TankSprite disadvantagedPlayer = null;
                            int randHoriz, energHeight, disadvantagedPlayerIndx, compensationOffsetLeft, compensationOffsetRight;
                            //Compensate player disadvantage by dropping crates closer to them;
                            //It's a 75% chance of spawning crate in a player with disadvantage
                            if (disPlayers.Count > 0 && random.NextDouble() < 0.75)
                            {
                                disadvantagedPlayerIndx = random.Next(0, (disPlayers.Count - 1));
                                disadvantagedPlayer = disPlayers[disadvantagedPlayerIndx];

                                randHoriz = (int)disadvantagedPlayer.position.X;
                                compensationOffsetLeft = MathHelper.Clamp(randHoriz - 200, 15, 1009);
                                compensationOffsetRight = MathHelper.Clamp(randHoriz + 200, 15, 1009);
                                randHoriz = random.Next(compensationOffsetLeft, compensationOffsetRight);
                            }
                            else
                            {
                                randHoriz = random.Next(15, 1009);//makes sure crate is away from each edge                            
                            }
                            
                            energHeight = crate_energy.Height;
                            // Crate.isClear is given the chosen x at half the crate texture's
                            // height. Crate.getViableTelepLocs then supplies the candidate spots.
                            Crate.isClear(new Point(randHoriz, (energHeight / 2)));//checks from point opposite to which the crate will be dropped, so its position needs to be compensated

                            // When no disadvantaged player was picked above, the distance
                            // weighting that follows measures from tanks[0].
                            if (disadvantagedPlayer == null)
                                disadvantagedPlayer = tanks[0];
                            bool doIgnoreProbability = true;

                            List<Vector2> viableTelepLocs = Crate.getViableTelepLocs();

                            // If no spot is viable, cratePos stays null and the loop draws a new
                            // x.
                            if (viableTelepLocs.Count > 0)
                            {
                                if (doIgnoreProbability)
                                {
                                    //Sort from furthest to closest
                                    viableTelepLocs.Sort((v1, v2) => Comparer<float>.Default.Compare(Vector2.DistanceSquared(v2, disadvantagedPlayer.position), Vector2.DistanceSquared(v1, disadvantagedPlayer.position)));

                                    // After the furthest-first sort, the closest spot has the
                                    // highest index and so the largest weight: 1 + floor(i^2.6),
                                    // plus floor(i^2) when the spot is higher than the reference
                                    // tank (smaller Y). With three spots the weights are 1, 2 and
                                    // 7, or 1, 3 and 11 when all three are higher. The nearest
                                    // spot wins most draws.
                                    List<KeyValuePair<int, int>> chancePairs = new List<KeyValuePair<int, int>>();
                                    for (int i = 0; i < viableTelepLocs.Count; i++)
                                    {
                                        double x = i;
                                        int xResult4 = 0;
                                        int xResult2 = (int)Math.Pow(x, 2.6);
                                        if (viableTelepLocs[i].Y < disadvantagedPlayer.position.Y)
                                        {
                                            xResult4 = (int)Math.Pow(x, 2);//sharp weighting for people ~below teleplat
                                        }
                                        chancePairs.Add(new KeyValuePair<int, int>(i, (1 + xResult2 + xResult4)));
                                    }
                                    int returnedIndex = theGame.weightedRandom(chancePairs);
                                    cratePos = viableTelepLocs[returnedIndex];
                                }
                                else
                                {
                                    cratePos = viableTelepLocs[random.Next(0, viableTelepLocs.Count)];
                                }
                            }
                        } while (!cratePos.HasValue);
                        CrateType theCrateType;
                        bool allowedCrate;
                        do
                        {
                            // random.Next(4) draws one of four crate types, and the draw repeats
                            // until Crate.isCrateAllowed accepts it. In Shuffle the check uses
                            // lastShuffledGameMode, because gamemode itself is then just Shuffle.
                            theCrateType = (CrateType)random.Next(4);
                            if (gamemode == Gamemode.Shuffle)
                            {
                                allowedCrate = Crate.isCrateAllowed(theCrateType, lastShuffledGameMode);
                            }
                            else
                            {
                                allowedCrate = Crate.isCrateAllowed(theCrateType, gamemode);
                            }
                        }
                        while (!allowedCrate);



                        // The crate appears at the chosen teleport spot with the drawn type.
                        crates.Add(new Crate(cratePos.Value, crate_energy, doTeleportCrate, -1, theCrateType));
                    }

                    // Every spawn attempt re-arms the timer, even when the crate cap blocked it.
                    // The wait is a uniform real value between MinTimeBetweenCrates and
                    // MaxTimeBetweenCrates. With 10 and 20, a draw of 0.3 gives 13 seconds.
                    double timeBeforeNextCrate = GameVariables.MinTimeBetweenCrates + (random.NextDouble() * (GameVariables.MaxTimeBetweenCrates - GameVariables.MinTimeBetweenCrates));
                    timeBetweenCrates.resetTo(timeBeforeNextCrate);
                }
                //end timer for when to make new crate appear

                //Determine if the player has fired

                for (int i = 0; i < numberOfPlayers; i++)
                {
                    // In network games, remote players only have their suicide beep tracking
                    // cleared when the command is pressed or released. Their suicide timer and
                    // bomb are not touched here.
                    if (NetworkMgr.IsNetworkGame && !NetworkMgr.isLocalPlayer(tanks[i].netGamer.GamerName))
                    {
                        if (tanks[i].commandSuicide && !tanks[i].prevCommandSuicide)
                        {
                            tanks[i].beepsDone = new bool[tanks[i].beepArray.Length];
                            tanks[i].suiPos = 0;
                        }
                        else if (!tanks[i].commandSuicide && tanks[i].prevCommandSuicide)
                        {
                            tanks[i].beepsDone = new bool[tanks[i].beepArray.Length];
                            tanks[i].suiPos = 0;
                        }
                    }
                    else
                    {
                        if (!tanks[i].Dead)
                        {
                            // For local players, the press edge (commandSuicide now but not
                            // prevCommandSuicide) restarts the suicide timer, and the release edge
                            // stops it. In both cases the beep progress is cleared. The bomb goes
                            // off when the timer runs out while the command is still held.
                            if (tanks[i].commandSuicide && !tanks[i].prevCommandSuicide)
                            {
                                tanks[i].suicideTimer.reset();
                                tanks[i].suicideTimer.start();
                                tanks[i].beepsDone = new bool[tanks[i].beepArray.Length];
                                tanks[i].suiPos = 0;
                            }
                            else if (!tanks[i].commandSuicide && tanks[i].prevCommandSuicide)
                            {
                                tanks[i].suicideTimer.stop();
                                tanks[i].beepsDone = new bool[tanks[i].beepArray.Length];
                                tanks[i].suiPos = 0;
                            }
                            if (!tanks[i].Dead && tanks[i].commandSuicide && tanks[i].suicideTimer.timeUp())
                            {
                                if (!NetworkMgr.IsNetworkGame || NetworkMgr.isLocalPlayer(tanks[i].netGamer.GamerName))
                                    doSuicideBomb(i);
                            }
                        }
                        // A shot needs all of these: the fire command, no weapon wheel, roll or
                        // jump-aim in progress, fireWaitTimer below zero, a living tank that is
                        // not hurling, and no MERV or missile of its own still in flight. The
                        // check runs every step while fire is held, so the wait timer is what
                        // spaces repeated shots.
                        if (tanks[i].commandShoot && !tanks[i].weaponWheelActive && !tanks[i].isRolling && !tanks[i].isJumpAiming && tanks[i].fireWaitTimer < 0 && !tanks[i].Dead && tanks[i].tankstate != TankState.hurling && tanks[i].activeMerv == null && tanks[i].activeMissile == null)
                        {
                            // Since sin(5pi/2 - x) is cos x and cos(5pi/2 - x) is sin x,
                            // turretNorm_ is (cos, sin) of turretAngle minus pi, which is (-cos,
                            // -sin) of turretAngle. Projectiles start turretRadius, 24 pixels, out
                            // along it. Missiles start 36 pixels out.
                            float ang_ = (float)(tanks[i].turretAngle - (Math.PI));
                            Vector2 turretNorm_ = new Vector2((float)(Math.Sin((10.0f / 4.0f) * Math.PI - ang_)), (float)(Math.Cos((10.0f / 4.0f) * Math.PI - ang_)));

                            float turretRadius = 24;

                            tanks[i].startVibration(0.5f, 0.26f);

                            // Plain bombs have no stock check. For the other weapons a stock of -1
                            // means unlimited and is never decremented. A finite stock goes down
                            // by one, and once the selected slot reaches zero,
                            // changeWeaponBackwards moves the selection away. These checks index
                            // weaponsInStock by the ProjectileType value, so slot numbers and enum
                            // values must stay in step.
                            if (tanks[i].selectedWeapon == ProjectileType.bomb)
                            {
                                lock (bombs)
                                {
                                    // Speed is the turret direction times shotPower.X times
                                    // GameVariables.ShotPower, plus the tank's own velocity.
                                    bombs.Add(new ProjectileSprite(ProjectileType.bomb, tanks[i].bulletOriginPos + turretNorm_ * turretRadius, turretNorm_ * tanks[i].shotPower.X * GameVariables.ShotPower + tanks[i].velocity, tanks[i].facing, i, -1));
                                }
                                tanks[i].setWaitTimer(ProjectileType.bomb);
                                SoundMgr.slidingPlaySound(SoundEffectType.fireWeaponSmall, tanks[i].position.X);
                            }
                            else if (tanks[i].selectedWeapon == ProjectileType.largeBomb && (tanks[i].weaponsInStock[1] > 0 || tanks[i].weaponsInStock[1] == -1))
                            {
                                lock (largeBombs)
                                {
                                    largeBombs.Add(new ProjectileSprite(ProjectileType.largeBomb, tanks[i].bulletOriginPos + turretNorm_ * turretRadius, turretNorm_ * tanks[i].shotPower.X * GameVariables.ShotPower + tanks[i].velocity, tanks[i].facing, i, -1));
                                }
                                if (tanks[i].weaponsInStock[1] != -1)
                                    tanks[i].weaponsInStock[1]--;
                                tanks[i].setWaitTimer(ProjectileType.largeBomb);
                                if (tanks[i].weaponsInStock[(int)tanks[i].selectedWeapon] <= 0 && tanks[i].weaponsInStock[(int)tanks[i].selectedWeapon] != -1)
                                {
                                    tanks[i].changeWeaponBackwards();
                                }
                                SoundMgr.slidingPlaySound(SoundEffectType.fireWeapon, tanks[i].position.X);
                            }
                            else if (tanks[i].selectedWeapon == ProjectileType.mine && (tanks[i].weaponsInStock[2] > 0 || tanks[i].weaponsInStock[2] == -1))
                            {
                                lock (mines)
                                {
                                    mines.Add(new MineProjectileSprite(ProjectileType.mine, tanks[i].bulletOriginPos + turretNorm_ * turretRadius, turretNorm_ * (tanks[i].shotPower.X * GameVariables.ShotPower) + tanks[i].velocity, tanks[i].facing, i, GameVariables.MineFuseTime, null, -1, false, -1));
                                }
                                if (tanks[i].weaponsInStock[2] != -1)
                                    tanks[i].weaponsInStock[2]--;
                                tanks[i].setWaitTimer(ProjectileType.mine);
                                if (tanks[i].weaponsInStock[(int)tanks[i].selectedWeapon] <= 0 && tanks[i].weaponsInStock[(int)tanks[i].selectedWeapon] != -1)
                                {
                                    tanks[i].changeWeaponBackwards();
                                }
                                SoundMgr.slidingPlaySound(SoundEffectType.fireMine, tanks[i].position.X);
                            }
                            else if ((tanks[i].selectedWeapon == ProjectileType.missile && tanks[i].activeMissile == null) && (tanks[i].weaponsInStock[3] > 0 || tanks[i].weaponsInStock[3] == -1))
                            {
                                // Missiles use a fixed 1.3 instead of GameVariables.ShotPower and
                                // start 1.5 times further out. After creation they are moved by
                                // the tank's velocity. If the launch velocity still points against
                                // the tank's motion (negative dot product), the tank velocity is
                                // added once more. activeMissile makes the missile steerable and
                                // blocks new shots until it is cleared.
                                MissileProjectileSprite missile = new MissileProjectileSprite(ProjectileType.missile, tanks[i].bulletOriginPos + turretNorm_ * turretRadius * 1.5f, turretNorm_ * tanks[i].shotPower.X * 1.3f, tanks[i].facing, i, -1);
                                lock (missiles)
                                {
                                    missiles.Add(missile);
                                }
                                tanks[i].activeMissile = missile;
                                missile.position += tanks[i].velocity;
                                missile.velocity += tanks[i].velocity;
                                if (Vector2.Dot(missile.velocity, tanks[i].velocity) < 0)
                                {
                                    missile.velocity += tanks[i].velocity;
                                }
                                if (tanks[i].weaponsInStock[3] != -1)
                                    tanks[i].weaponsInStock[3]--;
                                if (tanks[i].weaponsInStock[(int)tanks[i].selectedWeapon] <= 0 && tanks[i].weaponsInStock[(int)tanks[i].selectedWeapon] != -1)
                                {
                                    tanks[i].changeWeaponBackwards();
                                }
                                SoundMgr.slidingPlaySoundFromSprite(SoundEffectType.Missile, missile.position.X, missile, true);
                                // Missiles set fireWaitTimer directly from
                                // GameConstants.WaitTimes[3] instead of going through
                                // setWaitTimer.
                                tanks[i].fireWaitTimer = GameConstants.WaitTimes[3];
                            }
                            else if (tanks[i].selectedWeapon == ProjectileType.merv && (tanks[i].weaponsInStock[4] > 0 || tanks[i].weaponsInStock[4] == -1))
                            {
                                ProjectileSprite merv = new ProjectileSprite(ProjectileType.merv, tanks[i].bulletOriginPos + turretNorm_ * turretRadius, turretNorm_ * tanks[i].shotPower.X * GameVariables.ShotPower + tanks[i].velocity, tanks[i].facing, i, -1);
                                lock (mervs)
                                {
                                    mervs.Add(merv);
                                }
                                // activeMerv lets a later fire press split this MERV, and blocks
                                // new shots in the meantime.
                                tanks[i].activeMerv = merv;
                                if (tanks[i].weaponsInStock[4] != -1)
                                    tanks[i].weaponsInStock[4]--;
                                tanks[i].setWaitTimer(ProjectileType.merv);
                                if (tanks[i].weaponsInStock[(int)tanks[i].selectedWeapon] <= 0 && tanks[i].weaponsInStock[(int)tanks[i].selectedWeapon] != -1)
                                {
                                    tanks[i].changeWeaponBackwards();
                                }
                                SoundMgr.slidingPlaySound(SoundEffectType.fireWeapon_merv, tanks[i].position.X);
                            }
                            else if (tanks[i].selectedWeapon == ProjectileType.nuke && (tanks[i].weaponsInStock[5] > 0 || tanks[i].weaponsInStock[5] == -1))
                            {
                                lock (nukes)
                                {
                                    nukes.Add(new ProjectileSprite(ProjectileType.nuke, tanks[i].bulletOriginPos + turretNorm_ * turretRadius, turretNorm_ * tanks[i].shotPower.X * GameVariables.ShotPower + tanks[i].velocity, tanks[i].facing, i, -1));
                                }
                                if (tanks[i].weaponsInStock[5] != -1)
                                    tanks[i].weaponsInStock[5]--;
                                tanks[i].setWaitTimer(ProjectileType.nuke);
                                if (tanks[i].weaponsInStock[(int)tanks[i].selectedWeapon] <= 0 && tanks[i].weaponsInStock[(int)tanks[i].selectedWeapon] != -1)
                                {
                                    tanks[i].changeWeaponBackwards();
                                }
                                SoundMgr.slidingPlaySound(SoundEffectType.nukeFire, tanks[i].position.X);
                                // A nuke launch replaces the 0.5 shot vibration started above with
                                // a stronger one.
                                tanks[i].startVibration(0.85f, 0.26f);
                            }
                        }
                    }
                }

                // Vibrate players when wave is active
                if (EMPs.Count > 0)
                {
                    // While any EMP exists, every living tank gets a light, long rumble each step.
                    for (int i = 0; i < numberOfPlayers; i++)
                    {
                        if (!tanks[i].Dead)
                        {
                            tanks[i].startVibration(0.2f, 0.80f);
                        }
                    }
                }

                //update tanks
                for (int i = 0; i < numberOfPlayers; i++)
                {
                    // The tank whose player paused the game (pausedBy) is updated without reading
                    // its controls. A value of -1 means nobody has paused.
                    bool runUpdateControls = (pausedBy != i);

                        tanks[i].update(gameTime, runUpdateControls);

                        if (tanks[i].tankstate == TankState.hurling)
                        {
                            // A hurling tank dies on the step its bottom check point is inside the
                            // landscape. It leaves a medium crater and damages other tanks and
                            // mines, credited to itself. Its state is then set back to normal, so
                            // this branch runs only once. Deaths on screen raise the replay
                            // interest.
                            if (isInsideLandscape(tanks[i].getTankCheckPoint(TankCheckPoint.BOTTOM)) && !tanks[i].Dead)//COLLISION the player will only die after the bottom of the player falls off the map (cuz of tank size), this seems like an improvement
                            {
                                if (isOnScreen(tanks[i].position))
                                {
                                    addInterestingEventToReplay(INTEREST_DEAD_TANK);
                                }

                                makeCrater(CraterSize.medium, tanks[i].position, true, tanks[i], false, true, -1);
                                SoundMgr.playCrowd(CrowdEvent.hurl_collide, 1f, tanks[i]);
                                if (NetworkMgr.IsNetworkGame && NetworkMgr.NetMap.NodeType == NodeType.HOST)//server sends death as soon as player dyes from hurling (so as not to wait for mines etc)                 
                                    NetworkMgr.host_send_gameScreen_command_tankDeath(tanks[i]);

                                tanks[i].Dead = true;
                                tanks[i].tankstate = TankState.normal;


                                if (!NetworkMgr.IsNetworkGame || !NetworkMgr.ONLY_CHECK_TANK_ON_EXPLOSION_HOST || NetworkMgr.NetMap.NodeType == NodeType.HOST)
                                {
                                    //check to see if explosion from this tank effects other tanks
                                    foreach (TankSprite effectedTank in tanks)
                                    {
                                        if (effectedTank != tanks[i])
                                        {
                                            effectedTank.checkTankOnExpolosion(tanks[i], CraterSize.medium, false, i);
                                        }
                                    }
                                }
                                //check to see if explosion from this tank effects mines
                                CollisionChecker.checkMinesOnExplosion(true, tanks[i], CraterSize.medium);
                            }
                        }
                }

                // Projectiles move after tanks and before any collision checks in this step.
                foreach (ProjectileSprite bomb in bombs)
                {
                    bomb.update(gameTime);
                }
                foreach (ProjectileSprite largeBomb in largeBombs)
                {
                    largeBomb.update(gameTime);
                }
                foreach (MissileProjectileSprite missile in missiles)
                {
                    missile.update(gameTime);
                }
                foreach (ProjectileSprite nuke in nukes)
                {
                    nuke.update(gameTime);
                }
                foreach (MineProjectileSprite mine in mines)
                {
                    mine.update(gameTime);
                }
                foreach (ProjectileSprite merv in mervs)
                {
                    merv.update(gameTime);
                    // A MERV splits on a new press of its owner's fire button (commandShoot now
                    // but not prevCommandShoot), never while an EMP exists. For a MERV owned on
                    // another machine the press is only reported through
                    // client_gameScreen_command_mervDetonate. The split itself runs where
                    // isProjLocal is true.
                    if (EMPs.Count == 0)
                    {
                        if (merv.active && merv.playerPos != -1 && !tanks[merv.playerPos].Dead && tanks[merv.playerPos].commandShoot && !tanks[merv.playerPos].prevCommandShoot)
                        {
                            if (NetworkMgr.IsNetworkGame && !NetworkMgr.isProjLocal(merv))
                                NetworkMgr.client_gameScreen_command_mervDetonate(merv);

                            if (!NetworkMgr.IsNetworkGame || NetworkMgr.isProjLocal(merv))//is local player
                            {
                                doMervDetonate(merv);
                                merv.setInactive(false, true);
                            }
                        }
                    }
                }


                foreach (Crate crate in crates)
                {
                    crate.update(gameTime);
                }

                // Collects the projectile lists for the sonic wave check. Mines are included for
                // that one call and removed right after it.
                List<List<Sprite>> listOfLists = new List<List<Sprite>>();
                listOfLists.Add(bombs);
                listOfLists.Add(largeBombs);
                listOfLists.Add(missiles);
                listOfLists.Add(nukes);
                listOfLists.Add(mervs);
                listOfLists.Add(mines);

                // Only the host or a non-network game should handle what happens when you pick up crates
                if (!NetworkMgr.IsNetworkGame || NetworkMgr.NetMap.NodeType == NodeType.HOST)
                {
                    // Pickups run only on the host or offline, and clients learn of them through
                    // host_send_gameScreen_command_crateBuff. A crate can only be collected while
                    // it is active and isInThisDimention. Every living tank touching it in this
                    // pass is handled.
                    foreach (Crate crate in crates)
                    {
                        if (crate.IsActive && crate.isInThisDimention)
                        {
                            foreach (TankSprite tank in tanks)
                            {
                                if (!tank.Dead && tank.boundingSphere.Intersects(crate.boundingSphere))
                                {
                                    switch (crate.crateType)
                                    {
                                        case CrateType.ENERGY:
                                            // Energy is only taken when it is below 100. Adding
                                            // 100 and then clamping fills it to exactly 100, so 40
                                            // becomes 100. A tank already full still uses up the
                                            // crate below but gains nothing.
                                            if (tank.energy < 100f)
                                            {
                                                SoundMgr.slidingPlaySoundFromSprite(SoundEffectType.zap, crate.position.X, tank, true);

                                                tank.energy += 100f;
                                                if (tank.energy > 100f)
                                                {
                                                    tank.energy = 100f;
                                                }

                                                if (NetworkMgr.IsNetworkGame && NetworkMgr.NetMap.NodeType == NodeType.HOST)
                                                    NetworkMgr.host_send_gameScreen_command_crateBuff(tank, CrateType.ENERGY, -1);
                                            }
                                            break;
                                        case CrateType.MONEY:
                                            SoundMgr.slidingPlaySoundFromSprite(SoundEffectType.coins, crate.position.X, tank, true);
                                            // The money is 30 times MoneyRate, truncated. A rate
                                            // of 1.25 gives 37.
                                            float moneyGiven = (int)(30 * GameVariables.MoneyRate);
                                            tank.money += (int)moneyGiven;
                                            new FloatingText("$" + (int)moneyGiven, tank.drawPosition, tank.color);
                                            if (NetworkMgr.IsNetworkGame && NetworkMgr.NetMap.NodeType == NodeType.HOST)
                                                NetworkMgr.host_send_gameScreen_command_crateBuff(tank, CrateType.MONEY, -1);
                                            break;
                                        case CrateType.HEALTH:
                                            {
                                                // A health crate brings a hurling tank back to
                                                // normal state. A knocked-down tank is set to one
                                                // eighth of GameVariables.tankHealth. Any other tank
                                                // gains 80, clamped, so with a tankHealth of 100, 50
                                                // becomes 100 and 10 becomes 90.
                                                if (tank.health < GameVariables.tankHealth)
                                                {
                                                    if (tank.tankstate == TankState.hurling)
                                                    {
                                                        tank.tankstate = TankState.normal;
                                                        SoundMgr.playCrowd(CrowdEvent.live_again, 1f, tank, null);
                                                    }
                                                    SoundMgr.slidingPlaySoundFromSprite(SoundEffectType.healing, crate.position.X, tank, true);

                                                    if (tank.KnockedDown)
                                                    {
                                                        tank.health = GameVariables.tankHealth / 8;
                                                        tank.KnockedDown = false;
                                                    }
                                                    else
                                                    {
                                                        tank.health += 80f;
                                                        if (tank.health > GameVariables.tankHealth)
                                                        {
                                                            tank.health = GameVariables.tankHealth;
                                                        }
                                                    }

                                                    if (NetworkMgr.IsNetworkGame && NetworkMgr.NetMap.NodeType == NodeType.HOST)
                                                        NetworkMgr.host_send_gameScreen_command_crateBuff(tank, CrateType.HEALTH, -1);
                                                }
                                                break;
                                            }
                                        case CrateType.WEAPON:
                                            // buffAlreadyMax stays true unless some slot from 2 up
                                            // is finite (neither -1 nor -2) and below its
                                            // GameConstants.MaxAllowedWeapons cap. Only then is a
                                            // weapon handed out.
                                            bool buffAlreadyMax = true;
                                            for (int i = 0; i < tank.weaponsInStock.Length; i++)
                                            {//check if any not max
                                                if (i >= 2 && tank.weaponsInStock[i] != -1 && tank.weaponsInStock[i] != -2 && tank.weaponsInStock[i] < GameConstants.MaxAllowedWeapons[i])
                                                {
                                                    buffAlreadyMax = false;
                                                    break;
                                                }
                                            }

                                            if (!buffAlreadyMax) //only if not all weapons max out the crate
                                            {
                                                SoundMgr.slidingPlaySoundFromSprite(SoundEffectType.reload2, crate.position.X, tank, true);

                                                Dictionary<TankSprite, float> disadvantageReasons = new Dictionary<TankSprite, float>();
                                                List<TankSprite> disPlayers = getDisadvantagePlayers(out disadvantageReasons);

                                                // Slots 0 and 1 get no weight and are left out of
                                                // chancePairs. Normally slots 2 to 6 have odds of 5,
                                                // 10, 12, 5 and 10 out of 42. For a disadvantaged
                                                // tank slot 6 rises to 40, giving it 40 out of 72.
                                                int[] weightProb = { 0, 0, 5, 10, 12, 5, 10 };
                                                if (disPlayers.Contains(tank))
                                                    weightProb[6] = 40;//more random telps

                                                List<KeyValuePair<int, int>> chancePairs = new List<KeyValuePair<int, int>>();
                                                for (int i = 0; i < weightProb.Length; i++) if (weightProb[i] != 0) chancePairs.Add(new KeyValuePair<int, int>(i, weightProb[i]));
                                                int randWeapIndx;
                                                // The loop redraws until the pick is below its cap.
                                                // The check above makes sure such a slot exists
                                                // among the slots that can be handed out.
                                                do
                                                {
                                                    randWeapIndx = theGame.weightedRandom(chancePairs);
                                                }
                                                while (tank.weaponsInStock[randWeapIndx] == -1 || tank.weaponsInStock[randWeapIndx] == -2 || tank.weaponsInStock[randWeapIndx] == GameConstants.MaxAllowedWeapons[randWeapIndx]);
                                               
                                                // Host sends index of crate buff it picked up, the others simply compare this locally with their own int version 
                                                if (NetworkMgr.IsNetworkGame && NetworkMgr.NetMap.NodeType == NodeType.HOST)
                                                    NetworkMgr.host_send_gameScreen_command_crateBuff(tank, CrateType.WEAPON, randWeapIndx);

                                                // The increment is clamped to the slot's cap. For
                                                // every slot except 6, the new weapon is also
                                                // selected and its wait timer set.
                                                tank.weaponsInStock[randWeapIndx]++;
                                                if (tank.weaponsInStock[randWeapIndx] > GameConstants.MaxAllowedWeapons[randWeapIndx])
                                                {
                                                    tank.weaponsInStock[randWeapIndx] = GameConstants.MaxAllowedWeapons[randWeapIndx];
                                                }
                                                
                                                if (randWeapIndx != 6)///standard weapons only
                                                {
                                                    tank.selectedWeapon = (ProjectileType)randWeapIndx;
                                                    tank.setWaitTimer((ProjectileType)randWeapIndx);
                                                }
                                                //notification of new weapon collected shown here
                                                tank.crateWeaponIconTranspar = 1.42f;
                                                tank.crateLastWeaponCollected = randWeapIndx;
                                                //end//notification of new weapon collected shown here
                                            }
                                            break;
                                    }
                                    // Every pickup vibrates the tank and deactivates the crate,
                                    // even when no buff was given. A crate that is still
                                    // portalling is not queued for deletion here, but the destroy
                                    // effect plays either way.
                                    tank.startVibration(0.4f, 0.235f);
                                    crate.setInactive();

                                    //crate destroy effect
                                    if (!crate.isPortalling)
                                    {
                                        deleteList.Add(crate);
                                        removeStuffOnDeleteListFLAG = true;
                                    }
                                    crateDestroyEffect(crate, false, false, Vector2.Zero);
                                }
                            }
                        }
                    }
                }

                foreach (TankSprite tank in tanks)
                {
                    // Tanks check their collisions before any projectile does.
                    tank.checkCollisions();
                }

                //check each projectile to see if it has collided with something
                foreach (List<Sprite> projList in CollisionChecker.getAllProjectileLists())
                {
                    // The lists here come from CollisionChecker.getAllProjectileLists, not from
                    // listOfLists.
                    foreach (ProjectileSprite proj in projList)
                    {
                        proj.checkCollisions();
                    }
                }

                collisionChecker.checkSonicWavesAgainstStuff(SonicWaves, plane, listOfLists, tanks, mines, gameTime);//pass mines to list of lists as the only place it is needed
                listOfLists.Remove(mines);

                // Deletions queued by pickups in this step are carried out, together with queued
                // additions, before craters are cut. The flag is then cleared so this only happens
                // when something asked for it.
                if (removeStuffOnDeleteListFLAG)
                {
                    removeItemsOnDeleteList();
                    addItemsOnAddList();
                    removeStuffOnDeleteListFLAG = false;
                }


                // Craters queued in CollisionChecker.craters are cut in the order they were added.
                // Each is removed after it is made, so the queue is empty before the EMP check.
                while (CollisionChecker.craters.Count > 0)
                {
                    makeCrater(CollisionChecker.craters[0].craterSize, CollisionChecker.craters[0].craterPosition, CollisionChecker.craters[0].playSound, CollisionChecker.craters[0].proj, false, true, -1);
                    CollisionChecker.craters.RemoveAt(0);
                }



                collisionChecker.checkEMPAgainstStuff(EMPs, mines, missiles, mervs, tanks);

                // Mines that drift past the wider off-screen margin are set inactive.
                foreach (ProjectileSprite mine in mines)
                {
                    if (!isOnScreenWithExtraWidth(mine.position))
                    {
                        mine.setInactive(false);
                    }
                }

                foreach (MotionBlur blur in moBlur)
                {
                    blur.Update();
                }

                if (GameVariables.landscapeType == LandscapeType.Gothic)
                {
                    // Lightning only happens while nobody has paused and the round is running.
                    // random.Next(300) == 1 gives a 1 in 300 chance each step. The flash sets the
                    // background to white, and every step then scales it by 0.98, so after 35
                    // steps it is at about half brightness. The thunder's position comes from
                    // draw_random rather than random.
                    if (pausedBy == -1 && gameBegun)
                    {
                        // Lightning
                        if (random.Next(300) == 1)
                        {
                            backgroundColor = Color.White;
                            SoundMgr.slidingPlaySound(SoundEffectType.lightning, (float)(1600 * draw_random.NextDouble()));
                        }
                        backgroundColor = new Color(backgroundColor.ToVector3() * 0.98f);
                        // Bloom is worked out fresh each step from the active preset plus the
                        // background's red fraction. A full white flash (R = 255) adds 0.04 to
                        // intensity, lowers the threshold by 0.04, and adds 0.5 blur and 0.1
                        // saturation. All of these fade along with the background.
                        float backgroundRedFraction = backgroundColor.R / 255f;
                        bloom.Settings.BloomIntensity = bloom.ActiveSettings.BloomIntensity + backgroundRedFraction * 0.04f;
                        bloom.Settings.BloomThreshold = bloom.ActiveSettings.BloomThreshold - backgroundRedFraction * 0.04f;
                        bloom.Settings.BlurAmount = bloom.ActiveSettings.BlurAmount + backgroundRedFraction * 0.5f;
                        bloom.Settings.BloomSaturation = bloom.ActiveSettings.BloomSaturation + backgroundRedFraction * 0.1f;

                        //end lightning
                    }
                }


                // Every explosion list is treated as holding AnimatedSprite entries. Any other
                // sprite type in them would throw on the cast.
                foreach (Sprite tinyExplo in tinyExplosions)
                {
                    ((AnimatedSprite)tinyExplo).update(gameTime);
                }
                foreach (Sprite explo in smallExplosions)
                {
                    ((AnimatedSprite)explo).update(gameTime);
                }
                foreach (Sprite smallish in smallishExplosions)
                {
                    ((AnimatedSprite)smallish).update(gameTime);
                }
                foreach (Sprite mediumExplo in mediumExplosions)
                {
                    ((AnimatedSprite)mediumExplo).update(gameTime);
                }
               
                foreach (Sprite largeExplo in largeExplosions)
                {
                    ((AnimatedSprite)largeExplo).update(gameTime);
                }
                foreach (FireRingSprite fireRing in fireRings)
                {
                    // Fire rings count down their lifetime and grow by 6 scale units per second.
                    // The 1.5 second nuke ring below grows by 9 before it is queued for deletion.
                    fireRing.lifetime -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                    fireRing.update(gameTime);
                    fireRing.scale += (float)gameTime.ElapsedGameTime.TotalSeconds * 6;
                    if (fireRing.lifetime < 0)
                        deleteList.Add(fireRing);
                }
                foreach (EMP emp in EMPs)
                {
                    emp.update(gameTime);
                }
                foreach (SonicWave sw in SonicWaves)
                {
                    sw.update(gameTime);
                }

                FloatingText.updateAll(gameTime);

                // doNukeEffects is a one-shot request. It restarts the flash, adds a 1.5 second
                // fire ring at nukeEffectsPos, and clears the flag.
                if (doNukeEffects)
                {
                    nukeFlashTimer.reset();
                    nukeFlashTimer.start();
                    nukeFlashActive = true;
                    FireRingSprite newFireRing = new FireRingSprite(1, 1, 1f, fireRingsPIC, random);
                    fireRings.Add(newFireRing);
                    newFireRing.lifetime = 1.5f;
                    newFireRing.position = nukeEffectsPos;
                    doNukeEffects = false;
                    // Only particles whose colour is exactly LightGray are pushed, away from the
                    // blast, by 100000 divided by the squared distance. A particle 100 pixels out
                    // gains 10, and one at 50 pixels gains 40.
                    foreach (SmokeParticle sp in smokeParticles)
                    {
                        if (sp.color == Color.LightGray)
                        {
                            Vector2 vec = sp.position - nukeEffectsPos;
                            float dist = vec.LengthSquared();
                            if (vec != Vector2.Zero)
                                vec.Normalize();

                            sp.velocity += vec * 100000f / dist;
                        }
                    }
                    foreach (SmallParticle sp in smallParticles)
                    {
                        if (sp.color == Color.LightGray)
                        {
                            Vector2 vec = sp.position - nukeEffectsPos;
                            float dist = vec.LengthSquared();
                            if (vec != Vector2.Zero)
                                vec.Normalize();

                            sp.direction += vec * 100000f / dist;
                        }
                    }
                }

                // The delete and add lists are processed again at the end of every step. This
                // picks up expired fire rings and anything queued since the earlier pass.
                removeItemsOnDeleteList();
                addItemsOnAddList();

                //awards living players in survival game money each time the timer runs out
                if (gamemode == Gamemode.Survival)
                {
                    // In Survival, each time survivalMoneyTimer runs out every living tank gets 10
                    // times MoneyRate, truncated, and the timer restarts.
                    survivalMoneyTimer.update(gameTime);
                    if (survivalMoneyTimer.timeUp())
                    {
                        foreach (TankSprite tank in tanks)
                        {
                            if (!tank.Dead)
                            {
                                float moneyGiven = 10 * GameVariables.MoneyRate;
                                tank.money += (int)moneyGiven;
                                new FloatingText("$" + (int)moneyGiven, tank.drawPosition, tank.color);
                            }
                        }
                        survivalMoneyTimer.reset();
                    }
                }


                //handle the start of game timers and display
                if (!gameBegun)
                {
                    // During the countdown the flash timer runs at 1.5 times speed, and
                    // roundEffectPos slides right by 19.53125 pixels per step, which is 1250
                    // pixels over 64 steps.
                    nukeFlashTimer.update(gameTime, 1.5f);
                    roundEffectPos.X += 19.53125f;

                    // The landscape sting plays once, on the first step where the countdown is
                    // between 4.1 and 7.2. That step also moves roundEffectPos back to (-180, 384)
                    // and loads the bloom preset indexed by the landscape type.
                    if (!stingPlayed && roundBeginTimer.currentTime < 7.2f && roundBeginTimer.currentTime > 4.1f)
                    {
                        roundEffectPos = new Vector2(-180, 384);
                        bloom.ActiveSettings = BloomSettings.PresetSettings[(int)GameVariables.landscapeType];
                        switch (GameVariables.landscapeType)
                        {
                            case LandscapeType.Woodland:
                                SoundMgr.slidingPlaySound(SoundEffectType.sting_woodland, 800);
                                break;
                            case LandscapeType.Winter:
                                SoundMgr.slidingPlaySound(SoundEffectType.sting_snowy, 800);
                                break;
                            case LandscapeType.WildWest:
                                SoundMgr.slidingPlaySound(SoundEffectType.sting_wildwest, 800);
                                break;
                            case LandscapeType.Gothic:
                                SoundMgr.slidingPlaySound(SoundEffectType.sting_gothic, 800);
                                break;
                            case LandscapeType.Cheesetastic:
                                SoundMgr.slidingPlaySound(SoundEffectType.sting_cheese, 800);
                                break;
                        }
                        if (gamemode == Gamemode.Shuffle)
                        {
                            SoundMgr.playAnouncer(lastShuffledGameMode);
                        }
                        stingPlayed = true;
                    }
                    // The network start handshake only runs while roundBeginTimer is exactly 7.5.
                    // The host waits until every client has reported loaded, then sends the start
                    // command once. After more than 10 seconds of waiting it drops the players
                    // that have not loaded. A client reports loading complete whenever the flash
                    // is not active.
                    if (NetworkMgr.IsNetworkGame && roundBeginTimer.currentTime == 7.5)
                    {
                        if (NetworkMgr.NetMap.NodeType == NodeType.HOST)
                        {
                            if (NetworkMgr.areAllClientsLoaded() && !NetworkMgr.startCommandSent)
                            {
                                NetworkMgr.startCommandSent = true;
                                NetworkMgr.host_gameScreen_commenceCountdown();
                                NetworkMgr.timeWaitingOnGameStart = 0;
                            }
                            else
                            {
                                NetworkMgr.timeWaitingOnGameStart += (float)gameTime.ElapsedGameTime.TotalSeconds;
                                if (NetworkMgr.timeWaitingOnGameStart > 10f)
                                {
                                    NetworkMgr.forceDropNonLoadedPlayers();
                                }
                            }
                        }
                        else
                        {
                            if (!nukeFlashActive && roundBeginTimer.currentTime == 7.5)
                            {
                                NetworkMgr.client_gameScreen_loadingcomplete();
                                NetworkMgr.loadingCompleteCommandSent = true;
                            }
                        }
                    }

                    // Each count sound plays on the step where the timer crosses a whole second,
                    // found by comparing with prevRoundBeginTimer from the previous step. The
                    // else-if chain allows at most one cue per step. The second argument is an x
                    // position, as in the firing code.
                    if (roundBeginTimer.currentTime < 4d && prevRoundBeginTimer >= 4)
                    {
                        SoundMgr.slidingPlaySound(SoundEffectType.three, 800);
                    }
                    else if (roundBeginTimer.currentTime < 3d && prevRoundBeginTimer >= 3)
                    {
                        SoundMgr.slidingPlaySound(SoundEffectType.two, 0);
                    }
                    else if (roundBeginTimer.currentTime < 2d && prevRoundBeginTimer >= 2)
                    {
                        SoundMgr.slidingPlaySound(SoundEffectType.one, 1600);
                    }
                    else if (roundBeginTimer.currentTime < 1d && prevRoundBeginTimer >= 1)
                    {
                        SoundMgr.slidingPlaySound(SoundEffectType.go, 800);
                    }
                    else if (!gameBegun && roundBeginTimer.currentTime < 0)
                    {
                        // Below zero the round begins. Replay fast-forward is cleared and crates
                        // start. The first wait comes from integer random.Next, so it runs from
                        // MinTimeBetweenCrates up to MaxTimeBetweenCrates minus 1. The mine fuse
                        // and the plane drop count are set to 35 seconds and 17 offline, or 18 and
                        // 10 online.
                        gameBegun = true;
                        replayRequestEnd = false;

                        // Start making crates
                        double timeBeforeFirstCrate = (random.Next(GameVariables.MinTimeBetweenCrates, GameVariables.MaxTimeBetweenCrates));
                        timeBetweenCrates.completeResetTo(timeBeforeFirstCrate);
                        timeBetweenCrates.start();

                        if (!NetworkMgr.IsNetworkGame)
                        {
                            GameVariables.MineFuseTime = 35f;
                            GameVariables.planeNumDroppedOnExplosion = 17;
                        }
                        else
                        {
                            GameVariables.MineFuseTime = 18f;
                            GameVariables.planeNumDroppedOnExplosion = 10;
                        }

                        String music;
                        // Uses the music the host chose when one was received, otherwise the local
                        // choice.
                        if (NetworkMgr.IsNetworkGame && NetworkMgr.inGameMusicStr != null)
                        {
                            music = NetworkMgr.inGameMusicStr;
                        }
                        else
                        {
                            music = getInGameMusicStr();
                        }

                        SoundMgr.playMusic(music, true, "Audio/Music");
                    }

                    prevRoundBeginTimer = (float)roundBeginTimer.currentTime;
                }

                if (!replayMode)
                {
                    // In live steps the current interest is appended, and it becomes the playback
                    // speed for the same frame in the replay. It is then reset to zero for the
                    // next step.
                    replayInterest.Add(currentReplayInterest);
                    currentReplayInterest = 0;
                }

                // aiTanks counts tanks that have an ai, so that replay skip votes only need a
                // majority of human players.
                int aiTanks = 0;
                foreach (TankSprite tank in tanks)
                {
                    if (tank.ai != null)
                    {
                        aiTanks++;
                    }
                }
                if (replayMode)
                {
                    // Check if will end replay early
                    foreach (TankSprite tank in tanks)
                    {
                        // A pad holding A adds its tank's vote once. The skip countdown restarts
                        // when the votes exceed half the human count, using integer division, so 3
                        // humans need 2 votes and 4 need 3. When it runs out, replayRequestEnd
                        // makes the step loop fast-forward.
                        GamePadState input = Input.getGpadState(tank.playerIndex);
                        if (input.IsButtonDown(Buttons.A))
                        {
                            if (!replaySkipVotes.Contains(tank))
                            {
                                replaySkipVotes.Add(tank);
                            }
                            if (replaySkipVotes.Count > (numberOfPlayers - aiTanks) / 2)
                            {
                                skipReplayCountdownTimer.reset();
                                skipReplayCountdownTimer.start();
                            }
                        }
                    }
                }
                if (skipReplayCountdownTimer.isRunning)
                {
                    if (skipReplayCountdownTimer.timeUp())
                    {
                        replayRequestEnd = true;
                        replaySkipVotes.Clear();
                        skipReplayCountdownTimer.stop();
                        skipReplayCountdownTimer.reset();
                    }
                }

                shopScreenTimer.update(gameTime);
                shopScreenTimer2.update(gameTime);

                // Dead takes precedence, so a tank that is both dead and hurling counts only as
                // dead.
                int deadCount = 0, hurlingCount = 0;
                for (int i = 0; i < numberOfPlayers; i++)
                {
                    if (tanks[i].Dead)
                    {
                        deadCount++;
                    }
                    else if (tanks[i].tankstate == TankState.hurling)
                    {
                        hurlingCount++;
                    }
                }

                // Run at the same time as the round won message
                if (shopScreenTimer.isRunning)
                {
                    // While the round-over timer runs, any hurling tank sends it back to the
                    // start. Despite its name, percTimeLeft is the fraction of time that has
                    // passed, rising from 0 to 1. With totalTime 4 and currentTime 1.8 it is 0.55,
                    // inside the 0.5 to 0.6 window where the crowd announces a draw or the
                    // survivor, unless a crowd effect is already playing.
                    if (hurlingCount > 0)
                    {
                        shopScreenTimer.reset();
                    }
                    else
                    {
                        // Increasing from 0 to 1
                        double percTimeLeft = 1 - (shopScreenTimer.currentTime / shopScreenTimer.totalTime);
                        if (percTimeLeft > 0.5 && percTimeLeft < 0.6f)
                        {
                            int roundAlive = 0;
                            int roundAliveIdx = -1;
                            for (int i = 0; i < numberOfPlayers; i++)
                            {
                                if (!tanks[i].Dead && tanks[i].tankstate != TankState.hurling)
                                {
                                    roundAlive++;
                                    roundAliveIdx = i;
                                }
                            }
                            if (!SoundMgr.crowdEffectIsPlaying())
                            {
                                if (roundAlive == 0)
                                {
                                    SoundMgr.playCrowd(CrowdEvent.round_draw, 1f, null);
                                }
                                else
                                {
                                    SoundMgr.playCrowd(CrowdEvent.round_winner, 1f, tanks[roundAliveIdx]);
                                }
                            }
                        }
                    }
                }
                else if (hurlingCount == 0 && deadCount >= numberOfPlayers - 1)
                {
                    // The round is over once nobody is hurling and at most one tank is alive.
                    // prevDeadTanksCount is saved here so that a later death resets the timer.
                    shopScreenTimer.start();
                    replayOptedIn = false;
                    prevDeadTanksCount = deadCount;
                }

                prevHurlingTanksCount = hurlingCount;

                if (prevDeadTanksCount != deadCount)
                {
                    // A survivor has died while the winner displays - reset the timer
                    shopScreenTimer.reset();
                    prevDeadTanksCount = deadCount;
                }

                // When the timer runs out, crate spawning stops. Outside replays the winner is the
                // highest-index tank that is neither dead nor hurling. That tank gets a round and,
                // in the three listed modes, 25 times MoneyRate. On a draw, or when an AI wins,
                // roundWinner then goes back to the previous winner, though the AI keeps its
                // round.
                if (shopScreenTimer.timeUp())
                {
                    timeBetweenCrates.stop();
                    timeBetweenCrates.reset();

                    if (!replayMode)
                    {
                        prevRoundWinner = roundWinner;
                        roundWinner = -1;//show no one is living
                        for (int i = 0; i < numberOfPlayers; i++)
                        {
                            if (!tanks[i].Dead)
                            {
                                if (tanks[i].tankstate != TankState.hurling)
                                {
                                    roundWinner = i;
                                }
                            }
                        }

                        // proceed with a round win
                        if (roundWinner != -1)
                        {
                            tanks[roundWinner].roundsWon++;

                            //give the player who is left alive some money
                            if (gamemode == Gamemode.Basic_Survival || gamemode == Gamemode.Jet_Skirmish || gamemode == Gamemode.Survival)
                            {
                                tanks[roundWinner].money += (int)(25 * GameVariables.MoneyRate); //roundWinner's money is incremented
                            }
                        }

                        // Draws go to the previous player
                        if (roundWinner == -1 || tanks[roundWinner].ai != null)
                        {
                            roundWinner = prevRoundWinner;
                        }
                    }

                    // End of round here
                    Logger.Info("End of round");
                    if (NetworkMgr.IsNetworkGame)
                    {
                        // The host draws the next round's seed, stores it in
                        // shopScreenTimer2.linkedObject, and sends it with the next-round command.
                        // Clients re-arm shopScreenTimer to 1.5 seconds and never start
                        // shopScreenTimer2 here.
                        if (NetworkMgr.NetMap.NodeType == NodeType.HOST)
                        {
                            int netSeed = random.Next();
                            shopScreenTimer2.linkedObject = netSeed;
                            Logger.Info("Host set new round seed to '" + netSeed + "' and forwarding progress-msg to clients");
                            NetworkMgr.host_gameScreen_command_nextRound(gameTime, netSeed);
                            NetworkMgr.removeDroppedTanks();
                        }
                        else
                        {
                            shopScreenTimer.resetTo(1.5);//little delay for clean exit, while host finishes calculations
                        }
                    }

                    if (!NetworkMgr.IsNetworkGame || NetworkMgr.NetMap.NodeType == NodeType.HOST)
                    {
                        //only host proceeds with timer2 (others receive msg from host, and are not responsible for managing timer)
                        if (NetworkMgr.IsNetworkGame && NetworkMgr.NetMap.NodeType == NodeType.HOST)
                            Logger.Info("This machine is host. Starting NextLevTimer..");
                        //make sure an individual player isn't paused
                        pausedBy = -1;

                        shopScreenTimer2.start();
                        shopScreenTimer.reset();
                        shopScreenTimer.stop();
                    }
                }
                else
                {
                    // Every step that does not end the round checks replay parity. Recording
                    // appends random.Next(), and playback draws random.Next() at the same point
                    // and compares it with the recorded value. Both modes draw here, so the
                    // generator stays aligned. The first mismatch sets replayLostParity and is
                    // logged once. replayFrameNo only advances on these steps.
                    if (replayMode)
                    {
                        // Verify if we are still in sync
                        if (!replayLostParity)
                        {
                            bool inSync = false;
                            if (replayFrameNo < replayParityInts.Count)
                            {
                                inSync = replayParityInts[replayFrameNo] == random.Next();
                            }
                            if (!inSync)
                            {
                                replayLostParity = true;
                                Logger.Warn("Lost parity at frame " + replayFrameNo);
                            }
                        }
                    }
                    else
                    {
                        replayParityInts.Add(random.Next());
                    }

                    replayFrameNo++;
                }


                // When the shop delay ends, finishRound gets the host's seed in network games, so
                // linkedObject must hold an int by then. Offline it gets null.
                if (shopScreenTimer2.timeUp())
                {
                    int? seedIfNetGame = null;
                    if (NetworkMgr.IsNetworkGame)
                    {
                        seedIfNetGame = (int)shopScreenTimer2.linkedObject;
                        Logger.Info("'NextLevTimer' finished. Applying random seed '" + seedIfNetGame + "' and calling 'finishRound()'");
                    }

                    finishRound(gameTime, seedIfNetGame);
                    shopScreenTimer2.reset();
                    shopScreenTimer2.stop();
                }

                // Set after every step that completes.
                gameUpdateDone = true;
            }
            // handle stuff that should be running at speed 1
            planeWarningSW.update();
            playerFlashersSW.update();
            // warnScale pulses as sin(warnSineCount) times warnAmplitude around 0.40. The phase
            // wraps at 2pi so the float doesn't keep growing. This and the lines around it run
            // once per call, outside the step loop, so they keep real speed during replays.
            warnSineCount += warnFrequency;
            warnScale = (float)((Math.Sin(warnSineCount) * warnAmplitude) + 0.40f);
            if ((warnSineCount) > (float)(2f * Math.PI))
            {
                warnSineCount = warnSineCount - (float)(2f * Math.PI);
            }
            collisionChecker.Update();

            landscape.DoDespeckle();
            // Cleared at the end of every call, after the landscape's despeckle pass.
            levelIsInitialising = false;
        }
    }
}
