/*
 * Runs two menu screens each frame: the level-select screen, where the round winner picks, tweaks
 * or randomises the next landscape, and the name-entry screen, where pads and AI slots join before
 * a skirmish. On level select, every settings change calls requestLevelGen. The levelGenRequests
 * queue is drained only while levelGenThread is idle: the newest request is copied into
 * GameVariables, turned into numeric terrain settings by convertLscapeSetupVars, and a fresh
 * generation thread is started from the request's seed. In network games the winner's machine
 * drives a setup timer and broadcasts the start seed, while other machines wait until their last
 * generated seed matches the host's before starting play. Both screens share the
 * sineCount/optionScale pulse used to animate the highlighted option.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using System;
using System.Threading;

namespace RoboCritters
{
    public partial class Game1 : Game
    {
        /// <summary>
        /// Polled once per frame while the level-select screen is showing. Only the roundWinner's
        /// pad drives the settings, and in network games only on the machine where that tank is
        /// local. Settings changes go through requestLevelGen, and starting play waits until no
        /// generation thread is alive and the request queue is empty.
        /// </summary>
        private void updateLevelSelectScreen(GameTime gameTime)
        {
            // On the winner's own machine, once every player has reached this screen, the setup
            // timer is started and other machines are told to start theirs. The isRunning guard
            // means this fires only once per run of the timer.
            if(NetworkMgr.IsNetworkGame)
            {                
                if(NetworkMgr.isLocalPlayer(tanks[roundWinner].netGamer.GamerName) 
                    && NetworkMgr.allPlyrOnLevelScr()
                    && !networkSetupScreensTmr.isRunning)
                {  
                    networkSetupScreensTmr.reset();
                    networkSetupScreensTmr.start();
                    NetworkMgr.winner_landscapeScreen_command_startTimer(); 
                }
            }

            if(NetworkMgr.IsNetworkGame)
            {
                // This is to stop the winning player from triggering these things early..You need to check if he's got to the landscape screen.
                // .. Just not sure how to do it on local co-op lol
                if(tanks[roundWinner].netGamer.IsLocal == false || NetworkMgr.allPlyrOnLevelScr())
                {
                    // The timer advances on machines where the winner is remote, and on the
                    // winner's machine only after every player has arrived.
                    networkSetupScreensTmr.update(gameTime, 1);            
                }

                // The countdown only drains after someone has left and a single player remains.
                // When it drops below zero, the game switches to the ending music and the winner
                // screen.
                if(playerThatLeftNetworkGame != null && numberOfPlayers == 1)
                {
                    lastPlayerLeftCountdownTimer -= (float)gameTime.ElapsedGameTime.TotalSeconds;                    
                }
                
                if(lastPlayerLeftCountdownTimer < 0)
                {
                    SoundMgr.playMusic(MusicType.ENDING);
                    activateTransition(GameState.winnerScreen);
                }
            }
            // When the setup timer runs out on the winner's machine, this counts as a Start press,
            // so the round begins even if nobody presses anything.
            bool startPlayCountdownOut = networkSetupScreensTmr.timeUp() && tanks[roundWinner].netGamer.IsLocal;
            bool startButtonIsPressed = Input.getGpadStateFromTankPos(roundWinner).Buttons.Start == ButtonState.Pressed || startPlayCountdownOut;

            // only works for playing on this computer really
            bool canRunAsHostOrLocal = NetworkMgr.IsNetworkGame && (tanks[roundWinner].netGamer.IsLocal && NetworkMgr.allPlyrOnLevelScr());           
            // Both conditions are needed: the thread may have finished while newer requests are
            // still queued, and those would replace the level about to be played.
            bool levelGenFinished = !ThreadActive(levelGenThread) && levelGenRequests.Count == 0;  // wait until all level genrations are complete

            // levelIsInitialising latches on a Start press only when generation is idle. A press
            // made while generation is still running is ignored, so Start has to be held or
            // pressed again afterwards.
            if(!levelIsInitialising & startButtonIsPressed & levelGenFinished & (NetworkMgr.IsNetworkGame == false || canRunAsHostOrLocal))
                levelIsInitialising = true;

            // In survival mode on a cavern level the progress step is skipped, but the music still
            // stops and the latch is cleared.
            if(levelIsInitialising && levelGenFinished && (levelGenRequests.Count == 0))
            {
                Logger.Info("No more level generations required.. Starting to progress..");

                if(!(isCurrentlySurvivalMode() && Landscape.isLevelCavern()))
                {                    
                    // send a message here to all clients to progress. If nothing is received on within like 10 seconds then they probably
                    // need to get kicked out of the game.
                    if(NetworkMgr.IsNetworkGame)
                    {
                        // Clears the record of which players reached the level screen before the
                        // round starts.
                        NetworkMgr.resetLvlScrnCheck();
                    }                                       

                    // save the seed and choose a new one for the start of the round.
                    int tempSeed = random.Next();
                    random = new Random(tempSeed);

                    if(NetworkMgr.IsNetworkGame)
                    {
                        // Clients receive the winning tank and the seed the round will use.
                        NetworkMgr.winner_landscapeScreen_command_progressToGame(tanks[roundWinner], tempSeed);
                    }
                    startPlayingOnChosenLandscape(gameTime);
                    SoundMgr.slidingPlaySound(SoundEffectType.menuSelect, 800);
                }
                SoundMgr.stopCurrentMusic();
                levelIsInitialising = false;
            }

            // The generation noise overlay rises by 0.15 per frame up to 1 while the thread runs.
            // Afterwards it decays by 3% per frame, for example from 1 to about 0.5 after 23
            // frames.
            if(ThreadActive(levelGenThread))
            {
                noiseAlpha += 0.15f;

                if(noiseAlpha > 1)
                    noiseAlpha = 1;
            }
            else
            {
                noiseAlpha *= 0.97f;
            }


            // In a local game only the winner's pad can back out. In a network game every tank's
            // pad is checked.
            foreach(TankSprite t in tanks)
            {
                if(t.tankPos == roundWinner || NetworkMgr.IsNetworkGame)
                {
                    // For Returning to the main menu message box bool
                    if(Input.getGpadStateFromTankPos(t.tankPos).Buttons.B == ButtonState.Pressed)
                    {
                        // Edge detection: the button must be down now and up on the previous
                        // frame, so holding B triggers only once.
                        if(Input.getPrevGpadStateFromTankPos(t.tankPos).Buttons.B == ButtonState.Released)
                        {
                            // Before any round has been played in a local game, B returns straight
                            // to game setup. Otherwise a confirmation dialog is shown.
                            if(numberOfRoundsPlayed == 0 && !NetworkMgr.IsNetworkGame)
                            {
                                SoundMgr.playMusic(MusicType.INTRO);
                                activateTransition(GameState.gameSetupScreen);
                            }
                            else
                            {
                                activateAreYouSureTransition();
                            }

                            SoundMgr.slidingPlaySound(SoundEffectType.menuSelect2, 800);
                        }
                    }
                }
            }

            // These controls belong to the winner's machine: A queues a new generation, and X
            // raises requestRandomise unless it is already set.
            if(NetworkMgr.IsNetworkGame == false || canRunAsHostOrLocal)
            {
                // Button A - Randomise the level Selection                                                            
                if(Input.getGpadStateFromTankPos(roundWinner).Buttons.A == ButtonState.Pressed)
                {                    
                    if(Input.getPrevGpadStateFromTankPos(roundWinner).Buttons.A == ButtonState.Released)
                    {
                        requestLevelGen();
                        SoundMgr.slidingPlaySound(SoundEffectType.menuSelect, 800);
                    }                                     
                }

                // Randomise landscape select too in survival mode
                if(requestRandomise == false)
                {
                    if(Input.getGpadStateFromTankPos(roundWinner).Buttons.X == ButtonState.Pressed)
                    {
                        if(Input.getPrevGpadStateFromTankPos(roundWinner).Buttons.X == ButtonState.Released)
                        {
                            requestRandomise = true;
                            SoundMgr.slidingPlaySound(SoundEffectType.menuSelect, 800);
                        }
                    }
                }
            }
          
            // Randomise landscape select too in survival mode
            if(!levelIsInitialising && requestRandomise)
            {
                // This runs on every frame that requestRandomise is set and no level is
                // initialising; this method does not clear the flag.
                randomiseLandscape(true);
                requestLevelGen();
            }

            // Menu navigation stays open in local games. In network games it stays open only until
            // the setup timer runs out.
            if(!NetworkMgr.IsNetworkGame || networkSetupScreensTmr.timeUp() == false)
            {
                // Moving between options up and down is limited to the winner's machine, but the
                // left/right changes further down are guarded only by the outer check.
                if(!NetworkMgr.IsNetworkGame || ( tanks[roundWinner].netGamer.IsLocal && NetworkMgr.allPlyrOnLevelScr()))
                {                   
                
                    // Control which thing to chose to update..
                    if(currentlySelectedOption < 4)
                    {
                        // A downward move counts only on the frame the stick crosses below -0.4,
                        // so holding it moves one step. Custom levels can reach options 0 to 4,
                        // Preset levels only 0 to 3.
                        if(Input.getGpadStateFromTankPos(roundWinner).ThumbSticks.Left.Y < -0.4f)
                        {
                            if(Input.getPrevGpadStateFromTankPos(roundWinner).ThumbSticks.Left.Y >= -0.4f)
                            {
                                if(GameVariables.typeOfLevel == TypeOfLevel.Custom || (GameVariables.typeOfLevel == TypeOfLevel.Preset && currentlySelectedOption < 3))
                                {
                                    SoundMgr.slidingPlaySound(SoundEffectType.click_standard, 800);
                                    currentlySelectedOption ++;
                                    // Restarting the pulse makes the newly highlighted option
                                    // start its scale animation from 1.
                                    sineCount = 0;
                                }
                            }
                        }
                    }

                    if(currentlySelectedOption > 0)
                    {
                        if(Input.getGpadStateFromTankPos(roundWinner).ThumbSticks.Left.Y > 0.4f)
                        {
                            if(Input.getPrevGpadStateFromTankPos(roundWinner).ThumbSticks.Left.Y <= 0.4f)
                            {
                                SoundMgr.slidingPlaySound(SoundEffectType.click_standard, 800);
                                currentlySelectedOption --;
                                sineCount = 0;
                            }
                        }
                    }
                }               

                // Option 0 has two values, so left and right both just toggle between Custom and
                // Preset and queue a generation.
                if(currentlySelectedOption == 0)
                {
                    if(Input.getGpadStateFromTankPos(roundWinner).ThumbSticks.Left.X < -0.4f
                        && Input.getPrevGpadStateFromTankPos(roundWinner).ThumbSticks.Left.X >= -0.4f)
                    {
                        SoundMgr.slidingPlaySound(SoundEffectType.click_toggle, 800);

                        if(GameVariables.typeOfLevel == TypeOfLevel.Custom)
                            GameVariables.typeOfLevel = TypeOfLevel.Preset;
                        else
                            GameVariables.typeOfLevel = TypeOfLevel.Custom;

                        requestLevelGen();
                    }
                    else if(Input.getGpadStateFromTankPos(roundWinner).ThumbSticks.Left.X > 0.4f
                        && Input.getPrevGpadStateFromTankPos(roundWinner).ThumbSticks.Left.X <= 0.4f)
                    {
                        SoundMgr.slidingPlaySound(SoundEffectType.click_toggle, 800);

                        if(GameVariables.typeOfLevel == TypeOfLevel.Custom)
                            GameVariables.typeOfLevel = TypeOfLevel.Preset;
                        else
                            GameVariables.typeOfLevel = TypeOfLevel.Custom;

                        requestLevelGen();
                    }
                }

                // Option 1 steps through the landscape enum with wrap-around between Woodland and
                // Cheesetastic. The ±1 casts assume the values between those two ends are
                // contiguous.
                if(currentlySelectedOption == 1)
                {
                    if(Input.getGpadStateFromTankPos(roundWinner).ThumbSticks.Left.X < -0.4f
                    && Input.getPrevGpadStateFromTankPos(roundWinner).ThumbSticks.Left.X >= -0.4f)
                    {
                        SoundMgr.slidingPlaySound(SoundEffectType.click_toggle, 800);                        

                        if(GameVariables.landscapeType == LandscapeType.Woodland)
                            GameVariables.landscapeType = LandscapeType.Cheesetastic;
                        else
                            GameVariables.landscapeType = (LandscapeType) ((int) GameVariables.landscapeType - 1);
                        requestLevelGen();
                    }
                    else if(Input.getGpadStateFromTankPos(roundWinner).ThumbSticks.Left.X > 0.4f
                    && Input.getPrevGpadStateFromTankPos(roundWinner).ThumbSticks.Left.X <= 0.4f)
                    {
                        SoundMgr.slidingPlaySound(SoundEffectType.click_toggle, 800);
                        
                        if(GameVariables.landscapeType == LandscapeType.Cheesetastic)
                            GameVariables.landscapeType = LandscapeType.Woodland;
                        else
                            GameVariables.landscapeType = (LandscapeType) ((int) GameVariables.landscapeType + 1);
                        requestLevelGen();
                    }
                }

                if(GameVariables.typeOfLevel == TypeOfLevel.Custom)
                {
                    // Custom option 2 steps plateudness from None to High and wraps at each end,
                    // the same way option 1 steps the landscape.
                    if(currentlySelectedOption == 2)
                    {
                        if(Input.getGpadStateFromTankPos(roundWinner).ThumbSticks.Left.X < -0.4f
                        && Input.getPrevGpadStateFromTankPos(roundWinner).ThumbSticks.Left.X >= -0.4f)
                        {
                            SoundMgr.slidingPlaySound(SoundEffectType.click_toggle, 800);
                            
                            if(GameVariables.plateudness == PlateudnessType.None)
                                GameVariables.plateudness = PlateudnessType.High;
                            else
                                GameVariables.plateudness = (PlateudnessType) ((int) GameVariables.plateudness - 1);
                            requestLevelGen();
                        }
                        else if(Input.getGpadStateFromTankPos(roundWinner).ThumbSticks.Left.X > 0.4f
                        && Input.getPrevGpadStateFromTankPos(roundWinner).ThumbSticks.Left.X <= 0.4f)
                        {
                            SoundMgr.slidingPlaySound(SoundEffectType.click_toggle, 800);
                            
                            if(GameVariables.plateudness == PlateudnessType.High)
                                GameVariables.plateudness = PlateudnessType.None;
                            else
                                GameVariables.plateudness = (PlateudnessType) ((int) GameVariables.plateudness + 1);
                            requestLevelGen();
                        }
                    }

                    // Custom option 3 steps hillyness from None to High with the same wrap-around.
                    if(currentlySelectedOption == 3)
                    {
                        if(Input.getGpadStateFromTankPos(roundWinner).ThumbSticks.Left.X < -0.4f
                        && Input.getPrevGpadStateFromTankPos(roundWinner).ThumbSticks.Left.X >= -0.4f)
                        {
                            SoundMgr.slidingPlaySound(SoundEffectType.click_toggle, 800);
                            
                            if(GameVariables.hillyness == HillynessType.None)
                                GameVariables.hillyness = HillynessType.High;
                            else
                                GameVariables.hillyness = (HillynessType) ((int) GameVariables.hillyness - 1);
                            requestLevelGen();
                        }
                        else if(Input.getGpadStateFromTankPos(roundWinner).ThumbSticks.Left.X > 0.4f
                        && Input.getPrevGpadStateFromTankPos(roundWinner).ThumbSticks.Left.X <= 0.4f)
                        {
                            SoundMgr.slidingPlaySound(SoundEffectType.click_toggle, 800);
                            
                            if(GameVariables.hillyness == HillynessType.High)
                                GameVariables.hillyness = HillynessType.None;
                            else
                                GameVariables.hillyness = (HillynessType) ((int) GameVariables.hillyness + 1);
                            requestLevelGen();
                        }
                    }
                }
                else
                {
                    // Option 2 on a Preset level scrolls the float PresetLevelNo with
                    // acceleration. The stick must be past 0.2, a looser threshold than the 0.4
                    // used for the other options.
                    if(currentlySelectedOption == 2
                        && Math.Abs(Input.getGpadStateFromTankPos(roundWinner).ThumbSticks.Left.X) > 0.2)// As in you have to have pressed a direction 
                    {          
                        // Trace at stick X = 1: on the first frame speed is 0, so the number jumps
                        // +1, speed becomes 0.005, and 0.005 more is added. Each later frame adds
                        // X/200 plus 0.05% of the current speed until the magnitude reaches 0.25.
                        if(presetLevelChangeSpeed == 0)  // Only increment on the first frame, otherwise too quick for peoples influences                             
                            GameVariables.PresetLevelNo += Math.Sign(Input.getGpadStateFromTankPos(roundWinner).ThumbSticks.Left.X);                                                        

                        if(Math.Abs(presetLevelChangeSpeed) < 0.25f)
                            presetLevelChangeSpeed += Input.getGpadStateFromTankPos(roundWinner).ThumbSticks.Left.X / 200 + presetLevelChangeSpeed * 0.0005f;
                        
                        GameVariables.PresetLevelNo += presetLevelChangeSpeed;
                        
                        // Keeps the value in [1, 75) with wrap-around, for example 0.8 becomes
                        // 74.8 and 75.3 becomes 1.3.
                        if(GameVariables.PresetLevelNo < 1)
                            GameVariables.PresetLevelNo += 74;                                                      
                        else if(GameVariables.PresetLevelNo >= 75)   
                            GameVariables.PresetLevelNo -= 74;
                    }                            
                    else
                    {                           
                        // On release the value snaps to its integer part plus 0.5, for example
                        // 12.7 becomes 12.5. Speed returns to 0, so the next push again starts
                        // with a whole-number jump.
                        GameVariables.PresetLevelNo = (int)GameVariables.PresetLevelNo + 0.5f;
                        presetLevelChangeSpeed = 0;
                    }    
                    
                    // only update if there is a change in the level number
                    if(presetLevelPrevious != (int) GameVariables.PresetLevelNo)
                    {
                        if(!NetworkMgr.IsNetworkGame || tanks[roundWinner].netGamer.IsLocal)
                        {
                            SoundMgr.slidingPlaySound(SoundEffectType.click_increment, 800);                                
                            requestLevelGen();                                                         
                        }
                    }

                    presetLevelPrevious = (int) GameVariables.PresetLevelNo;

                    // On Preset levels option 3 is the feature amount, stepping None to Lots with
                    // wrap-around.
                    if(currentlySelectedOption == 3)
                    {
                        // to change the amount of features
                        if(Input.getGpadStateFromTankPos(roundWinner).ThumbSticks.Left.X > 0.4f
                        && Input.getPrevGpadStateFromTankPos(roundWinner).ThumbSticks.Left.X <= 0.4f)
                        {
                            SoundMgr.slidingPlaySound(SoundEffectType.click_toggle, 800);
                            
                            if(GameVariables.featureAmount == AmountOfFeatures.Lots)
                                GameVariables.featureAmount = AmountOfFeatures.None;
                            else
                                GameVariables.featureAmount = (AmountOfFeatures) ((int) GameVariables.featureAmount + 1);
                            requestLevelGen();
                        }
                        else if(Input.getGpadStateFromTankPos(roundWinner).ThumbSticks.Left.X < -0.4f
                            && Input.getPrevGpadStateFromTankPos(roundWinner).ThumbSticks.Left.X >= -0.4f)
                        {
                            SoundMgr.slidingPlaySound(SoundEffectType.click_toggle, 800);
                            
                            if(GameVariables.featureAmount == AmountOfFeatures.None)
                                GameVariables.featureAmount = AmountOfFeatures.Lots;
                            else
                                GameVariables.featureAmount = (AmountOfFeatures) ((int) GameVariables.featureAmount - 1);
                            requestLevelGen();
                        }
                    }
                }

                // Option 4 is reachable only on Custom levels, where it sets the feature amount.
                if(currentlySelectedOption == 4)
                {
                    // to change the amount of features
                    if(Input.getGpadStateFromTankPos(roundWinner).ThumbSticks.Left.X > 0.4f
                    && Input.getPrevGpadStateFromTankPos(roundWinner).ThumbSticks.Left.X <= 0.4f)
                    {
                        SoundMgr.slidingPlaySound(SoundEffectType.click_toggle, 800);
                        
                        if(GameVariables.featureAmount == AmountOfFeatures.Lots)
                            GameVariables.featureAmount = AmountOfFeatures.None;
                        else
                            GameVariables.featureAmount = (AmountOfFeatures) ((int) GameVariables.featureAmount + 1);
                        requestLevelGen();
                    }
                    else if(Input.getGpadStateFromTankPos(roundWinner).ThumbSticks.Left.X < -0.4f
                        && Input.getPrevGpadStateFromTankPos(roundWinner).ThumbSticks.Left.X >= -0.4f)
                    {
                        SoundMgr.slidingPlaySound(SoundEffectType.click_toggle, 800);
                        
                        if(GameVariables.featureAmount == AmountOfFeatures.None)
                            GameVariables.featureAmount = AmountOfFeatures.Lots;
                        else
                            GameVariables.featureAmount = (AmountOfFeatures) ((int) GameVariables.featureAmount - 1);
                        requestLevelGen();
                    }
                }
            }

            // Horribly convoluted, but we need to wait for any threads to finish and let them
            // modify the level name etc vars before starting a new one off.

            if(levelGenRequests.Count > 0)
            {
                // The first stage notices a running thread and sets levGenIsAborting. The running
                // generation is not stopped; the flag stays set across frames until the thread
                // ends.
                if(ThreadActive(levelGenThread) && levGenIsAborting == false)
                {
                    // thread may be called from any instance, when it does exit this won't be null and the instance
                    // that originally created it will know it has ceased (Which is what we're doing here)
                    // The running generation is left to finish, so the thread can still be alive
                    // for a few frames. This flag marks that we are waiting for it to finish.
                    levGenIsAborting = true;
                }
                else if(levGenIsAborting && !ThreadActive(levelGenThread))
                {
                    // The flag clears on the frame the thread is seen dead, so the block below can
                    // start the next request in that same frame.
                    levGenIsAborting = false;
                }

                if(levGenIsAborting == false && ThreadActive(levelGenThread) == false)
                {
                    // Only the newest request is kept; older ones are discarded because each would
                    // overwrite the same settings.
                    while(levelGenRequests.Count > 1)
                        levelGenRequests.Dequeue();

                    // The request's values overwrite the menu settings, so what the screen shows
                    // matches the level being built.
                    LevelGenRequest r = levelGenRequests.Dequeue();

                    // copy current variables into level gen variables
                    GameVariables.typeOfLevel = r.Type;
                    GameVariables.landscapeType = r.LandType;
                    GameVariables.plateudness = r.Plateudness;
                    GameVariables.PresetLevelNo = r.MonoNum;
                    GameVariables.hillyness = r.Hillyness;
                    GameVariables.featureAmount = r.FeatureAmount;

                    theGame.convertLscapeSetupVars();

                    // Generation draws from random, so reseeding from the request's seed makes the
                    // same request give the same level.
                    random = new Random(r.Seed);
                    // Cleared just before the thread starts; the loop below waits until it becomes
                    // true, which this method never sets itself.
                    levGenSeedReceived = false;

                    levelGenThread = new Thread(new ThreadStart(doLevelGenerate));
                    levelGenThread.Start();

                    // The update loop blocks here in 5 ms sleeps, so random is not reseeded or
                    // used again until the new thread has taken its seed.
                    while(!levGenSeedReceived)  // Ugly work around to prevent the new seed being used before other threads have saved the seperate
                    {  // instance of a level. 
                        Thread.Sleep(5);
                    }
                    // Checked against the host's seed further down to tell whether this machine
                    // built the host's level.
                    lastGeneratedSeed = r.Seed;                                  
                }
            }


            ///////////////// Various extra visual doodahs
            sineCount += frequency;
            // The option scale swings around 1 by ±amplitude. Wrapping the counter by 2π keeps it
            // small without changing the sine.
            optionScale = (float)(Math.Sin(sineCount) * amplitude + 1);

            if(sineCount > MathHelper.TwoPi)
                sineCount -= MathHelper.TwoPi;

            // This is for the change value control
            wangSineCount += wangFrequency;
            // Same pulse for the value-change control, with its own frequency and amplitude.
            wangScale = (float)(Math.Sin(wangSineCount) * wangAmplitude + 1);

            if(wangSineCount > MathHelper.TwoPi)
                wangSineCount -= MathHelper.TwoPi;

            // The load overlay fades by 4 per frame and is clamped at 0, for example from 100 it
            // reaches 0 after 25 frames.
            LevGenLoadAlpha -= 4;

            if(LevGenLoadAlpha < 0)
                LevGenLoadAlpha = 0;

            // need to add a neglable delay in here otherwise the clients go straight to the game screen when the landscape generations are the
            // same. 
            levScrnNonWinLoadTimer.update(gameTime, 1);

            // True when this machine's last generation used the host's seed, or when the host seed
            // holds the -1 value it is reset to after each start.
            bool seedHasBeenOverwrittenByHost = (lastGeneratedSeed == NetworkMgr.finalreceivedHostGenSeed 
                || NetworkMgr.finalreceivedHostGenSeed == -1);
            bool landGenFinishedThread = ThreadActive(levelGenThread) == false;

            if(NetworkMgr.IsNetworkGame && landGenFinishedThread && seedHasBeenOverwrittenByHost
                && (levScrnNonWinLoadTimer.timeUp() == true))
            {
                // Reseeding from the host's initial seed puts this machine's random into the
                // host's sequence before the round begins.
                random = new Random(NetworkMgr.finalreceivedInitHostSeed);

                theGame.startPlayingOnChosenLandscape(gameTime);
                // Setting the host seed back to -1, then stopping and resetting the timer,
                // prepares the check for the next visit to this screen.
                NetworkMgr.finalreceivedHostGenSeed = -1;

                levScrnNonWinLoadTimer.stop();
                levScrnNonWinLoadTimer.reset();
            }
        }


        /// <summary>
        /// Turns the menu enums into the numeric terrain settings used by generation. Called after
        /// a request's values are copied into GameVariables. Flat and Uneven share the same
        /// jagginess and persistence. Any value that matches no branch leaves the previous number
        /// unchanged.
        /// </summary>
        public void convertLscapeSetupVars()
        {
            if(currentLevelType == LevelType.Flat)
            {
                GameVariables.TerrainJagginess = 7;
                GameVariables.Persistance = 6;
            }
            else if(currentLevelType == LevelType.Mounds)
            {
                GameVariables.TerrainJagginess = 3;
                GameVariables.Persistance = 3;
            }
            else if(currentLevelType == LevelType.Uneven)
            {
                GameVariables.TerrainJagginess = 7;
                GameVariables.Persistance = 6;
            }
            else if(currentLevelType == LevelType.Pointy)
            {
                GameVariables.TerrainJagginess = 7;
                GameVariables.Persistance = 3;
            }

            // Feature counts rise unevenly: None 0, Few 3, Some 6, Many 10, Lots 18.
            if(GameVariables.featureAmount == AmountOfFeatures.None)
                GameVariables.LvlCnfg_features = 0;
            else if(GameVariables.featureAmount == AmountOfFeatures.Few)
                GameVariables.LvlCnfg_features = 3;
            else if(GameVariables.featureAmount == AmountOfFeatures.Some)
                GameVariables.LvlCnfg_features = 6;
            else if(GameVariables.featureAmount == AmountOfFeatures.Many)
                GameVariables.LvlCnfg_features = 10;            
            else if(GameVariables.featureAmount == AmountOfFeatures.Lots)
                GameVariables.LvlCnfg_features = 18;

            // Hillyness and plateudness use the same scale: None 0, Some 15, Medium 38, High 50.
            if(GameVariables.hillyness == HillynessType.None)
                GameVariables.LvlCnfg_Hillyness = 0;
            else if(GameVariables.hillyness == HillynessType.Some)
                GameVariables.LvlCnfg_Hillyness = 15;            
            else if(GameVariables.hillyness == HillynessType.Medium)
                GameVariables.LvlCnfg_Hillyness = 38;
            else if(GameVariables.hillyness == HillynessType.High)
                GameVariables.LvlCnfg_Hillyness = 50;

            if(GameVariables.plateudness == PlateudnessType.None)
                GameVariables.LvlCnfg_Flatness = 0;
            else if(GameVariables.plateudness == PlateudnessType.Some)
                GameVariables.LvlCnfg_Flatness = 15;            
            else if(GameVariables.plateudness == PlateudnessType.Medium)
                GameVariables.LvlCnfg_Flatness = 38;            
            else if(GameVariables.plateudness == PlateudnessType.High)
                GameVariables.LvlCnfg_Flatness = 50;            
        }
       

        /// <summary>
        /// Polled once per frame on the name-entry screen. Pads join with A and leave with B, AI
        /// slots fill spare pad indices when play starts, and Start moves to game setup once at
        /// least two slots are active and all are confirmed.
        /// </summary>
        private void updateNameEntryScreen(GameTime gameTime)
        {
            float dt = (float) gameTime.ElapsedGameTime.TotalSeconds;

            // Init the sineCounter for scale
            if(firstUpdateOfNameScreen == true)
            {
                // On the first frame the pulse restarts, and join/leave input is ignored until the
                // next frame.
                sineCount = 0;
                optionScale = 1;
            }

            // Each active slot is updated with its own index.
            for(int i = 0; i < nameEntryObjects.Length; i++)
                if(nameEntryObjects[i].active)
                    nameEntryObjects[i].update(dt, gameTime, i);

            NameEntryObject.updateEmotes(gameTime);



            updateMenuBackground();            

            // g is both the pad number and a slot index (nameEntryObjects[g] below), so the array
            // needs at least four entries.
            for(int g = 0; g < 4; g++)
            {
                PlayerIndex p = (PlayerIndex)g;

                if(!firstUpdateOfNameScreen)
                {
                    // Set when this pad already owns an active slot whose name is not yet
                    // confirmed, which blocks a second join with A.
                    bool alreadyActiveForPlayer = false;
                    for(int j = 0; j < nameEntryObjects.Length; j++)
                        if(nameEntryObjects[j].playerIndex == p && nameEntryObjects[j].active && !nameEntryObjects[j].readyForActionStopped)
                            alreadyActiveForPlayer = true;

                    // Joining needs an A edge, no human slot already held by this pad, and no
                    // unconfirmed slot in progress. The index from findFreeNameEntryObject is used
                    // directly.
                    if((Input.GpadStates[g].Buttons.A == ButtonState.Pressed)        // they want to start
                        && (!playerHasHumanSlot(p)))  // not take another free one.
                        if((Input.PrevGpadStates[g].Buttons.A == ButtonState.Released) && !alreadyActiveForPlayer)                        
                        {
                            SoundMgr.slidingPlaySound(SoundEffectType.menuSelect2, 800);
                            int foundSlot = findFreeNameEntryObject();
							nameEntryObjects[foundSlot].setActive(p, false);
                            nameEntryObjects[foundSlot].setGamerInfo();

                        }

                    // If button is pressed and the thing is active and it's owned by the player in question 
                    if(Input.GpadStates[g].Buttons.B == ButtonState.Pressed)
                        if(Input.PrevGpadStates[g].Buttons.B == ButtonState.Released)
                        {
                            bool foundPlayerOrSlot = false;
                            int foundHumanSlot = nameEntryObjects.Length-1;
                            for(; foundHumanSlot >= 0; foundHumanSlot--)
                            {
                                if(nameEntryObjects[foundHumanSlot].playerIndex == p 
                                    && nameEntryObjects[foundHumanSlot].active
                                    && !nameEntryObjects[foundHumanSlot].isAi)
                                {
                                    foundPlayerOrSlot = true;
                                    break;
                                }
                            }

                            bool foundAi = false;
                            int foundAiSlot = nameEntryObjects.Length-1;
                            for(; foundAiSlot >= 0; foundAiSlot--)
                            {
                                if(nameEntryObjects[foundAiSlot].isAi && nameEntryObjects[foundAiSlot].active)
                                {
                                    foundAi = true;
                                    break;
                                }
                            }

                            // The last AI goes first when the pad has no slot or its slot is
                            // confirmed. When foundPlayerOrSlot is false, the || short-circuits,
                            // so foundHumanSlot, which is then -1, is never read. For example,
                            // with pad 1 confirmed and AIs in slots 2 and 3, B removes slot 3.
                            if(foundAi && (!foundPlayerOrSlot || nameEntryObjects[foundHumanSlot].readyForActionStopped == true))
                            {
                                SoundMgr.slidingPlaySound(SoundEffectType.menuSelect2, 800);
                                nameEntryObjects[foundAiSlot].releaseColor();
                                // The slot is replaced with a fresh object after its colour is
                                // released.
                                nameEntryObjects[foundAiSlot] = new NameEntryObject(foundAiSlot);
                            }
                            // This bit is better done as a queue overall to make sure everyone always gets set as a player that needs to set up or removed.
                            else if(foundPlayerOrSlot)
                            {                                
                                SoundMgr.slidingPlaySound(SoundEffectType.menuSelect2, 800);
                                nameEntryObjects[foundHumanSlot].releaseColor();
                                nameEntryObjects[foundHumanSlot] = new NameEntryObject(foundHumanSlot);
                            }
                            else   // no more players so exit to main menu..
                            {
                                // With no AI and no slot for this pad, B leaves to the start
                                // screen and resets everything.
                                activateTransition(GameState.startScreen);
                                resetEverything();
                                SoundMgr.playMusic(MusicType.INTRO);
                                SoundMgr.slidingPlaySound(SoundEffectType.menuSelect2, 800);
                                sineCount = 0;
                                optionScale = 1;
                            }
                        }
                }

                // If the player slot is confirmed then can do the start button press.
                if(nameEntryObjects[g].active == true && nameEntryObjects[g].readyForActionStopped == true)
                {
                    // This reads the live pad state with no previous-frame check, so any frame
                    // with Start held counts.
                    if(GamePad.GetState(nameEntryObjects[g].playerIndex).Buttons.Start == ButtonState.Pressed)
                    {
                        // Count 2 things, the amount of name entries and the amount of ones that are ready for animation stop. 
                        int numberOfHumans = 0;
                        int numberOfNamesChosen = 0;

                        // not needy but means less player navigation
                        for(int i = 0; i < nameEntryObjects.Length; i++)
                        {
                            if(nameEntryObjects[i].active)                            
                                numberOfHumans++;
                            
                            // Confirmed slots are counted across all slots, not only the active
                            // ones, and must equal the active count.
                            if(nameEntryObjects[i].readyForActionStopped)
                                numberOfNamesChosen++;
                        }

                        if(numberOfHumans >= 2)
                        {                            
                            if(numberOfNamesChosen == numberOfHumans)
                            {
                                // The player count includes AI slots, because the active count
                                // does not separate them.
                                numberOfPlayers = numberOfHumans;

                                SoundMgr.slidingPlaySound(SoundEffectType.menuSelect, 800);

                                // Boolean array of which player index is available for use.
                                bool[] pIndex = { true, true, true, true };

                                // setting all non-AI's to false..
                                for(int i = 0; i < nameEntryObjects.Length; i++)
                                {
                                    if(nameEntryObjects[i].isAi == false)
                                    {
                                        pIndex[(int)nameEntryObjects[i].playerIndex] = false;
                                    }
                                }

                                // set up players
                                bool firstHumanFound = false;
                                for(int i = 0; i < nameEntryObjects.Length; i++)
                                {                                                                        
                                    if(!firstHumanFound && nameEntryObjects[i].active && !nameEntryObjects[i].isAi)
                                    {
                                        // This stores the pad of slot g, whose Start was pressed,
                                        // not slot i's. It is set once, when the first active
                                        // human is found.
                                        optScreenPIndex = nameEntryObjects[g].playerIndex;
                                        firstHumanFound = true;
                                    }
                                    
                                    if(nameEntryObjects[i].isAi)
                                    {
                                        int j = 0;

                                        // this loop should always find it because there is always going to be a spare spot
                                        for(; !pIndex[j]; j++)
                                        {
                                        }
                                        pIndex[j] = false;
                                        
                                        nameEntryObjects[i].playerIndex = (PlayerIndex) j;                                        
                                    }
                                }

                                // in case there are no human players..
                                if(!firstHumanFound)
                                {
                                    // With no active human, slot 0's pad index is used instead.
                                    optScreenPIndex = nameEntryObjects[0].playerIndex;
                                }

                                // Start always leads to a Skirmish with the normal plane type and
                                // normal collectables rate.
                                changeGameModeTo(Gamemode.Skirmish, true);
                                activateTransition(GameState.gameSetupScreen);

                                ThePlaneType = PlaneType.NORMAL;
                                CollectablesRate = Collectables.NORMAL;
                            }
                        }
                    }
                }
            }
            // Cleared at the end so that from the next frame pads can join and leave.
            firstUpdateOfNameScreen = false;
        }
    }
}
