/*
 * Sets up the game's state at startup, loads its art and sound assets, and tears things down at
 * exit. XNA calls Initialize, and its base.Initialize call runs LoadContent, so everything
 * LoadContent loads is ready for the rest of Initialize. LoadContent loads the assets needed first
 * on the main thread through content, then starts a worker thread that runs loadContentThreaded,
 * which loads everything else through a separate content_thread manager. The worker sets
 * loadContentThreadComplete to true only after its last load, so the rest of the game must not
 * touch those textures until the flag is true. UnloadContent and OnExiting stop the map threads,
 * the networking, the lobby search and the loader thread.
 */
using System;
using Microsoft.CSharp;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Steamworks;
using System.Collections.Generic;
using System.Threading;
using log4net;
using Ionic.Zip;

namespace RoboCritters
{
    public partial class Game1 : Microsoft.Xna.Framework.Game
    {
            /// <summary>
            /// Builds every collection, timer, ambient effect and landscape texture the game loop
            /// uses, then leaves the game on the start screen. Lines after base.Initialize read
            /// fields that LoadContent sets, so their order relative to that call matters.
            /// </summary>
            protected override void Initialize()
            {
                // Set before base.Initialize, because that call runs LoadContent and any load
                // through Content resolves under this root.
                Content.RootDirectory = CONTENT_ROOT;
                // Runs LoadContent, which starts the content thread and loads cartoonFONT and
                // startScreenTitlePIC; FloatingText.init and the start screen Sprite further down
                // pass these fields on and would get unloaded values if moved above this call.
                base.Initialize();

                // The one Random created here is shared by the crate timer, clouds, mist and snow
                // below, so it must exist before any of them.
                random = new Random();
            NetworkMgr.NetworkMgrInit();

            deleteList = new List<Sprite>();

            clientGamestartCommandRecieved = false;
            clientGamestartCommandSeed = -1;
            LevGenLoadAlpha = 0f;

            changeGameModeTo(Gamemode.Skirmish, true);

            setupPlaneType(planeType);
            setupCollectablesRate(collectables);


            // Puts an empty-string entry under each of the five landscape types, so a lookup by
            // any of these types finds a key before any track has played.
            previousTrack.Add(LandscapeType.Cheesetastic, "");
            previousTrack.Add(LandscapeType.Gothic, "");
            previousTrack.Add(LandscapeType.WildWest, "");
            previousTrack.Add(LandscapeType.Winter, "");
            previousTrack.Add(LandscapeType.Woodland, "");

            

            collisionChecker = new CollisionChecker();

                totalLevels = LevelNames.Length;




                // One flag per tank colour, all false at first because that is the default for a
                // new bool array.
                colorsBeingUsed = new bool[tankColors.Length];

                // Always four name entry slots, each built with its own index from 0 to 3.
                nameEntryObjects = new NameEntryObject[4];
                for(int n = 0; n < nameEntryObjects.Length; n++)
                {
                    nameEntryObjects[n] = new NameEntryObject(n);
                }

                // Random.Next treats the maximum as exclusive: with a minimum of 10 and a maximum
                // of 20, the first gap between crates is a whole number from 10 to 19.
                double time = random.Next(GameVariables.MinTimeBetweenCrates, GameVariables.MaxTimeBetweenCrates);
                timeBetweenCrates = new Timer(time, false);

                networkSetupScreensTmr = new Timer(NetworkMgr.SHOP_LEVEL_SCREEN_MAX_TIME, false);

                currentLevelType = LevelType.Pointy;
                GameVariables.featureAmount = AmountOfFeatures.Some;



                currentlySelectedOption = 0;


                // The cloud count grows with ApproxScreenScale and is cut down to a whole number
                // by the cast: a scale of 1.5 gives 37.5, so 37 clouds. Each cloud gets its index
                // as a fraction of the count, which runs from 0 up to just under 1.
                clouds = new Cloud[(int)(25f * ApproxScreenScale)];
                for (int i = 0; i < clouds.Length; i++)
                {
                    clouds[i] = new Cloud(random, (float)i / (float)clouds.Length);
                }

                // Mist follows the same rule with a base of 90: at a scale of 1 there are 90 mist
                // sprites.
                mist = new Mist[(int)(90f * ApproxScreenScale)];

                // A single drift direction is chosen for all mist sprites together; Next(2)
                // returns 0 or 1, so each side has an even chance.
                Facing dir = Facing.LEFT;
                if(random.Next(2) == 0)
                {
                    dir = Facing.RIGHT;
                }
                for (int i = 0; i < mist.Length; i++)
                {
                    // The second argument spreads the mist sprites from 0.05 up to just under 1:
                    // with 90 sprites, index 0 gives 0.05 and index 89 gives 89 * 0.95 / 90 +
                    // 0.05, about 0.989.
                    mist[i] = new Mist(random, ((float)(i * 0.95f / mist.Length) + 0.05f), dir);
                }

                // The snow count stays at 600 whatever the screen scale.
                snow = new Snow[600];
                for (int i = 0; i < snow.Length; i++)
                {
                    snow[i] = new Snow(random);
                }



                // The explosion, particle and weapon lists start empty and are filled during play.
                tinyExplosions = new List<AnimatedSprite>();
                smallExplosions = new List<AnimatedSprite>();
                smallishExplosions = new List<AnimatedSprite>();
                mediumExplosions = new List<AnimatedSprite>();
                largeExplosions = new List<AnimatedSprite>();

                fireRings = new List<FireRingSprite>();
                SonicWaves = new List<SonicWave>();

                smokeParticles = new List<SmokeParticle>();
                smallParticles = new List<SmallParticle>();

                FloatingText.init(cartoonFONT);

                bombs = new List<Sprite>();
                largeBombs = new List<Sprite>();
                missiles = new List<Sprite>();
                nukes = new List<Sprite>();
                mines = new List<Sprite>();
                mervs = new List<Sprite>();

                largeBombs = new List<Sprite>();

                crates = new List<Sprite>();
                addList = new List<Sprite>();

                // num is an inclusive bound, so the loop handles landscape sets 0 to 4, five in
                // all. Each index is also cast to LandscapeType, so the enum's values must line up
                // with the numbered asset files.
                landscape = new Landscape(content);
                int num = 4;
                for (int loadLevel = 0; loadLevel <= num; loadLevel++)
                {
                    int temp2 = loadLevel;
                    // Asset names are built from the index: for index 2 the loop loads L2BG, L2GT
                    // and L2GT2, and then L2F0 to L2F5 only where that feature can appear.
                    Texture2D tempTex = content.Load<Texture2D>("LandscapeTextures/L" + temp2 + "BG");
                    landscape.loadedBackgrounds[temp2] = tempTex;

                    tempTex = content.Load<Texture2D>("LandscapeTextures/L" + temp2 + "GT");
                    landscape.procAndStoreGroundTex(LandscapeTexType.EARTH, tempTex, (LandscapeType)loadLevel);

                    tempTex = content.Load<Texture2D>("LandscapeTextures/L" + temp2 + "GT2");
                    landscape.procAndStoreGroundTex(LandscapeTexType.GRASS, tempTex, (LandscapeType)loadLevel);



                    // Six feature slots per landscape. A slot whose chance in featureChances is 0
                    // loads no texture and stores no dimensions, so no asset file is needed for
                    // it.
                    for (int n = 0; n < 6; n++)
                    {
                        if (GameConstants.featureChances[temp2, n] != 0)
                        {
                            tempTex = content.Load<Texture2D>("LandscapeTextures/L" + temp2 + "F" + n);
                            landscape.procAndStoreFeatureTex(n, tempTex, (LandscapeType)loadLevel);
                            landscape.loadedFeatureDimensions[temp2][n] = new Point(tempTex.Width, tempTex.Height);
                        }
                    }
                   
                }
                // A render-area-sized texture on the graphics device for the finished landscape.
                landscape.finishedLandscapeTex = new Texture2D(GraphicsDevice, RENDER_AREA_X, RENDER_AREA_Y);

                levelGenRequests = new Queue<LevelGenRequest>();

                // Point filtering on sampler 0 samples without blending neighbouring texels, so
                // scaled pixel art keeps hard edges.
                var sample = new SamplerState();
                sample.Filter = TextureFilter.Point;
                GraphicsDevice.SamplerStates[0] = sample;

                NetworkMgr.Init();
               

                // Fills every slot that moBlur already has with a MotionBlur on this device; the
                // array length is fixed before this loop runs.
                for (int i = 0; i < moBlur.Length; i++)
                {
                    moBlur[i] = new MotionBlur(GraphicsDevice);
                }
                bloom.ActiveSettings = BloomSettings.PresetSettings[5];

                SoundMgr.init();

                // Uses startScreenTitlePIC, which is ready only because LoadContent ran inside
                // base.Initialize above.
                startScreenTitle = new Sprite(100, 930, 1f, startScreenTitlePIC);
                titleAppearanceTimer = new Timer(4.65d, true);
                companyLogoTimer = new Timer(6d, true);
                titleOptionsTimer = new Timer(2.5d);
                startScreenChoice = StartScreenChoice.LOCAL;

                nukeFlashTimer = new Timer(2.6f);
                survivalMoneyTimer = new Timer(20.0f);
                // Reads roundBeginTimer.currentTime, so roundBeginTimer must already be non-null
                // when this line runs.
                prevRoundBeginTimer = (float)roundBeginTimer.currentTime;
                shopScreenTimer = new Timer(4.05f);
                shopScreenTimer2 = new Timer(1.0f);
                shopScreenFinishedTimer = new Timer(2.00f);
                levScrnNonWinLoadTimer = new Timer(1.0f);
                EMPs = new List<EMP>();

                // Play begins on the start screen once Initialize returns.
                gameState = GameState.startScreen;

                int rw = RENDER_AREA_X;
                int rh = RENDER_AREA_Y;
                screenSize = new Rectangle(0, 0, rw, rh);

                // PreserveContents keeps what was drawn into this target when it is set again,
                // instead of letting the device discard it, and the target has the same size as
                // screenSize.
                defaultRenderTarget = new RenderTarget2D(GraphicsDevice, rw, rh, false, SurfaceFormat.Color, DepthFormat.None, 0, RenderTargetUsage.PreserveContents);

                nukeFlashTimer = new Timer(5);
        }


