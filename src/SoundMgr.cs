/*
 * Queues and plays the game's sound effects, music and crowd reactions on top of XNA audio and a
 * WavExecutionManager. init reads per-sound settings from an XML file into loadedSoundData, and it
 * must run first, since every play path looks sounds up there and goes through wavExecMgr. Effect
 * requests wait in a sliding window of three frame columns with one row per SoundEffectType.
 * update is called once per loop; it plays and clears the front column, then rotates the window.
 * Music runs through the static MediaPlayer, and the intro and options positions are remembered so
 * those menus resume where they left off. playCrowd turns crowd events into crowd sounds, and
 * performCrowdSound lets a new one cut off a playing one only under the rules in
 * crowdInterruptAllowed.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;

namespace RoboCritters
{
    static class SoundMgr
    {
        //keeps track of which sounds are currently in use, and dispatches new sounds if possible
        static WavExecutionManager wavExecMgr = null;

        //maximum number of sounds allowed per loop update (to prevent too much sound being played 
        //at once, causing lag)
        private const int MAXSOUNDSPERFRAME = 2;

        //sliding window of current active sound requests
        private static SoundWavRequest[,] slidingWindow = new SoundWavRequest[3, 93];
        /// <summary>
        /// Index of the window column that the next update call plays; it cycles 0, 1, 2, and
        /// slidingPlaySoundFromSprite starts its scan here.
        /// </summary>
        private static int frontColumn = 0;

        //all possible sound cues are stored here
        private static List<Cue>[] cues = new List<Cue>[4];

        //song that is currently being played
        private static MusicType currentMusicType = MusicType.INTRO;
        /// <summary>
        /// Settings of the track now playing, kept so updateMusicVolume can reapply its per-track
        /// volume; it stays null until some music has started.
        /// </summary>
        private static SoundData currentMusicData = null;

        /// <summary>
        /// Saved play positions for the intro and options tracks. stopCurrentMusic writes them, and
        /// startMenuMusic passes them to MediaPlayer.Play on restart; a full stop resets them to
        /// zero.
        /// </summary>
        private static TimeSpan introMusicTime = TimeSpan.Zero;
        private static TimeSpan optionsMusicTime = TimeSpan.Zero;

        /// <summary>
        /// Returns the current manager; reset disposes it and makes a new one, so a reference read
        /// before reset points to the disposed instance.
        /// </summary>
        internal static WavExecutionManager WavExecMgr
        {
            get { return wavExecMgr; }
        }

        //Dictionary containing all loaded sound data
        public static Dictionary<string, SoundData> loadedSoundData;

        //keeps track of the currently played crowd effect
        private static SoundEffectInstance currentCrowdEffect = null;

        /// <summary>
        /// Sound, event and tank of the last crowd sound that actually played, which the interrupt
        /// checks compare new requests against. The tuple here is a struct, so before the first
        /// crowd sound it holds default values rather than null.
        /// </summary>
        public static Tuple<CrowdSound, CrowdEvent, TankSprite> lastPlayedCrowd;

        //list of crowd sounds that the crowd effect is allowed to interrupt
        private static List<Tuple<CrowdSound, CrowdEvent, CrowdTankCat>> crowdInterruptAllowed;

        private static Song endingMusic = null;
        /// <summary>
        /// Last song loaded by the string overload of playMusic.
        /// </summary>
        private static Song gameMusic = null;

        /// <summary>
        /// Sets up the manager and must run before update or any play method, since they all read
        /// loadedSoundData and wavExecMgr. LoadSoundData throws when the XML has no entry for some
        /// SoundEffectType, and in that case wavExecMgr is not created.
        /// </summary>
        public static void init()
        {
            for (int x = 0; x < slidingWindow.GetLength(0); x++)
                for (int y = 0; y < slidingWindow.GetLength(1); y++)
                    slidingWindow[x, y] = null;

            crowdInterruptAllowed = getCrowdInterruptAllowList();

            //load all sound data
            LoadSoundData();

            wavExecMgr = new WavExecutionManager();
        }

        /// <summary>
        /// Drops every queued request and disposes the old WavExecutionManager before creating a
        /// fresh one. Loaded sound data, frontColumn, music and the crowd state are left as they
        /// are.
        /// </summary>
        public static void reset()
        {
            for (int x = 0; x < slidingWindow.GetLength(0); x++)
                for (int y = 0; y < slidingWindow.GetLength(1); y++)
                    slidingWindow[x, y] = null;

            wavExecMgr.Dispose();
            wavExecMgr = new WavExecutionManager();
        }

        /// <summary>
        /// Reads AudioSettings.xml with a forward-only reader, so inside each SoundEffect the
        /// elements must come in the order read here: Name, Volume, Pitch, PitchVarMin,
        /// PitchVarMax, then Sounds. ReadToFollowing searches onward through the whole document, so
        /// an element missing from one entry would be read from a later entry. A repeated Name
        /// makes Dictionary.Add throw.
        /// </summary>
        private static void LoadSoundData()
        {
            loadedSoundData = new Dictionary<string, SoundData>();

            using (XmlReader reader = XmlReader.Create("Content/Audio/AudioSettings.xml"))
            {
                while (reader.ReadToFollowing("SoundEffect"))
                {
                    //go to Name element
                    reader.ReadToFollowing("Name");
                    string name = reader.ReadElementContentAsString();

                    //go to Volume element
                    reader.ReadToFollowing("Volume");
                    double volume = reader.ReadElementContentAsDouble();

                    //go to Pitch element
                    reader.ReadToFollowing("Pitch");
                    double pitch = reader.ReadElementContentAsDouble();

                    //go to PitchVarMin element
                    reader.ReadToFollowing("PitchVarMin");
                    double pitchVar_min = reader.ReadElementContentAsDouble();

                    //go to PitchVarMax element
                    reader.ReadToFollowing("PitchVarMax");
                    double pitchVar_max = reader.ReadElementContentAsDouble();

                    List<SoundWaveFile> waves = new List<SoundWaveFile>();

                    //move to first Sound elm
                    reader.ReadToFollowing("Sounds");
                    // Depth of the Sounds element. After one Read, a node one level deeper means
                    // there are Sound entries to walk; otherwise the sound keeps an empty waves
                    // list.
                    int depth = reader.Depth;

                    reader.Read();
                    if (reader.Depth == depth + 1)
                    {
                        do
                        {
                            //go to Path
                            reader.ReadToFollowing("Path");
                            string path = reader.ReadElementContentAsString();

                            //go to chance
                            reader.ReadToFollowing("Chance");
                            double chance = reader.ReadElementContentAsDouble();

                            waves.Add(new SoundWaveFile(path, chance));

                            // Consumes the closing Sound tag so ReadToNextSibling can move on to
                            // the next Sound; this requires Chance to be the last child of each
                            // Sound.
                            reader.ReadEndElement();

                        } while (reader.ReadToNextSibling("Sound"));
                    }

                    SoundData sound = new SoundData(name, volume, pitch, pitchVar_min, pitchVar_max, waves);

                    //add the sound to our dictionary
                    loadedSoundData.Add(name, sound);
                }
            }

            // Every SoundEffectType name must have an entry, because update looks sounds up by the
            // enum name of their window row; a missing one stops startup here instead of failing
            // mid-game.
            foreach (SoundEffectType sfx in Enum.GetValues(typeof(SoundEffectType)))
            {
                if (!loadedSoundData.ContainsKey(sfx.ToString()))
                    throw new Exception("Error: Sound data not found for " + sfx.ToString());
            }
        }

        /// <summary>
        /// Called once per game loop. It plays every request in the front column, empties that
        /// column and moves the front on. Several requests for the same sound type in one frame are
        /// therefore spread over up to three updates instead of playing together.
        /// </summary>
        public static void update(float playbackSpeed)
        {
            //go through the element in the front column of the window, and play all of them
            for (int y = 0; y < slidingWindow.GetLength(1); y++)
                if (slidingWindow[frontColumn, y] != null)
                {
                    // The row index is the enum value, so SoundEffectType values must lie between
                    // 0 and 92 to fit the 93 rows.
                    SoundEffectType type = (SoundEffectType)y;
                    string typeStr = type.ToString();

                    SoundData data = loadedSoundData[typeStr];

                    SoundWavRequest request = slidingWindow[frontColumn, y];

                    // The x position, sprite and tracking flag are handed over exactly as they
                    // were queued.
                    wavExecMgr.Play_fromSliding(data, request.ScreenXpos, request.Sprite, request.DoTrack, false);
                }

            //clean up the column
            for (int y = 0; y < slidingWindow.GetLength(1); y++)
                slidingWindow[frontColumn, y] = null;

            //move the front of our window around to the next column so it can receive new elements
            frontColumn = (frontColumn + 1) % slidingWindow.GetLength(0);

            //update our track list
            wavExecMgr.Update();
        }

        /// <summary>
        /// Stops what the manager is playing for this sprite and removes the sprite's queued
        /// requests from all three columns, so none of them starts on a later update.
        /// </summary>
        public static void stopSpriteSounds(Sprite spr, bool trackedOnly = false)
        {
            wavExecMgr.stopAllSpriteSounds(spr);

            //clear this sprite's requests from the sliding window
            for (int x = 0; x < slidingWindow.GetLength(0); x++)
                for (int y = 0; y < slidingWindow.GetLength(1); y++)
                {
                    SoundWavRequest request = slidingWindow[x, y];

                    if (request != null && request.Sprite == spr)
                        slidingWindow[x, y] = null;
                }
        }

        public static void getPlayingSoundName(Sprite spr)
        {
            wavExecMgr.getPlayingSoundName(spr);
        }

        /// <summary>
        /// Queues a sound with no sprite and with tracking turned off.
        /// </summary>
        public static void slidingPlaySound(SoundEffectType sound, float Xcoord)
        {
            slidingPlaySoundFromSprite(sound, Xcoord, null, false);
        }
        /// <summary>
        /// Each sound type holds at most one request per column, so up to three can wait at once; a
        /// fourth request of that type while all three are taken is dropped without notice.
        /// Example: with frontColumn = 0 and the row already taken in columns 0 and 1, the request
        /// lands in column 2 and plays on the third update from now.
        /// </summary>
        public static void slidingPlaySoundFromSprite(SoundEffectType sound, float Xcoord, Sprite sprite, 
            bool doTrack = true)
        {
            //don't play anything if the game should be ending
            if (Game1.replayRequestEnd)
                return;

            // The scan starts at the front column, so the earliest free frame for this sound type
            // is used. Example: with frontColumn = 2, the columns are tried in the order 2, 0, 1.
            int column = frontColumn;
            //start at the front of our window
            for (int i = frontColumn; i < frontColumn + slidingWindow.GetLength(0); i++)
            {
                //wrap around if necessary
                column = i % slidingWindow.GetLength(0);

                //if there's nothing yet in this space of the window, add our element to it!
                if (slidingWindow[column, (int)sound] == null)
                {
                    // Xcoord is truncated to an int when stored.
                    slidingWindow[column, (int)sound] = new SoundWavRequest((int)Xcoord, sprite, doTrack);

                    return;
                }
            }
        }

        /// <summary>
        /// Queues the announcer clip matching the game mode at the fixed x position 800; a mode
        /// with no clip here throws.
        /// </summary>
        public static void playAnouncer(Gamemode mode)
        {
            switch (mode)
            {
                case Gamemode.Basic_Survival:
                    slidingPlaySound(SoundEffectType.basicSurvival, 800f);
                    break;
                case Gamemode.DogFight:
                    slidingPlaySound(SoundEffectType.dogFight, 800f);
                    break;
                case Gamemode.Flying_Lottery:
                    slidingPlaySound(SoundEffectType.flyingLottery, 800f);
                    break;
                case Gamemode.Lottery:
                    slidingPlaySound(SoundEffectType.lottery, 800f);
                    break;
                case Gamemode.Mayhem:
                    slidingPlaySound(SoundEffectType.mayhem, 800f);
                    break;
                case Gamemode.Mirror_Lottery:
                    slidingPlaySound(SoundEffectType.mirrorLottery, 800f);
                    break;
                case Gamemode.Missile_Madness:
                    slidingPlaySound(SoundEffectType.missileMadness, 800f);
                    break;
                case Gamemode.Nuke_DogFight:
                    slidingPlaySound(SoundEffectType.nukeDogfight, 800f);
                    break;
                case Gamemode.Pure:
                    slidingPlaySound(SoundEffectType.pure, 800f);
                    break;
                default:
                    throw new Exception("Error: Announcer type not implemented.");
            }
        }

        /// <summary>
        /// Only touches game music. Pausing acts only on a playing track and resuming only on a
        /// paused one, so repeated calls with the same flag do nothing.
        /// </summary>
        public static void toggleGameMusicPause(bool doPause)
        {
            if (currentMusicType == MusicType.GAME)
            {
                if (doPause && MediaPlayer.State == MediaState.Playing)
                    MediaPlayer.Pause();
                else if (!doPause && MediaPlayer.State == MediaState.Paused)
                    MediaPlayer.Resume();
            }
        }

        /// <summary>
        /// Stopping first lets a playing intro or options track store its position before
        /// currentMusicType changes, since stopCurrentMusic reads that field to decide where to
        /// save.
        /// </summary>
        public static void playMusic(MusicType music)
        {
            //stop playing any existing song
            stopCurrentMusic(false);

            currentMusicType = music;
            startMenuMusic(music);
        }

        /// <summary>
        /// Plays a game track by asset name and tries up to 50 times. Any exception in an attempt
        /// counts as one failure, including a failed load or a name missing from loadedSoundData,
        /// and after the fiftieth the method throws. currentMusicType is set to GAME before the
        /// first stop, so a playing intro or options track does not get its position saved here.
        /// </summary>
        public static void playMusic(string gameMusicStr, bool loop = true, string folder = "Audio/Music")
        {
            currentMusicType = MusicType.GAME;

            bool success = false;
            int attempts = 0;

            while (!success && attempts < 50)
            {
                try
                {
                    // Set at the start of each attempt so that only a thrown exception turns it
                    // back to false.
                    success = true;

                    stopCurrentMusic(false);

                    //choose the track that we want to play
                    gameMusic = Game1.theGame.content.Load<Song>(folder + "/" + gameMusicStr);
                    MediaPlayer.Play(gameMusic);

                    // The settings entry is looked up under the same name as the song asset.
                    SoundData soundPack = loadedSoundData[gameMusicStr];
                    currentMusicData = soundPack;

                    MediaPlayer.IsRepeating = loop;
                    // Final volume is the track's own volume scaled by the player's music setting,
                    // e.g. 0.5 × 0.8 = 0.4.
                    MediaPlayer.Volume = (float)soundPack.Volume * GameVariables.AudioMusicVolume;
                }
                catch (Exception)
                {
                    success = false;
                    attempts++;
                    Game1.Logger.Warn("Error loading music file '" + gameMusicStr + "' (Attempt " + attempts + "). Retrying..");
                }
            }

            if (!success)
                throw new Exception("Error loading music file '" + gameMusicStr + "'(Attempt " + attempts 
                    + "). Max retries exceeded..");
        }

        /// <summary>
        /// Acts only while music is playing, so a paused track is neither stopped nor saved. Only
        /// the intro and options positions are kept; fullStop clears the saved one so the next
        /// start is from the beginning.
        /// </summary>
        public static void stopCurrentMusic(bool fullStop = false)
        {
            if (MediaPlayer.State == MediaState.Playing)
            {
                switch (currentMusicType)
                {
                    case MusicType.INTRO:
                        introMusicTime = fullStop ? TimeSpan.Zero : MediaPlayer.PlayPosition;
                        break;
                    case MusicType.OPTIONS:
                        optionsMusicTime = fullStop ? TimeSpan.Zero : MediaPlayer.PlayPosition;
                        break;
                }

                MediaPlayer.Stop();
            }
        }

        /// <summary>
        /// Reapplies the volume formula used by the play methods after the music setting changes;
        /// it does nothing before any music has started.
        /// </summary>
        public static void updateMusicVolume()
        {
            if (currentMusicData != null)
                MediaPlayer.Volume = (float)currentMusicData.Volume * (GameVariables.AudioMusicVolume);
        }

        /// <summary>
        /// Loops the chosen menu track. Intro and options resume from their saved positions, while
        /// ending always starts from the beginning. GAME is not handled here and throws; the string
        /// overload of playMusic is the one that sets GAME.
        /// </summary>
        private static void startMenuMusic(MusicType type)
        {
            stopCurrentMusic(false);

            SoundData soundPack = null;

            switch (type)
            {
                case MusicType.INTRO:
                    //choose the intro track that we want to play
                    Song track_intro = RoboCritters.Game1.theGame.Content.Load<Song>("Audio/Music/Music-Intro");

                    soundPack = loadedSoundData["Music-Intro"];

                    MediaPlayer.Volume = (float)soundPack.Volume * (GameVariables.AudioMusicVolume);
                    MediaPlayer.IsRepeating = true;
                    MediaPlayer.Play(track_intro, introMusicTime);
                    break;
                case MusicType.OPTIONS:
                    //choose the options track that we want to play
                    Song track_options = RoboCritters.Game1.theGame.Content.Load<Song>("Audio/Music/Music-Choicescreens");

                    soundPack = loadedSoundData["Music-Choicescreens"];

                    MediaPlayer.Volume = (float)soundPack.Volume * (GameVariables.AudioMusicVolume);
                    MediaPlayer.IsRepeating = true;
                    MediaPlayer.Play(track_options, optionsMusicTime);
                    break;
                case MusicType.ENDING:
                    Song track_ending = RoboCritters.Game1.theGame.content.Load<Song>("Audio/Music/Music-Endscreen");

                    soundPack = loadedSoundData["Music-Endscreen"];

                    MediaPlayer.Volume = (float)soundPack.Volume * (GameVariables.AudioMusicVolume);
                    MediaPlayer.IsRepeating = true;
                    MediaPlayer.Play(track_ending);
                    break;
                default:
                    throw new Exception("Music type not supported");
            }

            // Kept so updateMusicVolume can reapply this track's volume.
            currentMusicData = soundPack;
        }

        /// <summary>
        /// Plays a given crowd sound directly. It skips playCrowd's host, chance and cutscene
        /// checks and goes straight to the gate in performCrowdSound.
        /// </summary>
        public static void netPlayCrowd(CrowdSound sound, CrowdEvent crEvent, TankSprite tank, bool forceInterupt)
        {
            performCrowdSound(sound, crEvent, tank, forceInterupt);
        }

        public static void playCrowd(CrowdEvent crEvent, float chance, TankSprite tank)
        {
            playCrowd(crEvent, chance, tank, null);
        }

        /// <summary>
        /// Picks a crowd reaction for an event, with checks in this order. Non-host network nodes
        /// return at once. Then a random draw in [0,1) must be below chance: chance 0.3 passes on a
        /// draw of 0.25 but not on 0.3. Nothing plays while shopScreenTimer2 runs. What extra holds
        /// depends on the event, as the cases below show.
        /// </summary>
        public static void playCrowd(CrowdEvent crEvent, float chance, TankSprite tank, object extra)
        {
            //in online games, only the host decides on crowd reactions
            if (NetworkMgr.IsNetworkGame && NetworkMgr.NetMap.NodeType != NodeType.HOST)
                return;

            //check against our chance value
            if (Game1.random.NextDouble() >= chance)
                return;

            //don't play any crowd sounds while the cutscene is playing
            if (Game1.theGame.shopScreenTimer2.isRunning)
                return;

            //get the number of active tanks, and how many of them are knocked down
            int numTanks = 0;
            // Every tank that is not dead counts as active, knocked-down ones included.
            int numKnockedDownTanks = 0;
            for (int i = 0; i < Game1.tanks.Length; i++)
                if (!Game1.tanks[i].Dead)
                {
                    numTanks++;
                    if (Game1.tanks[i].KnockedDown)
                        numKnockedDownTanks++;
                }

            //check if the tank who did the triggering is the last tank standing
            bool tankIsLastManStanding = false;
            // Only checked when exactly one tank is not dead; the trigger tank is last man
            // standing when its tankPos equals that tank's index.
            if (tank != null && numTanks == 1)
            {
                int lastManPos = -1;

                for (int i = 0; i < Game1.tanks.Length; i++)
                    if (!Game1.tanks[i].Dead)
                        lastManPos = i;

                tankIsLastManStanding = lastManPos == tank.tankPos;
            }

            //finally, get the crowd sound that should corresspond to the event
            switch (crEvent)
            {
                // extra is a boxed int index of the tank the nuke came from, or -1 for none. A
                // self-kill gets a laugh, a last-man kill gets a forced gasp, and anything else
                // gets the pain sound.
                case CrowdEvent.nuke_kill:
                    int originTankPos = (int)extra;
                    TankSprite origTank = null;
                    if (originTankPos != -1)
                        origTank = Game1.tanks[originTankPos];

                    if (origTank == tank)
                        performCrowdSound(CrowdSound.crowd_laugh_short, crEvent, tank, false);
                    else if (tankIsLastManStanding)
                        performCrowdSound(CrowdSound.crowd_gasp, crEvent, tank, true);
                    else
                        performCrowdSound(CrowdSound.crowd_aww_seeBigPain, crEvent, tank, false);
                    break;
                case CrowdEvent.hurl_collide:
                    if (tankIsLastManStanding)
                        performCrowdSound(CrowdSound.crowd_aww_seePain, crEvent, tank, false);
                    break;
                // The cheer plays only if the kill chant was the last crowd sound and is still
                // playing.
                case CrowdEvent.knocked_down_death:
                    if (lastPlayedCrowd.Item1 == CrowdSound.crowd_chant_kill &&
                        currentCrowdEffect.State == SoundState.Playing)
                        performCrowdSound(CrowdSound.crowd_hurray, crEvent, tank, false);
                    else
                        performCrowdSound(CrowdSound.crowd_aww_seePain, crEvent, tank, false);
                    break;
                case CrowdEvent.knocked_down_revived:
                    performCrowdSound(CrowdSound.crowd_ohno, crEvent, tank, false);
                    break;
                case CrowdEvent.round_draw:
                    performCrowdSound(CrowdSound.crowd_aww_sad, crEvent, tank, false);
                    break;
                case CrowdEvent.round_winner:
                    performCrowdSound(CrowdSound.crowd_applause, crEvent, tank, false);
                    break;
                // extra is an int array: index 0 is the hurling tank's position or -1, and index 2
                // is 1 when that tank is last man standing. A last man standing gets forced sounds
                // picked by hurlingCount. Otherwise counts above 2 alternate: 4 gives ohyeah and 5
                // gives yes.
                case CrowdEvent.tank_begin_hurl:
                    int[] aroundParams = (int[])extra;
                    int hurlingTankPos = aroundParams[0];
                    TankSprite hurlingTank = null;
                    if (hurlingTankPos != -1)
                        hurlingTank = Game1.tanks[hurlingTankPos];

                    bool hurlingisLastmanStanding = (aroundParams[2] == 1);

                    if (tankIsLastManStanding)
                    {
                        if (tank.hurlingCount == 1)
                            performCrowdSound(CrowdSound.crowd_gasp, crEvent, tank, true);
                        else if (tank.hurlingCount == 2)
                            performCrowdSound(CrowdSound.crowd_laugh_short, crEvent, tank, true);
                        else if (tank.hurlingCount == 3)
                            performCrowdSound(CrowdSound.crowd_hurray, crEvent, tank, true);
                        else
                            performCrowdSound(CrowdSound.crowd_seeBigPain_wowOnly, crEvent, tank, true);
                    }
                    else
                    {
                        if (tank.hurlingCount > 2)
                        {
                            if (tank.hurlingCount % 2 == 0)
                                performCrowdSound(CrowdSound.crowd_ohyeah, crEvent, tank, false);
                            else
                                performCrowdSound(CrowdSound.crowd_yes, crEvent, tank, false);
                        }
                        else
                        {
                            // For the first two hurls the crowd laughs, forced, when the trigger
                            // tank is the hurling tank and that tank is not flagged as last man
                            // standing.
                            if ((hurlingTank == tank) && !hurlingisLastmanStanding)
                                performCrowdSound(CrowdSound.crowd_laugh_short, crEvent, tank, true);
                            else
                                performCrowdSound(CrowdSound.crowd_aww_seePain, crEvent, tank, false);
                        }
                    }
                    break;
                // The kill chant starts when two tanks are left and none counts as knocked down
                // yet. ohno plays when this tank is down and so is every other active tank.
                case CrowdEvent.tank_knocked_down:
                    if (numKnockedDownTanks == 0 && numTanks == 2)
                        performCrowdSound(CrowdSound.crowd_chant_kill, crEvent, tank, false);
                    else if (tank.KnockedDown && numKnockedDownTanks == numTanks)
                        performCrowdSound(CrowdSound.crowd_ohno, crEvent, tank, false);
                    break;
                case CrowdEvent.plane_fucked:
                    performCrowdSound(CrowdSound.crowd_laugh_short, crEvent, tank, false);
                    break;
                case CrowdEvent.winner_whitewash:
                    performCrowdSound(CrowdSound.crowd_laugh_long, crEvent, tank, false);
                    break;
                // The wow plays only for a blocked projectile faster than 10 (squared length above
                // 100) with at least a medium crater.
                case CrowdEvent.block_proj:
                    ProjectileSprite projSpr = (ProjectileSprite)extra;
                    if (projSpr.velocity.LengthSquared() > 100f &&
                        projSpr.craterSize >= CraterSize.medium)
                        performCrowdSound(CrowdSound.crowd_seeBigPain_wowOnly, crEvent, tank, false);
                    break;
                // Gasps only when no tank other than the last one to hit the plane has missile
                // stock or jetpack fuel left.
                case CrowdEvent.plane_begin_crash:
                    int lastPlayerHitPlane = Game1.plane.getLastPlayerToHitPlane();

                    //find out if any other player still has a radio missile or jetpack fuel
                    bool hitPlayerHasWeapon = false;
                    for (int i = 0; i < Game1.tanks.Length; i++)
                        if (i != lastPlayerHitPlane)
                            if (Game1.tanks[i].weaponsInStock[(int)ProjectileType.missile] != 0 ||
                                Game1.tanks[i].jetPackFuel > 0)
                            {
                                hitPlayerHasWeapon = true;
                                break;
                            }

                    if (!hitPlayerHasWeapon)
                        performCrowdSound(CrowdSound.crowd_gasp, crEvent, tank, false);
                    break;
                // Same speed and crater test as block_proj, and the projectile's playerPos must
                // also not be -1.
                case CrowdEvent.near_miss:
                    ProjectileSprite projSpr2 = (ProjectileSprite)extra;

                    if (projSpr2.velocity.LengthSquared() > 100 &&
                        projSpr2.playerPos != -1 &&
                      projSpr2.craterSize >= CraterSize.medium)
                        performCrowdSound(CrowdSound.crowd_gasp, crEvent, tank, false);
                    break;
                case CrowdEvent.missile_hitself:
                    performCrowdSound(CrowdSound.crowd_laugh_short, crEvent, tank, false);
                    break;
                case CrowdEvent.live_again:
                    performCrowdSound(CrowdSound.crowd_ohyeah, crEvent, tank, false);
                    break;

                // Any event without a case above throws.
                default:
                    throw new Exception("Error: Crowd event not defined");
            }
        }

        /// <summary>
        /// On a network host the request is sent on first and then played locally under the same
        /// rules. A sound plays when nothing is playing, when forceInterupt is set, or when
        /// crowdIsInteruptable allows it. Otherwise it is dropped, and lastPlayedCrowd stays
        /// unchanged.
        /// </summary>
        private static void performCrowdSound(CrowdSound sound, CrowdEvent crEvent, TankSprite tank, bool forceInterupt)
        {
            if (NetworkMgr.IsNetworkGame &&
                NetworkMgr.NetMap.NodeType == NodeType.HOST)
            {
                NetworkMgr.host_gameScreen_command_crowd(sound, crEvent, tank, forceInterupt);
            }

            //only play the sound if the current sound effect has finished its playing,
            // or if the request overrides the current playing sound, OR
            // the request can interrupt the current playing sound
            if ((currentCrowdEffect == null || currentCrowdEffect.State != SoundState.Playing)
                    || forceInterupt || crowdIsInteruptable(sound, crEvent, tank))
            {
                //if the previous one was still playing, stop it!
                //NOTE: NOT USING .Stop() upsets the crowd effect loop!! DO NOT TOUCH!
                if (currentCrowdEffect != null && currentCrowdEffect.State == SoundState.Playing)
                    currentCrowdEffect.Stop(true);

                string sfx = sound.ToString();
                SoundData data = loadedSoundData[sfx];
                // Crowd sounds play without a sprite at x position 800.
                wavExecMgr.Play_fromSliding(data, 800, null, false, false);

                lastPlayedCrowd = new Tuple<CrowdSound, CrowdEvent, TankSprite>(sound, crEvent, tank);

                // Read from the manager right after the play call, so the next request can check
                // whether this crowd sound is still playing.
                currentCrowdEffect = wavExecMgr.lastTrackedSound.Instance;
            }
        }

        /// <summary>
        /// Each entry means that while its sound plays, its event may cut the sound off when the
        /// tank condition holds. DIFF_TANK needs the new request's tank to differ from the last
        /// one, SAME_TANK needs it to match, and ANY ignores the tank; a sound of (CrowdSound)(-1)
        /// matches whatever is playing. Example: a kill chant started for tank A gives way to
        /// tank_knocked_down for tank B and to knocked_down_death for tank A.
        /// </summary>
        private static List<Tuple<CrowdSound, CrowdEvent, CrowdTankCat>> getCrowdInterruptAllowList()
        {
            return new List<Tuple<CrowdSound, CrowdEvent, CrowdTankCat>>
            {
                new Tuple<CrowdSound, CrowdEvent, CrowdTankCat>(CrowdSound.crowd_chant_kill,
                CrowdEvent.tank_knocked_down, CrowdTankCat.DIFF_TANK),

                new Tuple<CrowdSound, CrowdEvent, CrowdTankCat>(CrowdSound.crowd_chant_kill,
                CrowdEvent.knocked_down_death, CrowdTankCat.SAME_TANK),

                new Tuple<CrowdSound, CrowdEvent, CrowdTankCat>(CrowdSound.crowd_chant_kill,
                CrowdEvent.knocked_down_revived, CrowdTankCat.SAME_TANK),

                //round end sounds will interrupt if any previous crowd sound was played,
                // since the round is essentially reset when the sounds start
                new Tuple<CrowdSound, CrowdEvent, CrowdTankCat>((CrowdSound)(-1),
                CrowdEvent.round_draw, CrowdTankCat.ANY),

                new Tuple<CrowdSound, CrowdEvent, CrowdTankCat>((CrowdSound)(-1),
                CrowdEvent.round_winner, CrowdTankCat.ANY),

                new Tuple<CrowdSound, CrowdEvent, CrowdTankCat>((CrowdSound)(-1),
                CrowdEvent.winner_whitewash, CrowdTankCat.ANY),
            };
        }

        /// <summary>
        /// True while the last crowd sound is still playing; false before any has played.
        /// </summary>
        public static bool crowdEffectIsPlaying()
        {
            return (currentCrowdEffect != null && currentCrowdEffect.State == SoundState.Playing);
        }

        /// <summary>
        /// Only reached from performCrowdSound when a crowd sound is playing and the request is not
        /// forced. A request for the same event as the playing sound is refused, such as a second
        /// round_winner while the first cheer runs; any other request depends on chkCrwdInterupt.
        /// </summary>
        private static bool crowdIsInteruptable(CrowdSound sound, CrowdEvent crEvent, TankSprite tank)
        {
            Tuple<CrowdSound, CrowdEvent, TankSprite> requestTup =
                new Tuple<CrowdSound, CrowdEvent, TankSprite>(sound, crEvent, tank);

            //return false if the two sound events are the same and the current loop still playing
            if (currentCrowdEffect.State == SoundState.Playing &&
                requestTup.Item2 == lastPlayedCrowd.Item2)
                return false;

            //otherwise, return true if:
            // A) there is NO playing current instance, OR
            // B) this request can interrupt the currently playing event
            return ((currentCrowdEffect.State != SoundState.Playing ||
                     chkCrwdInterupt(requestTup)));
        }

        /// <summary>
        /// Walks the allow list and returns true at the first entry that matches on three counts:
        /// its sound is the playing one or the -1 wildcard, its event is the request's, and its
        /// tank condition holds. If no entry matches, the request may not interrupt.
        /// </summary>
        private static bool chkCrwdInterupt(Tuple<CrowdSound, CrowdEvent, TankSprite> requestTup)
        {
            foreach (Tuple<CrowdSound, CrowdEvent, CrowdTankCat> tup in crowdInterruptAllowed)
            {
                //if the sound has some kind of special conditions, check them first:

                //if it doesn't have conditions, we can skip the sfx sound check..
                if(tup.Item1 == (CrowdSound)(-1) || 
                    lastPlayedCrowd.Item1 == tup.Item1)
                {
                    if (requestTup.Item2 == tup.Item2)
                    {
                        bool result = false;
                        switch (tup.Item3)
                        {
                            case CrowdTankCat.ANY:
                                result = true;
                                break;
                            case CrowdTankCat.DIFF_TANK:
                                result = (requestTup.Item3 != lastPlayedCrowd.Item3);
                                break;
                            case CrowdTankCat.SAME_TANK:
                                result = (requestTup.Item3 == lastPlayedCrowd.Item3);
                                break;
                        }

                        //return the result of the tank restrictions.
                        if (result)
                            return result;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Plays a tank's voice line at once through the manager instead of queuing it in the
        /// sliding window; soundName must be a key of loadedSoundData, or the lookup throws.
        /// </summary>
        public static void playVoice(TankSprite tank, string soundName, float Xcoord)
        {
            //don't play anything if the game should be ending
            if (Game1.replayRequestEnd)
                return;

            string path = "Audio/Voices/" + soundName;

            SoundData data = loadedSoundData[soundName];
            wavExecMgr.Play_fromSliding(data, (int)Xcoord, tank);
        }
    }
}
