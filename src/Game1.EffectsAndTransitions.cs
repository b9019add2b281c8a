/*
 * Runs Game1's short-lived visual effects, crater handling, level-generation seeding, screen
 * transitions, setup-screen slot checks, resets and replay-interest shaping. A crater request goes
 * through makeCrater, which uses the network role to decide whether to deform terrain, play
 * explosion and dirt effects, and tell peers. The effect helpers index particleSystems by fixed
 * positions (0 smoke, 1 explosion, 2 crate chunks, 3 dirt), so resetParticles must have run before
 * any of them. resetEverything and resetEffects restore shared fields between games and rounds.
 * activateTransition snapshots the last frame before it changes gameState.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using RoboCritters.Particles;

namespace RoboCritters
{
    public partial class Game1 : Game
    {
        /// <summary>
        /// Moves each queued ProjectileSprite into its own ownerList, then empties addList. Entries
        /// that are not projectiles are dropped without being added anywhere.
        /// </summary>
        public static void addItemsOnAddList()
        {
            foreach (Sprite sprite in addList)
            {
                ProjectileSprite projectileSprite = sprite as ProjectileSprite;
                if (projectileSprite != null)
                {
                    // The owner list is locked while it grows, as mines is locked in
                    // planeDropsContentsOnExplosion.
                    lock (projectileSprite.ownerList)
                    {
                        projectileSprite.ownerList.Add(projectileSprite);
                    }
                }
            }

            // The list is cleared only after the whole loop, so each queued sprite is handled once
            // per call.
            addList.Clear();
        }

        /// <summary>
        /// Convenience overload that passes actualDestTerrain true and dontForwardNetData false, so
        /// the normal host/offline rules decide deformation and a local projectile's crater is
        /// forwarded to peers.
        /// </summary>
        public void makeCrater(CraterSize craterSize, Vector2 position, bool playSound, Sprite causedBy, bool destructTerrain, bool doEffects, int projId)
        {
            makeCrater(craterSize, position, playSound, causedBy, destructTerrain, doEffects, projId, true, false);
        }
        /// <summary>
        /// Resolves one crater. Deformation runs when destructTerrain forces it, or when
        /// actualDestTerrain and destructible terrain are both set and this node is offline or the
        /// host. Effects run offline or on the host, or when doEffects asks for them. Example: a
        /// client calling with destructTerrain false and doEffects true gets effects but no
        /// deformation, and still forwards the crater if its own projectile caused it.
        /// </summary>
        public void makeCrater(CraterSize craterSize, Vector2 position, bool playSound, Sprite causedBy, bool destructTerrain, bool doEffects, int projId, bool actualDestTerrain, bool dontForwardNetData)
        {
            // The cache for the crater area is cleared before either branch, even when no
            // deformation follows.
            Landscape.theLandscape.clearCache(position, craterSize);
            if ((actualDestTerrain && GameVariables.destructibleTerrain && (!NetworkMgr.IsNetworkGame || NetworkMgr.NetMap.NodeType == NodeType.HOST)) || destructTerrain)
            {
                makeCrater_deformation(craterSize, position, causedBy, projId);
            }

            if ((!NetworkMgr.IsNetworkGame || NetworkMgr.NetMap.NodeType == NodeType.HOST) || doEffects)
            {
                makeCrater_effects(craterSize, position, playSound);
            }

            // Only projectile causes that isProjLocal accepts are forwarded. A null or
            // non-projectile cause sends nothing.
            if (NetworkMgr.IsNetworkGame && !dontForwardNetData && causedBy != null)
            {
                ProjectileSprite projectileSprite = null;
                if (causedBy is ProjectileSprite)
                {
                    projectileSprite = (ProjectileSprite)causedBy;
                    if (NetworkMgr.isProjLocal(projectileSprite))
                    {
                        // Missiles are sent with the last argument false, and every other
                        // projectile type with true.
                        if (projectileSprite.projectileType == ProjectileType.missile)
                        {
                            NetworkMgr.p2p_gameScreen_command_landscapeDeformation(projectileSprite, projectileSprite.playerPos, craterSize, position, false);
                        }
                        else
                        {
                            NetworkMgr.p2p_gameScreen_command_landscapeDeformation(projectileSprite, projectileSprite.playerPos, craterSize, position, true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Carves the crater and, on a host once gameBegun is set, broadcasts it with the
        /// projectile (or null) and projId. Nothing happens when destructibleTerrain is off, even
        /// if makeCrater was forced here by destructTerrain.
        /// </summary>
        public void makeCrater_deformation(CraterSize craterSize, Vector2 position, Sprite causedBy, int projId)
        {
            ProjectileSprite projectileSprite = null;
            if (causedBy != null && causedBy is ProjectileSprite)
            {
                projectileSprite = (ProjectileSprite)causedBy;
            }

            if (GameVariables.destructibleTerrain)
            {
                landscape.makeCrater(position, craterSize, causedBy);
                if (NetworkMgr.IsNetworkGame && NetworkMgr.NetMap.NodeType == NodeType.HOST && gameBegun)
                {
                    NetworkMgr.host_gameScreen_command_landscapeDeformation(projectileSprite, craterSize, position, projId);
                }
            }
        }

        /// <summary>
        /// Plays the explosion and sound for the size and throws dirt pieces. Sizes not listed in
        /// the switch keep the default of 10 pieces with no explosion or sound. Large craters use
        /// largeExplosionEffect instead of ExplosionEffect.
        /// </summary>
        public void makeCrater_effects(CraterSize craterSize, Vector2 position, bool playSound)
        {
            random.Next(0, 2);

            int numberOfDirtPieces = 10;
            switch (craterSize)
            {
                case CraterSize.tiny:
                    ExplosionEffect(position, CraterSize.tiny);
                    numberOfDirtPieces = 0;
                    if (playSound)
                    {
                        SoundMgr.slidingPlaySound(SoundEffectType.tinyHit, position.X);
                    }
                    break;
                case CraterSize.small:
                    ExplosionEffect(position, CraterSize.small);
                    numberOfDirtPieces = 3;
                    if (playSound)
                    {
                        SoundMgr.slidingPlaySound(SoundEffectType.smallHit, position.X);
                    }
                    break;
                case CraterSize.smallish:
                    ExplosionEffect(position, CraterSize.smallish);
                    numberOfDirtPieces = 5;
                    if (playSound)
                    {
                        SoundMgr.slidingPlaySound(SoundEffectType.smallishHit, position.X);
                    }
                    break;
                case CraterSize.medium:
                    ExplosionEffect(position, CraterSize.medium);
                    numberOfDirtPieces = 7;
                    if (playSound)
                    {
                        SoundMgr.slidingPlaySound(SoundEffectType.mediumHit, position.X);
                    }
                    break;
                case CraterSize.large:
                    largeExplosionEffect(position);
                    numberOfDirtPieces = 15;
                    if (playSound)
                    {
                        SoundMgr.slidingPlaySound(SoundEffectType.nukeHit, position.X);
                    }
                    break;
            }

            // Ranges for the magnitude of each dirt velocity component: horizontal 50 to 100,
            // vertical 175 to 235.
            Vector2 xVelRange = new Vector2(50, 100);
            Vector2 yVelRange = new Vector2(175, 235);
            for (int a = 0; a < numberOfDirtPieces; a++)
            {
                // Each piece starts at the closest open spot, nudged 2 units along the land
                // normal. If the nudge lands inside the terrain, the piece falls back to the spot
                // itself.
                Vector2 spot = findClosestNonLandSpot(new Point((int)position.X, (int)position.Y));
                Vector2 normal = getLandNormal(spot);
                Vector2 pdPos = spot + normal * 2; //initial position is slightly off the ground to avoid collision
                if (isInsideLandscape(pdPos))
                {
                    pdPos = spot;
                }

                // Direction X lies in [-1, 1) and Y in (-1, 0], so pieces never get a downward
                // component. Example: draws 0.75 and 0.5 give X = 0.5 × 75 = 37.5, and draws 0.5
                // and 0.5 give Y = -0.5 × 205 = -102.5.
                Vector2 vel = new Vector2(-1 + (float)random.NextDouble() * 2, (float)random.NextDouble() * -1);
                vel.X *= xVelRange.X + (float)random.NextDouble() * (xVelRange.Y - xVelRange.X);
                vel.Y *= yVelRange.X + (float)random.NextDouble() * (yVelRange.Y - yVelRange.X);
                theGame.addDirtParticle(pdPos, vel);
            }
        }

        /// <summary>
        /// Advances every particle system in list order. drawParticles walks the same order.
        /// </summary>
        public void updateParticles(GameTime time)
        {
            foreach (ParticleSystem cloud in particleSystems)
            {
                cloud.Update(time);
            }
        }

        /// <summary>
        /// Without a seed, the level seed comes from the shared random generator.
        /// </summary>
        public void doLevelGenerate()
        {
            doLevelGenerate(null);
        }

        /// <summary>
        /// Outside replay mode, this picks a seed, stores it in replayRandomSeed and reseeds random
        /// from it, so the draws that follow repeat for the same seed. In replay mode the current
        /// generator is left untouched.
        /// </summary>
        public void doLevelGenerate(int? customSeed)
        {
            System.Random rand;
            if (!replayMode)
            {
                // With a customSeed, the same value also seeds genLscape and the sync-token
                // generator below. Without one, each of those takes a fresh draw from the reseeded
                // generator.
                replayRandomSeed = customSeed ?? random.Next();
                random = new System.Random(replayRandomSeed);
            }

            // move landscape up and down)
            if (GameVariables.typeOfLevel == TypeOfLevel.Custom)
            {
                // Draws one of the first five LevelType values (0 to 4).
                currentLevelType = (LevelType)(random.Next(5));
                // Hillyness is rounded down to a multiple of 5 by integer division, then scaled by
                // 670/50. Example: 37 gives 35, then 35 × 670 / 50 = 469, so the landscape spans
                // 469 units vertically. Random.Next throws if RENDER_AREA_Y - delta is below 230.
                int delta = ((GameVariables.LvlCnfg_Hillyness / 5) * 5 * 670 / 50);
                GameVariables.MinYofLandscape = random.Next(230, RENDER_AREA_Y - delta);
                GameVariables.MaxYofLandscape = GameVariables.MinYofLandscape + delta;

                // The flag is set before generation begins.
                levGenSeedReceived = true;
                genLscape_rand(GameVariables.LvlCnfg_features, customSeed ?? random.Next(), numberOfPlayers, GameVariables.landscapeType);

                // setupLevelSelectEffects also draws from random, so it must stay after generation
                // to keep the draw order fixed for a given seed.
                setupLevelSelectEffects();
                GameVariables.landscapeTypeCopy = GameVariables.landscapeType;
            }
            else if (GameVariables.typeOfLevel == TypeOfLevel.Preset)
            {
                levGenSeedReceived = true;
                // genLscape_mono takes the player count before the seed, the reverse of
                // genLscape_rand.
                genLscape_mono(GameVariables.LvlCnfg_features, numberOfPlayers, customSeed ?? random.Next(), GameVariables.landscapeType, (int)GameVariables.PresetLevelNo);
                setupLevelSelectEffects();
                GameVariables.landscapeTypeCopy = GameVariables.landscapeType;
            }

            // The token comes from its own generator. With a custom seed it depends only on that
            // seed, not on how many draws level generation made.
            rand = new System.Random(customSeed ?? random.Next());
            shopScreenSyncToken = rand.Next();
        }

        public void drawParticles(GameTime time)
        {
            foreach (ParticleSystem cloud in particleSystems)
            {
                cloud.Draw(time);
            }
        }

        /// <summary>
        /// Rebuilds the four systems. Their Add order sets the indices the effect methods use: 0
        /// smoke, 1 explosion, 2 crate chunks, 3 dirt.
        /// </summary>
        public void resetParticles()
        {
            particleSystems.Clear();
            particleSystems.Add(new ExplosionSmokeParticleSystem(this, 50, "Sprites/smoke2"));
            particleSystems.Add(new ExplosionParticleSystem(this, 50, "Sprites/explosion"));
            particleSystems.Add(new CrateParticleSystem(this, 50, "Sprites/Crate-Chunk"));
            particleSystems.Add(new DirtParticleSystem(this, 300, "Sprites/dirt"));
            foreach (ParticleSystem cloud in particleSystems)
            {
                cloud.Initialize();
            }

            // The dirt system's particle count range is pinned to exactly 1 after Initialize.
            // makeCrater_effects sets how many pieces appear by calling addDirtParticle once per
            // piece.
            particleSystems[3].minNumParticles = 1;
            particleSystems[3].maxNumParticles = 1;
        }

        public void largeExplosionEffect(Vector2 pos)
        {
            // A large blast feeds both the smoke and the explosion systems at the same position.
            particleSystems[0].AddParticles(pos, 150f);
            particleSystems[1].AddParticles(pos, 150f);
        }

        /// <summary>
        /// For a settled crate, debris aimed into the ground (negative dot with the land normal) is
        /// reflected, and reflected debris heading up gets an extra 0.1 upward. Example: normal
        /// (0,-1) and velocity (1,2) give a dot of -2, which reflects to (1,-2) and then becomes
        /// (1,-2.1). The host sends the adjusted velocity, so clients replay it through the
        /// position overload without redoing the reflection.
        /// </summary>
        public void crateDestroyEffect(Crate crate, bool doExplode, bool doCrateChunks, Vector2 debrisVel)
        {
            if (crate.settled && debrisVel != Vector2.Zero)
            {
                Vector2 lNormal = getLandNormal(crate.position);
                if (Vector2.Dot(debrisVel, lNormal) < 0)
                {
                    debrisVel = Vector2.Reflect(debrisVel, lNormal);
                    if (debrisVel.Y < 0)
                    {
                        debrisVel.Y -= 0.1f;
                    }
                }
            }

            crateDestroyEffect(crate.position, doExplode, doCrateChunks, debrisVel);
            if (NetworkMgr.IsNetworkGame && NetworkMgr.NetMap.NodeType == NodeType.HOST)
            {
                NetworkMgr.host_send_gameScreen_command_crateDestroy(crate, doExplode, doCrateChunks, debrisVel);
            }
        }

        /// <summary>
        /// Plays the break sound, optional crate chunks at 30× the debris velocity, a smoke puff at
        /// 2× velocity every time, and an optional small explosion.
        /// </summary>
        public void crateDestroyEffect(Vector2 pos, bool doExplode, bool doCrateChunks, Vector2 debrisVel)
        {
            SoundMgr.slidingPlaySound(SoundEffectType.BreakingWood, pos.X);

            if (doCrateChunks)
            {
                particleSystems[2].AddParticles_WithScale_AndVelocity(pos, 1.5f, 1, 1, debrisVel * 30);
            }
            particleSystems[0].AddParticles_WithScale_AndVelocity(pos, 0.14f, 0.75f, 0.3f, debrisVel * 2);

            if (doExplode)
            {
                ExplosionEffect(pos, CraterSize.small);
            }
        }

        /// <summary>
        /// Adds one dirt particle at rest.
        /// </summary>
        public void addDirtParticle(Vector2 pos)
        {
            addDirtParticle(pos, Vector2.Zero);
        }

        public void addDirtParticle(Vector2 pos, Vector2 vel)
        {
            particleSystems[3].AddParticles_WithScale_AndVelocity(pos, 1.2f, 1f, 1f, vel);
        }

        /// <summary>
        /// The enum's underlying integer value is passed straight through as the second argument of
        /// AddParticles.
        /// </summary>
        public void ExplosionEffect(Vector2 pos, CraterSize size)
        {
            particleSystems[1].AddParticles(pos, (int)size);
        }

        /// <summary>
        /// Drops planeNumDroppedOnExplosion mines from the plane position offset by (8,3), holding
        /// the mines lock for the whole batch. Each mine gets a speed from 2 to 5 and a fuse from
        /// MineFuseTime - 15 up to just under MineFuseTime.
        /// </summary>
        public void planeDropsContentsOnExplosion(int playerPos, SonicWave clusterWaveInvunerability)
        {
            lock (mines)
            {
                for (int a = 0; a < GameVariables.planeNumDroppedOnExplosion; a++)
                {
                    /*random z angle 0 -> 180deg*/
                    float zAngle = (float)(Math.PI * random.NextDouble());
                    // sin(2.5π - z) equals cos z and cos(2.5π - z) equals sin z, so the vector is
                    // (cos z, sin z) with Y ≥ 0. Example: z = 0 gives (1,0) and z = π/2 gives
                    // (0,1).
                    Vector2 fireVector = new Vector2((float)Math.Sin(Math.PI * 2.5f - zAngle), (float)Math.Cos(Math.PI * 2.5f - zAngle));
                    if (playerPos != -1)
                        mines.Add(new MineProjectileSprite(ProjectileType.mine, plane.position + new Vector2(8, 3), fireVector * (random.Next(2, 6)), Facing.LEFT, playerPos, GameVariables.MineFuseTime - 15 + (float)(random.NextDouble() * 15), clusterWaveInvunerability, playerPos, true, -1));
                    else
                        mines.Add(new MineProjectileSprite(ProjectileType.mine, plane.position + new Vector2(8, 3), fireVector * (random.Next(2, 6)), Facing.LEFT, playerPos, GameVariables.MineFuseTime - 15 + (float)(random.NextDouble() * 15), clusterWaveInvunerability, -1, true, -1));
                }
            }
        }
        /// <summary>
        /// Snapshots the screen without changing state, then raises areYouSureActive. The flag is
        /// set afterwards because activateTransition clears it only on a real state change.
        /// </summary>
        public void activateAreYouSureTransition()
        {
            activateTransition(null);
            areYouSureActive = true;
        }

        /*if changeTo is null. then no state change (typically because some screen needs to do more interraction) when screen comes back gamestate is applied*/
        public void activateTransition(GameState? changeTo)
        {
            // A request for the current state is ignored unless a confirmation is open. A null
            // changeTo never equals gameState, so snapshot-only calls always go through.
            if ((gameState == changeTo) && (!areYouSureActive))
            {
                Logger.Warn("Ignoring gamestate transition request.. Already currently on " + changeTo.ToString());
                return;
            }

            if (plane != null)
            {
                plane.setInactive();
            }

            // The previous state is recorded even when changeTo is null.
            transitionPrevState = gameState;

            /*capture render target*/
            Color[] data = new Color[defaultRenderTarget.Width * defaultRenderTarget.Height];
            // The last rendered frame is copied into transitionOld before any state change, so the
            // old screen can fade out. Called from the network thread, GetData waits for the game
            // thread, so it takes no lock that Draw holds.
            {
                // The buffer covers the whole of defaultRenderTarget and is written whole into
                // transitionOld, so both need the same dimensions.
                defaultRenderTarget.GetData(data);
            }
            transitionOld.SetData(data);

            if (changeTo != null)
            {
                gameState = changeTo.Value;
                areYouSureActive = false;
            }

            // Entering the setup screen clears optScreen_isMovingToNextScreen.
            if (changeTo == GameState.gameSetupScreen)
            {
                optScreen_isMovingToNextScreen = false;
            }

            // The timer restarts from zero only after the state has switched, so the fade is timed
            // from the new state.
            transitionTimer.reset();
            transitionTimer.start();
        }

        /// <summary>
        /// Draws a title and the count levels starting at index start, each 50 + 25 × (i - start)
        /// below position. Example: start 5 puts level 7 at offset 100. Levels up to
        /// levelsCompleted show their names, and later ones are masked and red. The level at
        /// levelsCompleted is named but red. LevelNames must hold at least start + count entries.
        /// </summary>
        private void drawLevelSet(string title, Vector2 position, int start, int count)
        {
            spriteBatch.DrawOutlinedString(cartoonFONT, title, position + new Vector2(0, 0), Color.White, 0, cartoonFONT.MeasureString(title) / 2, 0.75f, SpriteEffects.None, 0, null, 1.5f);
            for (int i = start; i < start + count; i++)
            {
                Color textcolour = new Color(70, 170, 70);
                string subText = "";
                if (levelsCompleted >= i)
                {
                    subText = LevelNames[i];
                }
                else
                {
                    subText = hideText(LevelNames[i]);
                    textcolour = Color.Red;
                }

                if (levelsCompleted == i)
                {
                    textcolour = Color.Red;
                }

                float maxScale = 0.5f;
                if (levelSelected == i)
                {
                    maxScale = optionScale * 0.5f;
                }

                spriteBatch.DrawOutlinedString(cartoonFONT, subText, position + new Vector2(0, 50 + 25 * (i - start)), textcolour, 0, cartoonFONT.MeasureString(subText) / 2, maxScale, SpriteEffects.None, 0, null, 1.5f);
            }
        }

        public void createEMP(Vector2 pos, int tankIndex)
        {
            EMPs.Add(new EMP(bolt1PIC, bolt2PIC, bolt, tanks, random, noise, pos, tanks[tankIndex], mines, mervs, missiles, crates, plane, false));
        }

        public void createSonicWave(Vector2 pos, int tankIndex)
        {
            // The motion blur for this tank index starts at the wave origin. tankIndex must be
            // valid for both moBlur and the wave.
            moBlur[tankIndex].activate(pos); // Code added for shockwave moBlur
            SonicWaves.Add(new SonicWave(sonicWavePIC, sonicWavePIC2, random, pos, tankIndex));
        }

        /// <summary>
        /// Returns the first inactive slot, or -1 when every slot in nameEntryObjects is active.
        /// </summary>
        private int findFreeNameEntryObject()
        {
            for (int i = 0; i < nameEntryObjects.Length; i++)
            {
                if (!nameEntryObjects[i].active)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// True when any slot is assigned to this controller and is not an AI.
        /// </summary>
        private bool playerHasHumanSlot(PlayerIndex pPlayerIndex)
        {
            for (int i = 0; i < nameEntryObjects.Length; i++)
            {
                if (nameEntryObjects[i].playerIndexSet && nameEntryObjects[i].playerIndex == pPlayerIndex && !nameEntryObjects[i].isAi)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// An AI can be added only when a slot is free and no active slot of this controller is
        /// still starting (readyForActionStopped false). The controller must also have either no
        /// human slot or a human slot that has stopped its ready-for-action state. The second loop
        /// checks active and playerIndex but not isAi or playerIndexSet.
        /// </summary>
        private bool playerCanAddAI(PlayerIndex pPlayerIndex)
        {
            int i;
            bool humanSlotPresent = false;
            for (i = 0; i < nameEntryObjects.Length; i++)
            {
                if (nameEntryObjects[i].playerIndexSet && nameEntryObjects[i].playerIndex == pPlayerIndex && !nameEntryObjects[i].isAi)
                {
                    humanSlotPresent = true;
                    // Breaking leaves i on the human slot, which the readyForActionStopped test
                    // below reads. When no human slot is found, that test is short-circuited.
                    break;
                }
            }

            bool humanSlotStarting = false;
            for (int n = 0; n < nameEntryObjects.Length; n++)
            {
                if (nameEntryObjects[n].active && !nameEntryObjects[n].readyForActionStopped && nameEntryObjects[n].playerIndex == pPlayerIndex)
                {
                    humanSlotStarting = true;
                }
            }

            /*if neither slot is taken. we can press start*/
            if (findFreeNameEntryObject() != -1)
            {
                if (!humanSlotStarting)
                {
                    /*also. if the humanslot is starting it can't be ready-for-action*/
                    if ((humanSlotPresent && nameEntryObjects[i].readyForActionStopped) || (!humanSlotPresent))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Row-major index. Example: (3,2) with width 10 gives 23.
        /// </summary>
        private int colorIndex(int x, int y, int width)
        {
            return (y) * width + x;
        }

        /// <summary>
        /// Clears per-round effects. Pooled particles, EMPs and sonic waves are deactivated but
        /// kept in their lists, explosion lists are replaced, free pointers restart at 0, and the
        /// background colour follows the landscape type. Clouds are then spread apart, snow is set
        /// up, motion blur is stopped, and the pending delete and add lists are processed in that
        /// order.
        /// </summary>
        private void resetEffects()
        {
            resetParticles();
            for (int i = 0; i < smallParticles.Count; i++)
            {
                smallParticles[i].setInactive();
            }

            for (int i = 0; i < smokeParticles.Count; i++)
            {
                smokeParticles[i].setInactive();
            }

            tinyExplosions = new List<AnimatedSprite>();
            smallExplosions = new List<AnimatedSprite>();
            smallishExplosions = new List<AnimatedSprite>();
            mediumExplosions = new List<AnimatedSprite>();
            largeExplosions = new List<AnimatedSprite>();
            fireRings = new List<FireRingSprite>();
            for (int i = 0; i < EMPs.Count; i++)
            {
                EMPs[i].setInactive();
            }

            for (int i = 0; i < SonicWaves.Count; i++)
            {
                SonicWaves[i].setInactive();
            }

            freeSmokeParticlePointer = 0;
            freeSmallParticlePointer = 0;
            FloatingText.clearAll();
            if (GameVariables.landscapeType == LandscapeType.Gothic)
            {
                backgroundColor = new Color(16, 16, 16);
            }
            else
            {
                backgroundColor = Color.White;
            }

            // Do a bunch of iterations to get the clouds to spread out from each other as much as possible
            // Don't let the clouds stray from the same level.
            for (int cloudpass = 0; cloudpass < 100; cloudpass++)
            {
                // Clouds move in place, so later clouds in a pass react to earlier moves. A
                // cloud's pairing with itself adds nothing because the difference is zero.
                for (int i = 0; i < clouds.Length; i++)
                {
                    float originalY = clouds[i].position.Y;
                    Vector2 diverge = Vector2.Zero;
                    // find every single cluster within its close proximity and linearly interpolate the displacement away from each other
                    for (int j = 0; j < clouds.Length; j++)
                    {
                        // might as well do squared distance instead
                        if ((clouds[j].position - clouds[i].position).LengthSquared() < 16000f)
                        {
                            // Inside the radius (√16000 ≈ 126.5) the horizontal gap is at most
                            // about 126.5, so this weight stays between about 0.992 and 1.
                            // Example: a gap of 100 gives 15900/16000 = 0.99375.
                            float multiplier = (16000f - Math.Abs(clouds[j].position.X - clouds[i].position.X)) / 16000f;
                            diverge += (clouds[i].position - clouds[j].position) * multiplier;
                        }
                    }

                    // normalize and apply to the current cloud
                    if (diverge != Vector2.Zero)
                    {
                        diverge.Normalize();
                    }

                    // After normalising, each pass moves a cloud at most 3 units, and only
                    // horizontally because Y is restored. Over 100 passes that is at most 300
                    // units.
                    diverge *= 3;
                    clouds[i].position += diverge;
                    clouds[i].position.Y = originalY;
                }
            }

            // snow is setup here, not actually reset.
            foreach (Snow snowFlake in snow)
            {
                snowFlake.initialise();
            }

            foreach (MotionBlur moBlurComp in moBlur)
            {
                moBlurComp.kill();
            }

            removeItemsOnDeleteList();
            addItemsOnAddList();
        }

        /// <summary>
        /// Empties every projectile and crate list. EMPs and sonic waves are handled in
        /// resetEffects instead.
        /// </summary>
        private void resetProjectiles()
        {
            bombs.Clear();
            largeBombs.Clear();
            missiles.Clear();
            nukes.Clear();
            mines.Clear();
            mervs.Clear();
            crates.Clear();
        }

        /// <summary>
        /// Returns a value in [min, max). Example: min 2, max 6 and a draw of 0.25 give 3.
        /// </summary>
        public static float randMinMax(float min, float max)
        {
            return min + (float)random.NextDouble() * (max - min);
        }

        /// <summary>
        /// Restores setup, network and round state to defaults for a new game. Clearing replayMode
        /// here means the next doLevelGenerate picks and records a fresh seed.
        /// </summary>
        public void resetEverything()
        {
            addList.Clear();
            deleteList.Clear();
            levelGenRequests = new Queue<LevelGenRequest>();
            networkSetupScreensTmr.reset();
            networkSetupScreensTmr.stop();
            NetworkMgr.Reset();
            clientGamestartCommandRecieved = false;
            theGame.clientGamestartCommandSeed = -1;
            LevGenLoadAlpha = 0;
            // The crate interval is drawn between the configured bounds, then loaded and stopped.
            // Example: bounds 20 and 40 with a draw of 0.5 give 30.
            double timeBetweenCrate = GameVariables.MinTimeBetweenCrates + random.NextDouble() * (GameVariables.MaxTimeBetweenCrates - GameVariables.MinTimeBetweenCrates);
            timeBetweenCrates.resetTo(timeBetweenCrate);
            timeBetweenCrates.stop();
            bloom.ActiveSettings = BloomSettings.PresetSettings[5];
            // A null tanks array or null entries are skipped.
            if (tanks != null)
                for (int i = 0; i < tanks.Length; i++)
                {
                    if (tanks[i] != null)
                        tanks[i].energy = 0; /*just in case*/
                }

            lastPlayerLeftCountdownTimer = 2;
            roundBeginTimer = new Timer(7.5, false);
            gameBegun = false;
            gameUpdateDone = false;
            replayMode = false;
            playbackSpeed = 1.0f;

            colorsBeingUsed = new bool[tankColors.Length];
            shopScreenTimer.reset();
            shopScreenFinishedTimer.reset();
            for (int i = 0; i < colorsBeingUsed.Length; i++)
            {
                colorsBeingUsed[i] = false;
            }

            GameVariables.destructibleTerrain = true;
            GameVariables.shopping = true;
            GameVariables.NumberOfRoundsPerGame = 10;
            GameVariables.autoLevelGen = false;
            tankHealth = TankHealth.Normal;
            gamemode = Gamemode.Skirmish;
            amountOfMoney = AmountOfMoney.Normal;
            fireRate = FireRate.Normal;
            energyRate = EnergyRate.Normal;
            ThePlaneType = PlaneType.NORMAL;
            CollectablesRate = Collectables.NORMAL;
            startScreenChoice = StartScreenChoice.LOCAL;

            nukeFlashTimer = new Timer(2.6f);
            shopScreenTimer = new Timer(4.05f);
            shopScreenFinishedTimer = new Timer(2.0f);
            // The four slots are rebuilt, each given its own index.
            nameEntryObjects = new NameEntryObject[4];
            for (int i = 0; i < nameEntryObjects.Length; i++)
            {
                nameEntryObjects[i] = new NameEntryObject(i);
            }

            currentLevelType = LevelType.Pointy;
            GameVariables.featureAmount = AmountOfFeatures.Some;
            currentlySelectedOption = 0;
            nukeFlashActive = false;
            numberOfRoundsPlayed = 0;
            winner = -1;
            GameVariables.MaxYofLandscape = 500;
            GameVariables.MinYofLandscape = 300;
            pausedBy = -1;

            SoundMgr.stopCurrentMusic();
            SoundMgr.reset();
        }

        /// <summary>
        /// Rebuilds the starting weapon table for a mode. Every entry is zeroed and entry 0 set to
        /// -1, then the switch overrides it per mode. Modes not listed keep that default. Mayhem
        /// sets every entry to -1, Missile_Madness only entry 3, Nuke_DogFight entries 5 and 6, and
        /// Survival adds -2 at entry 6. InitialWeapons must be at least as long as
        /// MaxAllowedWeapons.
        /// </summary>
        public void changeGameModeTo(Gamemode gameMode, bool resetPlaneSett)
        {
            // make sure  to copy the values currently being used, each time the game mode changes
            for (int i = 0; i < GameConstants.MaxAllowedWeapons.Length; i++)
            {
                GameConstants.MaxAllowedWeapons[i] = GameConstants.MaxAllowedWeapons[i];
                GameConstants.InitialWeapons[i] = 0;
            }

            // default weapons
            // Set them start as -1
            GameConstants.InitialWeapons[0] = -1;

            switch (gameMode)
            {
                case Gamemode.Pure:
                    for (int i = 0; i < GameConstants.InitialWeapons.Length; i++)
                    {
                        GameConstants.InitialWeapons[i] = 0;
                    }

                    GameConstants.InitialWeapons[0] = -1;
                    break;
                case Gamemode.DogFight:
                    // Weapon settings
                    for (int i = 0; i < GameConstants.InitialWeapons.Length; i++)
                    {
                        GameConstants.InitialWeapons[i] = 0;
                        GameConstants.MaxAllowedWeapons[i] = GameConstants.MaxAllowedWeapons[i];
                    }

                    GameConstants.InitialWeapons[0] = -1;
                    GameConstants.InitialWeapons[6] = -1;
                    break;
                case Gamemode.Jet_Skirmish:

                    // Weapon settings
                    for (int i = 0; i < GameConstants.InitialWeapons.Length; i++)
                    {
                        GameConstants.InitialWeapons[i] = 0;
                        GameConstants.MaxAllowedWeapons[i] = GameConstants.MaxAllowedWeapons[i];
                    }

                    GameConstants.InitialWeapons[0] = -1;
                    GameConstants.InitialWeapons[6] = -1;
                    break;
                case Gamemode.Lottery:
                    GameConstants.InitialWeapons[0] = -1;
                    break;
                case Gamemode.Mayhem:
                    for (int i = 0; i < GameConstants.InitialWeapons.Length; i++)
                    {
                        GameConstants.InitialWeapons[i] = -1;
                    }

                    break;
                case Gamemode.Missile_Madness:

                    // Weapon settings
                    for (int i = 0; i < GameConstants.InitialWeapons.Length; i++)
                    {
                        GameConstants.InitialWeapons[i] = 0;
                    }

                    GameConstants.InitialWeapons[3] = -1;
                    break;
                case Gamemode.Nuke_DogFight:

                    // Weapon settings
                    for (int i = 0; i < GameConstants.InitialWeapons.Length; i++)
                    {
                        GameConstants.InitialWeapons[i] = 0;
                    }

                    GameConstants.InitialWeapons[5] = -1;
                    GameConstants.InitialWeapons[6] = -1;
                    break;
                case Gamemode.Basic_Survival:
                    ThePlaneType = PlaneType.SURVIVAL_MODE;
                    break;
                case Gamemode.Survival:
                    ThePlaneType = PlaneType.SURVIVAL_MODE;
                    GameConstants.InitialWeapons[6] = -2;
                    break;
                case Gamemode.Flying_Lottery:
                    GameConstants.InitialWeapons[0] = -1;
                    break;
                case Gamemode.Mirror_Lottery:
                    GameConstants.InitialWeapons[0] = -1;
                    break;
            }

            // The round count in force at the switch is kept in roundsPrevious.
            roundsPrevious = (int)GameVariables.NumberOfRoundsPerGame;

            gamemode = gameMode;
        }

        /// <summary>
        /// Replaces every non-space character with '?', keeping length and spacing. Example: "Big
        /// Hill" becomes "??? ????", and an empty string stays empty.
        /// </summary>
        private string hideText(string text)
        {
            char[] chars = text.ToCharArray();
            string ret = "";
            for (int i = 0; i < chars.Length; i++)
            {
                if (chars[i] != ' ')
                {
                    chars[i] = '?';
                }
            }

            foreach (char c in chars)
            {
                ret += c;
            }

            return ret;
        }

        /// <summary>
        /// Ignored while a level is initialising. One seed is drawn. In a network game, a local
        /// round winner sends it with its name, and the request is queued locally only offline or
        /// when the winner is local. Offline, netGamer is never read because of short-circuiting.
        /// </summary>
        public void requestLevelGen()
        {
            if (!levelIsInitialising)
            {
                int cSeed = random.Next();

                if (NetworkMgr.IsNetworkGame && tanks[roundWinner].netGamer.IsLocal)
                {
                    NetworkMgr.winner_landscapeScreen_command_genLevel(tanks[roundWinner].playerName, cSeed);
                }

                if (!NetworkMgr.IsNetworkGame || tanks[roundWinner].netGamer.IsLocal)
                {
                    LevelGenRequest req = new LevelGenRequest(
                   cSeed,
                   GameVariables.typeOfLevel, GameVariables.PresetLevelNo, GameVariables.plateudness, GameVariables.hillyness,
                   GameVariables.featureAmount, GameVariables.landscapeType);
                    levelGenRequests.Enqueue(req);
                }
            }
        }

        private void setupLevelSelectEffects()
        {
            // 900/768 = 1.171875. With it, cloud X spans about 707.4 to 1307.4 and cloud Y about
            // 296.5 to 378.5.
            float scale = 900f / 768f;

            if (GameVariables.landscapeType == LandscapeType.Woodland)
            {
                rockBedColor = Color.White;
                foreach (Cloud cloud in clouds)
                {
                    cloud.position = new Vector2((float)random.NextDouble() * 512f * scale + 800 - 79 * scale, (float)(random.NextDouble() * (323 - 253) + 253) * scale);
                    // 768 × scale / 900 equals 1, so cloud scale falls in [0.2, 0.4).
                    cloud.scale = ((float)random.NextDouble() * 0.2f + 0.2f) * 768 * scale / 900;
                }
            }
            else if (GameVariables.landscapeType == LandscapeType.Gothic)
            {
                rockBedColor = Color.Gray;
                foreach (Mist mistPatch in mist)
                {
                    mistPatch.position = new Vector2((float)random.NextDouble() * 512f * scale + 800 - 79 * scale, (float)(random.NextDouble() * (541 - 253) + 253) * scale);
                    // 614.4 × 1.171875 / 900 equals 0.8 for every mist patch. Mist Y spans about
                    // 296.5 to 634.
                    mistPatch.scale = 614.4f * scale / 900;
                }
            }
            else if (GameVariables.landscapeType == LandscapeType.Winter)
            {
                // Winter, WildWest and Cheesetastic only change the rock bed colour, and other
                // landscape types change nothing.
                rockBedColor = Color.White;
            }
            else if (GameVariables.landscapeType == LandscapeType.WildWest)
            {
                rockBedColor = Color.Orange;
            }
            else if (GameVariables.landscapeType == LandscapeType.Cheesetastic)
            {
                rockBedColor = Color.Yellow;
            }
        }

        private void HandleBloomInput()
        {
            GamePadState prevState = Input.getPrevGpadState(PlayerIndex.One);
            GamePadState curState = Input.getGpadState(PlayerIndex.One);

            curState = GamePad.GetState(PlayerIndex.One);

            // 'a' button goes through the different bloom settings
            if (curState.Buttons.A == ButtonState.Pressed)
            {
                if (prevState.Buttons.A != ButtonState.Pressed)
                {
                    // Cycles through the presets with wraparound. Example: with 6 presets, index 5
                    // goes to 0.
                    bloomSettingsIndex = (bloomSettingsIndex + 1) % BloomSettings.PresetSettings.Length;
                    bloom.ActiveSettings = BloomSettings.PresetSettings[bloomSettingsIndex];
                    bloom.Visible = true;
                }
            }

            // 'b' button toggles showing the result only
            if (curState.Buttons.B == ButtonState.Pressed)
            {
                if (prevState.Buttons.B != ButtonState.Pressed)
                {
                    bloom.Visible = !bloom.Visible;
                }
            }

            // 'x' button toggles showing the intermediate render targets
            if (curState.Buttons.X == ButtonState.Pressed)
            {
                if (prevState.Buttons.X != ButtonState.Pressed)
                {
                    bloom.Visible = true;

                    bloom.ShowBuffer++;

                    // Moves past FinalResult wrap back to PreBloom.
                    if (bloom.ShowBuffer > BloomComponent.IntermediateBuffer.FinalResult)
                    {
                        bloom.ShowBuffer = BloomComponent.IntermediateBuffer.PreBloom;
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the highest value reported so far. Lower or equal values change nothing.
        /// </summary>
        public static void addInterestingEventToReplay(float value)
        {
            if (value > currentReplayInterest)
            {
                currentReplayInterest = value;
            }
        }

        /// <summary>
        /// Builds a per-frame curve from replayInterest. Every frame starts at 3.8, and frames
        /// around each nonzero event drop to 0.27, across a window whose width grows with the event
        /// value. The curve then gets two passes of a 51-frame moving average (conv 3 runs c = 1
        /// and 2). The averaging is done in place, so each average reuses already smoothed left
        /// neighbours.
        /// </summary>
        public void processReplayInterest()
        {
            float skim = 0.27f;
            float max = 3.8f;
            float mult = 119;
            int mov = 25;
            int conv = 3;

            // bulletTime
            float[] interestLine = new float[replayInterest.Count];
            for (int f = 0; f < interestLine.Length; f++)
            {
                interestLine[f] = max;
            }

            // lower area around event
            for (int i = 0; i < replayInterest.Count; i++)
            {
                if (replayInterest[i] != 0)
                {
                    // Example: a value of 0.5 at frame 100 gives hWidth 59, so frames 71 through
                    // 158 become 0.27. Index 0 is never lowered because of j > 0.
                    int hWidth = (int)((float)(replayInterest[i]) * mult);
                    for (int j = i - hWidth / 2; j < i + hWidth; j++)
                    {
                        if (j > 0 && j < interestLine.Length)
                            interestLine[j] = skim;
                    }
                }
            }

            replayInterest = new List<float>(interestLine);

            // smooth out the current interest per spot
            for (int c = 1; c < conv; c++)
                for (int i = mov; i < replayInterest.Count - mov; i++)
                {
                    float average = 0;
                    for (int j = -mov; j <= mov; j++)
                    {
                        average += replayInterest[i + j];
                    }

                    replayInterest[i] = average / (mov * 2 + 1);
                }
        }

        /// <summary>
        /// Blends toward wantedValue, where rate is the share of the current value kept. Example:
        /// current 0, wanted 10 and rate 0.8 give 2. A rate of 1 never moves, and 0 jumps straight
        /// to the target.
        /// </summary>
        public static Vector2 smoothToward(Vector2 currentValue, Vector2 wantedValue, float rate)
        {
            return (currentValue) * rate + (wantedValue) * (1 - rate);
        }

        public static float smoothToward(float currentValue, float wantedValue, float rate)
        {
            return (currentValue) * rate + (wantedValue) * (1 - rate);
        }
    }
}