        /// <summary>
        /// Creates the SpriteBatch, starts the background loader, and then loads on the main thread
        /// the textures, videos, shaders and font that the first screens and the manual image map
        /// need.
        /// </summary>
        protected override void LoadContent()
        {
            // The SpriteBatch is created first because bloom is handed it on the next line.
            spriteBatch = new SpriteBatch(graphics.GraphicsDevice);
            bloom.setSpritey(spriteBatch);

            // The loader thread starts before the main-thread loads below, so the two sets load at
            // the same time. Each side uses its own content manager (content here, content_thread
            // there).
            ContentLoadThread = new Thread(theGame.loadContentThreaded);
            ContentLoadThread.Start();
            tank_rolling = content.Load<Texture2D>("Sprites/roll_2");
            logo = Content.Load<Video>("Video/logo");

            AlphaShader = content.Load<Effect>("AlphaMap_WithOutline");
            EffectParameterCollection edp = AlphaShader.Parameters;
            edp["PIXEL_SIZE_Y"].SetValue(0.0016666667f);
            edp["PIXEL_SIZE_X"].SetValue(0.0009375f);


            mainMenuBgPIC = content.Load<Texture2D>("Sprites/main-menu-back");
            mainMenuBgPIC2 = content.Load<Texture2D>("Sprites/main-menu-back2");
            mainMenuSunPIC = content.Load<Texture2D>("Sprites/main-menu-sun");
            mainMenuSunHazePIC = content.Load<Texture2D>("Sprites/main-menu-sun-haze");
            mainMenuSunHaze2PIC = content.Load<Texture2D>("Sprites/main-menu-sun-haze2");

            bigNukeVideo = Content.Load<Video>("Video/big_nuke");
            NukeVideoEffect = content.Load<Effect>("NukeVideo");

            // A render-area-sized Color texture with no mipmaps.
            transitionOld = new Texture2D(graphics.GraphicsDevice, RENDER_AREA_X, RENDER_AREA_Y, false, SurfaceFormat.Color);

            tank_mainTex = content.Load<Texture2D>("Sprites/tank");
            tank_rolling = content.Load<Texture2D>("Sprites/roll_2");
            tank_shield = content.Load<Texture2D>("Sprites/shield");
            tank_shieldAdd = content.Load<Texture2D>("Sprites/shield-add");
            tank_rabbitEars = content.Load<Texture2D>("Sprites/rabbit-ears");
            planePIC = content.Load<Texture2D>("Sprites/airoplane");
            planePropPIC = content.Load<Texture2D>("Sprites/airoplane-prop");
            startScreenTitlePIC = content.Load<Texture2D>("Sprites/startScreenTitle");

            cartoonFONT = content.Load<SpriteFont>("Fonts/NotoSans/NotoSans");

            // With a DefaultCharacter set, SpriteFont draws and measures any character it lacks as
            // '?' instead of throwing an exception, which matters for player names that hold
            // symbols outside the font.
            cartoonFONT.DefaultCharacter = '?';

            nukeFlashPIC = content.Load<Texture2D>("Sprites/nukeFlash");
            bolt = content.Load<Texture2D>("Sprites/bolt");
            bolt1PIC = content.Load<Texture2D>("Sprites/bolt1");
            bolt2PIC = content.Load<Texture2D>("Sprites/bolt2");

            roundDiagBox = content.Load<Texture2D>("Sprites/roundedDialog");
            iconMervPIC = content.Load<Texture2D>("Sprites/Icon-Merv");
            iconNukePIC = content.Load<Texture2D>("Sprites/Icon-Nuke");
            iconMinePIC = content.Load<Texture2D>("Sprites/Icon-Mine");
            iconMineTopPIC = content.Load<Texture2D>("Sprites/Icon-Mine-top");
            iconMineBasePIC = content.Load<Texture2D>("Sprites/Icon-Mine-base");
            iconBombPIC = content.Load<Texture2D>("Sprites/Icon-Bullet");
            iconLargeBombPIC = content.Load<Texture2D>("Sprites/Icon-BigBullet");
            iconMissilePIC = content.Load<Texture2D>("Sprites/Icon-Missile");

            buttonAPIC = content.Load<Texture2D>("Sprites/buttonA");
            buttonXPIC = content.Load<Texture2D>("Sprites/buttonX");
            buttonYPIC = content.Load<Texture2D>("Sprites/buttonY");
            buttonStartPIC = content.Load<Texture2D>("Sprites/buttonStart");
            buttonLeftTriggerPIC = content.Load<Texture2D>("Sprites/trigger_left");
            buttonRightTriggerPIC = content.Load<Texture2D>("Sprites/trigger_right");
            buttonLeftBumperPIC = content.Load<Texture2D>("Sprites/bumper_left");
            buttonRightBumperPIC = content.Load<Texture2D>("Sprites/bumper_right");
            buttonBPIC = content.Load<Texture2D>("Sprites/buttonB");
            buttonStartPIC2 = content.Load<Texture2D>("Sprites/xboxControllerStart");
            buttonBackPIC = content.Load<Texture2D>("Sprites/xboxControllerBack");
            thumbStickLPIC = content.Load<Texture2D>("Sprites/xboxControllerLeftThumbstick");
            thumbStickRPIC = content.Load<Texture2D>("Sprites/xboxControllerRightThumbstick");
            buttonDpad = content.Load<Texture2D>("Sprites/buttonDpad");

            crate_health = content.Load<Texture2D>("Sprites/Crate-Health");
            crate_weapon = content.Load<Texture2D>("Sprites/Crate-Ammo");
            crate_energy = content.Load<Texture2D>("Sprites/Crate-Energy");
            crate_money = content.Load<Texture2D>("Sprites/Crate-Money");



            // Maps text tokens to textures that are already loaded, so it has to come after those
            // loads: the dictionary stores the field values as they are at this point and would
            // hold nulls if built earlier. Some tokens share a texture, such as L_TSTICK and
            // L_THUMBCL, or DPAD_UP and DPAD_DOWN. The initializer adds each entry with Add, so a
            // repeated key would throw.
            manualImages = new Dictionary<string, Texture2D>() {
            {"L_BUMPER", buttonLeftBumperPIC },
            {"R_BUMPER", buttonRightBumperPIC },
            {"L_TSTICK", thumbStickLPIC },
            {"R_TSTICK", thumbStickRPIC },
            {"L_TRIGGER", buttonLeftTriggerPIC },
            {"R_TRIGGER", buttonRightTriggerPIC },
            {"L_THUMBCL", thumbStickLPIC },
            {"R_THUMBCL", thumbStickRPIC },
            {"BACK", buttonBackPIC },
            {"X", buttonXPIC },
            {"A", buttonAPIC },
            {"B", buttonBPIC },
            {"Y", buttonYPIC },
            {"DPAD_UP", buttonDpad },
            {"DPAD_DOWN", buttonDpad },
            {"HEALTH_CRATE", crate_health },
            {"ENERGY_CRATE", crate_energy },
            {"AMMO_CRATE", crate_weapon },
            {"MONEY_CRATE", crate_money },
            {"BOMB_PIC", iconBombPIC },
            {"LBOMB_PIC", iconLargeBombPIC },
            {"MINE_PIC", iconMinePIC },
            {"MISSILE_PIC", iconMissilePIC },
            {"MIRV_PIC", iconMervPIC },
            {"NUKE_PIC", iconNukePIC }
};

// Runs while the loader thread may already be logging, so this message can show up before or after
// LOAD STARTED and the thread's stage messages.
Logger.Info("STAGE 1 COMPLETE");

        }


