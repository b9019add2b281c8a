/*
 * Runs the game's frame loop and builds tank start positions for generated levels. Update
 * refreshes input and toggles full screen on Alt+Enter. It then takes one of three paths: an
 * overlay message that waits for A, an idle frame while the Guide is open offline, or the normal
 * path of are-you-sure dialog, gameplay with pausing, timers and the current screen's update.
 * Update sets updated, which Draw clears after drawing the screen, and it saves the pad states
 * last so the next frame can detect new presses. The level generators fill tankStartingPositions
 * and pass them through doTankPosFloodFillCheck, and hasEnoughSpace measures free area around a
 * point.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System.Threading;
using RoboCritters.Menu;

namespace RoboCritters {
    public partial class Game1 : Game {

        /// <summary>
        /// Called once per frame by the framework. Input is refreshed first and every branch reads
        /// it after that. The previous-state snapshots are taken only at the end, so each press
        /// edge compares this frame with the last one.
        /// </summary>
        protected override void Update(GameTime gameTime) {

            // Menus are built on the first frame after the content thread finishes. The null check
            // on configMenu stops this from repeating once the factory has returned a config menu.
            if (loadContentThreadComplete && configMenu == null) {
                MenuFactory menuFactory = new MenuFactory();
                configMenu = menuFactory.GetMenuSet(MenuGroup.Config);
                gameOptionMenu = menuFactory.GetMenuSet(MenuGroup.GameOptions);
                gameOptionMenuNetwork = menuFactory.GetMenuSet(MenuGroup.GameOptionsNetwork);
            }
            
            // Kept in a static field so code that is not handed the GameTime can read the current
            // frame's time.
            Game1.gameTime = gameTime;
            
            KeyboardState keyState;
            bool AreYouSureDown;

            // Must run before any Input.getGpadState call in this method; Input.setPrevStates at
            // the end of Update pairs with it.
            Input.getStates();
            // A new array every frame is what lets the end of Update hand the old one over as the previous
            // state without copying. Its size of 4 matches the PlayerIndex values iterated below,
            // which are cast straight to indexes.
            aysGpadStates = new GamePadState[4];
            // The are-you-sure dialog reads these raw states, taken with no dead zone, instead of
            // Input's, so its press edges do not depend on Input.resetStates.
            foreach (PlayerIndex player in Enum.GetValues(typeof(PlayerIndex))) {
                aysGpadStates[(int)player] = GamePad.GetState(player, GamePadDeadZone.None);
            }
            // Outside gameplay, rumble is forced off on each connected pad every frame, so
            // vibration started during play stops once the state changes.
            if (gameState != GameState.game) {
                foreach (PlayerIndex player in Enum.GetValues(typeof(PlayerIndex))) {
                    if(aysGpadStates[(int)player].IsConnected)
                        Input.setGamePadVibration(player, 0f, 0f);
                }
            }
            
            keyState = Keyboard.GetState();
            // AreYouSureDown is true while either Alt key and Enter are held together, which is
            // the full screen toggle chord.
            AreYouSureDown = (keyState.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.LeftAlt) || keyState.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.RightAlt)) && keyState.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.Enter);
            
            // changeFullScreenReleased makes the toggle fire once per press. Holding Alt+Enter
            // toggles once, and the chord must be released before it can toggle again.
            if (!AreYouSureDown && !changeFullScreenReleased) {
                changeFullScreenReleased = true;
            } else if (AreYouSureDown && changeFullScreenReleased) {
                theGame.graphics.IsFullScreen = !theGame.graphics.IsFullScreen;
                graphics.ApplyChanges();
                changeFullScreenReleased = false;
                // Keeps the video mode option on the config menu in step with the new mode; this
                // is skipped until the menus exist.
                if (configMenu != null && theGame.graphics.IsFullScreen) {
                    configMenu.setOptionValue(LangPhrase.CONFIG_VIDEO_MODE, Translator.theTranslator.get(LangPhrase.CONFIG_VID_FULLSCR));
                } else if (configMenu != null) {
                    configMenu.setOptionValue(LangPhrase.CONFIG_VIDEO_MODE, Translator.theTranslator.get(LangPhrase.CONFIG_VID_WINDOW));
                }
            }
            
            // While an overlay message is shown, only a fresh A press on any of the four pads is
            // handled, and gameplay, the dialog and screens do not update.
            if (showOverlayMessage) {
                for (int i = 0; i < 4; i++) {
                    if (Input.getGpadState((PlayerIndex)i).Buttons.A == ButtonState.Pressed && Input.getPrevGpadState((PlayerIndex)i).Buttons.A == ButtonState.Released) {
                        hideOverlay();
                        SoundMgr.slidingPlaySound(SoundEffectType.menuSelect, 800f);
                    }
                }
                // Lets Draw render the current screen underneath the overlay.
                updated = true;
            } else if (!NetworkMgr.IsNetworkGame && Guide.IsVisible) {
                // do nothing, something is going on with the Xbox logo thing
            } else {
                // The dialog is handled before gameplay and screen updates, and it still runs
                // while a transition fade is in progress.
                if (areYouSureActive) {
                    if (!endingFlash) {
                        // playerToUseAs picks the tank slot whose pad may answer the dialog, and
                        // -1 lets any tank's pad answer. It is the pauser in a game, the round
                        // winner on level select (any pad in a network game), the quitter on the
                        // shop screen, and slot 1 on the start and host screens, as set below.
                        int playerToUseAs = -1;
                        if (transitionPrevState == GameState.game) {
                            playerToUseAs = Game1.pausedBy;
                        } else if (transitionPrevState == GameState.levelSelectScreen) {
                            if (NetworkMgr.IsNetworkGame) {
                                playerToUseAs = -1;
                            } else {
                                playerToUseAs = roundWinner;
                            }
                        } else if (transitionPrevState == GameState.shopScreen) {
                            playerToUseAs = shopScreenQuitter;
                        } else  if (transitionPrevState == GameState.hostScreen) {
                            playerToUseAs = lobbyQuitter;
                        } else if (transitionPrevState == GameState.startScreen) {
                            // tanks is replaced by a four-slot array whose only entry, slot 1,
                            // wraps mainMenuQuitter. This happens again on every frame the dialog
                            // is open.
                            playerToUseAs = 1;
                            tanks = new TankSprite[4];
                            tanks[1] = new TankSprite(mainMenuQuitter);

                        }
                        // The host screen gets the same single-tank array and answering slot as
                        // the start screen.
                        if (transitionPrevState == GameState.hostScreen) {
                            playerToUseAs = 1;
                            tanks = new TankSprite[4];
                            tanks[1] = new TankSprite(mainMenuQuitter);

                        }
                        // Null slots and player indexes outside 0 to 3 are skipped, which keeps
                        // the index into the four-entry state arrays in range.
                        for (int countIndex = 0; countIndex < tanks.Length; countIndex++) {
                            if (tanks[countIndex] != null && tanks[countIndex].playerIndex >= 0 && (int)tanks[countIndex].playerIndex < 4) {
                                GamePadState currPadState = aysGpadStates[(int)tanks[countIndex].playerIndex];
                                GamePadState prevPadState = aysPrevGpadStates[(int)tanks[countIndex].playerIndex];

                                // On the host screen the playerToUseAs filter is not applied, so
                                // any listed tank's pad can cancel or confirm.
                                if (transitionPrevState != GameState.hostScreen) {

                                    if (playerToUseAs == countIndex || playerToUseAs == -1) {
                                        // A fresh B press cancels by transitioning back to the
                                        // screen the dialog was opened from.
                                        if (currPadState.Buttons.B == ButtonState.Pressed) {
                                            if (prevPadState.Buttons.B == ButtonState.Released) {
                                                activateTransition(transitionPrevState);
                                                SoundMgr.slidingPlaySound(SoundEffectType.menuSelect2, 800f);
                                            }
                                        }
                                    }

                                    if (playerToUseAs == countIndex || playerToUseAs == -1) {
                                        if (currPadState.Buttons.A == ButtonState.Pressed) {
                                            if (prevPadState.Buttons.A == ButtonState.Released) {
                                                // Confirming anywhere except the start screen
                                                // returns to the start screen with a nuke flash.
                                                // Confirming on the start screen instead starts the
                                                // ending flash, which quits the program in Update
                                                // once the 2.6 second timer runs out.
                                                if (transitionPrevState != GameState.startScreen) {
                                                    resetEverything();

                                                    BloomSettings zeroBloom = BloomSettings.PresetSettings[5];
                                                    bloom.ActiveSettings = zeroBloom;

                                                    activateTransition(GameState.startScreen);

                                                    SoundMgr.slidingPlaySound(SoundEffectType.nukeHit, 800f);
                                                    SoundMgr.playMusic(MusicType.INTRO);

                                                    // The timer is replaced, reset and started here. It
                                                    // advances through the nukeFlashTimer.update call
                                                    // further down in Update, which also drives
                                                    // nukeFlashActive's flash.
                                                    nukeFlashTimer = new Timer((double)2.6f);
                                                    nukeFlashActive = true;
                                                    nukeFlashTimer.reset();
                                                    nukeFlashTimer.start();
                                                } else {
                                                    // Setting endingFlash stops further dialog input,
                                                    // switches Draw to the fading white flash and arms
                                                    // the exit check below. The timer advances through
                                                    // the nukeFlashTimer.update call further down.
                                                    nukeFlashTimer = new Timer((double)2.6f, true);
                                                    endingFlash = true;
                                                    SoundMgr.slidingPlaySound(SoundEffectType.nukeHit, 800f);
                                                }
                                            }
                                        }
                                    }

                                } else {
                                    if (currPadState.Buttons.B == ButtonState.Pressed) {
                                        if (prevPadState.Buttons.B == ButtonState.Released) {
                                            activateTransition(transitionPrevState);
                                            SoundMgr.slidingPlaySound(SoundEffectType.menuSelect2, 800f);
                                        }
                                    }
                                    if (currPadState.Buttons.A == ButtonState.Pressed) {
                                        if (prevPadState.Buttons.A == ButtonState.Released) {
                                            // Confirming on the host screen leaves the hosted
                                            // session. The network manager and game state are
                                            // reset, the lobby sprites are cleared, the game list
                                            // is replaced with a new empty list, and the lobby
                                            // thread is closed, with the lobby screen as the
                                            // transition target.
                                            NetworkMgr.Reset();

                                            resetEverything();

                                            SoundMgr.slidingPlaySound(SoundEffectType.menuSelect, 800f);
                                            SoundMgr.playMusic(MusicType.OPTIONS);
                                            theGame.activateTransition(GameState.lobbyScreen);
                                            lobbySprites.Clear();
                                            NetworkMgr.availableGames = new List<LobbyGameInfo>();
                                            forceLobbyThreadClose();
                                        }
                                    }
                                }


                            }
                        }
                    }
                    // Once the ending flash timer is up, OnExiting is raised by hand so its
                    // handlers run, and Exit asks the framework to close. After a 750 ms pause,
                    // Environment.Exit(0) ends the process whatever threads are still running.
                    if (nukeFlashTimer.timeUp() && endingFlash) {
                        OnExiting(this, new ExitingEventArgs());
                        Exit();
                        Thread.Sleep(750);
                        Environment.Exit(0);
                    }
                    // Runs on every frame the dialog is open. It comes after the dialog has read
                    // its own pad arrays and before gameplay and screen updates read Input.
                    Input.resetStates();
                }

                // Gameplay and pause input run only in the game state, with no transition fading
                // and any pausedBy value other than 99. A pausedBy of -1 means nobody has paused.
                if ((!transitionTimer.isRunning && gameState == GameState.game && pausedBy != 99)) {

                    // True only when every tank is dead or AI-controlled, and in that case a dead
                    // player's Start can still pause. Every slot of tanks is dereferenced here and
                    // below, so in the game state no slot may be null.
                    bool disableGamePadsBoolean = true;
                    foreach (TankSprite t in tanks) {
                        if (!t.Dead && t.ai == null) {
                            disableGamePadsBoolean = false;
                        }
                    }
                    for (int countIndex = 0; countIndex < tanks.Length; countIndex++) {
                        if (!pauseShowControls) {
                            
                            // Only the pausing player can use Back to open the quit dialog and, in
                            // an offline game, Y to show the controls.
                            if (pausedBy == countIndex) {
                                if (Input.getGpadState(tanks[countIndex].playerIndex).Buttons.Back == ButtonState.Pressed) {
                                    if (Input.getPrevGpadState(tanks[countIndex].playerIndex).Buttons.Back == ButtonState.Released) {
                                        activateAreYouSureTransition();
                                        SoundMgr.slidingPlaySound(SoundEffectType.menuSelect2, 800f);
                                    }
                                }
                            }

                            if (pausedBy == countIndex && !NetworkMgr.IsNetworkGame) {
                                if (Input.getGpadState(tanks[countIndex].playerIndex).Buttons.Y == ButtonState.Pressed) {
                                    if (Input.getPrevGpadState(tanks[countIndex].playerIndex).Buttons.Y == ButtonState.Released) {
                                        pauseShowControls = true;
                                        SoundMgr.slidingPlaySound(SoundEffectType.menuSelect2, 800f);
                                    }
                                }
                            }
                            // Example: with pausedBy at -1, player 2's fresh Start calls
                            // pauseGame(2), and continue skips the unpause check so the same press
                            // cannot undo the pause. The next fresh Start from player 2 reaches
                            // unpauseGame(2). While someone has paused, Start from any other
                            // player does nothing.
                            if (gameBegun) {
                                if (Input.getGpadState(tanks[countIndex].playerIndex).Buttons.Start == ButtonState.Pressed) {
                                    if (Input.getPrevGpadState(tanks[countIndex].playerIndex).Buttons.Start == ButtonState.Released) {
                                        if (!tanks[countIndex].Dead || disableGamePadsBoolean || NetworkMgr.IsNetworkGame) {
                                            if (pausedBy == -1) {
                                                pauseGame(countIndex);
                                                continue;
                                            }
                                        }
                                        if (pausedBy == countIndex) {
                                            unpauseGame(countIndex);
                                        }
                                    }
                                }
                            }
                        } else {
                            // While the controls are shown, only the pauser's B is read, and it
                            // hides them again.
                            if (pausedBy == countIndex) {
                                if (Input.getGpadState(tanks[countIndex].playerIndex).Buttons.B == ButtonState.Pressed) {
                                    if (Input.getPrevGpadState(tanks[countIndex].playerIndex).Buttons.B == ButtonState.Released) {
                                        pauseShowControls = false;
                                        SoundMgr.slidingPlaySound(SoundEffectType.menuSelect2, 800f);
                                    }
                                }
                            }
                        }
                    }

                    // Network games keep updating even while someone has paused. In an offline
                    // game, a pause stops updateGame and pauses the AI maps.
                    if (pausedBy == -1 || NetworkMgr.IsNetworkGame) {
                        // sineCount advances by frequency times 1.4 per frame, not per second, and
                        // is wrapped by 2π to stay small. optionScale swings around 1; with an
                        // amplitude of 0.1 it ranges from 0.9 to 1.1.
                        sineCount += frequency * 1.4f;
                        optionScale = (float)(Math.Sin(sineCount) * amplitude + 1);
                        if (sineCount > MathHelper.TwoPi) {
                            sineCount -= MathHelper.TwoPi;
                        }
                        Ai.pauseMaps(false);
                        updateGame(gameTime);
                    } else {
                        Ai.pauseMaps(true);
                    }
                }

                // Advances the flash timer on every normal-path frame, which is also what runs the
                // ending flash that the exit check above reads. startGameNukeFlash is cleared once
                // the timer runs out.
                nukeFlashTimer.update(gameTime, 1.0f);
                if (nukeFlashTimer.timeUp() && startGameNukeFlash) {
                    startGameNukeFlash = false;
                }

                // When the transition timer runs out it is stopped, which lets the screen update
                // below resume on the same frame.
                transitionTimer.update(gameTime, 1.0f);
                if (transitionTimer.timeUp()) {
                    transitionTimer.stop();
                }

                // Screen updates are held during a transition fade. The game state has no case
                // here because the block above updates it.
                if (!transitionTimer.isRunning) {
                    switch (gameState) {
                        case GameState.startScreen:
                            updateStartScreen(gameTime);
                            break;
                        case GameState.helpScreen:
                            updateHelpScreen(gameTime);
                            break;
                        case GameState.manualScreen:
                            updateManualScreen(gameTime);
                            break;
                        case GameState.gameSetupScreen:
                            updateGameSetupScreen(gameTime);
                            break;
                        case GameState.configScreen:
                            updateConfigScreen(gameTime);
                            break;
                        case GameState.levelSelectScreen:
                            updateLevelSelectScreen(gameTime);
                            break;
                        case GameState.lobbyScreen:
                            updatelobbyScreen(gameTime);
                            break;
                        case GameState.hostScreen:
                            updateHostScreen(gameTime);
                            break;
                        case GameState.nameEntryScreen:
                            updateNameEntryScreen(gameTime);
                            break;
                        case GameState.shopScreen:
                            updateShopScreen(gameTime);
                            break;
                        case GameState.winnerScreen:
                            updateWinnerScreen(gameTime);
                            break;
                    }
                }
                // Marks a finished update so the next Draw renders the screen.
                updated = true;
            }

            // Each frame allocates a fresh aysGpadStates array at the top of Update, so this
            // assignment makes the previous-frame array a separate snapshot rather than an alias
            // of the array that will be refilled. The are-you-sure press edges above depend on
            // that.
            aysPrevGpadStates = aysGpadStates;
            // Must come after every read of Input this frame, so the next frame's press edges
            // compare against this frame's states.
            Input.setPrevStates();
            // These calls run on every path, including the overlay and Guide paths.
            NetworkMgr.Update(gameTime);
            SoundMgr.update(playbackSpeed);
            
            Microsoft.Xna.Framework.GamerServices.GamerServicesDispatcher.Update();
            SpriteBatchExtension.updateStringCache();
            base.Update(gameTime);
        }

        /// <summary>
        /// Draws into defaultRenderTarget rather than the back buffer. The lock keeps any code that
        /// locks the same render target from running while a frame is drawn.
        /// </summary>
        protected override void Draw(GameTime gameTime) {
            lock (defaultRenderTarget) {
                GraphicsDevice.SetRenderTarget(defaultRenderTarget);

                // NonPremultiplied blending treats colors as straight alpha. The translation
                // shifts everything drawn in this batch by overscanOffset.
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, null, null, null, null, Matrix.CreateTranslation(new Vector3(overscanOffset, 0)));

                // A frame is drawn only after an Update has set updated. The flag is cleared
                // after the screen is drawn, so a second Draw without an Update draws no screen.
                if (updated && !replayRequestEnd) {
                    // While replayRequestEnd is set, no screen is drawn and updated stays set.
                    switch (gameState) {
                        case GameState.startScreen:
                            drawStartScreen();
                            break;
                        case GameState.helpScreen:
                            drawHelpScreen();
                            break;
                        case GameState.manualScreen:
                            drawManualScreen();
                            break;
                        case GameState.gameSetupScreen:
                            drawGameSetupScreen();
                            break;
                        case GameState.configScreen:
                            drawConfigScreen();
                            break;
                        case GameState.levelSelectScreen:
                            drawLevelSelectScreen();
                            break;
                        case GameState.nameEntryScreen:
                            drawNameEntryScreen();
                            break;
                        case GameState.lobbyScreen:
                            drawlobbyScreen();
                            break;
                        case GameState.hostScreen:
                            drawHostScreen();
                            break;
                        case GameState.game:
                            drawGame(gameTime);
                            break;
                        case GameState.shopScreen:
                            drawShopScreen();
                            break;
                        case GameState.winnerScreen:
                            drawWinnerScreen();
                            break;
                    }
                    // The dialog is drawn over the screen: first transitionOld fully opaque, then
                    // nukeFlashPIC stretched over the whole render area and tinted gray.
                    if (areYouSureActive) {
                        // scaler maps the 768-pixel reference height to RENDER_AREA_Y. At a height
                        // of 1080 it is 1.40625, so the 35-pixel lift becomes about 49 pixels.
                        float scaler = RENDER_AREA_Y / 768f;
                        spriteBatch.Draw(transitionOld, Vector2.Zero, null, new Color(255, 255, 255, 255), 0, Vector2.Zero, 1, SpriteEffects.None, 0);
                        spriteBatch.Draw(nukeFlashPIC, new Rectangle(0, 0, RENDER_AREA_X, RENDER_AREA_Y), areYouSureGrayOverlayColor);
                        if (NetworkMgr.IsNetworkGame) {
                            if (transitionPrevState == GameState.levelSelectScreen || transitionPrevState == GameState.shopScreen) {
                                // In network games on level select and shop, the seconds left on
                                // networkSetupScreensTmr are shown, truncated to a whole number.
                                string networkSetupScreensTmrString = ((int)this.networkSetupScreensTmr.currentTime).ToString();
                                spriteBatch.DrawOutlinedString(cartoonFONT, networkSetupScreensTmrString, new Vector2(40, 862), Color.Red, 0, cartoonFONT.MeasureString(networkSetupScreensTmrString) / 2, 0.8f, SpriteEffects.None, 0f, null, 1.5f);
                            }
                        }
                        // The box is centred horizontally, and overlayTextboxWidth is used as its
                        // vertical centre, raised by 35 scaled pixels.
                        spriteBatch.Draw(roundDiagBox, new Rectangle(RENDER_AREA_X / 2 - roundDiagBox.Width / 2, overlayTextboxWidth - roundDiagBox.Height / 2 - (int)(35f * scaler), roundDiagBox.Width, roundDiagBox.Height), new Color(255, 255, 255, 210));
                        if (!endingFlash) {
                            // Chooses the answering player the same way as Update, except that
                            // level select always uses roundWinner and the start screen leaves -1.
                            // Here the index is used only for the text color.
                            int playerToUseAs = -1;
                            if (transitionPrevState == GameState.game) {
                                playerToUseAs = Game1.pausedBy;
                            } else if (transitionPrevState == GameState.levelSelectScreen) {
                                playerToUseAs = roundWinner;
                            } else if (transitionPrevState == GameState.shopScreen) {
                                playerToUseAs = shopScreenQuitter;
                            } else if (transitionPrevState == GameState.hostScreen) {
                                playerToUseAs = lobbyQuitter;
                            }
                            float menuHeight = -35f * scaler;
                            Color imageColor = Color.Red;
                            // sets a color for the "Are you sure?" text depending on the player who quit
                            if (transitionPrevState != GameState.hostScreen && transitionPrevState != GameState.startScreen) {
                                // playerToUseAs must index an existing tank here, since only the
                                // host and start screens skip this lookup.
                                imageColor = tanks[playerToUseAs].color;
                            }
                            int markerPoint = RENDER_AREA_X / 2;
                            // wraps the "Are you sure?" text into lines of about 16 characters
                            string areYouSureText = Translator.theTranslator.get(LangPhrase.AREYOUSURE_TEXT);
                            int charCount = 0;
                            int maxLineLength = 16;
                            string[] areYouSureLines = areYouSureText.Split(new char[] { ' ' }, 32)
                                .GroupBy(word => (charCount += word.Length + 1) / maxLineLength)
                                .Select(lineWords => string.Join(" ", lineWords))
                                .ToArray();
                            // Each line is centred horizontally, and lines are 50 pixels apart.
                            for (int lineIndex = 0; lineIndex < areYouSureLines.Length; lineIndex++) {
                                spriteBatch.DrawOutlinedString(cartoonFONT, areYouSureLines[lineIndex], new Vector2(markerPoint, 349 + menuHeight + 50 * lineIndex), imageColor, 0, cartoonFONT.MeasureString(areYouSureLines[lineIndex]) / 2, 1, SpriteEffects.None, 0f, null, 1.5f);
                            }
                            // No sits 200 pixels right of centre over the B icon, and Yes sits 200
                            // pixels left over the A icon. This matches B to cancel and A to
                            // confirm in Update.
                            spriteBatch.DrawOutlinedString(cartoonFONT, Translator.theTranslator.get(LangPhrase.AREYOUSURE_NO), new Vector2(markerPoint + 200, 502 + menuHeight), new Color(190, 190, 190), 0, cartoonFONT.MeasureString(Translator.theTranslator.get(LangPhrase.AREYOUSURE_NO)) / 2, 0.75f, SpriteEffects.None, 0f, null, 1.5f);
                            spriteBatch.Draw(buttonBPIC, new Vector2(markerPoint + 200, 558 + menuHeight), null, Color.White, 0, new Vector2(buttonAPIC.Width / 2, buttonAPIC.Height / 2), 0.85f, SpriteEffects.None, 0);
                            spriteBatch.DrawOutlinedString(cartoonFONT, Translator.theTranslator.get(LangPhrase.AREYOUSURE_YES), new Vector2(markerPoint - 200, 502 + menuHeight), new Color(190, 190, 190), 0, cartoonFONT.MeasureString(Translator.theTranslator.get(LangPhrase.AREYOUSURE_YES)) / 2, 0.75f, SpriteEffects.None, 0f, null, 1.5f);
                            spriteBatch.Draw(buttonAPIC, new Vector2(markerPoint - 200, 558 + menuHeight), null, Color.White, 0, new Vector2(buttonStartPIC.Width / 2, buttonStartPIC.Height / 2), 0.8f, SpriteEffects.None, 0);
                        } else {
                            // During the ending flash the dialog is replaced by black under a
                            // white layer. The white layer's alpha is the squared timer fraction
                            // divided by GameVariables.nukeStartTransparency. At half the total
                            // time with a transparency of 1, alpha is (int)(0.25 * 255) = 63.
                            spriteBatch.Draw(nukeFlashPIC, new Rectangle(0, 0, RENDER_AREA_X, RENDER_AREA_Y), Color.Black);
                            float flashPower = (float)nukeFlashTimer.currentTime / (float)nukeFlashTimer.totalTime;
                            flashPower *= flashPower;
                            spriteBatch.Draw(nukeFlashPIC, new Rectangle(0, 0, RENDER_AREA_X, RENDER_AREA_Y), new Color(255, 255, 255, (int)((flashPower / GameVariables.nukeStartTransparency) * 255)));
                        }
                    }
                    // Cleared after drawing, so a Draw without a new Update skips the screen; the
                    // transition fade and overlay below are still drawn.
                    updated = false;
                }
                if (transitionTimer.isRunning) {
                    // transitionOld is drawn over the current screen with alpha taken from
                    // getFraction, so the old screen blends against the new one as the timer runs.
                    spriteBatch.Draw(transitionOld, Vector2.Zero, null, new Color(255, 255, 255, (int)(transitionTimer.getFraction() * 255)), 0, Vector2.Zero, 1, SpriteEffects.None, 0);
                }
                if (showOverlayMessage) {
                    int markerPoint = RENDER_AREA_X / 2;
                    float scaler = RENDER_AREA_Y / 768f;
                    // The box is as wide as the widest of three things: the dialog texture, the
                    // heading at its 0.8 draw scale, and each line at its 0.7 draw scale. Each
                    // text width is padded by 100.
                    int overlayTextboxWidthLocal = (int)Math.Max(roundDiagBox.Width, cartoonFONT.MeasureString(overlayHead).X * 0.8 + 100);
                    for (int i = 0; i < overlayMesssage.Count; i++) {
                        overlayTextboxWidthLocal = (int)Math.Max(overlayTextboxWidthLocal, cartoonFONT.MeasureString(overlayMesssage[i]).X * 0.7 + 100);
                    }
                    // Each message line beyond two adds 40 pixels. With four lines the offset is
                    // 80, so the box grows by 80, the text block starts 40 pixels higher to stay
                    // centred, and the OK prompt ends up 40 pixels lower.
                    int LONGMESSAGEOFFSET = overlayMesssage.Count <= 2 ? 0 : (overlayMesssage.Count - 2) * 40;
                    int overlayTextboxHeight = roundDiagBox.Height + LONGMESSAGEOFFSET;
                    // A black layer at alpha 200 dims everything behind the message.
                    spriteBatch.Draw(nukeFlashPIC, new Rectangle(0, 0, RENDER_AREA_X, RENDER_AREA_Y), new Color(0, 0, 0, 200));
                    spriteBatch.Draw(roundDiagBox, new Rectangle(RENDER_AREA_X / 2 - overlayTextboxWidthLocal / 2, overlayTextboxWidth - overlayTextboxHeight / 2 - (int)(35f * scaler), overlayTextboxWidthLocal, overlayTextboxHeight), new Color(255, 255, 255, 210));
                    float menuHeight = -35f * scaler - (LONGMESSAGEOFFSET / 2);
                    markerPoint = RENDER_AREA_X / 2;
                    spriteBatch.DrawOutlinedString(cartoonFONT, overlayHead, new Vector2(markerPoint, 329 + menuHeight), new Color(255, 90, 40, 255), 0, cartoonFONT.MeasureString(overlayHead) / 2, 0.8f, SpriteEffects.None, 0f, null, 1.5f);
                    for (int i = 0; i < overlayMesssage.Count; i++) {
                        // A single line is pushed down 15 pixels; otherwise lines are spaced 40
                        // apart.
                        spriteBatch.DrawOutlinedString(cartoonFONT, overlayMesssage[i], new Vector2(markerPoint, 402 + menuHeight + (40 * i) + (overlayMesssage.Count == 1 ? 15 : 0)), Color.White, 0, cartoonFONT.MeasureString(overlayMesssage[i]) / 2, 0.7f, SpriteEffects.None, 0f, null, 1.5f);
                    }
                    spriteBatch.DrawOutlinedString(cartoonFONT, Translator.theTranslator.get(LangPhrase.GENERAL_OKAY), new Vector2(markerPoint, 522 + menuHeight + LONGMESSAGEOFFSET), new Color(190, 190, 190), 0, cartoonFONT.MeasureString(Translator.theTranslator.get(LangPhrase.GENERAL_OKAY)) / 2, 0.75f, SpriteEffects.None, 0f, null, 1.5f);
                    spriteBatch.Draw(buttonAPIC, new Vector2(markerPoint, 578 + menuHeight + LONGMESSAGEOFFSET), null, Color.White, 0, new Vector2(buttonStartPIC.Width / 2, buttonStartPIC.Height / 2), 0.8f, SpriteEffects.None, 0);
                }
                spriteBatch.End();
                base.Draw(gameTime);
            }
        }
        #region Custom Level Generator
        /// <summary>
        /// The level type is set to Custom before generation. Start positions are read only after
        /// the landscape exists, and are then filtered through doTankPosFloodFillCheck.
        /// </summary>
        public void genLscape_rand(int numberOfFeatures, int randomNumberSeed, int numberOfPlayers, LandscapeType landscapeType) {
            GameVariables.typeOfLevel = TypeOfLevel.Custom;
            landscape.generateCustomLevel(landscapeType, numberOfFeatures, randomNumberSeed, graphics.GraphicsDevice);
            tankStartingPositions = landscape.getTankStartingPositions(numberOfPlayers);
            tankStartingPositions = doTankPosFloodFillCheck(tankStartingPositions);
        }

        /// <summary>
        /// Start positions come from the preset level data after generation and cycle when there
        /// are more players than positions. For example, four players with three positions use
        /// entries 0, 1, 2 and 0. An empty position list makes the modulo throw
        /// DivideByZeroException.
        /// </summary>
        public void genLscape_mono(int numberOfFeatures, int numberOfPlayers, int seed, LandscapeType landscapeType, int monochromeLevelNumber) {
            GameVariables.typeOfLevel = TypeOfLevel.Preset;
            landscape.generateMonochromeLevel(numberOfFeatures, seed, numberOfPlayers, monochromeLevelNumber, base.GraphicsDevice, landscapeType);
            tankStartingPositions = new Vector2[numberOfPlayers];
            for (int i = 0; i < numberOfPlayers; i++) {
                int size = Landscape.Current_monoLevData.startPositions.Count;
                Point p = Landscape.Current_monoLevData.startPositions[i % size];
                tankStartingPositions[i] = new Vector2(p.X, p.Y);
            }
            // Shuffle the tank's positions randomly!
            for (int i = 0; i < tankStartingPositions.Length; i++) {
                Vector2 temp = tankStartingPositions[i];
                // Each slot is swapped with a slot drawn from the whole array by
                // Landscape.levelGenRandom, so the order depends on that generator's state.
                // Positions repeated by cycling can land in any slot.
                int swap = Landscape.levelGenRandom.Next(tankStartingPositions.Length);
                tankStartingPositions[i] = tankStartingPositions[swap];
                tankStartingPositions[swap] = temp;
            }
            tankStartingPositions = doTankPosFloodFillCheck(tankStartingPositions);
        }

        #endregion
        #region Space Checker
        /// <summary>
        /// Checks the full square, with no horizontal narrowing.
        /// </summary>
        public bool hasEnoughSpace(Vector2 pos, int checkRadius, float spaceNeeded) {
            return hasEnoughSpace(pos, checkRadius, spaceNeeded, 0);
        }

        /// <summary>
        /// Given a point and radius, checks whether the fraction of pixels outside the landscape exceeds the space needed.
        /// </summary>
        /// <param name="spaceNeeded">Max is 1.</param>
        public bool hasEnoughSpace(Vector2 pos, int checkRadius, float spaceNeeded, int xRadOffset) {
            // The area equals the number of sampled points. The square is narrowed by xRadOffset
            // on both sides, giving diameter × (diameter − 2 × xRadOffset). With radius 10 and
            // offset 2, that is 20 × 16 = 320 points.
            int count_total = 0;
            int diameter = checkRadius * 2;
            int subtractMe = xRadOffset * 2 * diameter;
            int checkPixelArea = (diameter * diameter) - subtractMe;
            // Points step one unit at a time from the top-left corner, and each point not inside
            // the landscape counts as free space.
            for (float width = pos.X - checkRadius + xRadOffset; width < pos.X + checkRadius - xRadOffset; width++) {
                for (float height = pos.Y - checkRadius; height < pos.Y + checkRadius; height++) {
                    if (!isInsideLandscape(new Vector2(width, height))) {
                        count_total++;
                    }
                }
            }
            // The comparison is strict, so a spaceNeeded of 1 or more never passes. A checkRadius
            // of 0 gives 0/0, which is NaN, so the method returns false.
            if ((float)count_total / (float)checkPixelArea > spaceNeeded) {
                return true;
            } else {
                return false;
            }
        }
        #endregion
    }
}
