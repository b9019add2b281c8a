/*
 * Runs the per-frame update for the menu screens: start/title, manual, help, game setup and
 * config. Each handler compares Input's current and previous gamepad states (mostly on the press
 * edge) and moves between screens through activateTransition with a sound. The start screen plays
 * a logo video until companyLogoTimer expires, then drops in the title, fires a flash and opens
 * the options. The manual loads its XML and images on a background thread and keeps the result
 * only if it is still wanted. Game setup hands level generation to RunAsynchronously, then builds
 * the tanks and either starts play or opens level select.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Media;
using log4net;
using log4net.Appender;
using Steamworks;

namespace RoboCritters
{
    public partial class Game1 : Microsoft.Xna.Framework.Game
    {
        /// <summary>
        /// Runs in three phases: logo video, title drop-in with flash, then option input. Each
        /// phase is gated by its own timer or flag.
        /// </summary>
        void updateStartScreen(GameTime gameTime)
        {
            // While companyLogoTimer exists and is running, only that timer advances. On the first
            // frame it expires, the inner block runs once, because it nulls the timer: the video
            // stops, the logo is disposed and intro music starts. From then on the title timers
            // and the background tick every frame.
            if (companyLogoTimer == null || companyLogoTimer.timeUp())
            {
                if (companyLogoTimer != null)
                {
                    companyLogoTimer = null;
                    this.VidPlayer.Stop();
                    this.logo.Dispose();
                    SoundMgr.playMusic(MusicType.INTRO);
                }
                titleOptionsTimer.update(gameTime);
                titleAppearanceTimer.update(gameTime);
                updateMenuBackground();
            }
            else
            {
                companyLogoTimer.update(gameTime);
            }
            
            // logoDone makes the video start only once, on the first frame, with the current
            // effects volume.
            if (!this.logoDone)
            {
                this.VidPlayer.IsLooped = false;
                this.VidPlayer.Play(this.logo);
                this.VidPlayer.Volume = GameVariables.AudioEffectsVolume;
                this.logoDone = true;
            }

            // The flash ends when its timer runs out. EMPs animate in every phase.
            if (nukeFlashTimer.timeUp()) nukeFlashActive = false;
            foreach (EMP emp in EMPs)
                emp.update(gameTime);

            // Menu input and option pulsing run only while titleOptionsTimer's currentTime is
            // below 0.5.
            if (titleOptionsTimer.currentTime < 0.5)
            {
                // Counts disconnected pads over every PlayerIndex value, using aysGpadStates
                // rather than Input.GpadStates. The flag is true only when every pad is
                // disconnected.
                Array indexes = Enum.GetValues(typeof(PlayerIndex));
                int discCount = 0;
                foreach (PlayerIndex ind in Enum.GetValues(typeof(PlayerIndex)))
                {
                    if (!this.aysGpadStates[(int)ind].IsConnected) discCount++;
                }
                this.allControllersDisconnected = (discCount == indexes.Length);

                // The overlay opens only if none is already showing, so it is not re-opened each
                // frame.
                if (this.allControllersDisconnected && !this.showOverlayMessage)
                    this.showOverlay(Translator.theTranslator.@get(LangPhrase.OVERLAY_GPADDISC_HEADER), Translator.theTranslator.@get(LangPhrase.OVERLAY_GPADDISC_TEXT));

                // All four pads are polled, so any pad can drive the menu. Two pads moving in the
                // same frame move the choice twice.
                for (int i = 0; i < 4; i++)
                {
                    if (Input.GpadStates[i].Buttons.Y == ButtonState.Pressed && Input.PrevGpadStates[i].Buttons.Y == ButtonState.Released)
                    {
                        // Show sign-in for multiple controllers
                        Guide.ShowSignIn(4, true);
                    }
                    // Acts only when the stick crosses the 0.33 threshold this frame, so holding
                    // it does not repeat. Up stops at choice 0 and down stops at 5. sineCount is
                    // reset so the pulse restarts on the new option.
                    if (Input.GpadStates[i].ThumbSticks.Left.Y > 0.33f && Input.PrevGpadStates[i].ThumbSticks.Left.Y <= 0.33f)
                    {
                        if (startScreenChoice > 0)
                        {
                            startScreenChoice--;
                            SoundMgr.slidingPlaySound(SoundEffectType.click_standard, 800f);
                            sineCount = 0;
                        }
                    }
                    else if (Input.GpadStates[i].ThumbSticks.Left.Y < -0.33f && Input.PrevGpadStates[i].ThumbSticks.Left.Y >= -0.33f)
                    {
                        if ((int)startScreenChoice < 5)
                        {
                            startScreenChoice++;
                            SoundMgr.slidingPlaySound(SoundEffectType.click_standard, 800f);
                            sineCount = 0;
                        }
                    }
                    // The first option, with an A press edge, goes to name entry.
                    // firstUpdateOfNameScreen marks that screen's next update as its first.
                    if (Input.GpadStates[i].Buttons.A == ButtonState.Pressed && Input.PrevGpadStates[i].Buttons.A == ButtonState.Released && startScreenChoice == 0)
                    {
                        SoundMgr.slidingPlaySound(SoundEffectType.menuSelect, 800f);
                        activateTransition(GameState.nameEntryScreen);
                        this.firstUpdateOfNameScreen = true;
                    }
                    // Network resets the game list and gamer pictures and switches music. It
                    // closes any existing lobby thread before clearing lobbySprites and starting a
                    // new one, so two lobby threads do not run at once.
                    if (Input.GpadStates[i].Buttons.A == ButtonState.Pressed && Input.PrevGpadStates[i].Buttons.A == ButtonState.Released && startScreenChoice == StartScreenChoice.NETWORK)
                    {
                        this.signedGamerPics.Clear();
                        SoundMgr.slidingPlaySound(SoundEffectType.menuSelect, 512f);
                        SoundMgr.stopCurrentMusic(false);
                        SoundMgr.playMusic(MusicType.OPTIONS);

                        NetworkMgr.availableGames = new List<LobbyGameInfo>();
                        activateTransition(GameState.lobbyScreen);
                        forceLobbyThreadClose();//if there is no lobby thread, this call wont do anything
                        this.lobbySprites.Clear();
                        lobbyThread = new Thread(new ThreadStart(lobbyUpdateThreadAsync));
                        lobbyThread.Start();
                    }
                    // Exit records which pad chose it. It then replaces tanks with a four-slot
                    // array whose only tank, at index 1, belongs to that player, before opening
                    // the are-you-sure transition.
                    if (Input.GpadStates[i].Buttons.A == ButtonState.Pressed && Input.PrevGpadStates[i].Buttons.A == ButtonState.Released && startScreenChoice == StartScreenChoice.EXIT)
                    {
                        SoundMgr.slidingPlaySound(SoundEffectType.menuSelect2, 800f);
                        mainMenuQuitter = (PlayerIndex)i;
                        tanks = new TankSprite[4];
                        tanks[1] = new TankSprite(mainMenuQuitter);
                        activateAreYouSureTransition();
                    }
                    if (Input.GpadStates[i].Buttons.A == ButtonState.Pressed && Input.PrevGpadStates[i].Buttons.A == ButtonState.Released && startScreenChoice == StartScreenChoice.OPTIONS)
                    {
                        SoundMgr.slidingPlaySound(SoundEffectType.menuSelect, 800f);
                        activateTransition(GameState.configScreen);
                    }
                    if (Input.GpadStates[i].Buttons.A == ButtonState.Pressed && Input.PrevGpadStates[i].Buttons.A == ButtonState.Released && startScreenChoice == StartScreenChoice.HELP)
                    {
                        SoundMgr.slidingPlaySound(SoundEffectType.menuSelect, 800f);
                        activateTransition(GameState.helpScreen);
                    }

                    if (Input.GpadStates[i].Buttons.A == ButtonState.Pressed && Input.PrevGpadStates[i].Buttons.A == ButtonState.Released && startScreenChoice == StartScreenChoice.MANUAL)
                    {
                        SoundMgr.slidingPlaySound(SoundEffectType.menuSelect, 800f);
                        activateTransition(GameState.manualScreen);
                    }
                }

                // optionScale = 1 + amplitude * sin(sineCount). For example, amplitude 0.1 swings
                // the scale between 0.9 and 1.1. Subtracting 2π keeps sineCount small without
                // changing the sine.
                sineCount += frequency;
                this.optionScale = (float)(Math.Sin(sineCount) * this.amplitude + 1);
                if (sineCount > (float)Math.PI * 2)
                {
                    sineCount = sineCount - (float)Math.PI * 2;
                }
            }
            // The title sprite moves only while its lifetime is positive, and the lifetime counts
            // down in elapsed seconds.
            if (startScreenTitle.lifetime > 0)
            {
                startScreenTitle.update(gameTime);
                startScreenTitle.lifetime -= (float)gameTime.ElapsedGameTime.TotalSeconds;
            }

            // Once titleAppearanceTimer is up, the title spawns once, at y = -150 above the
            // screen, moving down 6.6 per update. Its lifetime is taken from
            // Game1.INTEREST_DEAD_TANK.
            if (!this.startScreenTitleIsActive && titleAppearanceTimer.timeUp())
            {
                startScreenTitleIsActive = true;
                startScreenTitle.position = new Vector2(798, -150);
                startScreenTitle.velocity = new Vector2(0, 6.6f);
                startScreenTitle.lifetime = Game1.INTEREST_DEAD_TANK;
            }
            // When the title's lifetime runs out, this one-shot block (startScreenTitleFlash is
            // cleared) starts the flash. It places three tanks at the title's final position and
            // 250 px to each side, and starts titleOptionsTimer, which opens the option input
            // above.
            if (startScreenTitle.lifetime <= 0 && this.startScreenTitleFlash && titleAppearanceTimer.timeUp())
            {
                startScreenTitleFlash = false;
                nukeFlashActive = true;
                nukeFlashTimer.reset();
                nukeFlashTimer.start();

                tanks = new TankSprite[3];
                tanks[0] = new TankSprite(PlayerIndex.One);
                tanks[0].position = startScreenTitle.position + (new Vector2(0, 0));
                tanks[1] = new TankSprite(PlayerIndex.One);
                tanks[1].position = startScreenTitle.position + (new Vector2(-250, 0));
                tanks[2] = new TankSprite(PlayerIndex.One);
                tanks[2].position = startScreenTitle.position + (new Vector2(250, 0));

                titleOptionsTimer.start();
            }
            // Deferred deletions are flushed after this frame's EMP and sprite updates.
            Game1.removeItemsOnDeleteList();
        }
        /// <summary>
        /// Shows the manual page by page. Loading happens off the update thread, and page changes
        /// apply only once the document is set.
        /// </summary>
        void updateManualScreen(GameTime gameTime)
        {
            // manualDocStartLoad stops a second load thread from starting while the first is still
            // running.
            if (this.manualDoc == null && !this.manualDocStartLoad)
            {
                this.manualDocStartLoad = true;
                new Thread(delegate()
                {
                    XmlDocument manualDoc = new XmlDocument();
                    String langCode = Translator.theTranslator.getCurLang().LangCode;
                    // The manual file is chosen by the current language code. Each child of the
                    // root element is one page, and each page gets its own render-target slot and
                    // size entry.
                    manualDoc.Load("Content/manuals/manual_" + langCode + ".xml");
                    this.manualPageTex = new RenderTarget2D[manualDoc.ChildNodes[0].ChildNodes.Count];
                    this.manualPageSize = new Vector2[this.manualPageTex.Length];
                    
                    // Images are stored in manualImages by key. A later assignment to the same key
                    // replaces the earlier one.
                    manualImages["AIM_PIC"] = this.Content.Load<Texture2D>("InstructionsScreens/Aim");
                    manualImages["BASICS_PIC"] = this.Content.Load<Texture2D>("InstructionsScreens/Basics");
                    manualImages["DOWNOUT_PIC"] = this.Content.Load<Texture2D>("InstructionsScreens/DownButNotOut");
                    manualImages["MOVE_PIC"] = this.Content.Load<Texture2D>("InstructionsScreens/Movement");
                    manualImages["HOP_PIC"] = this.Content.Load<Texture2D>("InstructionsScreens/Hop");
                    manualImages["ROLL_PIC"] = this.Content.Load<Texture2D>("InstructionsScreens/Roll");
                    manualImages["EMOTES_PIC"] = this.Content.Load<Texture2D>("InstructionsScreens/Emotes");
                    manualImages["EMOTES2_PIC"] = this.Content.Load<Texture2D>("InstructionsScreens/Emotes2");
                    manualImages["EMP_PIC"] = this.Content.Load<Texture2D>("InstructionsScreens/Emp");
                    manualImages["SHOOT_PIC"] = this.Content.Load<Texture2D>("InstructionsScreens/Fire");
                    manualImages["WEAP_PIC"] = this.Content.Load<Texture2D>("InstructionsScreens/WeaponWheel");
                    manualImages["JET_PACK_PIC"] = this.Content.Load<Texture2D>("InstructionsScreens/JetPack");
                    manualImages["SHIELD_PIC"] = this.Content.Load<Texture2D>("InstructionsScreens/Shield");
                    manualImages["JUMP_PIC"] = this.Content.Load<Texture2D>("InstructionsScreens/Jump");
                    manualImages["SWAVE_PIC"] = this.Content.Load<Texture2D>("InstructionsScreens/Shockwave");
                    manualImages["EMP_PIC"] = this.Content.Load<Texture2D>("InstructionsScreens/Emp");
                    manualImages["PLANE_PIC"] = this.Content.Load<Texture2D>("InstructionsScreens/Plane");
                    manualImages["PLANE_CRASH_PIC"] = this.Content.Load<Texture2D>("InstructionsScreens/PlaneCrash");
                    manualImages["ACCUAIM_PIC"] = this.Content.Load<Texture2D>("InstructionsScreens/AccuAim");
                    manualImages["EMOTES_PIC"] = this.Content.Load<Texture2D>("InstructionsScreens/Emotes");
                    manualImages["DESTRUCT1_PIC"] = this.Content.Load<Texture2D>("InstructionsScreens/SelfDestruct1");
                    manualImages["DESTRUCT2_PIC"] = this.Content.Load<Texture2D>("InstructionsScreens/SelfDestruct2");


                    // Leaving the screen clears manualDocStartLoad, so a load that finishes after
                    // B was pressed is dropped and manualDoc stays null. The next visit then
                    // starts a fresh load.
                    if (this.manualDocStartLoad)//If we are still on the same page after loading it
                        this.manualDoc = manualDoc;

                }).Start();
            }

            for (int i = 0; i < 4; i++)
            {
                // B is checked while held, not on the press edge. Leaving clears the layout
                // caches, recreates the page-texture array at the same page count and sets
                // firstManualRender. It resets the current page to 0 and displayedManualPage to
                // -1, a value no page index equals.
                if (Input.GpadStates[i].Buttons.B == ButtonState.Pressed)//If wanting to go back
                {
                    activateTransition(GameState.startScreen);
                    SoundMgr.slidingPlaySound(SoundEffectType.menuSelect, 800f);
                    sineCount = 0;
                    optionScale = 1f;
                    this.XmlNodePosCache.Clear();
                    this.XmlNodeBoundsCache.Clear();
                    this.manualPageTex = new RenderTarget2D[this.manualPageSize.Length];
                    firstManualRender = true;
                    this.manualDocStartLoad = false;
                    this.displayedManualPage = -1f;
                    this.currentManualPage = 0;
                }
                if (manualDoc != null)
                {
                    XmlNodeList pages = manualDoc.ChildNodes[0].ChildNodes;
                    // Left works only above page 0 and right only below the last page. After going
                    // back, continue skips the forward check for that pad in the same frame.
                    if (this.currentManualPage > 0)
                    {
                        if (Input.GpadStates[i].ThumbSticks.Left.X < -.5 && Input.PrevGpadStates[i].ThumbSticks.Left.X >= -.5 ||
                        Input.GpadStates[i].DPad.Left == ButtonState.Pressed && Input.PrevGpadStates[i].DPad.Left == ButtonState.Released)
                        {//If joystick is tilted to the left, go to previous page
                            this.currentManualPage--;
                            continue;
                        }
                    }
                    if (this.currentManualPage < pages.Count - 1)
                    {//Bounds check
                        // Right uses the same edge test as left: stick past 0.5 or a fresh D-pad
                        // press. With three pages, currentManualPage stops at 2.
                        if ((Input.GpadStates[i].ThumbSticks.Left.X > .5 && Input.PrevGpadStates[i].ThumbSticks.Left.X <= .5) ||
                        (Input.GpadStates[i].DPad.Right == ButtonState.Pressed && Input.PrevGpadStates[i].DPad.Right == ButtonState.Released))
                        {//If joystick is tilted to the right, go to next page
                            this.currentManualPage++;
                        }
                    }
                }
            }
            this.updateMenuBackground();
        }

        /// <summary>
        /// Only B is handled here. It returns to the start screen and resets the pulse, so the
        /// start menu begins unscaled.
        /// </summary>
        void updateHelpScreen(GameTime gameTime)
        {
            for (int i = 0; i < 4; i++)
            {
                if (Input.GpadStates[i].Buttons.B == ButtonState.Pressed)
                {
                    activateTransition(GameState.startScreen);
                    SoundMgr.slidingPlaySound(SoundEffectType.menuSelect, 800f);
                    sineCount = 0;
                    optionScale = 1f;
                }
            }
            this.updateMenuBackground();
        }

		/// <summary>
		/// Runs as the completion step after optScreen_generateLevel. It builds one tank per entry
		/// in nameEntryObjects, copying each player's colour and pad.
		/// </summary>
		void optScreeen_moveToGamescreen()
		{
			Logger.Info("Going to Game");
			tanks = new TankSprite[numberOfPlayers];
			for (int i = 0; i < numberOfPlayers-0; i++)
			{
                tanks[i] = new TankSprite(18, 22, nameEntryObjects[i].tankColor, gamemode, null);
                tanks[i].playerIndex = nameEntryObjects[i].playerIndex;
				// roundWinner becomes the index of the tank controlled by the pad that runs the
				// setup screen.
				if(tanks[i].playerIndex == this.optScreenPIndex) this.roundWinner = i;
                tanks[i].tankPos = i;

                // The colour's position in tankColors selects both the emote character and the
                // name. For example, a colour at index 2 gives EmoteCharacterType 2 and
                // tankNames[2].
                int rndColIndex = Array.IndexOf(Game1.tankColors, nameEntryObjects[i].tankColor);
                tanks[i].setTankNameAndColour("", nameEntryObjects[i].tankColor, (EmoteCharacterType)rndColIndex);
                tanks[i].playerName = tankNames[rndColIndex];
                
                if (nameEntryObjects[i].isAi)
                {
					// AI tanks pick a random target among all players, which can include
					// themselves.
					tanks[i].ai = new Ai(tanks[i], landscape, tankCheckSpotsPIC);
					tanks[i].ai.target = tanks[random.Next(numberOfPlayers - 0)];
				}
            }
			for (int i = numberOfPlayers-0; i < tanks.Length; i++)
			{
                tanks[i] = new TankSprite(18, 22, Color.Red, gamemode, null);
				tanks[i].playerIndex = (PlayerIndex)i;
				tanks[i].tankPos = i;
                tanks[i].setTankNameAndColour(tankNames[i%tankNames.Length], tankColors[i%tankColors.Length], (EmoteCharacterType)(i%Enum.GetValues(typeof(EmoteCharacterType)).Length)); 
                if (i == 0)
                {
                    tanks[i].ai = null;
                }
                else
                {
                    tanks[i].ai = new Ai(tanks[i], landscape, tankCheckSpotsPIC);
                    tanks[i].ai.target = tanks[0];
                }
			}

            // The game mode is set up, then Ai.Init receives the shared world collections and the
            // finished tanks array. Weightings are initialised only after that, and only for tanks
            // that have an AI.
            this.setupGamemode(Game1.gamemode);
            Ai.Init(Game1.RENDER_AREA_X, Game1.RENDER_AREA_Y, Game1.tankCheckSpotsPIC, this.mines, Game1.tanks, this.bombs, this.landscape, this.largeBombs, this.missiles, this.nukes, this.mervs, Game1.plane);
			foreach (TankSprite tank in Game1.tanks)
			{
                if(tank.ai != null)
				tank.ai.initialiseWeightings();
			}
            // With autoLevelGen, play starts straight on the generated landscape. Otherwise the
            // level select screen opens with options music and its first option selected.
            if (GameVariables.autoLevelGen)
            {
                this.startPlayingOnChosenLandscape(gameTime);
                SoundMgr.stopCurrentMusic(false);
            }
            else
            {
                SoundMgr.playMusic(MusicType.OPTIONS);
                activateTransition(GameState.levelSelectScreen);
                currentlySelectedOption = 0;
            }
            // Resets the fade that updateGameSetupScreen raised while generation ran.
            this.LevGenLoadAlpha = 0f;
        }

        /// <summary>
        /// Runs on the background side of RunAsynchronously. It polls every 100 ms until the
        /// content load thread finishes, because generation needs that content.
        /// </summary>
        void optScreen_generateLevel()
        {
            while (Game1.ContentLoadThread.IsAlive) Thread.Sleep(100);

            // Auto generation picks a preset level with 25% probability and a custom one
            // otherwise, then randomises the landscape before generating.
            if (GameVariables.autoLevelGen == true)
            {
                GameVariables.typeOfLevel = TypeOfLevel.Custom;
                if (random.NextDouble() < 0.25)
                    GameVariables.typeOfLevel = TypeOfLevel.Preset;
                this.randomiseLandscape(false);
            }
            this.doLevelGenerate();
        }

        /// <summary>
        /// While generation runs, input is ignored and the loading fade rises 4 per frame, clamped
        /// to 255. Starting from 0, it reaches 255 on the 64th frame.
        /// </summary>
        void updateGameSetupScreen(GameTime gameTime)
        {
            if (this.optScreen_isMovingToNextScreen)
            {
                this.LevGenLoadAlpha += 4f;
                if (this.LevGenLoadAlpha > 255) this.LevGenLoadAlpha = 255;
            }
            else
            {

                // A is read while held, but optScreen_isMovingToNextScreen is set at once, so the
                // block fires only once. Callbacks and final variables are applied, and the mode
                // is set, before generation starts.
                if (Input.getGpadState(this.optScreenPIndex).Buttons.A == ButtonState.Pressed)
                {
                    this.gameOptionMenu.applyAllCallbacks();
                    this.finaliseOptionScreenVariables();
                    this.changeGameModeTo(Game1.gamemode, false);
                    this.optScreen_isMovingToNextScreen = true;
                    SoundMgr.slidingPlaySound(SoundEffectType.menuSelect, 800f);
                    Game1.RunAsynchronously(this.optScreen_generateLevel, this.optScreeen_moveToGamescreen);
                }
                else if (Input.getGpadState(this.optScreenPIndex).Buttons.B == ButtonState.Pressed)
                {
                    activateTransition(GameState.nameEntryScreen);
                    SoundMgr.slidingPlaySound(SoundEffectType.menuSelect, 800f);
                    sineCount = 0;
                    optionScale = 1f;
                    this.firstUpdateOfNameScreen = true;
                }
                else if (Input.getGpadState(this.optScreenPIndex).Buttons.X == ButtonState.Pressed)
                {
                    // X randomises only on the press edge, so holding it does not re-roll every
                    // frame.
                    if (Input.getPrevGpadState(this.optScreenPIndex).Buttons.X == ButtonState.Released)
                    {
                        this.randomiseOptionScreenChoices();
                        SoundMgr.slidingPlaySound(SoundEffectType.menuSelect2, 800f);
                    }
                }
                // The option menu receives input only while the screen is not moving on.
                this.gameOptionMenu.update(this.optScreenPIndex);
            }
            this.updateMenuBackground();
            
            // The pulse keeps running during the fade, so the options keep animating.
            sineCount += frequency;
            this.optionScale = (float)(Math.Sin(sineCount) * this.amplitude + 1);
            if (sineCount > (float)Math.PI * 2)
            {
                sineCount = sineCount - (float)Math.PI * 2;
            }
        }

        /// <summary>
        /// Config input comes only from the setup pad. B saves and leaves. X, on its press edge and
        /// only while a graphics change is pending, applies the change, clears the flag and saves.
        /// </summary>
        void updateConfigScreen(GameTime gameTime)
        {
            if (Input.getGpadState(this.optScreenPIndex).Buttons.B == ButtonState.Pressed)
            {
                activateTransition(GameState.startScreen);
                SoundMgr.slidingPlaySound(SoundEffectType.menuSelect, 800f);
                sineCount = 0f;
                optionScale = 1f;
                this.configMenu.save();
            }
            else if (Game1.configScreenApplyPending)
            {
                if (Input.getGpadState(this.optScreenPIndex).Buttons.X == ButtonState.Pressed)
                {
                    if (Input.getPrevGpadState(this.optScreenPIndex).Buttons.X == ButtonState.Released)
                    {
                        this.graphics.ApplyChanges();
                        Game1.configScreenApplyPending = false;
                        SoundMgr.slidingPlaySound(SoundEffectType.menuSelect2, 800f);
                        this.configMenu.save();
                    }
                }
            }
            // configMenu.update runs every frame, including the frame on which B leaves.
            this.configMenu.update(this.optScreenPIndex);
            

            // Same pulse as the other screens: the scale oscillates around 1 by amplitude, and
            // sineCount wraps at 2π.
            sineCount += frequency;
            this.optionScale = (float)(Math.Sin(sineCount) * this.amplitude + 1f);
            if (sineCount > (float)Math.PI * 2f)
            {
                sineCount = sineCount - (float)Math.PI * 2f;
            }
        }
    }
}