        /// <summary>
        /// Runs on ContentLoadThread and loads the textures not needed at first, in fixed stages
        /// with a log message after each. It assigns shared fields of the game directly; other code
        /// must treat them as ready only once loadContentThreadComplete is true.
        /// </summary>
        public void loadContentThreaded()
        {
            // Every load in this method goes through this separate content manager, and never
            // through the main thread's content.
            var content_thread = theGame.content_thread;

            Logger.Info("LOAD STARTED");

            // Cleared at the start and set to true only at the very end, so if any Load throws the
            // flag stays false and the thread ends without setting it.
            loadContentThreadComplete = false;

            shopscreenPIC = content_thread.Load<Texture2D>("LandscapeTextures/shopscreen");
            controllersPIC = content_thread.Load<Texture2D>("Sprites/controllers");

            lobbyArrows = content_thread.Load<Texture2D>("Sprites/circular-arrow-simple");

            roundSquare = content_thread.Load<Texture2D>("Sprites/roundedSquare");
            borderPIC = content_thread.Load<Texture2D>("Sprites/border");
            menuArrow = content_thread.Load<Texture2D>("Sprites/menuArrow");
            menuChooserPIC = content_thread.Load<Texture2D>("Sprites/crosshair");
            turretPIC = content_thread.Load<Texture2D>("Sprites/turret");
            computerIcon = content_thread.Load<Texture2D>("Sprites/computerIcon");
            playerIcon = content_thread.Load<Texture2D>("Sprites/playerIcon");
            // noPicErr shares the same texture object as playerIcon rather than loading one of its
            // own.
            noPicErr = playerIcon;

            sheep = content_thread.Load<Texture2D>("Sprites/sheep");
            pig = content_thread.Load<Texture2D>("Sprites/pig");
            cat = content_thread.Load<Texture2D>("Sprites/cat");
            mouse = content_thread.Load<Texture2D>("Sprites/mouse");
            duck = content_thread.Load<Texture2D>("Sprites/duck");
            rabbit = content_thread.Load<Texture2D>("Sprites/rabbit");
            
            Logger.Info("STAGE 2 COMPLETE");

            gamemodeScreens = new Dictionary<Gamemode, Texture2D>();
            // Loads one screenshot per game mode name, taken from LandscapeTextures/GmodeSshots.
            // The counter b is cast to Gamemode as the key, so the name order from GetEnumStrings
            // must match values 0, 1, 2 and so on: the third name is stored under (Gamemode)2.
            string[] gmodeStrs = GetEnumStrings<Gamemode>();
            int b = 0;
            foreach (string str in gmodeStrs)
            {
                Texture2D temp = content_thread.Load<Texture2D>("LandscapeTextures/GmodeSshots/" + str);

                gamemodeScreens.Add((Gamemode)b, temp);
                b++;
            }

           

            iconQuesMarkPIC = content_thread.Load<Texture2D>("Sprites/Icon-QuesMark");
            iconShopPIC = content_thread.Load<Texture2D>("Sprites/Icon-Shop");
            iconShufflePIC = content_thread.Load<Texture2D>("Sprites/Icon-shuffle");
            hostRect = content_thread.Load<Texture2D>("Sprites/hostRect");
            tickBox = content_thread.Load<Texture2D>("Sprites/tickBox");
            tick = content_thread.Load<Texture2D>("Sprites/tick");

            lockIcons = content_thread.Load<Texture2D>("Sprites/locks");

            icon_green = content_thread.Load<Texture2D>("Sprites/icon_green");
            icon_orange = content_thread.Load<Texture2D>("Sprites/icon_orange");
            icon_red = content_thread.Load<Texture2D>("Sprites/icon_red");

            Logger.Info("STAGE 3 COMPLETE");

            noise = content_thread.Load<Texture2D>("Sprites/noise");
            frame = content_thread.Load<Texture2D>("Sprites/frame");
            cloudPIC = content_thread.Load<Texture2D>("Sprites/cloud");
            mistPIC = content_thread.Load<Texture2D>("Sprites/mist");
            levelGenBackgroundPIC = content_thread.Load<Texture2D>("Sprites/levelgenscreen");
            levelGenBackgroundAddPIC = content_thread.Load<Texture2D>("Sprites/levelgenscreen-add");
            flamePIC = content_thread.Load<Texture2D>("Sprites/flame");

            
            Logger.Info("STAGE 4 COMPLETE");

            countdownPIC = content_thread.Load<Texture2D>("Sprites/1-2-3");
            redx = content_thread.Load<Texture2D>("Sprites/redx");

            rockPIC = content_thread.Load<Texture2D>("LandscapeTextures/rock");
            specialHighlightPIC = content_thread.Load<Texture2D>("Sprites/SpecialHighlight");
            specialHighlight2PIC = content_thread.Load<Texture2D>("Sprites/SpecialHighlight2");
            fireRingsPIC = content_thread.Load<Texture2D>("Sprites/FirePulse");
            jumpAimBack = content_thread.Load<Texture2D>("Sprites/jumpAim");

            jetPackPIC = content_thread.Load<Texture2D>("Sprites/jetPack");
            borderPIC = content_thread.Load<Texture2D>("Sprites/border");
            deathIconPIC = content_thread.Load<Texture2D>("Sprites/deathIcon");
            tankCheckSpotsPIC = content_thread.Load<Texture2D>("Sprites/debug");

            boundSquare = content_thread.Load<Texture2D>("Sprites/boundSquare");
            boundCircle = content_thread.Load<Texture2D>("Sprites/boundCircle");
            sonicWavePIC = content_thread.Load<Texture2D>("Sprites/sonicWave");
            sonicWavePIC2 = content_thread.Load<Texture2D>("Sprites/shockwaveParticle");

            turret2 = content_thread.Load<Texture2D>("Sprites/turret2");

            arrowPIC2 = content_thread.Load<Texture2D>("Sprites/arrow3");
            arrowAddPIC2 = content_thread.Load<Texture2D>("Sprites/arrow2-add");
            arrowOutlinePIC = content_thread.Load<Texture2D>("Sprites/arrow-outline");
            missileLinePic = content_thread.Load<Texture2D>("Sprites/missileLine");

            hudBarPIC = content_thread.Load<Texture2D>("Sprites/healthBar");
            hudBackPIC = content_thread.Load<Texture2D>("Sprites/hudBack");
            hudBack2PIC = content_thread.Load<Texture2D>("Sprites/hudBack2");
            hudBallsPIC = content_thread.Load<Texture2D>("Sprites/hudBalls");
            hudBalls2PIC = content_thread.Load<Texture2D>("Sprites/hudBalls2");
            hudShadePIC = content_thread.Load<Texture2D>("Sprites/hudShade");
            hudAddPIC = content_thread.Load<Texture2D>("Sprites/hud-Add");
            hudBarEndPIC = content_thread.Load<Texture2D>("Sprites/hudBarEnd");
            ammoDivPic = content_thread.Load<Texture2D>("Sprites/ammoDivider");
            ammoDivAddPic = content_thread.Load<Texture2D>("Sprites/ammoDivider-Add");
            fuelBackPIC = content_thread.Load<Texture2D>("Sprites/fuel-back");
            fuelFrontPIC = content_thread.Load<Texture2D>("Sprites/fuel-front");
            fuelEndPIC = content_thread.Load<Texture2D>("Sprites/fuel-end");

            bombPIC = content_thread.Load<Texture2D>("Sprites/normalBullet");
            missilePIC = content_thread.Load<Texture2D>("Sprites/missile");
            nukePIC = content_thread.Load<Texture2D>("Sprites/nuke");
            mervPIC = content_thread.Load<Texture2D>("Sprites/merv");
            minePIC = content_thread.Load<Texture2D>("Sprites/mine");
            mineTopPIC = content_thread.Load<Texture2D>("Sprites/mine-top");
            mineTopGlowPIC = content_thread.Load<Texture2D>("Sprites/mine-top-glow");
            snowPIC = content_thread.Load<Texture2D>("Sprites/snowflake");

            smokePIC = content_thread.Load<Texture2D>("Sprites/smoke");
            smallParticlePIC = content_thread.Load<Texture2D>("Sprites/smallParticle");

            portalAnim = content_thread.Load<Texture2D>("Sprites/portal_strip");

            emoteSpeechBubble = content_thread.Load<Texture2D>("Sprites/speechBubble");
            emoteGrrTex = content_thread.Load<Texture2D>("Sprites/emoteDeath");
            emoteScaredTex = content_thread.Load<Texture2D>("Sprites/emoteScared");
            emoteLaughTex = content_thread.Load<Texture2D>("Sprites/emoteLaugh");
            exclamation = content_thread.Load<Texture2D>("Sprites/exclamation");

            tankBallsOnPIC = content_thread.Load<Texture2D>("Sprites/tank-balls-on");
            tankBallsOffPIC = content_thread.Load<Texture2D>("Sprites/tank-balls-off");
            pointyBitPIC = content_thread.Load<Texture2D>("Sprites/pointy-bit");
            iconWhiteFrame = content_thread.Load<Texture2D>("Sprites/IconWhiteFrame");

            warpInnerPIC = content_thread.Load<Texture2D>("Sprites/Warp-Inner");
            warpInnerShadePIC = content_thread.Load<Texture2D>("Sprites/Warp-Inner-Shade");
            warpOuterPic = content_thread.Load<Texture2D>("Sprites/Warp-Outer");
            warpOuterShadePic = content_thread.Load<Texture2D>("Sprites/Warp-Outer-Shade");
            warpHalo1Pic = content_thread.Load<Texture2D>("Sprites/Warp-Halo1");
            warpHalo2Pic = content_thread.Load<Texture2D>("Sprites/Warp-Halo2");

            Logger.Info("STAGE 5 COMPLETE");

            noSign = content_thread.Load<Texture2D>("Sprites/noSign");

            Logger.Info("STAGE 6 COMPLETE");

            // Set only after every load above has returned, so readers on other threads see true
            // only when all stages have finished.
            loadContentThreadComplete = true;

            Logger.Info("LOAD FIN");

        }


        /// <summary>
        /// Frees the SpriteBatch and stops the AI map threads before XNA's own unload.
        /// </summary>
        protected override void UnloadContent()
        {
            // Setting the field to null after Dispose means a second call skips the block and does
            // not dispose the batch again.
            if (spriteBatch != null)
            {
                spriteBatch.Dispose();
                spriteBatch = null;
            }

            // Map threads are stopped before base.UnloadContent releases the content.
            Ai.killAllMapThreads();

            base.UnloadContent();
        }


#region WINDOW_CLOSED
        /// <summary>
        /// Runs when the window closes: it shuts down networking, asks the lobby search to stop,
        /// and lets a loader thread that is still running end together with the process.
        /// </summary>
        protected override void OnExiting(object sender, ExitingEventArgs args)
        {
            // Networking is disposed first, before the lobby and loader threads are dealt with.
            NetworkMgr.DisposeNetworking();

            if (lobbyThread != null)
            {
                // The lobby thread is not stopped or joined here; it is only given the request
                // flag, and it ends only if it checks requestStopLobbySearch.
                requestStopLobbySearch = true;
            }
            // The content thread is let go (made a background thread) only while it is still
            // running. Once it has finished, there is nothing to stop.
            if (ContentLoadThread != null && ContentLoadThread.IsAlive)
            {
                // A background thread does not keep the process alive, so exit does not wait for
                // the remaining asset loads to finish.
                ContentLoadThread.IsBackground = true;
            }
            

            // The base handler runs last, after all cleanup above.
            base.OnExiting(sender, args);
        }
#endregion

    }
}
