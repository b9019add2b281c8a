using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Graphics;
using System.Net.NetworkInformation;
using System.Threading;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Input;
using System.Collections.Concurrent;
using System.Diagnostics;
using Lidgren.Network;
using Microsoft.Xna.Framework.GamerServices;

namespace RoboCritters
{
    /// <summary>
    /// Every member is static, so there is one set of lobby, map and guard state per process.
    /// Session setup replaces most of it, and Reset and Init clear the shared queues between games.
    /// </summary>
    public class NetworkMgr
    {
        /// <summary>
        /// Sizes the lobby slot array and bounds the player position that is checked when
        /// projectiles are serialised. The per-node projectile id ranges in
        /// host_hostScreen_initGame and ProjCreatedLocally use a literal 6 on their own, so
        /// changing this constant does not change those ranges.
        /// </summary>
        public const int MAX_NETWORK_PLAYERS = 6;
        public const float MAX_ROUND_COMMENCE_WAIT_TIME = 10f;

        //Helpers
        public static bool ONLY_CHECK_TANK_ON_EXPLOSION_HOST = true;
        public static int SHOP_LEVEL_SCREEN_MAX_TIME = 30;
        public static int tempDebugNum = 1;
        /// <summary>
        /// Counts the Update calls made while a network game is active. It is never reset, and its
        /// remainder against WRITE_PACKET_SKIP_COUNT decides which calls also send write traffic.
        /// </summary>
        static int updateCounter = 0;//update counter, for write packets

        //Net conf vals
        public static int MAX_PLAYER_CONNECTION_ATTEMPTS = 3;
        public static int PING_NO_RESP_DISC_TIME_SOFT = 6000;
        public static int PING_NO_RESP_DISC_TIME_HARD = 15000;
        /// <summary>
        /// When true, writeTankData and writeTankStatusData end each record with a fixed marker
        /// byte, and the matching readers throw if the byte read differs. This catches a reader
        /// that has drifted out of step with the writer. Every machine must use the same setting,
        /// or every tank record will misalign.
        /// </summary>
        public static bool DO_CHECKBYTES = true;

        //Values for network smooting
        public static float NETWORK_SMOOTHING_FAST = 0.6f;
        public static float NETWORK_SMOOTHING = 0.75f;
        public static float NETWORK_DRAW_SMOOTHING_MINES = 0.7f;
        /// <summary>
        /// Milliseconds the background network thread sleeps between passes, since Thread.Sleep
        /// takes milliseconds. Each pass always updates the environment manager and, on the
        /// relevant screens, the packet manager.
        /// </summary>
        public static int TIME_BETWEEN_UPDATES = 2;
        /// <summary>
        /// Update reads on every call but writes only when updateCounter % 5 == 0. Over counts 0 to
        /// 5, writes go out on 0 and 5, so one call in five.
        /// </summary>
        static int WRITE_PACKET_SKIP_COUNT = 5;

        public static int MAX_PROJ_PER_TYPE_HOST_UDP = 10;

        //For user selection purposes
        public static PacketMgr packetMgr;
        /// <summary>
        /// Null until NetworkMgrInit runs. IsNetworkGame and most methods here call it directly
        /// without a check, while isNetsession checks for null first.
        /// </summary>
        public static INetworkingEnvManager networkingEnvMgr = null;
        /// <summary>
        /// Created as HOST in createSession or as CLIENT in initClientOnBeginJoinLobby, filled with
        /// primary gamers and their local sub gamers during the primary-gamer exchange, and set to
        /// null by Reset. Gamer-left handlers lock on it before removing gamers.
        /// </summary>
        public static NetworkMap NetMap;
        /// <summary>
        /// Remote primaries that have sent CL_LOADED this round. It is recreated when the host's
        /// NetMap completes and again in host_gameScreen_command_nextRound, and areAllClientsLoaded
        /// compares its size with NetMap.GetPrims(true).
        /// </summary>
        private static List<NetGamer> remotePrimaryClientsThatAreLoaded;
        /// <summary>
        /// Tanks whose gamers left during play. removeDroppedTanks takes them out of Game1.tanks
        /// and renumbers the remaining tanks when the next round begins.
        /// </summary>
        public static List<TankSprite> droppedPlayers;
        /// <summary>
        /// Lobby entries indexed by joinSessionFromLobbySelect and isSpaceInSession, so any index
        /// used must come from the current contents. The disconnect path in Update replaces the
        /// list with an empty one.
        /// </summary>
        public static List<LobbyGameInfo> availableGames = new List<LobbyGameInfo>();

        public static int SIM_LATENCY = 0;
        public static float SIM_PACKLOSS = 0.0f;

        /// <summary>
        /// Music choice picked by the host in host_gameScreen_commenceCountdown and copied into
        /// each HO_STRTCNTDOWN packet. Clients overwrite their copy on receipt, so every machine
        /// ends up holding the same string.
        /// </summary>
        public static String inGameMusicStr;

        /// <summary>
        /// Duration handed to the non-response Timer that each remote machine gets when it joins.
        /// Host read handlers restart that timer through resetAutokick every time a packet arrives
        /// from the machine.
        /// </summary>
        public static float NO_RESPONSE_TIME_TILL_KICK = 60f;
        /// <summary>
        /// Throws if networkingEnvMgr is still null, because it calls the manager without a null
        /// check.
        /// </summary>
        public static bool IsNetworkGame
        {
            get
            {
                return networkingEnvMgr.IsInActiveNetworkGame();
            }
        }

        //general FLAGS
        public static bool startCommandSent = false;
        public static float timeWaitingOnGameStart = 0;
        /// <summary>
        /// Set when the host sends HO_PRIMGAMER_REQ to every remote gamer, and cleared once the
        /// NetMap covers every group.
        /// </summary>
        public static bool isRequestingPrimarys = false;
        /// <summary>
        /// True from the moment the host finishes and broadcasts the NetMap until every remote
        /// gamer has confirmed receipt with CL_RECEIVED_PRIMS.
        /// </summary>
        public static bool isBroadcastingPrimaries = false;
        /// <summary>
        /// Set once all confirmations have arrived and the host has sent the begin-game command
        /// with its seed.
        /// </summary>
        public static bool hostBeginningGame = false;
        /// <summary>
        /// Cleared whenever a new game or round begins on a client, so the loading-complete message
        /// can be sent again for it.
        /// </summary>
        public static bool loadingCompleteCommandSent = false;
        /// <summary>
        /// Incremented for each CL_RECEIVED_PRIMS message. The game starts when it equals the
        /// remote gamer count, and createSession sets it back to zero.
        /// </summary>
        public static int primariesRecievedConfirmCount = 0;
        /// <summary>
        /// Set by kick, session-end and gamer-left handlers. Update performs the teardown at the
        /// end of its next call and clears the flag, so the handlers themselves never reset game
        /// state.
        /// </summary>
        public static bool netSessionDisconect = false;
        /// <summary>
        /// Per-gamer flags recording whether that gamer's machine has reported being on the level
        /// select screen. maintainLvlScrnDict rebuilds it and resetLvlScrnCheck marks every entry
        /// false.
        /// </summary>
        public static Dictionary<NetGamer, bool> levelScreenReady;
        /// <summary>
        /// Keyed by machine id rather than by gamer, so several gamers on one machine share one
        /// timer. Reads, resets and removals lock the dictionary; adding a timer in the join
        /// handler does not.
        /// </summary>
        public static Dictionary<string, Timer> nonResponseKickTimers;

        //Proj related vars
        static int projectileStartIndex = -1;
        /// <summary>
        /// Next projectile network id. resetProjAutoIndex moves it to this node's range start, so
        /// ids made on different nodes do not overlap.
        /// </summary>
        private static int curProjAutoIndex = 0;
        /// <summary>
        /// Each read returns the current value and then advances it, so simply reading the property
        /// uses up an id. Starting at 357913941, the first read yields 357913941 and leaves the
        /// counter at 357913942.
        /// </summary>
        public static int CurProjAutoIndex
        {
            get
            {
                curProjAutoIndex++;
                return curProjAutoIndex - 1;
            }
        }
        private static int curCrateAutoIndex = 0;
        /// <summary>
        /// Same read-then-advance pattern for crate ids. initNewRoundNetVars sets the counter back
        /// to 0 each round.
        /// </summary>
        public static int CurCrateAutoIndex
        {
            get
            {
                curCrateAutoIndex++;
                return curCrateAutoIndex - 1;
            }
        }

        static int Udp_Index = 0;
        /// <summary>
        /// Unlike the id counters, this one increments before returning: after UDP_INDEX = 0, the
        /// first read gives 1, so the first packet always beats a receiver's stored index of 0.
        /// Every packet writer reads it once per message, so each copy sent to each recipient
        /// carries its own number.
        /// </summary>
        public static int UDP_INDEX
        {
            get
            {
                Udp_Index++;
                return Udp_Index;
            }
            set
            {
                Udp_Index = value;
            }
        }

        //UPDATE TIMING CONTROL
        private static Dictionary<NetGamer, Dictionary<GAMEUPDTYPE, int>> lastRec_UDPindx;//one index for each type, for each prim gamer. This is a map, with the key '5' corresponding to index '5'

        //Gamestate data to be retained after a level has completed
        public static int finalreceivedHostGenSeed = -1;
        /// <summary>
        /// Filled by the winner's W_PROG message: the first int sent goes into
        /// finalreceivedInitHostSeed, and the winner's genLastSeed_Host goes into
        /// finalreceivedHostGenSeed.
        /// </summary>
        public static int finalreceivedInitHostSeed = -1;
        /// <summary>
        /// Set by winner_landscapeScreen_command_genLevel after it sends a level-generation
        /// request, and echoed back in the next W_PROG message.
        /// </summary>
        public static int genLastSeed_Host = -1;

        //Host&Client
        public static FixedSizedQueue<int> recentlyDeletedProjIds = new FixedSizedQueue<int>(100);
        /// <summary>
        /// Crate ids removed recently. readCrateData will not recreate a crate whose id is listed
        /// here, even when a delayed host snapshot still contains it.
        /// </summary>
        public static FixedSizedQueue<int> recentlyDeletedCrates = new FixedSizedQueue<int>(50);
        /// <summary>
        /// Tank positions whose incoming updates are ignored. readTankData and readTankStatusData
        /// skip any listed index, and Update removes an entry when its timer in
        /// tankDieTankposRemovers expires.
        /// </summary>
        public static FixedSizedQueue<int> recentlyKilledTanks = new FixedSizedQueue<int>(4);
        /// <summary>
        /// Durations for the cleanup timers. In this class only the crate value is used:
        /// removeInactiveCrates creates a timer of that length linked to each removed crate id.
        /// </summary>
        public static float PROJ_HIT_ERROR_RECREATE_TIME = 0.3f;
        public static float CRATE_HIT_ERROR_RECREATE_TIME = 0.55f;
        public static float TANK_DIE_ERROR_RECREATE_TIME = 0.2f;
        /// <summary>
        /// Timers whose linkedObject is an int id or tank position. Update advances them, and when
        /// one expires it removes the linked value from the matching recent list; for projectiles
        /// and crates it also moves the value into the archive.
        /// </summary>
        public static List<Timer> tankDieTankposRemovers = new List<Timer>();
        public static List<Timer> projDirHitIdRemovers = new List<Timer>();
        public static List<Timer> crateDirHitIdRemovers = new List<Timer>();

        /// <summary>
        /// A longer memory of deleted ids once they leave the recent queues. It decides whether
        /// explosions, nuke effects, crate chunks and creation sounds have already been shown, but
        /// not whether an object may be recreated.
        /// </summary>
        public static FixedSizedQueue<int> DeletedProjIdsArchive = new FixedSizedQueue<int>(500);
        public static FixedSizedQueue<int> DeletedCrateIdsArchive = new FixedSizedQueue<int>(200);

        /// <summary>
        /// True only while the active-game part of Update is running, so other code can tell
        /// whether it is being called from inside that pass.
        /// </summary>
        public static bool IsWithinUpdateFunc = false;

        //Lobby Vars
        //Host only vars
        public static LobbyRoomSlot[] slots;

        /// <summary>
        /// Background thread started by NetworkMgrInit. It loops until shutDownNetThread is set.
        /// </summary>
        private static Thread netThread;
        private static bool shutDownNetThread = false;

        //debug
        public static Dictionary<int, int> clientRoomJoinCount = new Dictionary<int, int>();

        /// <summary>
        /// Recreated when hosting or joining. The readers hand it projectiles, tanks and the plane
        /// keyed by the sending gamer, and Update advances it on every active call.
        /// </summary>
        private static LagPosProcessor lagPosProcessor;
        /// <summary>
        /// Controller to bind when the host's lobby broadcast first names an additional gamer on
        /// this machine. It is used once and then cleared.
        /// </summary>
        public static PlayerIndex? pendingLocalPindex = null;

        /// <summary>
        /// Must run before anything else in this class, since it creates the environment manager
        /// and packet manager that the background thread and every send path rely on.
        /// </summary>
        public static void NetworkMgrInit()
        {
            clientRoomJoinCount = new Dictionary<int, int>();

            // The environment manager chosen here provides lobbies, gamer lists, events and kicks
            // behind the INetworkingEnvManager interface.
            networkingEnvMgr = new SteamNetworkEnvMgr();
            packetMgr = new PacketMgr();
            
            // The thread starts as a foreground thread. DisposeNetworking switches it to a
            // background thread only if it fails to stop within the wait limit.
            netThread = new Thread(new ThreadStart(networkUpdateThreadAsync));
            netThread.Start();
        }

        /// <summary>
        /// Asks the network thread to stop, waits for it to finish, then shuts the environment
        /// manager down. The manager is shut down whether or not the thread actually ended.
        /// </summary>
        public static void DisposeNetworking()
        {
            //Kill network thread
            if (netThread != null && netThread.IsAlive)
            {
                shutDownNetThread = true;
            }
            // Total wait so far in milliseconds, increased by 50 for each sleep.
            int c = 0;
            //Aggressive thread kill, could leave Steam in a wrong state..
            if (netThread != null)
            {
                while (netThread.IsAlive)
                {
                    c += 50;
                    Thread.Sleep(50);//here we give time for graceful shutdown..
                    // The wait gives up at the first check above 2000, which comes after 41 sleeps
                    // or about 2050 ms. Marking the thread as background then lets the process
                    // exit without waiting for it.
                    if (c > 2000)
                    {
                        if (netThread.ThreadState != System.Threading.ThreadState.AbortRequested)
                        {
                            netThread.IsBackground = true;
                            break;
                        }
                    }
                }
            }

            //Successfully shutdown.. now shutdown steam lobby search method
            if (networkingEnvMgr != null)
            {
                // Shuts down the environment manager's lobby searching as well as the manager
                // itself, after the thread has stopped or been given up on.
                networkingEnvMgr.Shutdown();
            }
        }

        /// <summary>
        /// Body of the background thread. Because it is a do-while loop, one pass runs even if
        /// shutdown was requested before the thread started.
        /// </summary>
        public static void networkUpdateThreadAsync()
        {
            do
            {
                networkingEnvMgr.Update();
                // Packet processing runs only on the lobby and host screens or during an active
                // network game; the environment manager is updated on every pass regardless.
                if (Game1.gameState == GameState.lobbyScreen || Game1.gameState == GameState.hostScreen || networkingEnvMgr.IsInActiveNetworkGame())
                {
                    packetMgr.Update();
                }
                Thread.Sleep(TIME_BETWEEN_UPDATES);
            } while (!shutDownNetThread);//Keep looping until we're told to stop.
        }

        /// <summary>
        /// Per-game reset of the lobby slots, the dropped-player list and the recent and archive
        /// queues. The pending cleanup timer lists are left untouched.
        /// </summary>
        public static void Init()
        {
            // A fresh slot array of MAX_NETWORK_PLAYERS empty slots replaces any previous one.
            slots = new LobbyRoomSlot[MAX_NETWORK_PLAYERS];
            for (int s = 0; s < slots.Length; s++)
            {
                slots[s] = new LobbyRoomSlot();
            }
            droppedPlayers = new List<TankSprite>();

            //Clear static list
            recentlyDeletedCrates.Clear();
            recentlyDeletedProjIds.Clear();
            NetworkMgr.recentlyKilledTanks.Clear();
            NetworkMgr.DeletedProjIdsArchive.Clear();
            NetworkMgr.DeletedCrateIdsArchive.Clear();

            Game1.theGame.playerThatLeftNetworkGame = null;
        }

        /// <summary>
        /// Per-call driver. It first expires the deletion guards, then maintains level-screen and
        /// autokick bookkeeping, then reads and possibly writes packets for the current screen,
        /// then advances smoothing and the NetMap, and finally performs any deferred disconnect.
        /// </summary>
        public static void Update(GameTime gameTime)
        {
            if (networkingEnvMgr.IsInActiveNetworkGame())
            {
                IsWithinUpdateFunc = true;
                //Proj dir clerup timer
                List<Timer> tmrsToInactivate = new List<Timer>();
                // Expired timers are collected and removed after the loop, because removing items
                // from a list inside its own foreach would throw.
                foreach (Timer t in projDirHitIdRemovers)
                {
                    t.update(gameTime, 1f);
                    if (t.timeUp())
                    {
                        // An expired projectile id moves from the recent queue to the archive.
                        // readProjectileData checks only the recent queue, so it may create that
                        // id again, while effect checks still treat it as already exploded.
                        NetworkMgr.DeletedProjIdsArchive.Enqueue((int)t.linkedObject);
                        NetworkMgr.recentlyDeletedProjIds.Remove((int)t.linkedObject);
                        tmrsToInactivate.Add(t);
                    }
                }
                foreach (Timer t in tmrsToInactivate)
                {
                    projDirHitIdRemovers.Remove(t);
                }

                //Crate dir clerup timer
                tmrsToInactivate = new List<Timer>();
                foreach (Timer t in crateDirHitIdRemovers)
                {
                    t.update(gameTime, 1f);
                    if (t.timeUp())
                    {
                        // Same hand-over for crates: once the id leaves the recent queue,
                        // readCrateData may recreate it, while crate effects still find it in the
                        // archive.
                        NetworkMgr.DeletedCrateIdsArchive.Enqueue((int)t.linkedObject);
                        NetworkMgr.recentlyDeletedCrates.Remove((int)t.linkedObject);
                        tmrsToInactivate.Add(t);
                    }
                }
                foreach (Timer t in tmrsToInactivate)
                {
                    crateDirHitIdRemovers.Remove(t);
                }

                //Tank dir cleanup timer
                tmrsToInactivate = new List<Timer>();
                foreach (Timer t in tankDieTankposRemovers)
                {
                    t.update(gameTime, 1f);
                    if (t.timeUp())
                    {
                        // Once the position is removed, tank updates for it are applied again.
                        // Tanks have no archive queue.
                        NetworkMgr.recentlyKilledTanks.Remove((int)t.linkedObject);
                        tmrsToInactivate.Add(t);
                    }
                }
                foreach (Timer t in tmrsToInactivate)
                {
                    tankDieTankposRemovers.Remove(t);
                }

                // The ready map only needs maintaining on the level select screen, where the
                // winner waits for everyone to arrive.
                if (Game1.gameState == GameState.levelSelectScreen)
                {
                    maintainLvlScrnDict();
                }

                //Check for autokick
                if (NetMap != null && NetMap.NodeType == NodeType.HOST)
                {
                    // Only the host keeps track of machines that stop responding.
                    maintainAutokick(gameTime);
                }

                // Reading happens on every call so incoming queues keep draining; writing is
                // thinned to one call in WRITE_PACKET_SKIP_COUNT.
                updateSubFunc(gameTime, TrafficType.READ);
                if (updateCounter % WRITE_PACKET_SKIP_COUNT == 0)
                {
                    updateSubFunc(gameTime, TrafficType.WRITE);
                }
                updateCounter++;

                // Uses Game1.gameTime rather than the gameTime argument passed in.
                lagPosProcessor.Update(Game1.gameTime);
                if (NetMap != null)
                {
                    NetMap.Update();
                }
            }
            // Cleared outside the if block, so it is false after every call even when no game is
            // active.
            IsWithinUpdateFunc = false;
            // Teardown is deferred to this point. Handlers only set the flag; this block resets
            // NetworkMgr and the environment manager, and, except on the winner screen, resets the
            // game, plays sounds and returns to the lobby screen with an empty game list.
            if (netSessionDisconect)
            {
                Game1.Logger.Info("'netSessionDisconnect' flag is set, disconnecting now..");
                netSessionDisconect = false;
                // Reset already resets the environment manager when it is still in an active game;
                // the next line calls its Reset again unconditionally.
                Reset();
                networkingEnvMgr.Reset();
                // On the winner screen the game state is left alone, so the winner display can
                // finish fading.
                if (Game1.gameState != GameState.winnerScreen)
                {
                    Game1.theGame.resetEverything();
                    SoundMgr.slidingPlaySound(SoundEffectType.nukeHit, 800);
                    SoundMgr.stopCurrentMusic(false);
                    SoundMgr.playMusic(MusicType.OPTIONS);
                    Game1.theGame.activateTransition(GameState.lobbyScreen);
                    // Clears the lobby list and lobby sprites so the returning player starts from
                    // an empty lobby view.
                    NetworkMgr.availableGames = new List<LobbyGameInfo>();
                    Game1.theGame.lobbySprites.Clear();
                    Game1.forceLobbyThreadClose();
                }
            }
        }

        /// <summary>
        /// Picks the handler from the current game screen and this node's role. On the level select
        /// screen the role does not matter; only whether the round winner is a local gamer does.
        /// </summary>
        private static void updateSubFunc(GameTime gameTime, TrafficType trafficType)
        {
            if (Game1.gameState == GameState.hostScreen)
            {
                if (NetMap.NodeType == NodeType.HOST)
                {
                    host_update_hostScreen(gameTime, trafficType);
                }
                else
                {
                    client_update_hostScreen(gameTime, trafficType);
                }
            }
            else if (Game1.gameState == GameState.game)
            {
                if (NetMap.NodeType == NodeType.HOST)
                {
                    host_update_gameScreen(trafficType);
                }
                else
                {
                    client_update_gameScreen(gameTime, trafficType);
                }
            }
            else if (Game1.gameState == GameState.levelSelectScreen)
            {
                //Have to double check this is the winner
                bool foundInGame = false;
                // If no tank has the stored winner position, for example winner 3 after a drop
                // leaves tanks 0 to 2, the host's tank becomes the winner so that some machine
                // still drives the level select screen.
                foreach (TankSprite t in Game1.tanks)
                {
                    if (t.tankPos == Game1.theGame.roundWinner)
                    {
                        foundInGame = true;
                    }
                }
                if (!foundInGame)
                {
                    Game1.theGame.roundWinner = getTankPosFromGamertag(networkingEnvMgr.Host.GamerName);
                }

                bool isWinner = false;
                // isWinner becomes true only when the winner tank's gamer is local; a remote
                // winner ends the scan with false.
                foreach (TankSprite t in Game1.tanks)
                {
                    if (t.tankPos == Game1.theGame.roundWinner)
                    {
                        if (!t.netGamer.IsLocal)
                        {
                            break;
                        }
                        else
                        {
                            isWinner = true;
                        }
                    }
                }
                if (isWinner)
                {
                    // The winner announces itself and collects everyone's readiness; non-winners
                    // also receive the winner's level commands.
                    winner_update_levelSelectScreen(trafficType);
                }
                else
                {
                    nonwinner_update_levelSelectScreen(gameTime, trafficType);
                }
            }
            else if (Game1.gameState == GameState.shopScreen)
            {
                // On the shop screen the host sends every tank's shop state, and clients send only
                // their local tanks.
                if (NetMap.NodeType == NodeType.HOST)
                {
                    host_update_shopScreen(trafficType);
                }
                else
                {
                    client_update_shopScreen(gameTime, trafficType);
                }
            }
        }

        /// <summary>
        /// Keeps levelScreenReady keyed by exactly the current gamers. Unknown gamers are added as
        /// not ready, departed gamers are removed, and local gamers are marked from the current
        /// screen, which is always true when Update calls this.
        /// </summary>
        private static void maintainLvlScrnDict()
        {
            //Add any netgamers that we don't know about, as false

            foreach (NetGamer g in networkingEnvMgr.GetNetGamers(NetGamerType.ALL))
            {
                if (!levelScreenReady.ContainsKey(g))
                {
                    levelScreenReady.Add(g, false);
                }
            }
            //Remove any gamers from list, that we don't know about..
            for (int i = 0; i < levelScreenReady.Count; i++)
            {
                NetGamer g = levelScreenReady.ElementAt(i).Key;
                // Membership is checked against a freshly fetched gamer list on every iteration.
                if (!networkingEnvMgr.GetNetGamers(NetGamerType.ALL).Contains(g))
                {
                    levelScreenReady.Remove(g);
                }
            }
            //Local players are definitely on the screen still..
            foreach (NetGamer g in networkingEnvMgr.LocalGamers)
            {
                levelScreenReady[g] = Game1.gameState == GameState.levelSelectScreen;
            }
        }

        /// <summary>
        /// Advances every machine's non-response timer while holding the dictionary lock. What
        /// happens when a timer runs out is up to the Timer itself, which was created with no
        /// linked object.
        /// </summary>
        private static void maintainAutokick(GameTime gameTime)
        {
            lock (nonResponseKickTimers)
            {
                foreach (KeyValuePair<string, Timer> kvp in nonResponseKickTimers)
                {
                    kvp.Value.update(gameTime, 1f);
                }
            }
        }

        /// <summary>
        /// Called for each packet a host handler accepts from a remote gamer. Gamers with no timer,
        /// such as the host's own, are ignored.
        /// </summary>
        private static void resetAutokick(NetGamer gamer)
        {
            lock (nonResponseKickTimers)
            {
                if (nonResponseKickTimers.ContainsKey(gamer.NetEnvMachineId))
                {
                    nonResponseKickTimers[gamer.NetEnvMachineId].reset();
                }
            }
        }

        /// <summary>
        /// Marks the sender and every gamer grouped under it in the NetMap as being on the level
        /// screen. The call is ignored outside an active game, or for a gamer the environment no
        /// longer lists.
        /// </summary>
        private static void recPlyrOnLevelScr(NetGamer gamer)
        {
            if (networkingEnvMgr.IsInActiveNetworkGame() && networkingEnvMgr.GetNetGamers(NetGamerType.ALL).Contains(gamer))
            {
                // Locks the map because gamer-left handlers remove entries under the same lock.
                lock (NetMap)
                {
                    foreach (NetGamer g in NetMap.getPrimSubGamers(gamer))
                    {
                        levelScreenReady[g] = true;
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when no gamer is marked not ready, which includes an empty dictionary.
        /// </summary>
        public static bool allPlyrOnLevelScr()
        {

            for (int i = 0; i < levelScreenReady.Count; i++)
            {
                bool val = levelScreenReady.ElementAt(i).Value;
                if (!val)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Counts the gamers currently marked ready.
        /// </summary>
        public static int getPlyrsOnLevelScrCount()
        {
            int count = 0;
            for (int i = 0; i < levelScreenReady.Count; i++)
            {
                bool val = levelScreenReady.ElementAt(i).Value;
                if (val)
                {
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Keeps the same gamers but marks all of them not ready, by building a new dictionary and
        /// swapping the reference instead of editing entries in place.
        /// </summary>
        public static void resetLvlScrnCheck()
        {
            Dictionary<NetGamer, bool> newOne = new Dictionary<NetGamer, bool>();
            for (int i = 0; i < levelScreenReady.Count; i++)
            {
                newOne.Add(levelScreenReady.ElementAt(i).Key, false);
            }
            levelScreenReady = newOne;
        }

        /// <summary>
        /// Round setup. The projectile counter returns to this node's range start, the crate
        /// counter to 0 and the packet index to 0, and the last-received table is rebuilt with 0
        /// for each primary's three streams. NetMap must already be filled, because the readers
        /// look up every sender in this table and throw for a missing key.
        /// </summary>
        public static void initNewRoundNetVars()
        {
            resetProjAutoIndex();
            curCrateAutoIndex = 0;
            UDP_INDEX = 0;

            List<NetGamer> allPrims = NetMap.GetPrims(true);
            // The table is recreated rather than cleared, so higher indexes from the previous
            // round cannot make the new round's packets look old.
            lastRec_UDPindx = new Dictionary<NetGamer, Dictionary<GAMEUPDTYPE, int>>();
            foreach (NetGamer p in allPrims)
            {
                lastRec_UDPindx.Add(p, new Dictionary<GAMEUPDTYPE, int>());
                // Zero for each stream is below the first index any sender writes, which is 1.
                lastRec_UDPindx[p][GAMEUPDTYPE.UDP] = 0;
                lastRec_UDPindx[p][GAMEUPDTYPE.UDP_P2P_TANK] = 0;
                lastRec_UDPindx[p][GAMEUPDTYPE.UDP_P2P_MISSILE] = 0;
            }
        }

        //SESSION SETUP STUFF
        public static void createSession(PlayerIndex controllerNum)
        {
            // Hosting starts with a fresh smoothing processor, ready map and kick timer
            // dictionary, then clears the start flags before creating a new lobby in the
            // environment manager.
            lagPosProcessor = new LagPosProcessor();
            levelScreenReady = new Dictionary<NetGamer, bool>();
            NetworkMgr.nonResponseKickTimers = new Dictionary<string, Timer>();

            NetworkMgr.isRequestingPrimarys = false;
            NetworkMgr.isBroadcastingPrimaries = false;
            NetworkMgr.startCommandSent = false;
            NetworkMgr.hostBeginningGame = false;
            primariesRecievedConfirmCount = 0;

            networkingEnvMgr.host_createNewLobby(controllerNum);

            // The map starts empty. Remote groups are added as CL_PRIMGAMER_RESP replies arrive,
            // and the host's own group is added last.
            NetMap = new NetworkMap(NodeType.HOST);

            int curSlot = 0;
            slots = new LobbyRoomSlot[MAX_NETWORK_PLAYERS];
            for (int s = 0; s < slots.Length; s++)
            {
                slots[s] = new LobbyRoomSlot();
            }
            List<LocalNetGamer> localGamers = networkingEnvMgr.LocalGamers;
            // The host's first local gamer always takes slot 0.
            slots[curSlot].assignPlayerToSlot(localGamers[0], true);

            // Existing handlers are removed before subscribing, so handlers from an earlier host
            // or client session do not fire as well.
            networkingEnvMgr.ResetEventHandlers();
            //Set event handlers for implementation-agnostic event handlers
            networkingEnvMgr.e_packetReceived += packetMgr.e_packetReceived;
            networkingEnvMgr.e_GamerJoined += session_Host_GamerJoined;
            networkingEnvMgr.e_gamerLeft += session_Host_GamerLeft;
            networkingEnvMgr.e_sessionEnded += session_Host_sessionEnded;
        }

        /// <summary>
        /// Builds the lobby advert the host publishes on every host-screen call. The skip-levels
        /// field reads YES when automatic level generation is off.
        /// </summary>
        public static LobbyGameInfo getCurLobbyData()
        {
            String skipLvls = "NO";
            if (!GameVariables.autoLevelGen)
            {
                skipLvls = "YES";
            }

            string lobbyId = networkingEnvMgr.getLobbySessionUniqueId();
            // The player count includes every gamer, local and remote, while the maximum counts
            // slots that are not CLOSED.
            string numplayers = networkingEnvMgr.GetNetGamers(NetGamerType.ALL).Count.ToString();
            string maxplayers = getRoomCapacity().ToString();
            string rounds = ((int)GameVariables.NumberOfRoundsPerGame).ToString();

            // The game mode is sent as a phrase key built from the mode's integer, e.g. mode 2
            // gives OPTIONS_GAMEMODE_2, rather than as display text.
            return new LobbyGameInfo(lobbyId, NetMap.PrimaryClient.GamerName, "OPTIONS_GAMEMODE_" + (int)Game1.gamemode, numplayers, maxplayers, rounds, skipLvls);
        }

        //Network related functions
        public static void kick_player(LobbyRoomSlot slot)
        {
            // Kicking a remote gamer sends HO_KICK and unreadies the slot. Choosing a gamer signed
            // in on this machine instead opens the are-you-sure transition and plays a menu sound.
            if (!isSignedInLocally(slot.Gamer.GamerName))
            {
                host_hostScreen_kick(slot.Gamer);
                slot.ready = false;
            }
            else
            {
                Game1.theGame.activateAreYouSureTransition();
                SoundMgr.slidingPlaySound(SoundEffectType.menuSelect2, 800);
            }
        }

        public static void addNewAdditionalNetGamer(NetGamer primaryGamer, PlayerIndex controllerNum = (PlayerIndex)(-1))
        {
            // Only the host may add gamers. Clients learn about new gamers from the next HO_UDP
            // slot broadcast.
            if (NetMap.NodeType != NodeType.HOST)
            {
                throw new Exception("Only host allowed to add new local players! Clients are informed via UDP-style updates");
            }

            // The new gamer is registered with the environment manager before a slot is looked
            // for, so it stays registered even when no slot is OPEN and only the not-allowed sound
            // plays.
            String newName = getNextAdditionalGamerName(primaryGamer);
            NetGamer newNetGamer = networkingEnvMgr.registerAdditionalNetGamer(primaryGamer.NetEnvMachineId, newName, controllerNum);
            bool assigned = false;
            // Takes the lowest-numbered OPEN slot.
            for (int s = 0; s < slots.Length; s++)
            {
                if (slots[s].LobbyRoomSlotState == LobbyRoomSlotState.OPEN)
                {
                    slots[s].assignPlayerToSlot(newNetGamer, true);
                    assigned = true;
                    SoundMgr.slidingPlaySound(SoundEffectType.noitif_message2, 800);
                    break;
                }
            }
            if (!assigned)
            {
                SoundMgr.slidingPlaySound(SoundEffectType.noitif_notallowed1, 800);
            }
        }

        //HOST HOSTSCREEN RELATED

        //Action formatting..
        //byte                           numslots {
        //int[i]                          slot state
        //bool[i]                         ready
        //Color[i]                        tank color
        //string[i]                       gamertag
        //string[i]                       machineId
        //                                }
        private static void host_update_hostScreen(GameTime gameTime, TrafficType trafficType)
        {
            // Runs on both read and write calls, so the lobby advert is refreshed on every
            // host-screen call.
            LobbyGameInfo lgi = getCurLobbyData();
            networkingEnvMgr.host_updateLobbyConfig(lgi);

            // The host's primary local gamer sends all lobby traffic and owns the incoming queue
            // read below.
            LocalNetGamer hostGamer = getLocalNetGamer(NetMap.PrimaryClient.GamerName);

            if (trafficType == TrafficType.WRITE)
            {
                List<NetGamer> prims = networkingEnvMgr.GetNetGamers(NetGamerType.REMOTE);
                //Broadcast slot info for non EMPTY slots to remote gamer
                foreach (NetGamer remoteGamer in prims)
                {
                    // UnreliableSequenced lets a late slot snapshot be dropped rather than
                    // overwrite a newer one that has already arrived.
                    NetOutgoingMessage messageToSend = packetMgr.initNewNetMsg(hostGamer, remoteGamer, Lidgren.Network.NetDeliveryMethod.UnreliableSequenced);
                    messageToSend.Write((byte)NetMessageType.LOBBYUDP);
                    messageToSend.Write((byte)LOBBYUPDTYPE.HO_UDP);
                    // Despite the layout note, no slot count is written. Exactly slots.Length
                    // records follow, and client_update_hostScreen reads its own slots.Length of
                    // them, so both sides need the same slot count.
                    foreach (LobbyRoomSlot slot in slots)
                    {
                        messageToSend.Write((int)slot.LobbyRoomSlotState);
                        messageToSend.Write(slot.ready);
                        messageToSend.Write(slot.TankColor);
                        messageToSend.Write(slot.gamertag);
                        // Empty slots send the literal NOGAMER as the machine id, which clients
                        // test for before reassigning a slot.
                        String netMachineId = "NOGAMER";
                        if (slot.Gamer != null)
                        {
                            netMachineId = slot.Gamer.NetEnvMachineId;
                        }
                        messageToSend.Write(netMachineId);
                    }
                    // The network options menu follows the slot records as one serialised string.
                    messageToSend.Write(Game1.theGame.gameOptionMenuNetwork.getSerialised());

                    packetMgr.SendMessage(messageToSend);
                }

                //P2P stuff - HOST QUITE SPECIFIC
                p2p_hostScreen_broadcastWantedAim();
            }

            //RECEIVING DATA FROM CLIENT
            if (trafficType == TrafficType.READ)
            {
                NetMessageWrap newMessage = null;
                // Drains every queued packet for the host gamer in this call.
                while (hostGamer.tryGetNewPacket(out newMessage))
                {
                    if (newMessage != null)
                    {
                        NetIncomingMessage rawmessage = newMessage.netIncomingMsg;
                        NetGamer remoteGamer = newMessage.sentFrom;
                        // Packets from local gamers are skipped without being read.
                        if (!isLocalPlayer(remoteGamer.GamerName))
                        {
                            // Any packet from a remote machine counts as a sign of life, including
                            // heartbeats, which match no case below.
                            resetAutokick(remoteGamer);
                            byte mtype = rawmessage.ReadByte();
                            // Non-lobby packets are discarded here and their remaining bytes never
                            // read. That is harmless, because each packet has its own reader.
                            if (mtype != (byte)NetMessageType.LOBBYUDP)
                            {
                                continue;
                            }
                            LOBBYUPDTYPE lobUpdtype = (LOBBYUPDTYPE)rawmessage.ReadByte();
                            // Every client lobby message carries an int straight after its type
                            // byte: a real slot index, or the constant 1 written by heartbeats and
                            // primary-gamer replies. Reading it here keeps every case body
                            // aligned.
                            int slotIndex = rawmessage.ReadInt32();
                            switch (lobUpdtype)
                            {
                                // Peer aim and emote packets use the same receive routines clients
                                // use; their slot index has already been consumed above.
                                case LOBBYUPDTYPE.P2P_WANTEDAIM:
                                    p2p_hostScreen_receiveWantedAim(ref rawmessage, remoteGamer);
                                    break;
                                case LOBBYUPDTYPE.P2P_EMOTE:
                                    p2p_hostScreen_receiveLobbyEmote(ref rawmessage, remoteGamer);
                                    break;
                                case LOBBYUPDTYPE.CL_TOGGLE_RDY:
                                    bool toggle = rawmessage.ReadBoolean();
                                    bool toSet = rawmessage.ReadBoolean();
                                    if (slotIndex < 0 || slotIndex >= slots.Length)
                                    {
                                        break;
                                    }
                                    // The sound reflects the state before the change: a ready slot
                                    // plays the not-allowed sound and an unready one plays the
                                    // drop click.
                                    if (slots[slotIndex].ready)
                                    {
                                        SoundMgr.slidingPlaySound(SoundEffectType.noitif_notallowed3, 800);
                                    }
                                    else
                                    {
                                        SoundMgr.slidingPlaySound(SoundEffectType.click_drop1, 800);
                                    }
                                    // When toggle is true the flag flips and toSet is ignored.
                                    // When it is false the flag is set to toSet, e.g. toggle false
                                    // with toSet true readies the slot whatever it was before.
                                    if (toggle)
                                    {
                                        slots[slotIndex].ready = !slots[slotIndex].ready;
                                    }
                                    else
                                    {
                                        slots[slotIndex].ready = toSet;
                                    }
                                    break;
                                case LOBBYUPDTYPE.CL_CHANGE_COLOR:
                                    // forward picks the direction of the colour step passed to
                                    // changeTankColor.
                                    bool forward = rawmessage.ReadBoolean();
                                    if (slotIndex < 0 || slotIndex >= slots.Length)
                                    {
                                        break;
                                    }
                                    slots[slotIndex].changeTankColor(forward);
                                    SoundMgr.slidingPlaySound(SoundEffectType.click_toggleOff1, 800);
                                    break;
                                case LOBBYUPDTYPE.CL_PRIMGAMER_RESP:
                                    NetGamer primGamer = getNetGamer(rawmessage.ReadString());
                                    string othersInGroup = rawmessage.ReadString();
                                    // If the map already covers every gamer, a repeated or late
                                    // reply is logged and ignored instead of adding the group
                                    // twice.
                                    if (NetMap.getTotalNetworkMapCount() == networkingEnvMgr.GetNetGamers(NetGamerType.ALL).Count)
                                    {
                                        Game1.Logger.Info("Netmap already completed. Ignoring primary gamer response '" + primGamer.GamerName + "': (" + othersInGroup + ")");
                                        break;
                                    }
                                    // The reply lists every gamer on the sender's machine, primary
                                    // included, separated by commas, e.g. Bob,Bob_1. Each name is
                                    // resolved to its NetGamer.
                                    string[] otherGamerNames = othersInGroup.Split(",".ToCharArray());
                                    List<NetGamer> assignMemebers = new List<NetGamer>();

                                    foreach (string sn in otherGamerNames)
                                    {
                                        assignMemebers.Add(getNetGamer(sn));
                                    }
                                    NetMap.Add(primGamer, assignMemebers);

                                    Game1.Logger.Info("Added to NetMap '" + primGamer.GamerName + "': (" + othersInGroup + ")");
                                    // This check compares with the remote count, not all gamers.
                                    // When every remote group is in, the host adds its own local
                                    // gamers as the final group, which also makes the all-gamers
                                    // check above succeed for any later reply.
                                    if (NetMap.getTotalNetworkMapCount() == networkingEnvMgr.GetNetGamers(NetGamerType.REMOTE).Count)
                                    {
                                        assignMemebers = new List<NetGamer>();
                                        foreach (LocalNetGamer l in networkingEnvMgr.LocalGamers)
                                        {
                                            assignMemebers.Add(getNetGamer(l.GamerName));
                                        }
                                        NetMap.Add(networkingEnvMgr.Host, assignMemebers);
                                        // Phase change: requests stop, the loaded list restarts,
                                        // and the finished map is sent to every remote gamer, each
                                        // of which answers with CL_RECEIVED_PRIMS.
                                        NetworkMgr.isRequestingPrimarys = false;
                                        remotePrimaryClientsThatAreLoaded = new List<NetGamer>();
                                        NetworkMgr.isBroadcastingPrimaries = true;
                                        Game1.Logger.Info("Netmap completed. Broadcasting to all primary gamers..");
                                        host_hostScreen_command_broadcastNetMap();
                                    }
                                    break;
                                case LOBBYUPDTYPE.CL_RECEIVED_PRIMS:
                                    primariesRecievedConfirmCount++;
                                    // The game starts once confirmations reach the remote gamer
                                    // count. The seed is sent to every primary first, then the
                                    // host leaves the lobby and starts its own game with the same
                                    // seed.
                                    if (primariesRecievedConfirmCount == networkingEnvMgr.GetNetGamers(NetGamerType.REMOTE).Count)
                                    {
                                        NetworkMgr.startCommandSent = false;
                                        isBroadcastingPrimaries = false;

                                        //setup to progress user to game..
                                        hostBeginningGame = true;

                                        int randomSeed = Game1.random.Next();

                                        host_hostScreen_command_progressToNextScreen(randomSeed);
                                        networkingEnvMgr.leaveLobbyToStartGame();

                                        Game1.theGame.initiateGameFromHostScreen(gameTime, randomSeed);
                                        Game1.Logger.Info("All clients have reported got NetMap OK. Sending progress command with seed '" + randomSeed + "'");
                                    }
                                    break;

                                case LOBBYUPDTYPE.CL_ADD_GAMER:
                                    // Ignored for an out-of-range or empty slot, and when occupied
                                    // slots already reach the room capacity.
                                    if (slotIndex < 0 || slotIndex >= slots.Length || slots[slotIndex].Gamer == null)
                                    {
                                        break;
                                    }
                                    if (numPlayers() < getRoomCapacity())
                                    {
                                        NetworkMgr.addNewAdditionalNetGamer(slots[slotIndex].Gamer);
                                        Game1.Logger.Info("Added new 'additional' netgamer '" + slots[slotIndex].Gamer.GamerName + "'");
                                    }
                                    break;
                            }
                        }
                    }

                    //Host needs to know about any new remote gamers..
                    List<NetGamer> allRemotes = networkingEnvMgr.GetNetGamers(NetGamerType.REMOTE);
                    // After every processed packet, each remote gamer not yet in a slot gets the
                    // first OPEN slot, or is kicked with NO_SPACE if none is free. If no packets
                    // arrive, this scan does not run.
                    foreach (NetGamer remoteGamer in allRemotes)
                    {
                        //Kick if we don't have space
                        bool isAlreadyInSlot = false;
                        foreach (LobbyRoomSlot slot in slots)
                        {
                            // Slots are compared with the gamer by object reference.
                            if (slot.Gamer == remoteGamer)
                            {
                                isAlreadyInSlot = true;
                                break;
                            }
                        }
                        if (!isAlreadyInSlot)
                        {
                            bool assigned = false;
                            for (int s = 0; s < slots.Length; s++)
                            {
                                if (slots[s].LobbyRoomSlotState == LobbyRoomSlotState.OPEN)
                                {
                                    slots[s].assignPlayerToSlot(remoteGamer, true);
                                    assigned = true;
                                    SoundMgr.slidingPlaySound(SoundEffectType.noitif_message2, 800);
                                    break;
                                }
                            }
                            if (!assigned)
                            {
                                //We don't currently have the network capacity to handle this operation,
                                //So just kick the new players, so they don't feel like everything is fine.
                                networkingEnvMgr.Kick(remoteGamer, KickReason.NO_SPACE);
                            }
                        }
                    }
                }
            }
        }

        private static void winner_update_levelSelectScreen(TrafficType trafficType)
        {
            //Any network logic only for local gamers..
            if (!allPlyrOnLevelScr())
            {
                // No option can be chosen until every gamer is on the level screen. Once they are,
                // selection starts at option 0 and is not reset while it stays valid.
                Game1.theGame.currentlySelectedOption = -1;
            }
            else
            {
                if (Game1.theGame.currentlySelectedOption == -1 && allPlyrOnLevelScr())
                {
                    Game1.theGame.currentlySelectedOption = 0;
                }
            }
            // The winner's own local gamer sends and receives here, which depends on the caller
            // having checked that the winner is local.
            LocalNetGamer hostGamer = getLocalNetGamer(Game1.tanks[Game1.theGame.roundWinner].netGamer.GamerName);

            if (trafficType == TrafficType.WRITE)
            {
                List<NetGamer> prims = networkingEnvMgr.GetNetGamers(NetGamerType.REMOTE);
                //Broadcast slot info for non EMPTY slots to remote gamer
                foreach (NetGamer remoteGamer in prims)
                {
                    // Readiness is re-announced on every write call with Unreliable delivery, so a
                    // lost packet is covered by a later one.
                    NetOutgoingMessage messageToSend = packetMgr.initNewNetMsg(hostGamer, remoteGamer, Lidgren.Network.NetDeliveryMethod.Unreliable);
                    messageToSend.Write((byte)NetMessageType.MISC);
                    messageToSend.Write((byte)MISCUPDTYPE.HO_LVLSCRNREADY);
                    packetMgr.SendMessage(messageToSend);
                }
            }

            if (hostGamer != null && trafficType == TrafficType.READ)
            {
                NetMessageWrap newMessage = null;
                while (hostGamer.tryGetNewPacket(out newMessage))
                {
                    NetIncomingMessage rawmessage = newMessage.netIncomingMsg;
                    NetGamer remoteGamer = newMessage.sentFrom;
                    bool isLocal = isLocalPlayer(remoteGamer.GamerName);
                    // resetAutokick runs only on the host, since only the host keeps kick timers.
                    if (!remoteGamer.IsLocal)
                    {
                        if (NetMap.NodeType == NodeType.HOST)
                        {
                            resetAutokick(remoteGamer);
                        }
                        byte mtype = rawmessage.ReadByte();
                        if (mtype == (byte)NetMessageType.MISC)
                        {
                            MISCUPDTYPE miscUpdtype = (MISCUPDTYPE)rawmessage.ReadByte();
                            switch (miscUpdtype)
                            {
                                case MISCUPDTYPE.HO_LVLSCRNREADY:
                                    // Marks the sender's whole machine group as ready.
                                    recPlyrOnLevelScr(remoteGamer);
                                    break;
                            }
                        }
                    }
                }
            }
        }
        private static void host_update_gameScreen(TrafficType trafficType)
        {
            // The host gamer sends all game-screen traffic and owns the single incoming queue read
            // below.
            LocalNetGamer hostGamer = getLocalNetGamer(networkingEnvMgr.Host.GamerName);
            //WRITE PACKETS TO INFORM CLIENTS OF OUR VIEW OF THE WORLD
            if (trafficType == TrafficType.WRITE)
            {
                // Three passes over the primaries: a full world snapshot to each one, then this
                // machine's tanks, then its missiles, the last two to every primary except this
                // one.
                List<NetGamer> allPrims = NetMap.GetPrims(true);//Get list of primary gamers

                //Broadcast packets to all primary gamers
                foreach (NetGamer a in allPrims)
                {
                    #region PLANE CREATION

                    //** 1 ** PLANE CREATION
                    //COPIED TO CLIENT SECTION -- COUPLED <<<<<<<<<
                    NetOutgoingMessage countMessage = packetMgr.initNewNetMsg(hostGamer, a, Lidgren.Network.NetDeliveryMethod.Unreliable);
                    // Snapshot layout, matched field for field by client_update_gameScreen: type,
                    // UDP, round as a byte, packet index, sender game time, clouds, plane, crates,
                    // projectile count and records, tank count as a byte, then tank status
                    // records.
                    countMessage.Write((byte)NetMessageType.GAME);
                    countMessage.Write((byte)GAMEUPDTYPE.UDP);

                    // The round is cast to a byte while receivers compare it with their int round
                    // count, so a round above 255 wraps and no longer matches.
                    countMessage.Write((byte)Game1.theGame.numberOfRoundsPlayed);
                    countMessage.Write(UDP_INDEX);
                    countMessage.Write((float)Game1.gameTime.TotalGameTime.TotalSeconds);

                    //Serialise various attributes and append to packet
                    writeCloudData(ref countMessage);
                    writePlaneData(ref countMessage);
                    writeCrateData(ref countMessage);
                    // Missiles are left out of the snapshot; they travel in their own
                    // UDP_P2P_MISSILE stream.
                    List<int> toIgnore = new List<int>() { (int)ProjectileType.missile };
                    List<Sprite> allActiveProjs = ProjectileSprite.getAllProjectiles(false, false, toIgnore, true);
                    countMessage.Write(allActiveProjs.Count);
                    foreach (ProjectileSprite proj in allActiveProjs)
                    {
                        writeProjectileData(proj, ref countMessage);
                    }
                    // Status records are written in tank index order, and the client applies
                    // record u to tank u, so both sides need the same tank order.
                    countMessage.Write((byte)Game1.theGame.numberOfPlayers);
                    for (int u = 0; u < Game1.theGame.numberOfPlayers; u++)
                    {
                        writeTankStatusData(Game1.tanks[u], ref countMessage);
                    }
                    packetMgr.SendMessage(countMessage);

                    #endregion
                }

                foreach (NetGamer a in allPrims)
                {
                    // Names are compared so that the host does not send its own tank and missile
                    // streams to itself; the snapshot loop above has no such check.
                    if (a.GamerName != NetMap.PrimaryClient.GamerName)
                    {
                        #region TANK UPDATE
                        NetOutgoingMessage countMessage = packetMgr.initNewNetMsg(hostGamer, a, Lidgren.Network.NetDeliveryMethod.Unreliable);
                        countMessage.Write((byte)NetMessageType.GAME);
                        countMessage.Write((byte)GAMEUPDTYPE.UDP_P2P_TANK);

                        countMessage.Write((byte)Game1.theGame.numberOfRoundsPlayed);
                        countMessage.Write(UDP_INDEX);
                        countMessage.Write((float)Game1.gameTime.TotalGameTime.TotalSeconds);

                        //Serialise various attributes and append to packet
                        countMessage.Write(networkingEnvMgr.LocalGamers.Count);
                        foreach (LocalNetGamer l in networkingEnvMgr.LocalGamers)
                        {
                            // One record per local gamer, each found by looking up its tank from
                            // the gamer's name.
                            writeTankData(Game1.tanks[getTankPosFromGamertag(l.GamerName)], ref countMessage);
                        }

                        packetMgr.SendMessage(countMessage);
                        #endregion
                    }
                }

                foreach (NetGamer a in allPrims)
                {
                    if (a.GamerName != NetMap.PrimaryClient.GamerName)
                    {
                        #region MISSILE DATA
                        NetOutgoingMessage countMessage = packetMgr.initNewNetMsg(hostGamer, a, Lidgren.Network.NetDeliveryMethod.Unreliable);
                        countMessage.Write((byte)NetMessageType.GAME);
                        countMessage.Write((byte)GAMEUPDTYPE.UDP_P2P_MISSILE);

                        countMessage.Write((byte)Game1.theGame.numberOfRoundsPlayed);
                        countMessage.Write(UDP_INDEX);
                        countMessage.Write((float)Game1.gameTime.TotalGameTime.TotalSeconds);

                        // The ignore list is given as raw enum integers; whatever type is not
                        // listed is what this missile stream carries.
                        List<int> toIgnore = new List<int>() { 0, 1, 2, 4, 5, 6, 7 };
                        List<Sprite> allActiveProjs = ProjectileSprite.getAllProjectiles(false, true, toIgnore, false);
                        countMessage.Write(allActiveProjs.Count);
                        foreach (ProjectileSprite proj in allActiveProjs)
                        {
                            writeProjectileData(proj, ref countMessage);
                        }

                        packetMgr.SendMessage(countMessage);
                        #endregion
                    }
                }
            }

            //EXAMINE RECEIVED PACKETS
            if (trafficType == TrafficType.READ)
            {
                NetMessageWrap newMessage = null;
                // All remote game traffic to the host arrives in the host gamer's queue, and it is
                // drained completely on each read call.
                while (hostGamer.tryGetNewPacket(out newMessage))
                {
                    NetIncomingMessage rawmessage = newMessage.netIncomingMsg;
                    NetGamer remoteGamer = newMessage.sentFrom;
                    bool isLocal = isLocalPlayer(remoteGamer.GamerName);
                    if (!remoteGamer.IsLocal)
                    {
                        resetAutokick(remoteGamer);
                        byte mtype = rawmessage.ReadByte();
                        if (mtype == (byte)NetMessageType.GAME)
                        {
                            GAMEUPDTYPE update_gameup_game_type = (GAMEUPDTYPE)rawmessage.ReadByte();
                            switch (update_gameup_game_type)
                            {
                                case GAMEUPDTYPE.UDP:
                                    // A round tag that does not match drops the whole packet, so
                                    // updates from a client still in the previous round are
                                    // ignored.
                                    int readRoundNum = rawmessage.ReadByte();
                                    if (Game1.theGame.numberOfRoundsPlayed == readRoundNum)
                                    {
                                        int packIndx = rawmessage.ReadInt32();
                                        // The host requires a strictly greater index. An equal or
                                        // lower one is a duplicate or a reordered packet, and it
                                        // is dropped with the rest of its bytes.
                                        if (packIndx > lastRec_UDPindx[remoteGamer][GAMEUPDTYPE.UDP])
                                        {
                                            lastRec_UDPindx[remoteGamer][GAMEUPDTYPE.UDP] = packIndx;
                                            // The sender's game time feeds the smoothing
                                            // processor's timing for that gamer.
                                            float gameTimeRemote = rawmessage.ReadSingle();
                                            lagPosProcessor.updateRemoteGametime(remoteGamer, gameTimeRemote);

                                            #region 2 ** PROJECTILE READING **
                                            //** 2 ** PROJECTILE READING****
                                            int numprojs = rawmessage.ReadInt32();

                                            List<ProjectileSprite> newProjectiles = new List<ProjectileSprite>();

                                            // Client UDP packets carry only projectiles, so
                                            // nothing else is read. Records for projectiles that
                                            // already exist update them in place and return null.
                                            for (int i = 0; i < numprojs; i++)
                                            {
                                                int projNetId = -1;
                                                ProjectileSprite newProj = readProjectileData(remoteGamer, ref rawmessage, out projNetId);
                                                if (newProj != null)
                                                {
                                                    newProjectiles.Add(newProj);
                                                }
                                            }
                                            // New projectiles are added to the game lists in one
                                            // batch, so cluster children and their parent mervs
                                            // can be matched up together.
                                            addNewProjectiles(remoteGamer, newProjectiles);
                                            #endregion
                                        }
                                    }
                                    break;

                                case GAMEUPDTYPE.UDP_P2P_TANK:
                                    int readRoundNum2 = rawmessage.ReadByte();
                                    if (Game1.theGame.numberOfRoundsPlayed == readRoundNum2)
                                    {
                                        int packIndx = rawmessage.ReadInt32();
                                        if (packIndx > lastRec_UDPindx[remoteGamer][GAMEUPDTYPE.UDP_P2P_TANK])
                                        {
                                            lastRec_UDPindx[remoteGamer][GAMEUPDTYPE.UDP_P2P_TANK] = packIndx;
                                            float gameTimeRemote = rawmessage.ReadSingle();
                                            lagPosProcessor.updateRemoteGametime(remoteGamer, gameTimeRemote);

                                            //P2P tank update stuff..
                                            int numTanks = rawmessage.ReadInt32();
                                            for (int u = 0; u < numTanks; u++)
                                            {
                                                // Each record names its own tank position, so one
                                                // packet can update any of the sender's tanks.
                                                readTankData(ref rawmessage);
                                            }
                                        }
                                    }
                                    break;

                                case GAMEUPDTYPE.UDP_P2P_MISSILE:
                                    int readRoundNum3 = rawmessage.ReadByte();
                                    if (Game1.theGame.numberOfRoundsPlayed == readRoundNum3)
                                    {
                                        int packIndx = rawmessage.ReadInt32();
                                        if (packIndx > lastRec_UDPindx[remoteGamer][GAMEUPDTYPE.UDP_P2P_MISSILE])
                                        {
                                            lastRec_UDPindx[remoteGamer][GAMEUPDTYPE.UDP_P2P_MISSILE] = packIndx;
                                            float gameTimeRemote = rawmessage.ReadSingle();
                                            lagPosProcessor.updateRemoteGametime(remoteGamer, gameTimeRemote);

                                            int numprojs = rawmessage.ReadInt32();

                                            List<ProjectileSprite> newProjectiles = new List<ProjectileSprite>();
                                            for (int i = 0; i < numprojs; i++)
                                            {
                                                int projNetId = -1;
                                                ProjectileSprite newProj = readProjectileData(remoteGamer, ref rawmessage, out projNetId);
                                                if (newProj != null)
                                                {
                                                    newProjectiles.Add(newProj);
                                                }
                                            }
                                            addNewProjectiles(remoteGamer, newProjectiles);
                                        }
                                    }
                                    else
                                    {
                                        Game1.Logger.Info("Ignoring missile data tagged with round num '" + readRoundNum3 + "'. Current client round num is '" + Game1.theGame.numberOfRoundsPlayed + "'");
                                    }
                                    break;
                                //FROM CLIENT - TO HOST
                                case GAMEUPDTYPE.CL_MERVDET:
                                    // Events reported by clients are applied on the host, which
                                    // then broadcasts the authoritative results through its own
                                    // commands.
                                    host_recieve_gameScreen_command_mervDetonate(ref rawmessage);
                                    break;
                                case GAMEUPDTYPE.CL_LOADED:
                                    // Duplicates are ignored, so areAllClientsLoaded counts each
                                    // primary once.
                                    if (!remotePrimaryClientsThatAreLoaded.Contains(remoteGamer))
                                    {
                                        remotePrimaryClientsThatAreLoaded.Add(remoteGamer);
                                    }
                                    break;
                                case GAMEUPDTYPE.CL_SUICIDE:
                                    host_recieve_gameScreen_command_suicide(ref rawmessage);
                                    break;
                                case GAMEUPDTYPE.CL_CRATEDEST:
                                    host_recieve_gameScreen_crateDestroy(ref rawmessage);
                                    break;
                                case GAMEUPDTYPE.CL_COLLISION:
                                    host_recieve_gameScreen_command_collision(ref rawmessage);
                                    break;
                                case GAMEUPDTYPE.CL_PLANEFUCK:
                                    host_recieve_gameScreen_command_planefuck(ref rawmessage);
                                    break;

                                    //P2P SECTION
                                case GAMEUPDTYPE.P2P_TAUNT:
                                    p2p_recieve_gameScreen_command_tank_taunt(ref rawmessage);
                                    break;
                                case GAMEUPDTYPE.P2P_EMP:
                                    p2p_recieve_gameScreen_command_EMP(ref rawmessage);
                                    break;
                                case GAMEUPDTYPE.P2P_WAVE:
                                    p2p_recieve_gameScreen_command_shockwave(ref rawmessage);
                                    break;
                                case GAMEUPDTYPE.P2P_CH_WEAP:
                                    p2p_recieve_gameScreen_command_tank_qChangeWeap(ref rawmessage);
                                    break;
                                case GAMEUPDTYPE.P2P_JUMPEFF:
                                    p2p_recieve_gameScreen_command_doHopEffects(ref rawmessage);
                                    break;
                                case GAMEUPDTYPE.P2P_MISSDISC:
                                    p2p_recieve_gameScreen_command_missileDisconnect(ref rawmessage);
                                    break;
                                case GAMEUPDTYPE.P2P_DIRECTHIT:
                                    p2p_recieve_gameScreen_command_direct_hit(ref rawmessage, remoteGamer);
                                    break;
                                case GAMEUPDTYPE.P2P_DEFORM:
                                    p2p_recieve_gameScreen_command_deform(ref rawmessage, remoteGamer);
                                    break;
                                default:
                                    // An unknown update type throws, which also stops reading any
                                    // remaining queued packets for this call.
                                    throw new Exception("Error: Unknown action code - ("+update_gameup_game_type+")");
                            }
                        }
                    }
                }
            }
        }

        private static void host_update_shopScreen(TrafficType trafficType)
        {
            // Host side of the shop exchange: it sends every tank's shop state to each primary and
            // applies the local-tank state that clients send back.
            LocalNetGamer hostGamer = getLocalNetGamer(networkingEnvMgr.Host.GamerName);
            //WRITE PACKETS TO INFORM CLIENTS OF OUR VIEW OF THE WORLD
            if (trafficType == TrafficType.WRITE)
            {
                List<NetGamer> allPrims = NetMap.GetPrims(true);//Get list of primary gamers

                //Broadcast packets to all primary gamers
                foreach (NetGamer a in allPrims)
                {
                    NetOutgoingMessage packet = packetMgr.initNewNetMsg(hostGamer, a, Lidgren.Network.NetDeliveryMethod.Unreliable);
                    packet.Write((byte)NetMessageType.SHOP);
                    // Layout: type, MONSTER, tank count as a byte, then for each tank the current
                    // choice, finished flag, money and every weapon stock entry.
                    packet.Write((byte)SHOP_UPD_TYPE.MONSTER);

                    int numTanks = Game1.theGame.numberOfPlayers;
                    packet.Write((byte)numTanks);
                    for (int g = 0; g < numTanks; g++)
                    {
                        packet.Write(Game1.tanks[g].shopScreenCurrentChoice);
                        packet.Write(Game1.tanks[g].finishedAtShopScreen);
                        packet.Write(Game1.tanks[g].money);
                        // The stock array length is not sent; the reader sizes its array from
                        // GameConstants.MaxAllowedWeapons, so the two lengths must agree.
                        for (int h = 0; h < Game1.tanks[g].weaponsInStock.Length; h++)
                        {
                            packet.Write(Game1.tanks[g].weaponsInStock[h]);
                        }
                    }
                    packetMgr.SendMessage(packet);
                }
            }

            //EXAMINE RECEIVED PACKETS
            if (trafficType == TrafficType.READ)
            {
                // Unlike the game screen, packets are drained from every local gamer's queue.
                foreach (LocalNetGamer localgamer in networkingEnvMgr.LocalGamers)
                {
                    NetMessageWrap newMessage = null;
                    while (localgamer.tryGetNewPacket(out newMessage))
                    {
                        NetIncomingMessage rawmessage = newMessage.netIncomingMsg;
                        NetGamer remoteGamer = newMessage.sentFrom;
                        bool isLocal = isLocalPlayer(remoteGamer.GamerName);
                        if (!remoteGamer.IsLocal)
                        {
                            resetAutokick(remoteGamer);
                            byte mtype = rawmessage.ReadByte();
                            if (mtype == (byte)NetMessageType.SHOP)
                            {
                                byte updtype = rawmessage.ReadByte();
                                switch (updtype)
                                {
                                    case (byte)SHOP_UPD_TYPE.CLIENT:
                                        int numTanks = rawmessage.ReadInt32();
                                        for (int t = 0; t < numTanks; t++)
                                        {
                                            int tankPos = rawmessage.ReadInt32();
                                            // An out-of-range tank position ends the loop at that
                                            // record, leaving any later records unread.
                                            if (tankPos < 0 || tankPos >= Game1.tanks.Length)
                                            {
                                                break;
                                            }
                                            Game1.tanks[tankPos].shopScreenCurrentChoice = rawmessage.ReadInt32();
                                            Game1.tanks[tankPos].finishedAtShopScreen = rawmessage.ReadBoolean();
                                            Game1.tanks[tankPos].money = rawmessage.ReadInt32();
                                            for (int h = 0; h < Game1.tanks[tankPos].weaponsInStock.Length; h++)
                                            {
                                                Game1.tanks[tankPos].weaponsInStock[h] = rawmessage.ReadInt32();
                                            }
                                        }
                                        break;
                                    case (byte)SHOP_UPD_TYPE.SHOPWEAP:
                                        // Another player bought a weapon; only its loading sound
                                        // is played here.
                                        int weapType = rawmessage.ReadInt32();
                                        Game1.playWeaponLoadNoise(weapType, true);
                                        break;

                                }
                            }
                        }
                    }
                }
            }
        }
        #region other ACTION stuff

        //Host players
        public static void host_hostScreen_kick(NetGamer gamer)
        {
            // ReliableOrdered, so the kick arrives even though it is sent only once.
            LocalNetGamer hostGamer = getLocalNetGamer(networkingEnvMgr.Host.GamerName);
            NetOutgoingMessage messageToSend = packetMgr.initNewNetMsg(hostGamer, gamer, Lidgren.Network.NetDeliveryMethod.ReliableOrdered);
            messageToSend.Write((byte)NetMessageType.LOBBYUDP);
            messageToSend.Write((byte)LOBBYUPDTYPE.HO_KICK);
            packetMgr.SendMessage(messageToSend);
        }

        //Host players
        public static void host_hostScreen_initGame()
        {
            //Clean lists
            recentlyDeletedCrates.Clear();
            // Starting a game clears the recent and archive guards, so ids from the previous game
            // cannot suppress new objects.
            recentlyDeletedProjIds.Clear();
            NetworkMgr.recentlyKilledTanks.Clear();
            NetworkMgr.DeletedProjIdsArchive.Clear();
            NetworkMgr.DeletedCrateIdsArchive.Clear();

            Game1.theGame.playerThatLeftNetworkGame = null;

            droppedPlayers = new List<TankSprite>();
            // Marks the request phase; it ends when the NetMap covers every gamer.
            isRequestingPrimarys = true;
            LocalNetGamer hostGamer = getLocalNetGamer(networkingEnvMgr.Host.GamerName);
            // The first remote gamer gets a multiplier equal to the number of local gamers. With
            // one local gamer and two remotes, the remotes start at 357913941 and 715827882 while
            // the host keeps 0.
            int i = networkingEnvMgr.LocalGamers.Count;
            foreach (NetGamer n in networkingEnvMgr.GetNetGamers(NetGamerType.REMOTE))
            {
                NetOutgoingMessage messageToSend = packetMgr.initNewNetMsg(hostGamer, n, Lidgren.Network.NetDeliveryMethod.ReliableOrdered);
                messageToSend.Write((byte)NetMessageType.LOBBYUDP);
                messageToSend.Write((byte)LOBBYUPDTYPE.HO_PRIMGAMER_REQ);

                //Each node gets its own id range of 0x7FFFFFFF / 6 projectile ids
                messageToSend.Write(357913941 * i);
                packetMgr.SendMessage(messageToSend);
                // With at most six players and at least one local gamer, the largest multiplier is
                // 5, giving 1789569705, which still fits in an int.
                i++;
            }

            //ProjNetId counter needs to reset now that we're in the game..
            projectileStartIndex = 0;
        }

        public static void host_hostScreen_command_broadcastNetMap()
        {
            LocalNetGamer hostGamer = getLocalNetGamer(networkingEnvMgr.Host.GamerName);
            foreach (NetGamer n in networkingEnvMgr.GetNetGamers(NetGamerType.REMOTE))
            {
                NetOutgoingMessage messageToSend = packetMgr.initNewNetMsg(hostGamer, n, Lidgren.Network.NetDeliveryMethod.ReliableUnordered);
                messageToSend.Write((byte)NetMessageType.LOBBYUDP);
                messageToSend.Write((byte)LOBBYUPDTYPE.HO_NETMAP);
                // The whole map travels as one encoded string, so each client applies it in a
                // single step.
                String encodedNetmap = NetMap.GetEncodedStr();
                messageToSend.Write(encodedNetmap);
                packetMgr.SendMessage(messageToSend);
            }
        }

        public static void host_hostScreen_command_progressToNextScreen(int seed)
        {
            // Only local gamers flagged as host send, once to each primary in the map.
            foreach (LocalNetGamer hostWinner in networkingEnvMgr.LocalGamers)
            {
                if (hostWinner.IsHost)
                {
                    foreach (NetGamer n in NetMap.GetPrims(true))
                    {
                        NetOutgoingMessage messageToSend = packetMgr.initNewNetMsg(hostWinner, n, Lidgren.Network.NetDeliveryMethod.ReliableUnordered);
                        messageToSend.Write((byte)NetMessageType.LOBBYUDP);
                        messageToSend.Write((byte)LOBBYUPDTYPE.HO_BEGIN_GAME);
                        messageToSend.Write(seed);
                        packetMgr.SendMessage(messageToSend);
                    }
                }
            }
        }

        public static void winner_landscapeScreen_command_progressToGame(TankSprite winner, int seed)
        {
            // The winner's local gamer tells every primary to move on. The seed is paired with the
            // last generation seed, and receivers store both.
            LocalNetGamer winnerGamer = getLocalNetGamer(winner.netGamer.GamerName);
            foreach (NetGamer n in NetMap.GetPrims(true))
            {
                NetOutgoingMessage messageToSend = packetMgr.initNewNetMsg(winnerGamer, n, Lidgren.Network.NetDeliveryMethod.ReliableOrdered);
                messageToSend.Write((byte)NetMessageType.MISC);
                messageToSend.Write((byte)MISCUPDTYPE.W_PROG);
                messageToSend.Write(seed);
                messageToSend.Write(NetworkMgr.genLastSeed_Host);
                packetMgr.SendMessage(messageToSend);
            }
        }

        /// <summary>
        /// Sends the seed and every level-shape setting in a fixed order that the W_DOGEN reader
        /// mirrors. PresetLevelNo is read back with ReadSingle, so it must be written as a float.
        /// </summary>
        public static void winner_landscapeScreen_command_genLevel(String gamerTag, int seed)
        {
            LocalNetGamer winnerGamer = getLocalNetGamer(gamerTag);
            foreach (NetGamer n in NetMap.GetPrims(true))
            {
                NetOutgoingMessage messageToSend = packetMgr.initNewNetMsg(winnerGamer, n, Lidgren.Network.NetDeliveryMethod.ReliableOrdered);
                messageToSend.Write((byte)NetMessageType.MISC);
                messageToSend.Write((byte)MISCUPDTYPE.W_DOGEN);
                messageToSend.Write(seed);
                messageToSend.Write(Game1.theGame.numberOfRoundsPlayed);
                messageToSend.Write((int)GameVariables.typeOfLevel);
                messageToSend.Write((int)GameVariables.landscapeType);
                messageToSend.Write((int)GameVariables.plateudness);
                messageToSend.Write(GameVariables.PresetLevelNo);
                messageToSend.Write((int)GameVariables.hillyness);
                messageToSend.Write((int)GameVariables.featureAmount);
                messageToSend.Write((int)Game1.theGame.currentLevelType);
                packetMgr.SendMessage(messageToSend);
            }
            // Recorded only after sending, so W_PROG carries the seed of the most recent
            // generation request.
            NetworkMgr.genLastSeed_Host = seed;
        }

        public static void winner_landscapeScreen_command_startTimer()
        {
            // Uses this node's primary gamer as the sender, rather than a gamer looked up from the
            // winner tank.
            LocalNetGamer winnerGamer = getLocalNetGamer(NetMap.PrimaryClient.GamerName);
            foreach (NetGamer n in NetMap.GetPrims(true))
            {
                NetOutgoingMessage messageToSend = packetMgr.initNewNetMsg(winnerGamer, n, Lidgren.Network.NetDeliveryMethod.ReliableUnordered);
                messageToSend.Write((byte)NetMessageType.MISC);
                messageToSend.Write((byte)MISCUPDTYPE.W_TIM);
                packetMgr.SendMessage(messageToSend);
            }
        }

        public static void host_gameScreen_commenceCountdown()
        {
            LocalNetGamer hostGamer = getLocalNetGamer(networkingEnvMgr.Host.GamerName);
            // Finds the largest round-trip time among the primaries; starting at -1 means any
            // measured time replaces it.
            float lastPing = -1f;
            foreach (NetGamer n in NetMap.GetPrims(true))
            {
                if (n.RoundTripTime.TotalSeconds > lastPing)
                {
                    lastPing = (float)n.RoundTripTime.TotalSeconds;
                }
            }

            //Initialise music playing for clients, so they don't have any differences on playback timings..
            inGameMusicStr = Game1.theGame.getInGameMusicStr();

            foreach (NetGamer n in NetMap.GetPrims(true))
            {
                NetOutgoingMessage messageToSend = packetMgr.initNewNetMsg(hostGamer, n, Lidgren.Network.NetDeliveryMethod.ReliableUnordered);
                messageToSend.Write((byte)NetMessageType.GAME);
                messageToSend.Write((byte)GAMEUPDTYPE.HO_STRTCNTDOWN);
                // Each client waits the gap between the slowest round trip and its own, plus 0.9
                // s, so nearer clients wait longer. Round trips of 0.1 and 0.3 give waits of 1.1
                // and 0.9, and the host waits 0.3 + 1 = 1.3.
                float extraTime = lastPing - (float)n.RoundTripTime.TotalSeconds;
                messageToSend.Write(extraTime + 0.9f);//0.9 is obtained by just testing it -- any lower then some get there a little
                //bit too early
                messageToSend.Write(inGameMusicStr);
                packetMgr.SendMessage(messageToSend);
            }
            Game1.theGame.startGameSyncTimer = lastPing + 1f;
            Game1.theGame.roundBeginTimer.start();
        }

        public static void host_gameScreen_command_landscapeDeformation(ProjectileSprite proj, CraterSize size, Vector2 pos, int projId)
        {
            // A live projectile's id overrides the projId argument; otherwise the given id, or -1
            // for none, is sent.
            if (proj != null)
            {
                projId = proj.projNetID;
            }
            LocalNetGamer hostGamer = getLocalNetGamer(networkingEnvMgr.Host.GamerName);
            foreach (NetGamer n in NetMap.GetPrims(true))
            {
                NetOutgoingMessage messageToSend = packetMgr.initNewNetMsg(hostGamer, n, Lidgren.Network.NetDeliveryMethod.ReliableUnordered);
                messageToSend.Write((byte)NetMessageType.GAME);
                messageToSend.Write((byte)GAMEUPDTYPE.HO_DEFORM);
                messageToSend.Write(projId);
                messageToSend.Write((int)size);
                messageToSend.Write(pos);
                packetMgr.SendMessage(messageToSend);
            }
        }
        public static void host_send_gameScreen_command_tankDeath(TankSprite tank)
        {
            LocalNetGamer hostGamer = getLocalNetGamer(networkingEnvMgr.Host.GamerName);
            foreach (NetGamer n in NetMap.GetPrims(true))
            {
                NetOutgoingMessage messageToSend = packetMgr.initNewNetMsg(hostGamer, n, Lidgren.Network.NetDeliveryMethod.ReliableUnordered);
                messageToSend.Write((byte)NetMessageType.GAME);
                messageToSend.Write((byte)GAMEUPDTYPE.HO_TANKDIE);
                messageToSend.Write(tank.tankPos);
                // The position goes with the death, so clients place the crater where the host saw
                // the tank.
                messageToSend.Write(tank.position);
                packetMgr.SendMessage(messageToSend);
            }
        }

        public static void host_send_gameScreen_command_tankPush(TankSprite tank)
        {
            // Only the pushed tank's gamer is told; it reads the tank position and the new
            // velocity.
            LocalNetGamer hostGamer = getLocalNetGamer(networkingEnvMgr.Host.GamerName);
            //Send just to particular gamer
            NetOutgoingMessage messageToSend = packetMgr.initNewNetMsg(hostGamer, tank.netGamer, Lidgren.Network.NetDeliveryMethod.ReliableUnordered);
            messageToSend.Write((byte)NetMessageType.GAME);
            messageToSend.Write((byte)GAMEUPDTYPE.HO_TNKPUSH);
            messageToSend.Write(tank.tankPos);
            messageToSend.Write(tank.velocity);
            packetMgr.SendMessage(messageToSend);
        }

        public static void host_gameScreen_command_nextRound(GameTime gameTime, int seed)
        {
            LocalNetGamer hostGamer = getLocalNetGamer(networkingEnvMgr.Host.GamerName);
            // The host reseeds its own random generator with the round seed before sending it out.
            Game1.random = new Random(seed);//Set new rand gen
            foreach (NetGamer n in NetMap.GetPrims(true))
            {
                NetOutgoingMessage messageToSend = packetMgr.initNewNetMsg(hostGamer, n, Lidgren.Network.NetDeliveryMethod.ReliableUnordered);
                messageToSend.Write((byte)NetMessageType.GAME);
                messageToSend.Write((byte)GAMEUPDTYPE.HO_NEXTRND);
                //Send scores
                messageToSend.Write(Game1.tanks.Length);
                // Scores are keyed by gamer name, so receivers can match them even if their tank
                // order differs.
                for (int i = 0; i < Game1.tanks.Length; i++)
                {
                    messageToSend.Write(Game1.tanks[i].netGamer.GamerName);
                    messageToSend.Write(Game1.tanks[i].roundsWon);
                }
                messageToSend.Write(seed);
                messageToSend.Write(Game1.theGame.roundWinner);

                packetMgr.SendMessage(messageToSend);
            }

            // After announcing the round, the host removes projectiles without explosions, clears
            // the guards, and resets the loaded list and start flag for the next round.
            removeAllProjectiles();
            recentlyDeletedCrates.Clear();
            recentlyDeletedProjIds.Clear();
            NetworkMgr.recentlyKilledTanks.Clear();
            NetworkMgr.DeletedProjIdsArchive.Clear();
            NetworkMgr.DeletedCrateIdsArchive.Clear();

            //Ready to progress, so reset so can progress with no errors
            Game1.theGame.playerThatLeftNetworkGame = null;
            Game1.theGame.currentlySelectedOption = 0;
            remotePrimaryClientsThatAreLoaded = new List<NetGamer>();
            //Reset flag
            startCommandSent = false;
        }
        public static void host_gameScreen_command_floatingText(String text, Vector2 position, Color color)
        {
            LocalNetGamer hostGamer = getLocalNetGamer(networkingEnvMgr.Host.GamerName);
            foreach (NetGamer n in NetMap.GetPrims(true))
            {
                NetOutgoingMessage messageToSend = packetMgr.initNewNetMsg(hostGamer, n, Lidgren.Network.NetDeliveryMethod.ReliableUnordered);
                messageToSend.Write((byte)NetMessageType.GAME);
                messageToSend.Write((byte)GAMEUPDTYPE.HO_FLOATTEXT);
                messageToSend.Write(text);
                messageToSend.Write(position);
                // Colour is sent as a Vector3, so alpha is not transmitted, and the Color the
                // receiver builds from it is opaque.
                messageToSend.Write(color.ToVector3());
                packetMgr.SendMessage(messageToSend);
            }
        }

        public static void host_gameScreen_command_planeText()
        {
            LocalNetGamer hostGamer = getLocalNetGamer(networkingEnvMgr.Host.GamerName);
            foreach (NetGamer n in NetMap.GetPrims(true))
            {
                NetOutgoingMessage messageToSend = packetMgr.initNewNetMsg(hostGamer, n, Lidgren.Network.NetDeliveryMethod.ReliableUnordered);
                messageToSend.Write((byte)NetMessageType.GAME);
                messageToSend.Write((byte)GAMEUPDTYPE.HO_PLANETEXT);
                packetMgr.SendMessage(messageToSend);
            }
        }

        public static void host_gameScreen_command_planeActivate()
        {
            LocalNetGamer hostGamer = getLocalNetGamer(networkingEnvMgr.Host.GamerName);
            foreach (NetGamer n in NetMap.GetPrims(true))
            {
                NetOutgoingMessage messageToSend = packetMgr.initNewNetMsg(hostGamer, n, Lidgren.Network.NetDeliveryMethod.ReliableUnordered);
                messageToSend.Write((byte)NetMessageType.GAME);
                messageToSend.Write((byte)GAMEUPDTYPE.HO_PLANEACTIVE);
                // Clients read maxDistanceFromTop to stay aligned with the stream but apply only
                // the two positions.
                messageToSend.Write(Game1.plane.maxDistanceFromTop);
                messageToSend.Write(Game1.plane.position);
                messageToSend.Write(Game1.plane.originalPosition);
                packetMgr.SendMessage(messageToSend);
            }
        }

        public static void host_send_gameScreen_command_tankKnocked(TankSprite tank)
        {
            LocalNetGamer hostGamer = getLocalNetGamer(networkingEnvMgr.Host.GamerName);
            // Knocked, shot-down and splash messages go only to the affected tank's own gamer.
            NetOutgoingMessage messageToSend = packetMgr.initNewNetMsg(hostGamer, tank.netGamer, Lidgren.Network.NetDeliveryMethod.ReliableUnordered);
            messageToSend.Write((byte)NetMessageType.GAME);
            messageToSend.Write((byte)GAMEUPDTYPE.HO_TANKKNOCKED);
            messageToSend.Write(tank.tankPos);
            packetMgr.SendMessage(messageToSend);
        }

        public static void host_send_gameScreen_command_tankShotDown(TankSprite tank)
        {
            LocalNetGamer hostGamer = getLocalNetGamer(networkingEnvMgr.Host.GamerName);
            NetOutgoingMessage messageToSend = packetMgr.initNewNetMsg(hostGamer, tank.netGamer, Lidgren.Network.NetDeliveryMethod.ReliableUnordered);
            messageToSend.Write((byte)NetMessageType.GAME);
            messageToSend.Write((byte)GAMEUPDTYPE.HO_TANKSHOTDOWN);
            messageToSend.Write(tank.tankPos);
            packetMgr.SendMessage(messageToSend);
        }

        public static void host_send_gameScreen_command_tankKnockSplash(TankSprite tank, float damage)
        {
            LocalNetGamer hostGamer = getLocalNetGamer(networkingEnvMgr.Host.GamerName);
            NetOutgoingMessage messageToSend = packetMgr.initNewNetMsg(hostGamer, tank.netGamer, Lidgren.Network.NetDeliveryMethod.ReliableUnordered);
            messageToSend.Write((byte)NetMessageType.GAME);
            messageToSend.Write((byte)GAMEUPDTYPE.HO_KNOCKEDSPLASH);
            messageToSend.Write(tank.tankPos);
            messageToSend.Write(damage);
            packetMgr.SendMessage(messageToSend);
        }

        public static void host_send_gameScreen_command_crateDestroy(Crate crate, bool explode, bool crateChunks, Vector2 DebrisVel)
        {
            LocalNetGamer hostGamer = getLocalNetGamer(networkingEnvMgr.Host.GamerName);
            foreach (NetGamer n in NetMap.GetPrims(true))
            {
                NetOutgoingMessage messageToSend = packetMgr.initNewNetMsg(hostGamer, n, Lidgren.Network.NetDeliveryMethod.ReliableUnordered);
                messageToSend.Write((byte)NetMessageType.GAME);
                messageToSend.Write((byte)GAMEUPDTYPE.HO_CRATEDEST);

                messageToSend.Write(crate.crateNetID);
                messageToSend.Write(explode);
                messageToSend.Write(crateChunks);
                messageToSend.Write(DebrisVel);
                packetMgr.SendMessage(messageToSend);
            }
        }

        public static void host_send_gameScreen_command_crateBuff(TankSprite tank, CrateType buffType, int weap)
        {
            LocalNetGamer hostGamer = getLocalNetGamer(networkingEnvMgr.Host.GamerName);
            foreach (NetGamer n in NetMap.GetPrims(true))
            {
                NetOutgoingMessage messageToSend = packetMgr.initNewNetMsg(hostGamer, n, Lidgren.Network.NetDeliveryMethod.ReliableUnordered);
                messageToSend.Write((byte)NetMessageType.GAME);
                messageToSend.Write((byte)GAMEUPDTYPE.HO_CRATEBUFF);
                // Tank position, buff type and weapon are sent as bytes. The weapon byte is
                // present only for WEAPON buffs, matching the reader's branch.
                messageToSend.Write((byte)tank.tankPos);
                messageToSend.Write((byte)(int)buffType);
                if (buffType == CrateType.WEAPON)
                {
                    messageToSend.Write((byte)weap);
                }
                packetMgr.SendMessage(messageToSend);
            }
        }

        public static void host_send_gameScreen_command_vibration(TankSprite tank, float amount, float length, Vector2 eventPosition)
        {
            LocalNetGamer hostGamer = getLocalNetGamer(networkingEnvMgr.Host.GamerName);
            List<NetGamer> toSend = new List<NetGamer>();

            // With a tank, only that tank's gamer is told; null means every primary, with tank
            // byte 255 marking "all".
            if (tank != null)
            {
                toSend.Add(tank.netGamer);
            }
            else
            {
                foreach (NetGamer n in NetMap.GetPrims(true))
                {
                    toSend.Add(n);
                }
            }

            foreach (NetGamer n in toSend)
            {
                NetOutgoingMessage messageToSend = packetMgr.initNewNetMsg(hostGamer, n, Lidgren.Network.NetDeliveryMethod.ReliableUnordered);
                messageToSend.Write((byte)NetMessageType.GAME);
                messageToSend.Write((byte)GAMEUPDTYPE.HO_VIBRATION);
                if (tank != null)
                {
                    messageToSend.Write((byte)tank.tankPos);
                }
                else
                {
                    messageToSend.Write((byte)255);
                }
                messageToSend.Write(amount);
                messageToSend.Write(length);
                messageToSend.Write(eventPosition);
                packetMgr.SendMessage(messageToSend);
            }
        }

        public static void host_gameScreen_command_crowd(CrowdSound sound, CrowdEvent crEvent, TankSprite tank, bool forceInterupt)
        {
            LocalNetGamer hostGamer = getLocalNetGamer(networkingEnvMgr.Host.GamerName);
            foreach (NetGamer n in NetMap.GetPrims(true))
            {
                NetOutgoingMessage messageToSend = packetMgr.initNewNetMsg(hostGamer, n, Lidgren.Network.NetDeliveryMethod.ReliableUnordered);
                messageToSend.Write((byte)NetMessageType.GAME);
                messageToSend.Write((byte)GAMEUPDTYPE.HO_CROWD);
                messageToSend.Write((byte)(int)sound);
                messageToSend.Write((byte)(int)crEvent);
                if (tank != null)
                {
                    messageToSend.Write(tank.tankPos);
                }
                else
                {
                    // -1 marks a crowd event with no tank attached.
                    messageToSend.Write(-1);
                }
                messageToSend.Write(forceInterupt);
                packetMgr.SendMessage(messageToSend);
            }
        }
        #endregion

        //Host HOSTSCREEN RECEIPT STUFF

        #region host_gameScreen_command_***

        //Mervs can be modified by host only, so we update the proj then call this (copied from old PLAYER_CONTROL net command)
        //Packet formatting..
        //int     projId - proj just used to make mervs explode, this is important because command doesn't explode merv
        //Vector2 pos - position
        public static void host_recieve_gameScreen_command_mervDetonate(ref NetIncomingMessage packetReader)
        {
            // Reads the merv id and position, though the position is not used. The merv detonates
            // only if it still exists, is active and was not recently deleted, so repeated
            // requests are harmless.
            int projId = packetReader.ReadInt32();
            Vector2 pos = packetReader.ReadVector2();
            ProjectileSprite theMerv = ProjectileSprite.getProjByNetId(projId);
            if (!recentlyDeletedProjIds.Contains(projId) && theMerv != null && theMerv.active)
            {
                Game1.theGame.doMervDetonate(theMerv);
                theMerv.setInactive(false);
            }
        }

        public static void host_recieve_gameScreen_command_collision(ref NetIncomingMessage packetReader)
        {
            int instigatorProjId = packetReader.ReadInt32();
            int hitByProjId = packetReader.ReadInt32();

            ProjectileSprite instigator = ProjectileSprite.getProjByNetId(instigatorProjId);
            // Either id may be unknown on the host. Each projectile that does exist gets crater,
            // nuke, tank and mine handling and is then deactivated.
            ProjectileSprite hitBy = ProjectileSprite.getProjByNetId(hitByProjId);

            if (instigator != null)
            {
                //Basic elements
                CollisionChecker.craters.Add(new Crater(instigator, instigator.drawPosition, instigator.craterSize));

                //Class specific behaviour
                if (instigator.projectileType == ProjectileType.nuke)
                {
                    CollisionChecker.doNukeEffects(instigator.position);
                    CollisionChecker.checkForProjsWithinNukeRadius(instigator, Game1.tanks, Game1.theGame.mines);
                }
                // Tank damage is checked when the game is not networked, when the host-only flag
                // is off, or on the host. Since this method runs on the host, the test passes
                // here.
                if (!IsNetworkGame || !ONLY_CHECK_TANK_ON_EXPLOSION_HOST || NetMap.NodeType == NodeType.HOST)
                {
                    foreach (TankSprite tank in Game1.tanks)
                    {
                        tank.checkTankOnExpolosion(instigator, instigator.craterSize, false, instigator.playerPos);
                    }
                }

                //Do mine couple checks with instigator
                CollisionChecker.checkMinesOnExplosion(true, instigator, instigator.craterSize);
                instigator.setInactive(false);
            }
            if (hitBy != null)
            {
                //Basic elements
                CollisionChecker.craters.Add(new Crater(hitBy, hitBy.drawPosition, hitBy.craterSize));

                //Class specific behaviour
                if (hitBy.projectileType == ProjectileType.nuke)
                {
                    CollisionChecker.doNukeEffects(hitBy.position);
                    CollisionChecker.checkForProjsWithinNukeRadius(hitBy, Game1.tanks, Game1.theGame.mines);
                }
                if (!IsNetworkGame || !ONLY_CHECK_TANK_ON_EXPLOSION_HOST || NetMap.NodeType == NodeType.HOST)
                {
                    foreach (TankSprite tank in Game1.tanks)
                    {
                        tank.checkTankOnExpolosion(hitBy, hitBy.craterSize, false, hitBy.playerPos);
                    }
                }

                //Do mine couple checks with hitBy
                CollisionChecker.checkMinesOnExplosion(true, hitBy, hitBy.craterSize);
                hitBy.setInactive(false);
            }
        }

        public static void host_recieve_gameScreen_command_planefuck(ref NetIncomingMessage packetReader)
        {
            // Layout from client_gameScreen_command_planefuck: a tank byte, then that tank's
            // health; the health value is read but not used.
            int tankPos = packetReader.ReadByte();
            float preFuckHealth = packetReader.ReadSingle();

            // Acts only while the plane is active, so a second report after it has gone is
            // ignored. A byte index cannot be negative, so only the upper bound is checked.
            if (Game1.plane.isActive && tankPos < Game1.tanks.Length)
            {
                TankSprite fucked = Game1.tanks[tankPos];
                CollisionChecker.checkMinesOnExplosion(false, Game1.plane, CraterSize.medium);
                CollisionChecker.craters.Add(new Crater(null, Game1.plane.position, CraterSize.medium));

                SoundMgr.playCrowd(CrowdEvent.plane_fucked, 1.0f, fucked);
                Game1.addInterestingEventToReplay(0.65f);
                Game1.addInterestingEventToReplay(0.5f);//Repeated to add extra weight
                if (!IsNetworkGame || !ONLY_CHECK_TANK_ON_EXPLOSION_HOST || NetMap.NodeType == NodeType.HOST)
                {
                    foreach (TankSprite a in Game1.tanks)
                    {
                        if (a.tankPos != fucked.tankPos)
                        {
                            // The tank that hit the plane is left out of the explosion check but
                            // named as the cause.
                            a.checkTankOnExpolosion(Game1.plane, CraterSize.medium, false, fucked.tankPos);
                        }
                    }
                }
                Game1.theGame.planeDropsContentsOnExplosion(fucked.tankPos, null);
            }
        }

        //doesn't do screen shake - caller must do
        public static void host_recieve_gameScreen_command_suicide(ref NetIncomingMessage packetReader)
        {
            // Invalid positions are ignored; otherwise the host makes the crater, marks the tank
            // dead and tells every primary.
            int tankPos = packetReader.ReadInt32();
            if (tankPos < 0 || tankPos >= Game1.tanks.Length)
            {
                return;
            }
            Game1.theGame.makeCrater(CraterSize.medium, Game1.tanks[tankPos].position, true, null, false, true, -1);
            Game1.tanks[tankPos].Dead = true;
            host_send_gameScreen_command_tankDeath(Game1.tanks[tankPos]);
        }

        public static void host_recieve_gameScreen_crateDestroy(ref NetIncomingMessage packetReader)
        {
            // Field order mirrors client_gameScreen_command_crateDestroy: projectile id, crater
            // size, position, crate id, explode, chunks, debris velocity.
            int projNetId = packetReader.ReadInt32();
            CraterSize size = (CraterSize)packetReader.ReadInt32();
            Vector2 pos = packetReader.ReadVector2();
            int crateId = packetReader.ReadInt32();
            bool explode = packetReader.ReadBoolean();
            bool crateChunks = packetReader.ReadBoolean();
            Vector2 debrisVel = packetReader.ReadVector2();

            ProjectileSprite proj = ProjectileSprite.getProjByNetId(projNetId);
            Crate crate = getCrateById(crateId);

            //Host SEEMS to send a bunch of these in some cases, so have to guard against
            bool recentlyDeletedProj = recentlyDeletedProjIds.Contains(projNetId);
            // The projectile is deactivated even when its id was already handled.
            if (proj != null)
            {
                proj.setInactive(false);
            }
            // Explosion work happens once per projectile id. The id is queued as deleted before
            // the crater is made, so a second report skips this block.
            if (!recentlyDeletedProj)
            {
                //Make crater, explosion, etc
                if (!(recentlyDeletedProj || NetworkMgr.DeletedProjIdsArchive.Contains(projNetId)))
                {
                    // Nuke effects for large craters are also skipped when the id is already in
                    // the archive.
                    if (size == CraterSize.large)
                    {
                        CollisionChecker.doNukeEffects(pos);
                    }
                }
                recentlyDeletedProjIds.Enqueue(projNetId);
                Game1.theGame.makeCrater(size, pos, true, proj, true, true, projNetId);
                int shooter = -1;
                if (proj != null)
                {
                    shooter = proj.playerPos;
                }
                for (int t = 0; t < Game1.tanks.Length; t++)
                {
                    Game1.tanks[t].checkTankOnExpolosion(proj, pos, size, false, shooter, false);
                }
                CollisionChecker.checkMinesOnExplosion(true, proj, pos, size);
            }
            bool recentlyDeletedCrate = recentlyDeletedCrates.Contains(crateId);
            // Inside this branch the recent-queue test is already false, so only the archive can
            // switch off the explosion and chunks below.
            if (crate != null & !recentlyDeletedCrate)
            {
                //Update crate stuff.. buffs for player, explode crate, remove it
                {
                    bool crateAlreadyDeleted = recentlyDeletedCrates.Contains(crateId) || NetworkMgr.DeletedCrateIdsArchive.Contains(crateId);

                    if (crateAlreadyDeleted)
                    {
                        explode = false;
                        crateChunks = false;
                    }
                    Game1.theGame.crateDestroyEffect(crate, explode, crateChunks, debrisVel);
                    Game1.deleteList.Add(crate);
                    Game1.removeStuffOnDeleteListFLAG = true;
                    crate.setInactive();
                }
            }
        }

        #endregion

        #region Host and client Net events

        private static void session_Host_GamerJoined(object sender, EventArgs_GamerJoined e)
        {
            // Only remote gamers get a non-response timer, and only one per machine id even when
            // several gamers share a machine.
            if (!isLocalPlayer(e.Gamer.GamerName))//Not interested in local events, really..
            {
                if (!nonResponseKickTimers.ContainsKey(e.Gamer.NetEnvMachineId))
                {
                    nonResponseKickTimers.Add(e.Gamer.NetEnvMachineId, new Timer(NO_RESPONSE_TIME_TILL_KICK, true, null));
                }
            }

            // Any join unreadies every slot, so all players must confirm again with the new player
            // present.
            for (int s = 0; s < slots.Length; s++)
            {
                slots[s].ready = false;
            }
        }

        private static void session_Host_GamerLeft(object sender, EventArgs_GamerLeft e)
        {

            // Leaves on the start and lobby screens are ignored entirely, including timer and map
            // cleanup.
            if (Game1.gameState == GameState.startScreen || Game1.gameState == GameState.lobbyScreen)
            {
                return;
            }
            if (Game1.gameState != GameState.winnerScreen)
            {
                SoundMgr.slidingPlaySound(SoundEffectType.drop, 800);
            }
            //Remove listeners on timers
            lock (nonResponseKickTimers)
            {
                // Removes the machine's timer; other gamers on the same machine lose it too, since
                // they share the key.
                nonResponseKickTimers.Remove(e.Gamer.NetEnvMachineId);
            }
            // On the host screen the leaving gamer's slot is released. Elsewhere the gamer's tank
            // is handled and the gamer is removed from the NetMap.
            if (Game1.gameState == GameState.hostScreen)
            {
                lock (NetworkMgr.slots)
                {
                    int index = getSlotIndexFromGamertag(e.Gamer.GamerName);
                    if (index != -1)
                    {
                        slots[index].ready = false;
                        slots[index].releaseSlot();
                    }
                }
            }
            else
            {
                //Remove him from wherever he was..
                int index = getTankPosFromGamertag(e.Gamer.GamerName);
                // If the gamer has no tank, the handler returns before the NetMap removal below.
                if (index < 0 || index > Game1.tanks.Length - 1)
                {
                    return;
                }
                TankSprite remGamer = Game1.tanks[index];
                if (Game1.gameState != GameState.winnerScreen)//Can't display string on fadeaway winner screen
                {
                    // Not recorded on the winner screen, where no message can be shown.
                    droppedPlayers.Add(remGamer);
                }
                if (Game1.gameState == GameState.game)
                {
                    // In play, the leaver's tank blows up and a floating message names the leaver.
                    Game1.theGame.doSuicideBomb(index);
                    new FloatingText(remGamer.netGamer.GamerName.ToUpper() + " " + Translator.theTranslator.get(LangPhrase.NETWORK_HASLEFTGAME).ToUpper(), remGamer.drawPosition, remGamer.color);
                }
                else
                {
                    NetGamer primGamer = NetMap.getPrimaryGamer(e.Gamer);
                    if (primGamer != null)
                    {
                        string plural = "";
                        List<NetGamer> allGamers = NetMap.getPrimSubGamers(primGamer);
                        if (allGamers.Count > 1)
                        {
                            plural = "s";
                        }
                        // Builds text such as "Bob (2 gamers)" from the primary's name, the group
                        // size and the translated word, adding an s for more than one.
                        Game1.theGame.playerThatLeftNetworkGame = primGamer.GamerName + " (" + allGamers.Count + " " + Translator.theTranslator.get(LangPhrase.NETWORK_GAMER) + plural + ")";
                    }
                    // If the leaver had won the round, the host's tank takes over so a local
                    // machine can drive the level select screen.
                    if (Game1.tanks[Game1.theGame.roundWinner].netGamer == e.Gamer)
                    {
                        Game1.theGame.roundWinner = getTankPosFromGamertag(networkingEnvMgr.Host.GamerName);
                    }
                }
                if (NetMap != null)
                {
                    lock (NetMap)
                    {
                        NetMap.Remove(e.Gamer);
                    }
                }
            }
        }

        private static void session_Host_sessionEnded(object sender, EventArgs_SessionEnded e)
        {
            //GamerLeft event will handle closing..
            if (e.EndReason == NetworkSessionEndReason.Disconnected)
            {
                // Only a Disconnected ending shows the overlay and schedules teardown; other end
                // reasons just reset the slots.
                Game1.theGame.showOverlay(Translator.theTranslator.get(LangPhrase.OVERLAY_NETDISC_HEADER), Translator.theTranslator.get(LangPhrase.OVERLAY_NETDISC_TEXT));
                netSessionDisconect = true;
            }
            slots = new LobbyRoomSlot[MAX_NETWORK_PLAYERS];
            for (int s = 0; s < slots.Length; s++)
            {
                slots[s] = new LobbyRoomSlot();
            }
        }
        #endregion

        #region Client methods

        public static bool initClientOnBeginJoinLobby()
        {
            // Joining: resets smoothing, loading flags and the ready map, then closes the lobby
            // search thread and creates an empty CLIENT map before any handlers are attached.
            lagPosProcessor = new LagPosProcessor();
            Game1.theGame.LevGenLoadAlpha = 0f;
            Game1.theGame.clientGamestartCommandRecieved = false;
            Game1.theGame.clientGamestartCommandSeed = -1;
            loadingCompleteCommandSent = false;
            levelScreenReady = new Dictionary<NetGamer, bool>();

            Game1.forceLobbyThreadClose();
            NetMap = new NetworkMap(NodeType.CLIENT);

            // Previous handlers are removed first, so host handlers from an earlier session stop
            // firing.
            networkingEnvMgr.ResetEventHandlers();

            //Set event handlers for implementation-agnostic event handlers
            networkingEnvMgr.e_packetReceived += packetMgr.e_packetReceived;
            networkingEnvMgr.e_GamerJoined += session_Client_GamerJoined;
            networkingEnvMgr.e_gamerLeft += session_Client_GamerLeft;
            return true;
        }

        public static bool joinSessionFromLobbySelect(PlayerIndex joiningController, int index)
        {
            networkingEnvMgr.client_joinLobby(joiningController, availableGames[index].UniqueLobbyId);
            // Starts the join through the environment manager and then prepares client state;
            // index must be valid for availableGames.
            return initClientOnBeginJoinLobby();
        }

        //CLIENT HOSTSCREEN RELATED
        //Formatting spec for slots info:
        //byte                    numslots {
        //int[i]                          slot state
        //bool[i]                         ready
        //Color[i]                        tank color
        //string[i]                       gamertag
        //string[i]                       machineId
        //                           }
        private static void client_update_hostScreen(GameTime gameTime, TrafficType trafficType)
        {
            //WRITE OUT CLIENT DATA TO HOST
            if (trafficType == TrafficType.WRITE)
            {
                // Clients send lobby traffic only to the host.
                NetGamer hostGamer = networkingEnvMgr.Host;//Just communicate with host gamer
                NetOutgoingMessage messageToSend = packetMgr.initNewNetMsg(NetMap.PrimaryClient, hostGamer, Lidgren.Network.NetDeliveryMethod.ReliableUnordered);
                messageToSend.Write((byte)NetMessageType.LOBBYUDP);
                // The heartbeat carries no real data; its only effect on the host is restarting
                // this machine's kick timer.
                messageToSend.Write((byte)LOBBYUPDTYPE.CL_HEARTBEAT);
                messageToSend.Write(1);//Just to keep number of bytes consistent
                packetMgr.SendMessage(messageToSend);

                //P2P stuff
                p2p_hostScreen_broadcastWantedAim();
            }

            //LOBBY UPDATING COULD BE FROM MULTIPLE SOURCES IE HOST OR OTHER CLIENTS, SO RECEIPT IS LUMPED HERE
            //Update map of slots if possible
            if (trafficType == TrafficType.READ)
            {
                // Every local gamer's queue is drained, since host broadcasts may be addressed to
                // any of them.
                for (int i = 0; i < networkingEnvMgr.LocalGamers.Count; i++)
                {
                    LocalNetGamer localPlayerToCheck = networkingEnvMgr.LocalGamers[i];
                    NetMessageWrap newMessage = null;
                    while (localPlayerToCheck.tryGetNewPacket(out newMessage))
                    {
                        NetIncomingMessage rawmessage = newMessage.netIncomingMsg;
                        NetGamer remoteGamer = newMessage.sentFrom;

                        //Ignore packets sent from local gamers after host receives these packets
                        bool isLocal = NetworkMgr.isLocalPlayer(remoteGamer.GamerName);
                        if (!remoteGamer.IsLocal)
                        {
                            byte mtype = rawmessage.ReadByte();
                            if (mtype == (byte)NetMessageType.LOBBYUDP)
                            {
                                LOBBYUPDTYPE lobUpdtype = (LOBBYUPDTYPE)rawmessage.ReadByte();

                                switch (lobUpdtype)
                                {
                                    case LOBBYUPDTYPE.HO_UDP:
                                        //Had been using lock here, but it doesn't seem to work as it should, so replaced it with simpler process
                                        for (int s = 0; s < slots.Length; s++)
                                        {
                                            // Reads the slot records in the order
                                            // host_update_hostScreen writes them.
                                            LobbyRoomSlotState currentSlotState = (LobbyRoomSlotState)rawmessage.ReadInt32();
                                            // A slot that becomes occupied unreadies every local
                                            // slot, so local players must confirm again after
                                            // someone joins.
                                            if (slots[s].LobbyRoomSlotState != LobbyRoomSlotState.OCCUPIED && currentSlotState == LobbyRoomSlotState.OCCUPIED)
                                            {
                                                //New player to our view of things, need ready confirmation..
                                                foreach (LobbyRoomSlot slot in slots)
                                                {
                                                    if (slot.Gamer != null)
                                                    {
                                                        if (slot.Gamer.IsLocal)
                                                        {
                                                            slot.ready = false;
                                                        }
                                                    }
                                                }
                                            }
                                            slots[s].LobbyRoomSlotState = currentSlotState;
                                            bool currentSlotReady = rawmessage.ReadBoolean();
                                            // Ready-change sounds play only for remote slots and
                                            // use the old state: ready to unready plays the
                                            // not-allowed sound, otherwise the drop click.
                                            if (slots[s].Gamer != null && !slots[s].Gamer.IsLocal)
                                            {
                                                if (slots[s].ready != currentSlotReady)
                                                {
                                                    if (slots[s].ready)
                                                    {
                                                        SoundMgr.slidingPlaySound(SoundEffectType.noitif_notallowed3, 800);
                                                    }
                                                    else
                                                    {
                                                        SoundMgr.slidingPlaySound(SoundEffectType.click_drop1, 800);
                                                    }
                                                }
                                            }
                                            slots[s].ready = currentSlotReady;
                                            slots[s].TankColor = rawmessage.ReadColor();
                                            string currentSlotGamertag = rawmessage.ReadString();
                                            string currentSlotGamerMachineId = rawmessage.ReadString();

                                            //Check if we need to reassign the slot to a new netgamer
                                            if (slots[s].gamertag != currentSlotGamertag && currentSlotGamerMachineId != "NOGAMER")
                                            {
                                                // A slot is reassigned only when its name changed
                                                // and it is not empty. A known gamer is reused;
                                                // otherwise an additional gamer is registered under
                                                // the given machine id.
                                                NetGamer newGamer;
                                                int attempts = 0;
                                                do
                                                {
                                                    newGamer = getNetGamer(currentSlotGamertag);
                                                    if (newGamer == null)
                                                    {
                                                        //Non-primary clients, create a faux gamer and wait for them to add that client
                                                        PlayerIndex pIndex = (PlayerIndex)(-1);
                                                        // If the new additional gamer belongs to this
                                                        // machine and a controller is waiting, that
                                                        // controller is bound to it and then cleared.
                                                        if(networkingEnvMgr.LocalGamers[0].NetEnvMachineId == currentSlotGamerMachineId && pendingLocalPindex != null)
                                                        {
                                                            pIndex = (PlayerIndex)pendingLocalPindex;
                                                            pendingLocalPindex = null;
                                                        }
                                                        newGamer = networkingEnvMgr.registerAdditionalNetGamer(currentSlotGamerMachineId, currentSlotGamertag, pIndex);
                                                        SoundMgr.slidingPlaySound(SoundEffectType.noitif_message2, 800);
                                                    }
                                                    // From the eleventh attempt the loop sleeps 25 ms
                                                    // between tries, for up to 25 attempts. If no gamer
                                                    // appears, the method returns, leaving the rest of
                                                    // this packet and any later queued packets unread
                                                    // for this call.
                                                    if (attempts >= 10)
                                                    {
                                                        //Give the gamer a little time to appear
                                                        Thread.Sleep(25);
                                                    }
                                                    attempts++;
                                                } while (newGamer == null && attempts < 25);
                                                if (newGamer == null)
                                                {
                                                    return;
                                                }

                                                slots[s].assignPlayerToSlot(newGamer, false);
                                            }
                                        }

                                        //See if the colors or waiting stuff has changed
                                        string serData = rawmessage.ReadString();
                                        // The options string follows the slot records and replaces
                                        // the local options menu state.
                                        Game1.theGame.gameOptionMenuNetwork.setSerialised(serData);

                                        break;

                                    case LOBBYUPDTYPE.P2P_WANTEDAIM:
                                        // The sender's slot index, read only to move past it.
                                        int indexToIgnore = rawmessage.ReadInt32();
                                        p2p_hostScreen_receiveWantedAim(ref rawmessage, remoteGamer);
                                        break;
                                    case LOBBYUPDTYPE.P2P_EMOTE:
                                        int indexToIgnore1 = rawmessage.ReadInt32();
                                        p2p_hostScreen_receiveLobbyEmote(ref rawmessage, remoteGamer);
                                        break;

                                    //Handles requests from host to calculate local primary gamers, and respond to host.
                                    case LOBBYUPDTYPE.HO_PRIMGAMER_REQ:
                                        // The host's request carries this machine's projectile id
                                        // range start, which resetProjAutoIndex and
                                        // ProjCreatedLocally use.
                                        projectileStartIndex = rawmessage.ReadInt32();
                                        NetOutgoingMessage response = packetMgr.initNewNetMsg(localPlayerToCheck, networkingEnvMgr.Host, Lidgren.Network.NetDeliveryMethod.ReliableUnordered);
                                        response.Write((byte)NetMessageType.LOBBYUDP);
                                        response.Write((byte)LOBBYUPDTYPE.CL_PRIMGAMER_RESP);
                                        response.Write(1);//Just to keep number of bytes consistent

                                        response.Write(NetMap.PrimaryClient.GamerName);//Identify primary gamer
                                        // Lists every local gamer, primary included, separated by
                                        // commas with the trailing comma trimmed, e.g. Bob,Bob_1.
                                        string localGamers = "";
                                        foreach (LocalNetGamer lnG in networkingEnvMgr.LocalGamers)
                                        {
                                            localGamers += lnG.GamerName + ",";
                                        }
                                        localGamers = localGamers.TrimEnd(",".ToCharArray());
                                        response.Write(localGamers);//Tell host about any non-primary gamers

                                        Game1.Logger.Info("Responding to host primary gamer request '" + NetMap.PrimaryClient.GamerName + "': (" + localGamers + ")");
                                        packetMgr.SendMessage(response);
                                        break;

                                    case LOBBYUPDTYPE.HO_NETMAP:
                                        string serialisedMap = rawmessage.ReadString();
                                        // Only the first map received is applied; later copies are
                                        // still confirmed.
                                        if (!NetMap.MapIsSetup())
                                        {
                                            NetMap.SetFromEncodedStr(serialisedMap);
                                        }
                                        //Else ignore because updates may be out of sequence, but all updates should be the same in essence
                                        //because network UDP would have to stop for map to update and not be updated..

                                        Game1.Logger.Info("Received final NetMap from host. Responding with confirmation msg..");

                                        //Respond to host to keep alive, and confirm we got the message
                                        NetOutgoingMessage confirmation = packetMgr.initNewNetMsg(localPlayerToCheck, networkingEnvMgr.Host, Lidgren.Network.NetDeliveryMethod.ReliableUnordered);
                                        confirmation.Write((byte)NetMessageType.LOBBYUDP);
                                        confirmation.Write((byte)LOBBYUPDTYPE.CL_RECEIVED_PRIMS);
                                        confirmation.Write(1);//Just to keep number of bytes consistent
                                        packetMgr.SendMessage(confirmation);
                                        break;

                                    case LOBBYUPDTYPE.HO_BEGIN_GAME:
                                        // Clears the deletion guards, then records the seed and
                                        // the start flag for the game to act on, with no
                                        // loading-complete message sent yet for this game.
                                        recentlyDeletedProjIds.Clear();
                                        recentlyDeletedCrates.Clear();

                                        int seed = rawmessage.ReadInt32();
                                        Game1.Logger.Info("Received 'progress to game' msg. Seed: " + seed);
                                        Game1.theGame.clientGamestartCommandRecieved = true;
                                        Game1.theGame.clientGamestartCommandSeed = seed;
                                        loadingCompleteCommandSent = false;
                                        droppedPlayers = new List<TankSprite>();
                                        break;
                                    case LOBBYUPDTYPE.HO_KICK:
                                        // Shows the kick overlay, schedules teardown and stops
                                        // reading packets immediately.
                                        displayClientKickMessage(KickReason.HOST_KICKED);
                                        netSessionDisconect = true;
                                        return;
                                }
                            }
                        }
                    }
                }
            }
        }
        private static void nonwinner_update_levelSelectScreen(GameTime gameTime, TrafficType trafficType)
        {
            // Non-winners can never select a level option.
            Game1.theGame.currentlySelectedOption = -1;
            //Any network logic only for local gamers..
            if (trafficType == TrafficType.WRITE)
            {
                List<NetGamer> toComm = networkingEnvMgr.GetNetGamers(NetGamerType.REMOTE);
                foreach (NetGamer remoteGamer in toComm)
                {
                    // Readiness goes from this machine's primary to every remote gamer, not only
                    // to the winner.
                    NetOutgoingMessage messageToSend = packetMgr.initNewNetMsg(NetMap.PrimaryClient, remoteGamer, Lidgren.Network.NetDeliveryMethod.Unreliable);
                    messageToSend.Write((byte)NetMessageType.MISC);
                    messageToSend.Write((byte)MISCUPDTYPE.HO_LVLSCRNREADY);

                    packetMgr.SendMessage(messageToSend);
                }
            }

            //Receive level select data from the winner..
            if (trafficType == TrafficType.READ)
            {
                foreach (LocalNetGamer localGamer in networkingEnvMgr.LocalGamers)
                {
                    NetMessageWrap newMessage = null;
                    while (localGamer.tryGetNewPacket(out newMessage))
                    {
                        NetIncomingMessage rawmessage = newMessage.netIncomingMsg;
                        NetGamer remoteGamer = newMessage.sentFrom;
                        bool isLocal = NetworkMgr.isLocalPlayer(remoteGamer.GamerName);
                        if (!remoteGamer.IsLocal)
                        {
                            // On a host that did not win, incoming packets still count as a sign
                            // of life.
                            if (NetMap.NodeType == NodeType.HOST)
                            {
                                resetAutokick(remoteGamer);
                            }
                            byte mtype = rawmessage.ReadByte();
                            if (mtype == (byte)NetMessageType.MISC)
                            {
                                MISCUPDTYPE miscUpdtype = (MISCUPDTYPE)rawmessage.ReadByte();
                                switch (miscUpdtype)
                                {
                                    case MISCUPDTYPE.HO_LVLSCRNREADY:
                                        recPlyrOnLevelScr(remoteGamer);
                                        break;
                                    case MISCUPDTYPE.W_PROG:
                                        // Order matches
                                        // winner_landscapeScreen_command_progressToGame: the given
                                        // seed, then the last generation seed; after that a
                                        // loading timer starts.
                                        finalreceivedInitHostSeed = rawmessage.ReadInt32();
                                        finalreceivedHostGenSeed = rawmessage.ReadInt32();

                                        Game1.theGame.levScrnNonWinLoadTimer.start();
                                        break;
                                    case MISCUPDTYPE.W_DOGEN:
                                        // Reads the level settings in the order
                                        // winner_landscapeScreen_command_genLevel writes them, and
                                        // takes over the winner's round count so UDP round tags
                                        // match. It then converts the settings and queues a
                                        // generation request with the received seed.
                                        int newSeed = rawmessage.ReadInt32();
                                        Game1.theGame.numberOfRoundsPlayed = rawmessage.ReadInt32();
                                        GameVariables.typeOfLevel = (TypeOfLevel)rawmessage.ReadInt32();
                                        GameVariables.landscapeType = (LandscapeType)rawmessage.ReadInt32();
                                        GameVariables.plateudness = (PlateudnessType)rawmessage.ReadInt32();
                                        GameVariables.PresetLevelNo = rawmessage.ReadSingle();
                                        GameVariables.hillyness = (HillynessType)rawmessage.ReadInt32();
                                        GameVariables.featureAmount = (AmountOfFeatures)rawmessage.ReadInt32();
                                        Game1.theGame.currentLevelType = (LevelType)rawmessage.ReadInt32();
                                        Game1.theGame.convertLscapeSetupVars();
                                        LevelGenRequest lvlReq = new LevelGenRequest(newSeed, GameVariables.typeOfLevel,
                                        GameVariables.PresetLevelNo, GameVariables.plateudness, GameVariables.hillyness, GameVariables.featureAmount, GameVariables.landscapeType);
                                        Game1.theGame.levelGenRequests.Enqueue(lvlReq);
                                        Game1.Logger.Info("Received level generate request: (" + NetMap.NodeType + "):" + newSeed);
                                        break;
                                    case MISCUPDTYPE.W_TIM:
                                        // Restarts the setup-screen timer on receipt, so every
                                        // machine counts from the same message.
                                        Game1.theGame.networkSetupScreensTmr.reset();
                                        Game1.theGame.networkSetupScreensTmr.start();//Start the timer when that message received..
                                        break;
                                }
                            }
                        }
                    }
                }
            }
        }

        private static void client_update_gameScreen(GameTime gameTime, TrafficType trafficType)
        {
            //EVERYTHING IN THIS SECTION ONLY DEALS WITH PACKETS NOT CONCERNNED WITH USER DECISIONS

            #region ClientWrite UDP
            if (trafficType == TrafficType.WRITE)
            {
                // Clients send three streams: projectiles to the host, and their own tanks and
                // missiles to every other primary.
                NetGamer hostGamer = networkingEnvMgr.Host;//Just communicate with host gamer

                //Send packets to host only
                NetOutgoingMessage countMessage = packetMgr.initNewNetMsg(NetMap.PrimaryClient, hostGamer, Lidgren.Network.NetDeliveryMethod.ReliableUnordered);
                // Unlike the host's snapshot, this packet is ReliableUnordered and holds only
                // round, index, time and non-missile projectiles, which is exactly what the host's
                // UDP case reads.
                countMessage.Write((byte)NetMessageType.GAME);
                countMessage.Write((byte)GAMEUPDTYPE.UDP);

                countMessage.Write((byte)Game1.theGame.numberOfRoundsPlayed);
                countMessage.Write(UDP_INDEX);
                countMessage.Write((float)Game1.gameTime.TotalGameTime.TotalSeconds);

                List<int> toIgnore = new List<int>() { (int)ProjectileType.missile };
                List<Sprite> allActiveProjs = ProjectileSprite.getAllProjectiles(true, false, toIgnore, false);
                countMessage.Write(allActiveProjs.Count);
                foreach (ProjectileSprite proj in allActiveProjs)
                {
                    writeProjectileData(proj, ref countMessage);
                }

                packetMgr.SendMessage(countMessage);

                //P2P tank update
                foreach (NetGamer p in NetMap.GetPrims(true))
                {
                    // Every other primary, the host included, receives this machine's tank records
                    // directly.
                    if (p.GamerName != NetMap.PrimaryClient.GamerName)
                    {
                        countMessage = packetMgr.initNewNetMsg(NetMap.PrimaryClient, p, Lidgren.Network.NetDeliveryMethod.Unreliable);
                        countMessage.Write((byte)NetMessageType.GAME);
                        countMessage.Write((byte)GAMEUPDTYPE.UDP_P2P_TANK);

                        countMessage.Write((byte)Game1.theGame.numberOfRoundsPlayed);
                        countMessage.Write(UDP_INDEX);
                        countMessage.Write((float)Game1.gameTime.TotalGameTime.TotalSeconds);

                        countMessage.Write(networkingEnvMgr.LocalGamers.Count);
                        foreach (LocalNetGamer l in networkingEnvMgr.LocalGamers)
                        {
                            writeTankData(Game1.tanks[getTankPosFromGamertag(l.GamerName)], ref countMessage);
                        }

                        //Serialise various attributes and append to packet
                        packetMgr.SendMessage(countMessage);
                    }
                }
                //P2P missile update
                foreach (NetGamer p in NetMap.GetPrims(true))
                {
                    if (p.GamerName != NetMap.PrimaryClient.GamerName)
                    {
                        countMessage = packetMgr.initNewNetMsg(NetMap.PrimaryClient, p, Lidgren.Network.NetDeliveryMethod.Unreliable);
                        countMessage.Write((byte)NetMessageType.GAME);
                        countMessage.Write((byte)GAMEUPDTYPE.UDP_P2P_MISSILE);

                        countMessage.Write((byte)Game1.theGame.numberOfRoundsPlayed);
                        countMessage.Write(UDP_INDEX);
                        countMessage.Write((float)Game1.gameTime.TotalGameTime.TotalSeconds);

                        toIgnore = new List<int>() { 0, 1, 2, 4, 5, 6, 7 };
                        allActiveProjs = ProjectileSprite.getAllProjectiles(false, true, toIgnore, false);
                        countMessage.Write(allActiveProjs.Count);
                        foreach (ProjectileSprite proj in allActiveProjs)
                        {
                            writeProjectileData(proj, ref countMessage);
                        }

                        packetMgr.SendMessage(countMessage);
                    }
                }
            }

            #endregion

            #region ClientRead UDP

            //READ AVAILABLE CLIENT DATA
            if (trafficType == TrafficType.READ)
            {
                for (int i = 0; i < networkingEnvMgr.LocalGamers.Count; i++)
                {
                    LocalNetGamer localPlayerToCheck = networkingEnvMgr.LocalGamers[i];
                    NetMessageWrap newMessage = null;
                    while (localPlayerToCheck.tryGetNewPacket(out newMessage))
                    {
                        NetIncomingMessage rawmessage = newMessage.netIncomingMsg;
                        NetGamer remoteGamer = newMessage.sentFrom;
                        bool isLocal = NetworkMgr.isLocalPlayer(remoteGamer.GamerName);
                        if (!remoteGamer.IsLocal)
                        {
                            byte mtype = rawmessage.ReadByte();
                            if (mtype == (byte)NetMessageType.GAME)
                            {
                                GAMEUPDTYPE update_gameup_game_type = (GAMEUPDTYPE)rawmessage.ReadByte();
                                switch (update_gameup_game_type)
                                {
                                    // No payload follows this type, so nothing more is read.
                                    case GAMEUPDTYPE.HO_PLNCREATE:
                                        break;
                                    
                                    #region UDP ** playing game **
                                    case GAMEUPDTYPE.UDP:
                                        int readRoundNum = rawmessage.ReadByte();
                                        if (Game1.theGame.numberOfRoundsPlayed == readRoundNum)
                                        {
                                            int packIndx = rawmessage.ReadInt32();
                                            // The client also accepts an equal index, whereas the
                                            // host and both P2P streams require a strictly greater
                                            // one.
                                            if (packIndx >= lastRec_UDPindx[remoteGamer][GAMEUPDTYPE.UDP])
                                            {
                                                lastRec_UDPindx[remoteGamer][GAMEUPDTYPE.UDP] = packIndx;
                                                float gameTimeRemote = rawmessage.ReadSingle();
                                                lagPosProcessor.updateRemoteGametime(remoteGamer, gameTimeRemote);
                                                // Reads in snapshot order: clouds, plane, crates,
                                                // then projectiles.
                                                readCloudData(ref rawmessage);
                                                readPlaneData(ref rawmessage);
                                                List<int> allCrateIdsOnClient = readCrateData(ref rawmessage);

                                                #region 2 ** PROJECTILE READING **
                                                //FORMATTING COPIED FROM HOST. COUPLED <<<<<<<<<<<
                                                //** 2 ** PROJECTILE READING****
                                                int numprojs = rawmessage.ReadInt32();

                                                List<int> idIgnoreRemoverProjs = new List<int>();
                                                List<ProjectileSprite> newProjectiles = new List<ProjectileSprite>();

                                                for (int u = 0; u < numprojs; u++)
                                                {
                                                    int projId = -1;
                                                    // projId is reported even for records that created
                                                    // nothing, so it can be collected here.
                                                    ProjectileSprite newProj = readProjectileData(remoteGamer, ref rawmessage, out projId);
                                                    if (projId != -1)
                                                    {
                                                        idIgnoreRemoverProjs.Add(projId);
                                                    }
                                                    if (newProj != null)
                                                    {
                                                        newProjectiles.Add(newProj);
                                                    }
                                                }

                                                addNewProjectiles(remoteGamer, newProjectiles);

                                                //Active state updating of stuff that wasn't created..
                                                List<int> toIgnore = new List<int>();
                                                toIgnore.Add((int)ProjectileType.missile);
                                                // Crates the host no longer lists are removed, with
                                                // an explosion if they are on screen.
                                                removeInactiveCrates(allCrateIdsOnClient, true);//Let clients clean up crates, with explosion

                                                //** 3 ** TANK READING **
                                                int numTanks = rawmessage.ReadByte();
                                                // Status records map to tank indexes by their
                                                // position in the packet.
                                                for (int u = 0; u < numTanks; u++)
                                                {
                                                    readTankStatusData(ref rawmessage, u);
                                                }
                                                #endregion
                                            }
                                        }
                                        break;
                                    #endregion

                                    #region UDP_P2P ** playing game **
                                    case GAMEUPDTYPE.UDP_P2P_TANK:
                                        int readRoundNum2 = rawmessage.ReadByte();
                                        if (Game1.theGame.numberOfRoundsPlayed == readRoundNum2)
                                        {
                                            int packIndx = rawmessage.ReadInt32();
                                            if (packIndx > lastRec_UDPindx[remoteGamer][GAMEUPDTYPE.UDP_P2P_TANK])
                                            {
                                                lastRec_UDPindx[remoteGamer][GAMEUPDTYPE.UDP_P2P_TANK] = packIndx;
                                                float gameTimeRemote = rawmessage.ReadSingle();
                                                lagPosProcessor.updateRemoteGametime(remoteGamer, gameTimeRemote);

                                                //P2P tank update stuff..
                                                int numTanks = rawmessage.ReadInt32();
                                                for (int u = 0; u < numTanks; u++)
                                                {
                                                    readTankData(ref rawmessage);
                                                }
                                            }
                                        }
                                        break;
                                    #endregion

                                    #region UDP_P2P ** playing game **
                                    case GAMEUPDTYPE.UDP_P2P_MISSILE:
                                        int readRoundNum3 = rawmessage.ReadByte();
                                        if (Game1.theGame.numberOfRoundsPlayed == readRoundNum3)
                                        {
                                            int packIndx = rawmessage.ReadInt32();
                                            if (packIndx > lastRec_UDPindx[remoteGamer][GAMEUPDTYPE.UDP_P2P_MISSILE])
                                            {
                                                lastRec_UDPindx[remoteGamer][GAMEUPDTYPE.UDP_P2P_MISSILE] = packIndx;
                                                float gameTimeRemote = rawmessage.ReadSingle();
                                                lagPosProcessor.updateRemoteGametime(remoteGamer, gameTimeRemote);

                                                int numprojs = rawmessage.ReadInt32();

                                                List<int> idIgnoreRemoverProjs = new List<int>();
                                                List<ProjectileSprite> newProjectiles = new List<ProjectileSprite>();
                                                for (int u = 0; u < numprojs; u++)
                                                {
                                                    int projId = -1;
                                                    ProjectileSprite newProj = readProjectileData(remoteGamer, ref rawmessage, out projId);
                                                    if (projId != -1)
                                                    {
                                                        idIgnoreRemoverProjs.Add(projId);
                                                    }
                                                    if (newProj != null)
                                                    {
                                                        newProjectiles.Add(newProj);
                                                    }
                                                }

                                                addNewProjectiles(remoteGamer, newProjectiles);
                                            }
                                        }
                                        else
                                        {
                                            Game1.Logger.Info("Ignoring missile data tagged with round num '" + readRoundNum3 + "'. Current client round num is '" + Game1.theGame.numberOfRoundsPlayed + "'");
                                        }
                                        break;
                                    #endregion

                                    #region ** playing game **
                                    case GAMEUPDTYPE.HO_DEFORM:
                                        client_recieve_gameScreen_deform(ref rawmessage);
                                        break;

                                    case GAMEUPDTYPE.HO_TANKDIE:
                                        client_recieve_gameScreen_death(ref rawmessage);
                                        break;

                                    case GAMEUPDTYPE.HO_NEXTRND:
                                        client_recieve_gameScreen_nextRound(ref rawmessage, gameTime);
                                        break;

                                    case GAMEUPDTYPE.HO_TNKPUSH:
                                        client_recieve_gameScreen_tankPush(ref rawmessage);
                                        break;

                                    case GAMEUPDTYPE.HO_STRTCNTDOWN:
                                        // Countdown delay the host computed for this client,
                                        // followed by the music string so playback starts
                                        // together.
                                        Game1.theGame.startGameSyncTimer = rawmessage.ReadSingle();

                                        //Initialise music playing for clients, so they don't have any differences on playback timings..
                                        inGameMusicStr = rawmessage.ReadString();
                                        Game1.theGame.roundBeginTimer.start();
                                        break;

                                    //Host players
                                    case GAMEUPDTYPE.HO_FLOATTEXT:
                                        client_recieve_gameScreen_floatingText(ref rawmessage);
                                        break;

                                    case GAMEUPDTYPE.HO_TANKKNOCKED:
                                        client_recieve_gameScreen_tankKnocked(ref rawmessage);
                                        break;

                                    case GAMEUPDTYPE.HO_TANKSHOTDOWN:
                                        client_recieve_gameScreen_tankShotDown(ref rawmessage);
                                        break;

                                    case GAMEUPDTYPE.HO_KNOCKEDSPLASH:
                                        client_recieve_gameScreen_tankKnockedSplash(ref rawmessage);
                                        break;

                                    case GAMEUPDTYPE.HO_PLANETEXT:
                                        client_recieve_gameScreen_planeText(ref rawmessage);
                                        break;

                                    case GAMEUPDTYPE.HO_PLANEACTIVE:
                                        client_recieve_gameScreen_planeActivate(ref rawmessage);
                                        break;

                                    case GAMEUPDTYPE.HO_CRATEDEST:
                                        client_recieve_gameScreen_crateDestroy(ref rawmessage);
                                        break;

                                    case GAMEUPDTYPE.HO_CRATEBUFF:
                                        client_recieve_gameScreen_crateBuff(ref rawmessage);
                                        break;

                                    case GAMEUPDTYPE.HO_VIBRATION:
                                        client_recieve_gameScreen_vibration(ref rawmessage);
                                        break;
                                    case GAMEUPDTYPE.HO_CROWD:
                                        client_recieve_gameScreen_crowd(ref rawmessage);
                                        break;
                                    #endregion
                                    case GAMEUPDTYPE.P2P_TAUNT:
                                        p2p_recieve_gameScreen_command_tank_taunt(ref rawmessage);
                                        break;
                                    case GAMEUPDTYPE.P2P_EMP:
                                        p2p_recieve_gameScreen_command_EMP(ref rawmessage);
                                        break;
                                    case GAMEUPDTYPE.P2P_WAVE:
                                        p2p_recieve_gameScreen_command_shockwave(ref rawmessage);
                                        break;
                                    case GAMEUPDTYPE.P2P_CH_WEAP:
                                        p2p_recieve_gameScreen_command_tank_qChangeWeap(ref rawmessage);
                                        break;
                                    case GAMEUPDTYPE.P2P_JUMPEFF:
                                        p2p_recieve_gameScreen_command_doHopEffects(ref rawmessage);
                                        break;
                                    case GAMEUPDTYPE.P2P_MISSDISC:
                                        p2p_recieve_gameScreen_command_missileDisconnect(ref rawmessage);
                                        break;
                                    case GAMEUPDTYPE.P2P_DIRECTHIT:
                                        p2p_recieve_gameScreen_command_direct_hit(ref rawmessage, remoteGamer);
                                        break;
                                    case GAMEUPDTYPE.P2P_DEFORM:
                                        p2p_recieve_gameScreen_command_deform(ref rawmessage, remoteGamer);
                                        break;
                                    default:
                                        // An unknown type throws, ending this read pass.
                                        throw new Exception("Error: Unknown action code - (" + update_gameup_game_type + ")");
                                }
                            }
                        }
                    }
                }
            }
            #endregion
        }

        private static void client_update_shopScreen(GameTime gameTime, TrafficType trafficType)
        {
            //WRITE OUT CLIENT DATA TO HOST
            if (trafficType == TrafficType.WRITE)
            {
                // Clients report only their local tanks' shop state, sent to the host with
                // Unreliable delivery on every write call.
                NetGamer hostGamer = networkingEnvMgr.Host;//Just communicate with host gamer
                NetOutgoingMessage messageToSend = packetMgr.initNewNetMsg(NetMap.PrimaryClient, hostGamer, Lidgren.Network.NetDeliveryMethod.Unreliable);
                messageToSend.Write((byte)NetMessageType.SHOP);
                messageToSend.Write((byte)SHOP_UPD_TYPE.CLIENT);

                int numLocalGamers = networkingEnvMgr.LocalGamers.Count;
                messageToSend.Write(numLocalGamers);
                for (int i = 0; i < networkingEnvMgr.LocalGamers.Count; i++)
                {
                    // Each record starts with the tank position so the host knows which tank it
                    // describes.
                    int tankPos = getTankPosFromGamertag(networkingEnvMgr.LocalGamers[i].GamerName);
                    messageToSend.Write(tankPos);
                    messageToSend.Write(Game1.tanks[tankPos].shopScreenCurrentChoice);
                    messageToSend.Write(Game1.tanks[tankPos].finishedAtShopScreen);
                    messageToSend.Write(Game1.tanks[tankPos].money);
                    for (int h = 0; h < Game1.tanks[tankPos].weaponsInStock.Length; h++)
                    {
                        messageToSend.Write(Game1.tanks[tankPos].weaponsInStock[h]);
                    }
                }
                packetMgr.SendMessage(messageToSend);
            }

            //Update shop state of remote tanks if possible
            if (trafficType == TrafficType.READ)
            {

                foreach (LocalNetGamer localgamer in networkingEnvMgr.LocalGamers)
                {
                    NetMessageWrap newMessage = null;
                    while (localgamer.tryGetNewPacket(out newMessage))
                    {
                        NetIncomingMessage rawmessage = newMessage.netIncomingMsg;
                        NetGamer remoteGamer = newMessage.sentFrom;
                        bool isLocal = NetworkMgr.isLocalPlayer(remoteGamer.GamerName);
                        if (!remoteGamer.IsLocal)
                        {
                            byte mtype = rawmessage.ReadByte();
                            if (mtype == (byte)NetMessageType.SHOP)
                            {
                                byte updtype = rawmessage.ReadByte();
                                switch (updtype)
                                {
                                    case (byte)SHOP_UPD_TYPE.MONSTER:
                                        // Each record is read in full before any check, so the
                                        // stream stays aligned even when a record is skipped.
                                        int numTanks = rawmessage.ReadByte();
                                        for (int t = 0; t < numTanks; t++)
                                        {
                                            // The first int is the tank's current shop choice
                                            // despite the variable name, and records are applied
                                            // to tanks by their order in the packet.
                                            int tankNum = rawmessage.ReadInt32();
                                            bool confirmed = rawmessage.ReadBoolean();
                                            int cash = rawmessage.ReadInt32();
                                            int[] weapons = new int[GameConstants.MaxAllowedWeapons.Length];
                                            for (int h = 0; h < weapons.Length; h++)
                                            {
                                                weapons[h] = rawmessage.ReadInt32();
                                            }
                                            if (t < Game1.tanks.Length)
                                            {
                                                // Local tanks are never overwritten with the host's
                                                // view.
                                                if (!isLocalPlayer(Game1.tanks[t].netGamer.GamerName))
                                                {
                                                    Game1.tanks[t].shopScreenCurrentChoice = tankNum;
                                                    Game1.tanks[t].finishedAtShopScreen = confirmed;
                                                    Game1.tanks[t].money = cash;
                                                    // Replaces the stock array reference with the
                                                    // freshly read array.
                                                    Game1.tanks[t].weaponsInStock = weapons;
                                                }
                                            }
                                        }
                                        break;
                                    case (byte)SHOP_UPD_TYPE.SHOPWEAP:
                                        int weapType = rawmessage.ReadInt32();
                                        Game1.playWeaponLoadNoise(weapType, true);
                                        break;

                                }
                            }
                        }
                    }
                }
            }
        }

        //Run some checks to see if command is valid..
        //Packet formatting spec:
        //int primarySlot  - slot of primary gamer

        /// <summary>
        /// This command is sent by sending a packet with the slot of the primary gamer
        /// </summary>
        /// <param name="primarySlot"></param>
        public static void client_send_hostScreen_command_addLocal(int primarySlot)
        {
            // Any failure, such as an empty slot's null Gamer, is logged as a warning instead of
            // propagating.
            try
            {
                LocalNetGamer primaryNetGamer = getLocalNetGamer(slots[primarySlot].Gamer.GamerName);
                NetOutgoingMessage message = packetMgr.initNewNetMsg(primaryNetGamer, networkingEnvMgr.Host, Lidgren.Network.NetDeliveryMethod.ReliableUnordered);
                message.Write((byte)NetMessageType.LOBBYUDP);
                message.Write((byte)LOBBYUPDTYPE.CL_ADD_GAMER);
                message.Write(primarySlot);//Slot of primary gamer

                packetMgr.SendMessage(message);
            }
            catch (Exception e)
            {
                Game1.Logger.Warn("Problem when sending command to host: " + e.Message);
            }
        }

        public static void client_send_hostScreen_command_toggleReady(int slot, bool? isReady)
        {
            try
            {
                // -1 means no slot, and nothing is sent.
                if (slot != -1)
                {
                    // A null isReady requests a toggle; the second bool is then false and the host
                    // ignores it.
                    bool toggle = !isReady.HasValue;//Toggle if we don't say otherwise..

                    LocalNetGamer primaryNetGamer = getLocalNetGamer(slots[slot].Gamer.GamerName);
                    NetOutgoingMessage message = packetMgr.initNewNetMsg(primaryNetGamer, networkingEnvMgr.Host, Lidgren.Network.NetDeliveryMethod.ReliableUnordered);
                    message.Write((byte)NetMessageType.LOBBYUDP);
                    message.Write((byte)LOBBYUPDTYPE.CL_TOGGLE_RDY);
                    message.Write(slot);
                    message.Write(toggle);
                    message.Write(isReady ?? false);

                    packetMgr.SendMessage(message);
                }
            }
            catch (Exception e)
            {
                Game1.Logger.Warn("Problem when sending command to host: " + e.Message);
            }
        }

        //Packet formatting
        //int     slot
        //bool    forward (false - Backwards)
        public static void client_send_hostScreen_command_changeColor(int slot, bool forward)
        {
            try
            {
                if (slot != -1)
                {
                    // The colour change is sent from the local gamer in that slot, so only slots
                    // owned by this machine can send it.
                    LocalNetGamer primaryNetGamer = getLocalNetGamer(slots[slot].Gamer.GamerName);
                    NetOutgoingMessage message = packetMgr.initNewNetMsg(primaryNetGamer, networkingEnvMgr.Host, Lidgren.Network.NetDeliveryMethod.ReliableUnordered);
                    message.Write((byte)NetMessageType.LOBBYUDP);
                    message.Write((byte)LOBBYUPDTYPE.CL_CHANGE_COLOR);
                    message.Write(slot);
                    message.Write(forward);
                    packetMgr.SendMessage(message);
                }
            }
            catch (Exception e)
            {
                Game1.Logger.Warn("Problem when sending command to host: " + e.Message);
            }
        }

        //Mervs can be modified by host only, so we update the proj, then call this
        //Packet formatting..
        //int     projId - proj just used to make mervs explode, this is important because command doesn't explode merv
        //Vector2 pos - position
        public static void client_gameScreen_command_mervDetonate(ProjectileSprite proj)
        {
            try
            {
                // The position is sent as well, but the host uses only the id.
                int projId = proj.projNetID;
                LocalNetGamer hostingGamer = getLocalNetGamer(NetMap.PrimaryClient.GamerName);
                NetOutgoingMessage messageToSend = packetMgr.initNewNetMsg(hostingGamer, networkingEnvMgr.Host, Lidgren.Network.NetDeliveryMethod.ReliableUnordered);
                messageToSend.Write((byte)NetMessageType.GAME);
                messageToSend.Write((byte)GAMEUPDTYPE.CL_MERVDET);
                messageToSend.Write(projId);
                messageToSend.Write(proj.position);
                packetMgr.SendMessage(messageToSend);
            }
            catch (Exception e)
            {
                Game1.Logger.Warn("Problem when sending command to host: " + e.Message);
            }
        }

        //Packet formatting..
        //int     projAId - Instigator
        //int     projBId - HitBY

        public static void client_gameScreen_command_collision(ProjectileSprite projA, ProjectileSprite projB)
        {
            try
            {
                // Sent from this machine's primary; the host applies explosions for whichever of
                // the two ids it knows.
                LocalNetGamer hostingGamer = getLocalNetGamer(NetMap.PrimaryClient.GamerName);
                NetOutgoingMessage messageToSend = packetMgr.initNewNetMsg(hostingGamer, networkingEnvMgr.Host, Lidgren.Network.NetDeliveryMethod.ReliableUnordered);
                messageToSend.Write((byte)NetMessageType.GAME);
                messageToSend.Write((byte)GAMEUPDTYPE.CL_COLLISION);
                messageToSend.Write(projA.projNetID);
                messageToSend.Write(projB.projNetID);
                packetMgr.SendMessage(messageToSend);
            }
            catch (Exception e)
            {
                Game1.Logger.Warn("Problem when sending command to host: " + e.Message);
            }
        }

        //Packet formatting..
        //byte    tankPos
        //float   preFuckHealth
        public static void client_gameScreen_command_planefuck(TankSprite tank)
        {
            try
            {
                LocalNetGamer hostingGamer = getLocalNetGamer(NetMap.PrimaryClient.GamerName);
                NetOutgoingMessage messageToSend = packetMgr.initNewNetMsg(hostingGamer, networkingEnvMgr.Host, Lidgren.Network.NetDeliveryMethod.ReliableUnordered);
                messageToSend.Write((byte)NetMessageType.GAME);
                messageToSend.Write((byte)GAMEUPDTYPE.CL_PLANEFUCK);
                messageToSend.Write((byte)tank.tankPos);//Forwarded
                messageToSend.Write(tank.health);//Pre fuck
                packetMgr.SendMessage(messageToSend);
            }
            catch (Exception e)
            {
                Game1.Logger.Warn("Problem when sending command to host: " + e.Message);
            }
        }

        //No fields required
        public static void client_gameScreen_loadingcomplete()
        {
            // There is no try/catch here, unlike the neighbouring senders, so failures reach the
            // caller.
            LocalNetGamer hostingGamer = getLocalNetGamer(NetMap.PrimaryClient.GamerName);
            NetOutgoingMessage messageToSend = packetMgr.initNewNetMsg(hostingGamer, networkingEnvMgr.Host, Lidgren.Network.NetDeliveryMethod.ReliableUnordered);
            messageToSend.Write((byte)NetMessageType.GAME);
            messageToSend.Write((byte)GAMEUPDTYPE.CL_LOADED);
            packetMgr.SendMessage(messageToSend);
        }

        public static void client_send_gameScreen_command_suicide(TankSprite tank)
        {
            try
            {
                // Sent from the tank's own local gamer rather than from the primary.
                LocalNetGamer hostingGamer = NetworkMgr.getLocalNetGamer(tank.netGamer.GamerName);
                NetOutgoingMessage messageToSend = packetMgr.initNewNetMsg(hostingGamer, networkingEnvMgr.Host, Lidgren.Network.NetDeliveryMethod.ReliableUnordered);
                messageToSend.Write((byte)NetMessageType.GAME);
                messageToSend.Write((byte)GAMEUPDTYPE.CL_SUICIDE);

                messageToSend.Write(tank.tankPos);
                packetMgr.SendMessage(messageToSend);
            }
            catch (Exception e)
            {
                Game1.Logger.Warn("Problem when sending command to host: " + e.Message);
            }
        }

        public static void client_gameScreen_command_crateDestroy(ProjectileSprite proj, Crate crate, bool explode, bool crateChunks, Vector2 DebrisVel)
        {
            try
            {
                // Field order must match host_recieve_gameScreen_crateDestroy.
                int projId = proj.projNetID;
                int crateId = crate.crateNetID;

                LocalNetGamer hostingGamer = getLocalNetGamer(NetMap.PrimaryClient.GamerName);
                NetOutgoingMessage messageToSend = packetMgr.initNewNetMsg(hostingGamer, networkingEnvMgr.Host, Lidgren.Network.NetDeliveryMethod.ReliableUnordered);
                messageToSend.Write((byte)NetMessageType.GAME);
                messageToSend.Write((byte)GAMEUPDTYPE.CL_CRATEDEST);

                messageToSend.Write(projId);
                messageToSend.Write((int)proj.craterSize);
                messageToSend.Write(proj.position);
                messageToSend.Write(crateId);
                messageToSend.Write(explode);
                messageToSend.Write(crateChunks);
                messageToSend.Write(DebrisVel);

                packetMgr.SendMessage(messageToSend);
            }
            catch (Exception e)
            {
                Game1.Logger.Warn("Problem when sending command to host: " + e.Message);
            }
        }

        #region apply game actions received

        public static void client_recieve_gameScreen_deform(ref NetIncomingMessage packetReader)
        {
            // -1 means the deformation has no projectile, and no lookup is made.
            int projNetId = packetReader.ReadInt32();
            Sprite proj = null;
            if (projNetId != -1)
            {
                proj = ProjectileSprite.getProjByNetId(projNetId);
            }
            CraterSize size = (CraterSize)packetReader.ReadInt32();
            Vector2 pos = packetReader.ReadVector2();
            // If the id was recently deleted or archived, the third and sixth makeCrater arguments
            // are both false; otherwise both are true.
            Game1.theGame.makeCrater(size, pos, !recentlyDeletedProjIds.Contains(projNetId) && !DeletedProjIdsArchive.Contains(projNetId), proj, true, (!recentlyDeletedProjIds.Contains(projNetId) && !DeletedProjIdsArchive.Contains(projNetId)), -1);

            bool recentlyDeleted = (recentlyDeletedProjIds.Contains(projNetId) || DeletedProjIdsArchive.Contains(projNetId));
            if (!recentlyDeleted)
            {
                if (size == CraterSize.large)
                {
                    CollisionChecker.doNukeEffects(pos);
                }
            }
            // The projectile is deactivated only after the crater has been made.
            if (proj != null && proj is ProjectileSprite)
            {
                ((ProjectileSprite)proj).setInactive(false);
            }
        }

        public static void client_recieve_gameScreen_death(ref NetIncomingMessage packetReader)
        {
            // The tank position from the host is used as given. Its position is overwritten even
            // if it is already dead, but the crater and death apply only once.
            int tankPos = packetReader.ReadInt32();
            TankSprite toKill = Game1.tanks[tankPos];
            toKill.position = packetReader.ReadVector2();
            if (!toKill.Dead)
            {
                Game1.theGame.makeCrater(CraterSize.medium, toKill.position, true, null, false, true, -1);
                toKill.Dead = true;
            }
        }

        public static void client_recieve_gameScreen_tankPush(ref NetIncomingMessage packetReader)
        {
            int tankPos = packetReader.ReadInt32();
            TankSprite tank = Game1.tanks[tankPos];
            // A resting tank is lifted by 2 units and set falling before the host's velocity is
            // applied.
            if (tank.tankstate == TankState.normal)
            {
                tank.tankstate = TankState.falling;
                tank.position.Y = tank.position.Y - 2f;
            }
            tank.velocity = packetReader.ReadVector2();
        }

        public static void client_recieve_gameScreen_tankKnocked(ref NetIncomingMessage packetReader)
        {
            int tankPos = packetReader.ReadInt32();
            TankSprite tank = Game1.tanks[tankPos];
            tank.KnockedDown = true;//Client says itself whether subzero or not

            // Scared speech plays only when the emote timer is at most 1 and the tank is not
            // already talking.
            if (tank.emoticonTimer <= 1 && !SoundMgr.WavExecMgr.isTalking(tank))
            {
                tank.doScaredSpeak();
            }
            tank.energy = 0;
        }

        public static void client_recieve_gameScreen_tankShotDown(ref NetIncomingMessage packetReader)
        {
            int tankPos = packetReader.ReadInt32();
            TankSprite tank = Game1.tanks[tankPos];
            tank.hitWhenFlying = true;
            tank.tankstate = TankState.falling;
        }

        public static void client_recieve_gameScreen_tankKnockedSplash(ref NetIncomingMessage packetReader)
        {
            int tankPos = packetReader.ReadInt32();
            float subtractedSplash = packetReader.ReadSingle();
            TankSprite tank = Game1.tanks[tankPos];

            // Energy drops by the host's splash amount; no lower bound is applied here.
            tank.energy -= subtractedSplash;
        }

        public static void client_recieve_gameScreen_planeText(ref NetIncomingMessage packetReader)
        {
            Game1.plane.appearanceTimer.start();
            Game1.theGame.planeWarningSW.reset();
        }

        public static void client_recieve_gameScreen_planeActivate(ref NetIncomingMessage packetReader)
        {
            float maxDistFromTop = packetReader.ReadSingle();
            Vector2 pos = packetReader.ReadVector2();
            Vector2 origPos = packetReader.ReadVector2();

            Game1.plane.setActive();
            Game1.plane.position = pos;
            Game1.plane.drawPosition = pos;
            Game1.plane.originalPosition = origPos;
            // The appearance timer is reset and stopped, because the plane is already active.
            Game1.plane.appearanceTimer.reset();
            Game1.plane.appearanceTimer.stop();
        }
        public static void client_recieve_gameScreen_nextRound(ref NetIncomingMessage packetReader, GameTime gameTime)
        {
            //Need to clear netIds so they can be reused later
            recentlyDeletedCrates.Clear();
            // A client's next-round sequence: clear guards, apply scores by name, store the
            // winner, drop projectiles, remove dropped tanks, then start the shop delay timer
            // carrying the seed.
            recentlyDeletedProjIds.Clear();
            NetworkMgr.recentlyKilledTanks.Clear();
            NetworkMgr.DeletedProjIdsArchive.Clear();
            NetworkMgr.DeletedCrateIdsArchive.Clear();

            Game1.theGame.playerThatLeftNetworkGame = null;
            //Assign scores
            int numScores = packetReader.ReadInt32();
            for (int i = 0; i < numScores; i++)
            {
                string gamertag = packetReader.ReadString();
                // Scores are matched by gamer name before dropped tanks are removed and
                // renumbered, so each score stays with the right tank.
                int p = getTankPosFromGamertag(gamertag);
                Game1.tanks[p].roundsWon = packetReader.ReadInt32();
            }

            int seed = packetReader.ReadInt32();
            int roundWinner = packetReader.ReadInt32();
            Game1.theGame.roundWinner = roundWinner;
            removeAllProjectiles();
            Game1.theGame.currentlySelectedOption = 0;
            loadingCompleteCommandSent = false;



            // removeDroppedTanks resets the winner to 0 if the stored index now points past the
            // end.
            removeDroppedTanks();//End of round stuff..
            Game1.Logger.Info("Received 'progress-msg' command from host with seed '" + seed + "'. Started 'NextLevTimer'..");

            Game1.pausedBy = -1;
            Game1.theGame.shopScreenTimer.reset();
            Game1.theGame.shopScreenTimer.stop();
            // The seed rides on the timer's linked object for whatever runs when the timer fires.
            Game1.theGame.shopScreenTimer2.linkedObject = seed;
            Game1.theGame.shopScreenTimer2.start();
        }

        public static void client_recieve_gameScreen_floatingText(ref NetIncomingMessage packetReader)
        {
            // C# evaluates arguments left to right, so the string, position and colour are read in
            // the order they were written.
            new FloatingText(packetReader.ReadString(), packetReader.ReadVector2(), new Color(packetReader.ReadVector3()));
        }

        public static void client_recieve_gameScreen_crateDestroy(ref NetIncomingMessage packetReader)
        {
            int crateId = packetReader.ReadInt32();
            bool explode = packetReader.ReadBoolean();
            bool crateChunks = packetReader.ReadBoolean();
            Vector2 DebrisVel = packetReader.ReadVector2();

            // A crate is destroyed only once: unknown crates and recently deleted ids are ignored.
            Crate crate = getCrateById(crateId);
            //Host SEEMS to send a bunch of these in some cases, so have to guard against
            if (crate != null && !recentlyDeletedCrates.Contains(crateId))
            {
                //Update crate stuff.. buffs for player, explode crate, remove it
                bool recentlyDeletedCrate = recentlyDeletedCrates.Contains(crateId) || NetworkMgr.DeletedCrateIdsArchive.Contains(crateId);

                // Within this branch only the archive can be true, and it switches off the
                // explosion and chunks.
                if (recentlyDeletedCrate)
                {
                    explode = false;
                    crateChunks = false;
                }
                Game1.theGame.crateDestroyEffect(crate, explode, crateChunks, DebrisVel);
                Game1.deleteList.Add(crate);
                Game1.removeStuffOnDeleteListFLAG = true;
                crate.setInactive();
            }
        }

        public static void client_recieve_gameScreen_crateBuff(ref NetIncomingMessage packetReader)
        {
            byte tankPos = packetReader.ReadByte();
            CrateType buffType = (CrateType)packetReader.ReadByte();
            TankSprite tank = Game1.tanks[(int)tankPos];
            if (buffType == CrateType.HEALTH)
            {
                SoundMgr.slidingPlaySoundFromSprite(SoundEffectType.healing, tank.position.X, tank, true);
            }
            else if (buffType == CrateType.ENERGY)
            {
                SoundMgr.slidingPlaySoundFromSprite(SoundEffectType.zap, tank.position.X, tank, true);
                // The energy buff adds 100 and caps at 100.
                tank.energy += 100;
                if (tank.energy > 100)
                {
                    tank.energy = 100;
                }
            }
            else if (buffType == CrateType.MONEY)
            {
                SoundMgr.slidingPlaySoundFromSprite(SoundEffectType.coins, tank.position.X, tank, true);
                //CASH DOES NOT DEAL WITH THIS..
            }
            else if (buffType == CrateType.WEAPON)
            {
                SoundMgr.slidingPlaySoundFromSprite(SoundEffectType.reload2, tank.position.X, tank, true);
                int weapStockAdd = (int)packetReader.ReadByte();
                // The weapon buff adds one to that weapon's stock, capped at its maximum; e.g.
                // stock 3 with a maximum of 3 stays 3.
                tank.weaponsInStock[weapStockAdd]++;
                if (tank.weaponsInStock[weapStockAdd] > GameConstants.MaxAllowedWeapons[weapStockAdd])
                {
                    tank.weaponsInStock[weapStockAdd] = GameConstants.MaxAllowedWeapons[weapStockAdd];
                }

                // The new weapon becomes the selected one unless it is the jet pack.
                if (weapStockAdd != (int)ProjectileType.jetPack)
                {
                    tank.selectedWeapon = (ProjectileType)weapStockAdd;
                    tank.setWaitTimer((ProjectileType)weapStockAdd);
                }
                tank.crateWeaponIconTranspar = 1.42f;
                tank.crateLastWeaponCollected = weapStockAdd;
            }
            else
            {
                throw new Exception("Error: Unknown bufftype");
            }
        }

        public static void client_recieve_gameScreen_vibration(ref NetIncomingMessage packetReader)
        {
            byte tankPos = packetReader.ReadByte();
            float amount = packetReader.ReadSingle();
            float length = packetReader.ReadSingle();
            Vector2 eventPosition = packetReader.ReadVector2();

            //255 means send to all
            if (tankPos == 255)
            {
                foreach (TankSprite tankSp in Game1.tanks)
                {
                    if (isLocalPlayer(tankSp.netGamer.GamerName))
                    {
                        // An amount of exactly 1 triggers the nuke vibration at the event
                        // position; any other amount uses the plain vibration.
                        if (amount == 1)
                        {
                            tankSp.startVibration_nuke(eventPosition);
                        }
                        else
                        {
                            tankSp.startVibration(amount, length);
                        }
                    }
                }
            }
            else
            {
                // A specific tank position vibrates that tank directly.
                Game1.tanks[(int)tankPos].startVibration(amount, length);
            }
        }

        public static void client_recieve_gameScreen_crowd(ref NetIncomingMessage packetReader)
        {
            byte sound = packetReader.ReadByte();
            CrowdEvent crEvent = (CrowdEvent)packetReader.ReadByte();
            int tankPos = packetReader.ReadInt32();
            TankSprite tankSprite = null;
            // -1 means no tank is attached.
            if (tankPos != -1)
            {
                tankSprite = Game1.tanks[(int)tankPos];
            }
            bool forceInterupt = packetReader.ReadBoolean();
            SoundMgr.netPlayCrowd((CrowdSound)sound, crEvent, tankSprite, forceInterupt);
        }

        private static void session_Client_Ended(object sender, EventArgs_SessionEnded e)
        {
            //Head back to the lobby screen
            netSessionDisconect = true;
            // The overlay text depends on the screen; on other screens no overlay is shown but
            // teardown still happens.
            switch (Game1.gameState)
            {
                case GameState.game:
                    Game1.theGame.showOverlay(Translator.theTranslator.get(LangPhrase.OVERLAY_HOSTLEFT_HEADER), Translator.theTranslator.get(LangPhrase.OVERLAY_HOSTLEFT_TEXT));
                    break;
                case GameState.lobbyScreen:
                    Game1.theGame.showOverlay(Translator.theTranslator.get(LangPhrase.OVERLAY_HOSTLEFT_HEADER), Translator.theTranslator.get(LangPhrase.OVERLAY_HOSTCLOSED_TEXT));
                    break;
                case GameState.levelSelectScreen:
                    Game1.theGame.showOverlay(Translator.theTranslator.get(LangPhrase.OVERLAY_HOSTLEFT_HEADER), Translator.theTranslator.get(LangPhrase.OVERLAY_HOSTLEFT_TEXT));
                    break;
                case GameState.shopScreen:
                    Game1.theGame.showOverlay(Translator.theTranslator.get(LangPhrase.OVERLAY_HOSTLEFT_HEADER), Translator.theTranslator.get(LangPhrase.OVERLAY_HOSTLEFT_TEXT));
                    break;
            }
        }

        private static void session_Client_GamerLeft(object sender, EventArgs_GamerLeft e)
        {
            //This would be a host gamer
            if (e.Gamer.IsHost)
            {
                // The host leaving ends the session for this client.
                netSessionDisconect = true;
                switch (Game1.gameState)
                {
                    case GameState.game:
                        Game1.theGame.showOverlay(Translator.theTranslator.get(LangPhrase.OVERLAY_HOSTLEFT_HEADER), Translator.theTranslator.get(LangPhrase.OVERLAY_HOSTLEFT_TEXT));
                        break;
                    case GameState.lobbyScreen:
                        Game1.theGame.showOverlay(Translator.theTranslator.get(LangPhrase.OVERLAY_HOSTLEFT_HEADER), Translator.theTranslator.get(LangPhrase.OVERLAY_HOSTCLOSED_TEXT));
                        break;
                    case GameState.levelSelectScreen:
                        Game1.theGame.showOverlay(Translator.theTranslator.get(LangPhrase.OVERLAY_HOSTLEFT_HEADER), Translator.theTranslator.get(LangPhrase.OVERLAY_HOSTLEFT_TEXT));
                        break;
                    case GameState.shopScreen:
                        Game1.theGame.showOverlay(Translator.theTranslator.get(LangPhrase.OVERLAY_HOSTLEFT_HEADER), Translator.theTranslator.get(LangPhrase.OVERLAY_HOSTLEFT_TEXT));
                        break;
                }
            }
            else
            {
                //This is most likely from the game at the winner screen, it's fine I won't show anything..
                if (Game1.gameState != GameState.startScreen && Game1.gameState != GameState.hostScreen && Game1.gameState != GameState.winnerScreen)//Can't display string on fadeaway winner screen
                {
                    // Other gamers leaving during play are recorded as dropped, and their tanks
                    // are removed at the next round change.
                    int index = getTankPosFromGamertag(e.Gamer.GamerName);

                    //Is ok. gets called at start of winner round
                    if (Game1.gameState != GameState.hostScreen)
                    {
                        if (index != -1)
                        {
                            TankSprite remGamer = Game1.tanks[index];
                            droppedPlayers.Add(remGamer);
                        }
                    }
                }
                if (Game1.gameState != GameState.hostScreen && Game1.gameState != GameState.winnerScreen)
                {
                    SoundMgr.slidingPlaySound(SoundEffectType.drop, 800);
                }

                if (Game1.gameState == GameState.levelSelectScreen || Game1.gameState == GameState.shopScreen)
                {
                    // Records the leaver's name and, if the leaver had won, makes the host's tank
                    // the winner.
                    Game1.theGame.playerThatLeftNetworkGame = e.Gamer.GamerName;
                    if (Game1.tanks[Game1.theGame.roundWinner].netGamer == e.Gamer)
                    {
                        Game1.theGame.roundWinner = getTankPosFromGamertag(networkingEnvMgr.Host.GamerName);
                    }
                }
            }
            // Every leave, host or not, removes the gamer from the map.
            lock (NetMap)
            {
                NetMap.Remove(e.Gamer);
            }
        }

        /// <summary>
        /// Subscribed so clients have a join handler; it does nothing.
        /// </summary>
        private static void session_Client_GamerJoined(object sender, EventArgs_GamerJoined e)
        {
        }

        #endregion


        #region P2P ACTION processing..

        public static void p2p_hostScreen_broadcastWantedAim()
        {
            // Sends one packet per remote gamer, from this machine's first local gamer. The slot
            // index written first is skipped by receivers.
            foreach (NetGamer n in networkingEnvMgr.GetNetGamers(NetGamerType.REMOTE))
            {
                List<NetGamer> localGamers = networkingEnvMgr.GetNetGamers(NetGamerType.LOCAL);
                NetOutgoingMessage messageToSend = packetMgr.initNewNetMsg(localGamers[0], n, Lidgren.Network.NetDeliveryMethod.Unreliable);
                messageToSend.Write((byte)NetMessageType.LOBBYUDP);
                messageToSend.Write((byte)LOBBYUPDTYPE.P2P_WANTEDAIM);
                messageToSend.Write(getSlotIndexFromGamertag(localGamers[0].GamerName));
                //Only primaries will receive this message, we could do a complicated loop, but meh, it's neater to just run
                //through all slots and say if they're ok or not
                for (int i = 0; i < slots.Length; i++)
                {
                    // For each slot: a bool saying whether this machine owns it and has its lobby
                    // sprite, then the wanted angle only when true. Because of the && order, Gamer
                    // is read only for OCCUPIED slots.
                    bool slotOwnedAndVisible = slots[i].LobbyRoomSlotState == LobbyRoomSlotState.OCCUPIED && slots[i].Gamer.IsLocal && Game1.theGame.lobbySprites.ContainsKey(i);
                    messageToSend.Write(slotOwnedAndVisible);
                    if (slotOwnedAndVisible)
                    {
                        messageToSend.Write(Game1.theGame.lobbySprites[i].wantedAngle);
                    }
                }
                packetMgr.SendMessage(messageToSend);
            }
        }

        public static void p2p_hostScreen_receiveWantedAim(ref NetIncomingMessage packetReader, NetGamer sender)
        {
            // Reads one flag per slot and applies an angle only where the sender included one and
            // a lobby sprite exists, so slots the sender does not own are left alone.
            for (int i = 0; i < slots.Length; i++)
            {
                bool hasData = packetReader.ReadBoolean();
                if (hasData)
                {
                    float data = packetReader.ReadSingle();
                    if (Game1.theGame.lobbySprites.ContainsKey(i))
                    {
                        Game1.theGame.lobbySprites[i].wantedAngle = data;
                    }
                }
            }
        }

        public static void p2p_hostScreen_sendLobbyEmote(bool isTaunt, int charType, int tauntNum)
        {
            foreach (NetGamer n in networkingEnvMgr.GetNetGamers(NetGamerType.REMOTE))
            {
                List<NetGamer> localGamers = networkingEnvMgr.GetNetGamers(NetGamerType.LOCAL);
                // Emotes are sent ReliableUnordered since each is a one-off event.
                NetOutgoingMessage messageToSend = packetMgr.initNewNetMsg(localGamers[0], n, Lidgren.Network.NetDeliveryMethod.ReliableUnordered);
                messageToSend.Write((byte)NetMessageType.LOBBYUDP);
                messageToSend.Write((byte)LOBBYUPDTYPE.P2P_EMOTE);
                messageToSend.Write(getSlotIndexFromGamertag(localGamers[0].GamerName));
                messageToSend.Write(isTaunt);
                messageToSend.Write(charType);
                messageToSend.Write(tauntNum);
                packetMgr.SendMessage(messageToSend);
            }
        }

        public static void p2p_hostScreen_receiveLobbyEmote(ref NetIncomingMessage packetReader, NetGamer sender)
        {
            bool isTaunt = packetReader.ReadBoolean();
            int charType = packetReader.ReadInt32();
            int tauntNum = packetReader.ReadInt32();
            // isTaunt chooses taunt or scared speech for the given character and number, with no
            // tank attached.
            if (isTaunt)
            {
                NameEntryObject.doTauntSpeak((EmoteCharacterType)charType, null, tauntNum);
            }
            else
            {
                NameEntryObject.doScaredSpeak((EmoteCharacterType)charType, null, tauntNum);
            }
        }

        public static void p2p_gameScreen_command_directHit(ProjectileSprite proj, int tankPos, bool hostOnly)
        {
            int projId = proj.projNetID;
            LocalNetGamer hostingGamer = getLocalNetGamer(NetMap.PrimaryClient.GamerName);
            List<NetGamer> all = new List<NetGamer>();
            if (hostOnly)//Special case, when only one tank is meant to know about it - the reason is because proj was fired by a secondary..
            {
                all.Add(networkingEnvMgr.Host);
            }
            else
            {
                all.AddRange(NetMap.GetPrims(true));
            }
            foreach (NetGamer p in all)
            {
                NetOutgoingMessage messageToSend = packetMgr.initNewNetMsg(hostingGamer, p, Lidgren.Network.NetDeliveryMethod.ReliableUnordered);
                messageToSend.Write((byte)NetMessageType.GAME);
                messageToSend.Write((byte)GAMEUPDTYPE.P2P_DIRECTHIT);
                messageToSend.Write(hostOnly);
                messageToSend.Write(projId);
                messageToSend.Write(tankPos);
                messageToSend.Write(proj.position);
                messageToSend.Write((int)proj.craterSize);
                packetMgr.SendMessage(messageToSend);
            }
            // The sender queues the id as deleted after sending, so later snapshots and
            // deformations do not recreate or re-explode it here.
            recentlyDeletedProjIds.Enqueue(projId);

            //deforms will follow in due course..
        }

        public static void p2p_recieve_gameScreen_command_direct_hit(ref NetIncomingMessage packetReader, NetGamer sender)
        {
            bool hostOnly = packetReader.ReadBoolean();
            int projId = packetReader.ReadInt32();
            ProjectileSprite proj = ProjectileSprite.getProjByNetId(projId);
            int tankPos = packetReader.ReadInt32();
            // The shooter is taken to be the sending gamer's tank.
            int tankWhoFired = getTankPosFromGamertag(sender.GamerName);
            Vector2 pos = packetReader.ReadVector2();
            CraterSize cSize = (CraterSize)packetReader.ReadInt32();

            if (!recentlyDeletedProjIds.Contains(projId))//First client wins..
            {
                // Queued before the crater is made, so repeated reports stop at the check above.
                recentlyDeletedProjIds.Enqueue(projId);
                Game1.theGame.makeCrater(cSize, pos, true, proj, true, true, projId, true, !hostOnly);//Theses two flags only apply to network
                if (proj != null)
                {
                    if (proj.projectileType == ProjectileType.missile)
                    {
                        ((MissileProjectileSprite)(object)proj).detachFromTank();
                    }
                    proj.setInactive(false);
                    int shooter = proj.playerPos;
                }
                // The hit tank is knocked out of the sky and its jetpack sounds stopped, passing a
                // flag that says whether it was flying.
                Game1.tanks[tankPos].knockOutOfSky();//Animation stuffs up a bit
                if (Game1.tanks[tankPos].tankstate == TankState.flying)
                {
                    Game1.tanks[tankPos].stopAllJetpackNoises(true);
                }
                else
                {
                    Game1.tanks[tankPos].stopAllJetpackNoises(false);
                }
                if (!IsNetworkGame || !NetworkMgr.ONLY_CHECK_TANK_ON_EXPLOSION_HOST || NetMap.NodeType == NodeType.HOST)
                {
                    foreach (TankSprite tank in Game1.tanks)
                    {
                        if (tank.tankPos == tankPos)
                        {
                            // Only the hit tank gets the direct-hit flag; every other tank gets
                            // the normal explosion check.
                            tank.checkTankOnExpolosion(proj, pos, cSize, true, tankWhoFired, !hostOnly);
                        }
                        else
                        {
                            tank.checkTankOnExpolosion(proj, pos, cSize, false, tankWhoFired, !hostOnly);
                        }
                    }
                }

                //Mines - Checks mines close enough to explosion and explodes
                CollisionChecker.checkMinesOnExplosion(true, proj, pos, cSize);
                recentlyDeletedProjIds.Enqueue(projId);
            }
        }

        //Packet formatting..
        //bool hostOnly
        //int projId (-1 if not an proj),
        //int tankpos
        //bool hasClusterInfo
        //OPTIONAL int clusterID
        //int size
        //Vector2 pos
        public static void p2p_gameScreen_command_landscapeDeformation(ProjectileSprite proj, int playerWhoFired, CraterSize size, Vector2 pos, bool hostOnly)
        {
            // -1 marks a deformation with no projectile.
            int projId = -1;
            if (proj != null)
            {
                projId = proj.projNetID;
            }
            LocalNetGamer hostingGamer = getLocalNetGamer(NetMap.PrimaryClient.GamerName);
            List<NetGamer> all = new List<NetGamer>();
            if (hostOnly)//Special case, when only one tank is meant to know about it - the reason is because proj was fired by a secondary..
            {
                all.Add(networkingEnvMgr.Host);
            }
            else
            {
                all.AddRange(NetMap.GetPrims(true));
            }
            foreach (NetGamer p in all)
            {
                NetOutgoingMessage messageToSend = packetMgr.initNewNetMsg(hostingGamer, p, Lidgren.Network.NetDeliveryMethod.ReliableUnordered);
                messageToSend.Write((byte)NetMessageType.GAME);
                messageToSend.Write((byte)GAMEUPDTYPE.P2P_DEFORM);
                messageToSend.Write(hostOnly);
                messageToSend.Write(projId);
                messageToSend.Write(playerWhoFired);
                bool hasClusterInfo = false;
                if (proj != null)
                {
                    // Only bombs and large bombs that came from a merv carry the parent merv id,
                    // written as hasClusterInfo followed by the id.
                    if (proj.projectileType == ProjectileType.bomb || proj.projectileType == ProjectileType.largeBomb)
                    {
                        if (proj.clusterMervNetId != -1)
                        {
                            hasClusterInfo = true;
                        }
                    }
                }
                messageToSend.Write(hasClusterInfo);
                if (hasClusterInfo)
                {
                    messageToSend.Write(proj.clusterMervNetId);
                }
                messageToSend.Write((int)size);
                messageToSend.Write(pos);
                packetMgr.SendMessage(messageToSend);
            }
        }

        public static void p2p_recieve_gameScreen_command_deform(ref NetIncomingMessage packetReader, NetGamer sender)
        {
            bool hostOnly = packetReader.ReadBoolean();
            int projId = packetReader.ReadInt32();
            int tankPos = packetReader.ReadInt32();
            // The cluster id is present only when its flag is set, mirroring the writer.
            bool clusterInfo = packetReader.ReadBoolean();
            int clusterId = -1;
            if (clusterInfo)
            {
                clusterId = packetReader.ReadInt32();
            }

            // The lookup does not touch the stream, so doing it before the remaining reads is
            // safe.
            ProjectileSprite proj = ProjectileSprite.getProjByNetId(projId);
            CraterSize size = (CraterSize)packetReader.ReadInt32();
            Vector2 pos = packetReader.ReadVector2();

            // Recently deleted is only considered for a real projectile id.
            bool recentlyDeleted = projId != -1 && recentlyDeletedProjIds.Contains(projId);

            // An existing projectile is detached if it is a missile, and deactivated, before the
            // crater is made.
            if (proj != null)
            {
                if (proj.projectileType == ProjectileType.missile)
                {
                    ((MissileProjectileSprite)(object)proj).detachFromTank();
                }
                proj.setInactive(false);
            }
            bool recentlyDeletedClusterMerv = false;
            // If a cluster bomb's parent merv was recently deleted, the whole deformation is
            // ignored.
            if (clusterInfo)
            {
                recentlyDeletedClusterMerv = recentlyDeletedProjIds.Contains(clusterId);
            }

            //SAFEMODE:
            //We need to accept creation even if it was *recently deleted, because clients likely have conflicting states as to when
            //mervs should explode, so we neglect that optimisation.
            if (!recentlyDeletedClusterMerv)
            {
                // Clients always apply the deformation; the host applies it only for ids it has
                // not already handled.
                if (NetMap.NodeType == NodeType.CLIENT || !recentlyDeleted)
                {
                    if (projId != -1)
                    {
                        recentlyDeletedProjIds.Enqueue(projId);
                    }
                    Game1.theGame.makeCrater(size, pos, true, proj, true, true, projId);

                    //Find out which tank to call..
                    for (int t = 0; t < Game1.tanks.Length; t++)
                    {
                        NetGamer shootingPrimGamer = NetMap.getPrimaryGamer(Game1.tanks[t].netGamer);
                        // With no projectile, tanks in the sender's own machine group are skipped;
                        // with a projectile, every tank is checked.
                        if (projId != -1 || sender != shootingPrimGamer)
                        {
                            Game1.tanks[t].checkTankOnExpolosion(proj, pos, size, false, tankPos, !hostOnly);
                        }
                    }
                    // Nuke effects for large craters are skipped when a real id was already
                    // deleted or archived.
                    if (!(projId != -1 && (recentlyDeleted || DeletedProjIdsArchive.Contains(projId))))
                    {
                        if (size == CraterSize.large)
                        {
                            CollisionChecker.doNukeEffects(pos);
                        }
                    }

                    //Mines - Checks mines close enough to explosion and explodes
                    CollisionChecker.checkMinesOnExplosion(true, proj, pos, size);
                }
            }
        }

        //Packet formatting for extra events..
        //int tankpos
        public static void p2p_send_gameScreen_command_doHopEffects(TankSprite tank)
        {
            // Non-passthrough form: only the tank byte and false are sent, and each receiver works
            // out the effects itself.
            LocalNetGamer hostingGamer = getLocalNetGamer(NetMap.PrimaryClient.GamerName);
            foreach (NetGamer n in NetMap.GetPrims(true))
            {
                NetOutgoingMessage messageToSend = packetMgr.initNewNetMsg(hostingGamer, n, Lidgren.Network.NetDeliveryMethod.ReliableUnordered);
                messageToSend.Write((byte)NetMessageType.GAME);
                messageToSend.Write((byte)GAMEUPDTYPE.P2P_JUMPEFF);
                messageToSend.Write((byte)tank.tankPos);
                messageToSend.Write(false);//This is non-passthrough..so the event is caused locally by a jump
                packetMgr.SendMessage(messageToSend);
            }
        }

        public static void p2p_send_gameScreen_command_doHopEffects(TankSprite tank, int DIRT_PARTICLES_NUM, int NUM_SMOKE_PUFFS, int CraterSize, Vector2 liftoffPoint, Vector2 landNorm)
        {
            //We're just passing effect params directly..

            LocalNetGamer hostingGamer = getLocalNetGamer(NetMap.PrimaryClient.GamerName);
            // Passthrough form: the sender's effect parameters travel as two bytes, an int and two
            // vectors.
            foreach (NetGamer n in NetMap.GetPrims(true))
            {
                NetOutgoingMessage messageToSend = packetMgr.initNewNetMsg(hostingGamer, n, Lidgren.Network.NetDeliveryMethod.ReliableUnordered);
                messageToSend.Write((byte)NetMessageType.GAME);
                messageToSend.Write((byte)GAMEUPDTYPE.P2P_JUMPEFF);
                messageToSend.Write((byte)tank.tankPos);
                messageToSend.Write(true);//Passthrough
                messageToSend.Write((byte)DIRT_PARTICLES_NUM);
                messageToSend.Write((byte)NUM_SMOKE_PUFFS);
                messageToSend.Write(CraterSize);
                messageToSend.Write(liftoffPoint);
                messageToSend.Write(landNorm);
                packetMgr.SendMessage(messageToSend);
            }
        }

        public static void p2p_recieve_gameScreen_command_doHopEffects(ref NetIncomingMessage packetReader)
        {
            int tankPos = packetReader.ReadByte();
            TankSprite tank = Game1.tanks[tankPos];
            // false means the effects are worked out locally: a jump sound, and 6 smoke puffs at
            // the ground under the tank along the land normal.
            if (!packetReader.ReadBoolean())//Passthrough..
            {
                SoundMgr.slidingPlaySound(SoundEffectType.smallJump, tank.position.X);

                int NUM_SMOKE_PUFFS = 6;

                float droppingPositionY = Game1.theGame.landscape.getLandHeight(tank.position);
                Vector2 droppingPosition = new Vector2(tank.position.X, droppingPositionY);
                Vector2 landNorm = Game1.getLandNormal(droppingPosition);

                TankSprite.doJumpEffects(tank, 0, NUM_SMOKE_PUFFS, droppingPosition, landNorm);
            }
            else
            {
                int DIRT_PARTICLES_NUM = packetReader.ReadByte();
                int NUM_SMOKE_PUFFS = packetReader.ReadByte();
                // The int sent through the CraterSize parameter is treated here as frames flying;
                // -1 leaves the liftoff point unchanged.
                int craterCount = packetReader.ReadInt32();
                Vector2 liftOffPoint = packetReader.ReadVector2();
                Vector2 landingNormal = packetReader.ReadVector2();

                int framesFlying = craterCount;
                Vector2 architypalLiftoffPoint = liftOffPoint;
                if (framesFlying != -1)
                {
                    // Steps the point back along the normal by the frame count: with normal (0,-1)
                    // and 4 frames, (x,y) becomes (x,y+4).
                    architypalLiftoffPoint = liftOffPoint - landingNormal * (float)framesFlying;
                }

                //Make the liftOffPoint the point that we calculated to be *where liftoff was*
                TankSprite.doJumpEffects(tank, DIRT_PARTICLES_NUM, NUM_SMOKE_PUFFS, architypalLiftoffPoint, landingNormal);
                // A tiny crater 3 units below the liftoff point, after which the jump power and
                // angle are cleared.
                Game1.theGame.makeCrater(CraterSize.tiny, liftOffPoint + new Vector2(0, 3), false, tank, false, true, -1, false, false);
                SoundMgr.slidingPlaySound(SoundEffectType.smallJumpBoom, liftOffPoint.X);

                tank.jumpPower = 0;
                tank.jumpAngle = 0;
            }
        }

        //Packet formatting for extra events..
        //float   missileXPosition - used for correct audio panning
        //int     missileno - int corresponding to projectile that the missile is (the same for client-server)
        public static void p2p_send_gameScreen_command_missileDisconnect(MissileProjectileSprite proj)
        {
            LocalNetGamer hostingGamer = getLocalNetGamer(NetMap.PrimaryClient.GamerName);
            foreach (NetGamer n in NetMap.GetPrims(true))
            {
                NetOutgoingMessage messageToSend = packetMgr.initNewNetMsg(hostingGamer, n, Lidgren.Network.NetDeliveryMethod.ReliableUnordered);
                messageToSend.Write((byte)NetMessageType.GAME);
                messageToSend.Write((byte)GAMEUPDTYPE.P2P_MISSDISC);
                messageToSend.Write(proj.position.X);
                messageToSend.Write(proj.projNetID);
                packetMgr.SendMessage(messageToSend);
            }
        }

        public static void p2p_recieve_gameScreen_command_missileDisconnect(ref NetIncomingMessage packetReader)
        {
            float missileXpos = packetReader.ReadSingle();
            int projId = packetReader.ReadInt32();
            // The deactivation sound plays at the sent x position even when the missile is unknown
            // here.
            SoundMgr.slidingPlaySound(SoundEffectType.missileDeactivate, missileXpos);
            MissileProjectileSprite proj = (MissileProjectileSprite)ProjectileSprite.getProjByNetId(projId);
            if (proj != null)
            {
                SoundMgr.slidingPlaySoundFromSprite(SoundEffectType.missileEarlyEnd, proj.position.X, proj, true);

                SoundMgr.stopSpriteSounds(proj, false);
                // An existing missile gets its early-end sound, has its sprite sounds stopped and
                // loses control; the deformation arrives in a separate message.
                proj.removeControl();
            }
            //no effects, deformations come after us
        }

        public static void p2p_send_shopScreen_command_buyWeap(int weapType)
        {
            foreach (NetGamer n in NetMap.GetPrims(true))
            {
                LocalNetGamer hostingGamer = getLocalNetGamer(NetMap.PrimaryClient.GamerName);
                NetOutgoingMessage messageToSend = packetMgr.initNewNetMsg(hostingGamer, n, Lidgren.Network.NetDeliveryMethod.ReliableUnordered);
                messageToSend.Write((byte)NetMessageType.SHOP);
                messageToSend.Write((byte)SHOP_UPD_TYPE.SHOPWEAP);
                messageToSend.Write(weapType);
                packetMgr.SendMessage(messageToSend);
            }
        }

        //Packet formatting
        //byte tankPos - change tank
        //byte weapType - corresponds to weapon type
        public static void p2p_send_gameScreen_command_tank_qChangeWeap(TankSprite tank, int weapType)
        {
            // Sent from the tank's own gamer to every primary.
            LocalNetGamer hostingGamer = getLocalNetGamer(tank.netGamer.GamerName);
            foreach (NetGamer n in NetMap.GetPrims(true))
            {
                NetOutgoingMessage messageToSend = packetMgr.initNewNetMsg(hostingGamer, n, Lidgren.Network.NetDeliveryMethod.ReliableUnordered);
                messageToSend.Write((byte)NetMessageType.GAME);
                messageToSend.Write((byte)GAMEUPDTYPE.P2P_CH_WEAP);
                messageToSend.Write((byte)tank.tankPos);
                messageToSend.Write((byte)weapType);
                packetMgr.SendMessage(messageToSend);
            }
        }

        public static void p2p_recieve_gameScreen_command_tank_qChangeWeap(ref NetIncomingMessage packetReader)
        {
            int tankPos = packetReader.ReadByte();
            int weapType = packetReader.ReadByte();
            TankSprite tank = Game1.tanks[tankPos];
            // Receivers only play the load noise, and only when it differs from the tank's current
            // weapon; selectedWeapon itself arrives with the P2P tank records.
            if ((int)tank.selectedWeapon != weapType)
            {
                Game1.playWeaponLoadNoise(weapType, false, (int)tank.position.X, tank);
            }
        }

        //Packet formatting
        //int tank
        //byte type - 0 scared, 1 taunt, 2 death
        //int num
        public static void p2p_send_gameScreen_command_tank_taunt(TankSprite tank, byte type, int num)
        {
            LocalNetGamer sender;
            // Death taunts (type 2) are sent from the host's gamer; other types from the tank's
            // own gamer.
            if (type == 2) //host is the ones that know when they fire/die..
            {
                sender = getLocalNetGamer(networkingEnvMgr.Host.GamerName);
            }
            else
            {
                sender = getLocalNetGamer(tank.netGamer.GamerName);
            }
            foreach (NetGamer n in NetMap.GetPrims(true))
            {
                //We only want to do P2P for this
                NetOutgoingMessage messageToSend = packetMgr.initNewNetMsg(sender, n, Lidgren.Network.NetDeliveryMethod.ReliableUnordered);
                messageToSend.Write((byte)NetMessageType.GAME);
                messageToSend.Write((byte)GAMEUPDTYPE.P2P_TAUNT);
                messageToSend.Write(tank.tankPos);
                messageToSend.Write(type);
                messageToSend.Write(num);
                packetMgr.SendMessage(messageToSend);
            }
        }

        public static void p2p_recieve_gameScreen_command_tank_taunt(ref NetIncomingMessage packetReader)
        {
            int tankPos = packetReader.ReadInt32();
            byte type = packetReader.ReadByte();
            int num = packetReader.ReadInt32();

            // The emote shows with timer value 2. num is 1-based: num 1 picks index 0 of the
            // character's emote table and a voice name ending in -1.
            Game1.tanks[tankPos].emoticonTimer = 2;
            if (type == 0)
            {
                Game1.tanks[tankPos].currentEmoteType = EmoteType.Scared;
                SoundMgr.playVoice(Game1.tanks[tankPos], Game1.tanks[tankPos].emoteCharacterType.ToString() + "-scared-" + num, Game1.tanks[tankPos].position.X);
                Game1.tanks[tankPos].currentEmoteIndex = GameConstants.ScaredEmoteIndicies[Game1.tanks[tankPos].emoteCharacterType][num - 1];
            }
            else if (type == 1)
            {
                Game1.tanks[tankPos].currentEmoteType = EmoteType.Taunt;
                SoundMgr.playVoice(Game1.tanks[tankPos], Game1.tanks[tankPos].emoteCharacterType.ToString() + "-taunt-" + num, Game1.tanks[tankPos].position.X);
                Game1.tanks[tankPos].currentEmoteIndex = GameConstants.TauntEmoteIndicies[Game1.tanks[tankPos].emoteCharacterType][num - 1];
            }
            else if (type == 2)
            {
                //It is a standard death taunt
                Game1.tanks[tankPos].currentEmoteType = EmoteType.Death;
                SoundMgr.playVoice(Game1.tanks[tankPos], Game1.tanks[tankPos].emoteCharacterType.ToString() + "-die-" + num, Game1.tanks[tankPos].position.X);
                Game1.tanks[tankPos].currentEmoteIndex = GameConstants.DeathEmoteIndicies[Game1.tanks[tankPos].emoteCharacterType][num - 1];
            }
            Game1.tanks[tankPos].setSpeechFlip();
        }

        //Packet formatting
        //int tankPos
        //Vector2 where
        public static void p2p_send_gameScreen_command_EMP(TankSprite tank)
        {
            LocalNetGamer hostingGamer = getLocalNetGamer(tank.netGamer.GamerName);
            foreach (NetGamer n in NetMap.GetPrims(true))
            {
                NetOutgoingMessage messageToSend = packetMgr.initNewNetMsg(hostingGamer, n, Lidgren.Network.NetDeliveryMethod.ReliableUnordered);
                messageToSend.Write((byte)NetMessageType.GAME);
                messageToSend.Write((byte)GAMEUPDTYPE.P2P_EMP);
                messageToSend.Write(tank.tankPos);
                messageToSend.Write(tank.position);
                packetMgr.SendMessage(messageToSend);
            }
        }

        public static void p2p_recieve_gameScreen_command_EMP(ref NetIncomingMessage packetReader)
        {
            int tankPos = packetReader.ReadInt32();
            Vector2 pos = packetReader.ReadVector2();

            // Creates the EMP at the sent position for the sending tank position.
            Game1.theGame.createEMP(pos, tankPos);
        }

        //Packet formatting
        //int tankPos
        //Vector2 where
        public static void p2p_send_gameScreen_command_shockwave(TankSprite tank)
        {
            LocalNetGamer hostingGamer = getLocalNetGamer(tank.netGamer.GamerName);
            foreach (NetGamer n in NetMap.GetPrims(true))
            {
                NetOutgoingMessage messageToSend = packetMgr.initNewNetMsg(hostingGamer, n, Lidgren.Network.NetDeliveryMethod.ReliableUnordered);
                messageToSend.Write((byte)NetMessageType.GAME);
                messageToSend.Write((byte)GAMEUPDTYPE.P2P_WAVE);
                messageToSend.Write(tank.tankPos);
                messageToSend.Write(tank.position);
                packetMgr.SendMessage(messageToSend);
            }
        }

        public static void p2p_recieve_gameScreen_command_shockwave(ref NetIncomingMessage packetReader)
        {
            int tankPos = packetReader.ReadInt32();
            Vector2 pos = packetReader.ReadVector2();

            Game1.theGame.createSonicWave(pos, tankPos);
            Game1.tanks[0].sonicWaveVibrationDelayTimer.reset();//doesn't matter which tank.. (default tankpos 0)
            Game1.tanks[0].sonicWaveVibrationDelayTimer.start();
        }

        #endregion

        #endregion

        #region external module state access methods

        //Copy state methods

        private static void writeProjectileData(ProjectileSprite proj, ref NetOutgoingMessage packetWriter)
        {
            //Write basic header data, ID, position, velocity
            packetWriter.Write(proj.projNetID);
            // The player position travels as a signed byte so -1 survives; values outside -1 to
            // MAX_NETWORK_PLAYERS throw.
            if (proj.playerPos < -1 || proj.playerPos > MAX_NETWORK_PLAYERS)
            {
                throw new Exception("WTF BBQ player Pos ");
            }
            packetWriter.Write((sbyte)proj.playerPos);//Support -1
            packetWriter.Write((byte)proj.projectileType);
            // Position and velocity use the short vector encoding with different second arguments;
            // readProjectileData must pass the same arguments.
            packetWriter.WriteVec2Short(proj.position, 1);
            packetWriter.WriteVec2Short(proj.velocity, 2);

            //Do class specific stuff
            if (proj.projectileType == ProjectileType.mine)
            {
                // Type-specific tail: mines add timer, plane-kill tank, fromPlane and Settled;
                // missiles add control flag, active flag, rotation and tank; bombs and large bombs
                // add the parent merv id; other types add nothing.
                packetWriter.WriteDoubleShort(((MineProjectileSprite)proj).mineDetonationTimer.currentTime, 3);
                packetWriter.Write((sbyte)(((MineProjectileSprite)proj).tankPosFromPlaneKill));
                packetWriter.Write(((MineProjectileSprite)proj).fromPlane);
                packetWriter.Write(((MineProjectileSprite)proj).Settled);
            }
            else if (proj.projectileType == ProjectileType.missile)
            {
                packetWriter.Write(((MissileProjectileSprite)proj).controlAllowed);
                // The active flag is true only when the owning tank's activeMissile is this exact
                // missile.
                if (proj.playerPos != -1 && Game1.tanks.Length > proj.playerPos && Game1.tanks[proj.playerPos].activeMissile == proj)
                {
                    packetWriter.Write(true);
                }
                else
                {
                    packetWriter.Write(false);
                }

                packetWriter.WriteFloatShort(proj.rotation, 3);
                packetWriter.Write((byte)(((MissileProjectileSprite)proj).tankPos));
            }
            else if (proj.projectileType == ProjectileType.bomb || proj.projectileType == ProjectileType.largeBomb)
            {
                //Do cluster stuff..
                packetWriter.Write(proj.clusterMervNetId);
            }
        }

        //CAREFUL USING outParams
        private static ProjectileSprite readProjectileData(NetGamer packetSender, ref NetIncomingMessage packetReader, out int projNetId)
        {
            // Reads the whole record, including the type-specific tail, before deciding anything,
            // so every following record stays aligned.
            int projNetID = packetReader.ReadInt32();
            int playerPos = packetReader.ReadSByte();
            // The id is passed out as soon as it is read, so callers see it even when the record
            // creates nothing.
            projNetId = projNetID;
            if (playerPos < -1 || playerPos > MAX_NETWORK_PLAYERS)
            {
                throw new Exception("WTF BBQ player Pos: ");
            }
            ProjectileType projType = (ProjectileType)packetReader.ReadByte();
            Vector2 position = packetReader.ReadVec2Short(1);
            Vector2 velocity = packetReader.ReadVec2Short(2);

            // Default values for fields that a given type does not carry.
            float mineDetonationTimerCurTime = -1;
            int tankPosFromPlaneKill = -1;
            bool fromPlane = false;
            bool real_mine_settled = true;
            bool control_allowed = true;
            bool isActive = false;
            float missileRot = 0;
            int missileTank = -1;
            int clusterMervNetId = -1;

            if (projType == ProjectileType.mine)
            {
                mineDetonationTimerCurTime = (float)packetReader.ReadDoubleShort(3);
                tankPosFromPlaneKill = (int)packetReader.ReadSByte();
                fromPlane = packetReader.ReadBoolean();
                real_mine_settled = packetReader.ReadBoolean();
            }
            else if (projType == ProjectileType.missile)
            {
                control_allowed = packetReader.ReadBoolean();
                isActive = packetReader.ReadBoolean();
                missileRot = packetReader.ReadFloatShort(3);
                missileTank = (int)packetReader.ReadByte();
            }
            else if (projType == ProjectileType.bomb || projType == ProjectileType.largeBomb)
            {
                clusterMervNetId = packetReader.ReadInt32();
            }
            //Could be new projectile, or one that has already been processed..
            if (ProjectileSprite.getProjByNetId(projNetID) == null)
            {
                //New projectile

                //Check to see if wasn't recently deleted..
                if (!recentlyDeletedProjIds.Contains(projNetID) && Game1.theGame.gameBegun)
                {
                    // A new object is built only for an unseen id that was not recently deleted,
                    // and only once the game has begun. It is returned without being added to any
                    // list; addNewProjectiles does that.
                    ProjectileSprite newProj = null;
                    switch (projType)
                    {
                        case ProjectileType.bomb:
                            newProj = new ProjectileSprite(projType, position, velocity, Facing.LEFT, playerPos, projNetID, packetSender);
                            newProj.clusterMervNetId = clusterMervNetId;
                            break;
                        case ProjectileType.largeBomb:
                            newProj = new ProjectileSprite(projType, position, velocity, Facing.LEFT, playerPos, projNetID, packetSender);
                            newProj.clusterMervNetId = clusterMervNetId;
                            break;
                        case ProjectileType.merv:
                            newProj = new ProjectileSprite(projType, position, velocity, Facing.LEFT, playerPos, projNetID, packetSender);
                            break;
                        case ProjectileType.nuke:
                            newProj = new ProjectileSprite(projType, position, velocity, Facing.LEFT, playerPos, projNetID, packetSender);
                            break;
                        case ProjectileType.mine:
                            newProj = new MineProjectileSprite(projType, position, velocity, Facing.LEFT, playerPos, mineDetonationTimerCurTime, null, tankPosFromPlaneKill, fromPlane, projNetID, packetSender);
                            ((MineProjectileSprite)newProj).Settled = real_mine_settled;
                            break;
                        case ProjectileType.missile:
                            MissileProjectileSprite missile = new MissileProjectileSprite(projType, position, velocity, Facing.LEFT, playerPos, projNetID, packetSender);
                            missile.controlAllowed = control_allowed;
                            if (isActive)
                            {
                                // An active missile becomes its owner tank's activeMissile.
                                Game1.tanks[playerPos].activeMissile = missile;
                            }
                            newProj = missile;
                            missile.hostRot = missileRot;
                            missile.tankPos = missileTank;
                            break;
                        default:
                            // Unknown types throw.
                            throw new Exception("Arrrrg, an error");
                    }
                    return newProj;
                }
            }
            //Projectile already exists..
            else
            {
                // Existing projectile: missiles created on this machine keep their local state,
                // and every other case takes the sender's view.
                ProjectileSprite existProj = ProjectileSprite.getProjByNetId(projNetID);

                //Don't update - it will screw with the enforeced action the proj sense has
                bool isState = existProj.projectileType != ProjectileType.missile || (existProj.projectileType == ProjectileType.missile && !ProjCreatedLocally(existProj));
                if (isState)
                {
                    if (existProj.projectileType != ProjectileType.missile)
                    {
                        //Projectiles other than missiles mark this back on
                        existProj.nodeOwner = NodeType.HOST;
                    }

                    if (existProj.projectileType == ProjectileType.mine)
                    {
                        ((MineProjectileSprite)existProj).Settled = real_mine_settled;
                        ((MineProjectileSprite)existProj).mineDetonationTimer.currentTime = mineDetonationTimerCurTime;
                    }
                    else if (existProj.projectileType == ProjectileType.missile)
                    {
                        MissileProjectileSprite existingMissile = ((MissileProjectileSprite)existProj);
                        existingMissile.hostRot = missileRot;
                        existingMissile.tankPos = missileTank;
                        ((MissileProjectileSprite)existProj).controlAllowed = control_allowed;

                        if (isActive)
                        {
                            Game1.tanks[playerPos].activeMissile = (MissileProjectileSprite)existProj;
                        }
                    }
                    // The position is snapped to the received value and also stored as the host
                    // target; the smoothing processor gets the object keyed by the sender.
                    existProj.hostPos = position;
                    existProj.hostVel = velocity;
                    existProj.position = position;
                    existProj.velocity = velocity;
                    lagPosProcessor.AddItem(packetSender, existProj);
                }
            }
            // Null for every existing or suppressed projectile.
            return null;
        }

        //future position for seeing good targets across net
        public static Vector2 getFuturePos(Vector2 pos, Vector2 vel, float framesToAdvance)
        {
            // Constant-gravity step: X moves by vel.X·t and Y by vel.Y·t + ½·Gravity·t². For
            // velocity (2,-3) and t = 10, X gains 20 and Y gains -30 + 50·Gravity.
            pos.Y += (framesToAdvance * vel.Y) + (0.5f * GameVariables.Gravity * framesToAdvance * framesToAdvance);
            pos.X += (framesToAdvance * vel.X);
            return pos;
        }

        private static void writeTankData(TankSprite tank, ref NetOutgoingMessage packetWriter)
        {

            //Important, but not we don't assume any sync, so we have to send all of the raw data..

            packetWriter.Write(tank.tankPos);

            // Field order here is the contract readTankData follows; the optional fields are the
            // dash timer while charging and the suicide timer while running.
            packetWriter.Write((byte)tank.tankstate);
            packetWriter.Write(tank.position);
            packetWriter.Write(tank.velocity);
            packetWriter.Write(tank.rotation);
            packetWriter.Write(tank.energy);
            packetWriter.Write(tank.KnockedDown);
            packetWriter.Write(tank.commandWantedAim);
            packetWriter.Write(tank.shotPower.X);//Could calculate Y from X, so we omit Y
            packetWriter.Write(tank.commandJetpackLift);
            packetWriter.Write(tank.isPrecisionAiming);
            packetWriter.Write(tank.turretAngle);
            packetWriter.Write(tank.isDashCharging);
            if (tank.isDashCharging)
            {
                packetWriter.Write((float)tank.dashTimer.currentTime);
            }
            packetWriter.Write(tank.commandDash);
            packetWriter.Write(tank.commandWeaponChangeChoose);
            packetWriter.Write(tank.isRolling);
            packetWriter.Write((float)tank.changedWeaponIconTranspar);
            packetWriter.Write(tank.fireWaitTimer);
            packetWriter.Write(tank.commandJump);
            packetWriter.Write(tank.commandHop);
            packetWriter.Write(tank.commandSuicide);
            packetWriter.Write(tank.suicideTimer.isRunning);
            if (tank.suicideTimer.isRunning)
            {
                //Suicide timer start time..
                packetWriter.Write((float)tank.suicideTimer.currentTime);
            }
            packetWriter.Write((float)tank.tankBallsTranspar);
            packetWriter.Write(tank.shieldOn);
            packetWriter.Write((float)tank.shieldTimer.currentTime);
            packetWriter.Write(tank.commandMoveDirection);
            packetWriter.Write((int)tank.selectedWeapon);
            packetWriter.Write(tank.hitWhenFlying);
            // Every stock entry is written with no count; the reader sizes its array from
            // GameConstants.MaxAllowedWeapons.
            for (int i = 0; i < tank.weaponsInStock.Length; i++)
            {
                packetWriter.Write(tank.weaponsInStock[i]);
            }

            //Safeguard
            if (NetworkMgr.DO_CHECKBYTES)
            {
                packetWriter.Write((byte)123);
            }
        }

        private static void readTankData(ref NetIncomingMessage packetReader)
        {
            // All fields are read into locals before anything is applied, and then the marker byte
            // is checked.
            int tankPos = packetReader.ReadInt32();
            TankState tankstate = (TankState)packetReader.ReadByte();
            Vector2 pos = packetReader.ReadVector2();
            Vector2 velocity = packetReader.ReadVector2();
            float rotation = packetReader.ReadSingle();
            float energy = packetReader.ReadSingle();
            bool knockedDown = packetReader.ReadBoolean();
            Vector2 commandWantedAim = packetReader.ReadVector2();
            float lastShotPow = packetReader.ReadSingle();
            float commandJetpackLift = packetReader.ReadSingle();
            bool isPrecisionAiming = packetReader.ReadBoolean();
            float turretAngle = packetReader.ReadSingle();
            bool isDashCharging = packetReader.ReadBoolean();
            float dashTimerTime = -1f;
            if (isDashCharging)
            {
                dashTimerTime = packetReader.ReadSingle();
            }
            bool commandDash = packetReader.ReadBoolean();
            bool commandWeaponChangeChoose = packetReader.ReadBoolean();
            bool isRolling = packetReader.ReadBoolean();
            float changedWeaponIconTranspar = packetReader.ReadSingle();
            float fireWaitTimer = packetReader.ReadSingle();
            bool commandJump = packetReader.ReadBoolean();
            bool commandHop = packetReader.ReadBoolean();
            bool commandSuicide = packetReader.ReadBoolean();
            bool suicideTimerRunning = packetReader.ReadBoolean();
            float suicideTimerTime = -1f;
            if (suicideTimerRunning)
            {
                suicideTimerTime = packetReader.ReadSingle();
            }
            float tankBallsTranspar = packetReader.ReadSingle();
            bool shieldOnB = packetReader.ReadBoolean();
            float shieldTime = packetReader.ReadSingle();
            Vector2 commandMoveDirection = packetReader.ReadVector2();

            int selWeap = packetReader.ReadInt32();
            bool hitWhenFlyingB = packetReader.ReadBoolean();
            int[] stockData = new int[GameConstants.MaxAllowedWeapons.Length];
            for (int i = 0; i < stockData.Length; i++)
            {
                stockData[i] = packetReader.ReadInt32();
            }

            if (NetworkMgr.DO_CHECKBYTES)
            {
                byte checkbyte = packetReader.ReadByte();
                if (checkbyte != 123)
                {
                    throw new Exception("Checkbyte Fail!");
                }
            }

            // The record is applied only to an existing tank that has a gamer and is not in
            // recentlyKilledTanks; a skipped record has still been read in full.
            if (tankPos < Game1.tanks.Length && Game1.tanks[tankPos].netGamer != null)
            {
                if (!recentlyKilledTanks.Contains(tankPos))
                {
                    TankSprite t = Game1.tanks[tankPos];
                    string textBlah = t.netGamer.GamerName;
                    t.hostPos = pos;
                    t.hostVel = velocity;
                    // A hurling tank keeps its state, and a local tank's state is never replaced
                    // from the network.
                    if (t.tankstate != TankState.hurling)
                    {
                        if (!isLocalPlayer(t.netGamer.GamerName))//Updating local player is just a bad idea..
                        {
                            t.tankstate = tankstate;
                        }
                    }
                    // Smoothing entries are keyed by the tank's primary gamer.
                    NetGamer remotePrimaryGamer = NetMap.getPrimaryGamer(t.netGamer);
                    t.position = pos;
                    t.velocity = velocity;

                    lagPosProcessor.AddItem(remotePrimaryGamer, t);
                    if (Vector2.DistanceSquared(t.position, pos) > 1000)
                    {
                        t.netDistTooFarCounter++;
                    }
                    else
                    {
                        t.netDistTooFarCounter = 0;
                    }
                    // The first update snaps position, velocity and host targets; the same snap
                    // also happens when the far counter reaches 10.
                    if (!t.networkPosFirstPosUpdate || t.netDistTooFarCounter >= 10)
                    {
                        t.position = pos;
                        t.velocity = velocity;
                        t.prevVelocity = velocity;
                        t.hostVel = velocity;
                        t.hostPos = pos;
                        t.networkPosFirstPosUpdate = true;
                        t.netDistTooFarCounter = 0;
                    }

                    // Aim, power, lift and turret values go into network-prefixed fields rather
                    // than the tank's live ones.
                    t.networkRotation = rotation;
                    t.energy = energy;
                    t.KnockedDown = knockedDown;
                    t.networkWantedAim = commandWantedAim;
                    t.networkWantedShotPower = lastShotPow;
                    t.networkJetpackLift = commandJetpackLift;
                    t.networkCommandPrecisionAim = isPrecisionAiming;
                    t.networkTurretAngle = turretAngle;

                    //Sounds variables for dash..
                    if (!t.isDashCharging && isDashCharging)
                    {
                        // Sounds follow state changes between records, since only state is sent:
                        // charge starting plays spinCharge, charge ending in a roll plays
                        // spinLaunch and stops jetpack noise, and a roll starting plays
                        // spinLaunch.
                        SoundMgr.slidingPlaySoundFromSprite(SoundEffectType.spinCharge, t.position.X, t, true);
                    }
                    else if (t.isDashCharging && !isDashCharging && isRolling)
                    {
                        SoundMgr.slidingPlaySoundFromSprite(SoundEffectType.spinLaunch, t.position.X, t, true);
                        t.stopAllJetpackNoises(false);
                    }
                    else if (!t.isRolling && isRolling)
                    {
                        SoundMgr.slidingPlaySoundFromSprite(SoundEffectType.spinLaunch, t.position.X, t, true);
                    }

                    t.isDashCharging = isDashCharging;
                    if (t.isDashCharging)
                    {
                        t.dashTimer.currentTime = dashTimerTime;
                    }

                    t.networkCommandDash = commandDash;
                    t.netCommandWeaponChangeChoose = commandWeaponChangeChoose;
                    t.isRolling = isRolling;
                    if (t.isRolling)
                    {
                        t.setTankAnimProfile(CurrentAnim.ROLLING);
                    }
                    // A rolling tank cannot stay flying, so it is switched to falling.
                    if (t.isRolling && t.tankstate == TankState.flying)
                    {
                        t.tankstate = TankState.falling;
                    }
                    t.changedWeaponIconTranspar = changedWeaponIconTranspar;
                    t.fireWaitTimer = fireWaitTimer;

                    // If a normal jump was held and the sender now reports it released while
                    // falling, liftoff is forced with the normal jump type.
                    if (t.networkCommandJump && t.curJumpType == TankSprite.JumpType.JUMP && !commandJump && tankstate == TankState.falling)
                    {
                        //Wow, this is a bit unexpected..
                        t.curJumpType = TankSprite.JumpType.JUMP;//Force normal jump
                        t.doLiftoff(true);
                    }
                    // Any release of the jump command ends the jump.
                    if (t.networkCommandJump && !commandJump)
                    {
                        t.knockOffJump();
                    }
                    t.networkCommandJump = commandJump;
                    // The start of a hop stores the turret angle; the end of the hop restores it
                    // after knockOffJump.
                    if (!t.networkCommandHop && commandHop)
                    {
                        //hop just started
                        t.netStoredTurretAngle = t.turretAngle;
                    }
                    if (t.networkCommandHop && !commandHop)
                    {
                        float? turTempStore;
                        turTempStore = null;
                        if (t.netStoredTurretAngle != null)
                        {
                            turTempStore = t.netStoredTurretAngle;
                        }
                        t.knockOffJump();
                        if (turTempStore != null)
                        {
                            t.turretAngle = (float)turTempStore;
                            t.networkTurretAngle = (float)turTempStore;
                        }
                    }
                    t.networkCommandHop = commandHop;

                    t.networkCommandSuicide = commandSuicide;
                    t.suicideTimer.isRunning = suicideTimerRunning;
                    if (t.suicideTimer.isRunning)
                    {
                        t.suicideTimer.currentTime = suicideTimerTime;
                    }
                    t.tankBallsTranspar = tankBallsTranspar;

                    t.shieldOn = shieldOnB;
                    //Because we don't hold shield vars on non-netgamers..
                    t.shieldTimer.isRunning = t.shieldOn;
                    t.shieldTimer.currentTime = shieldTime;
                    t.networkCommandMoveDirection = commandMoveDirection;

                    //Networking stuff
                    t.selectedWeapon = (ProjectileType)selWeap;
                    // Jetpack noises stop on the change from not hit to hit while flying.
                    if (!t.hitWhenFlying & hitWhenFlyingB)
                    {
                        if (t.tankstate == TankState.flying)
                        {
                            t.stopAllJetpackNoises(true);
                        }
                        else
                        {
                            t.stopAllJetpackNoises(false);
                        }
                    }
                    t.hitWhenFlying = hitWhenFlyingB;
                    // The stock array reference is replaced by the newly read array.
                    t.weaponsInStock = stockData;
                }
            }
        }

        private static void writeTankStatusData(TankSprite tank, ref NetOutgoingMessage packetWriter)
        {
            // Status record: dead flag, state, position and velocity only when hurling, health,
            // money, then the marker byte.
            packetWriter.Write(tank.Dead);
            packetWriter.Write((byte)tank.tankstate);
            if (tank.tankstate == TankState.hurling)
            {
                packetWriter.Write(tank.position);
                packetWriter.Write(tank.velocity);
            }
            packetWriter.Write(tank.health);
            packetWriter.Write(tank.money);

            //Safeguard
            if (NetworkMgr.DO_CHECKBYTES)
            {
                packetWriter.Write((byte)123);
            }
        }

        private static void readTankStatusData(ref NetIncomingMessage packetReader, int tankPos)
        {
            bool isDead = packetReader.ReadBoolean();
            TankState tankstate = (TankState)packetReader.ReadByte();
            Vector2 pos = Vector2.Zero;
            Vector2 vel = Vector2.Zero;
            if (tankstate == TankState.hurling)
            {
                pos = packetReader.ReadVector2();
                vel = packetReader.ReadVector2();
            }
            float health = packetReader.ReadSingle();
            int money = packetReader.ReadInt32();

            if (NetworkMgr.DO_CHECKBYTES)
            {
                byte checkbyte = packetReader.ReadByte();
                if (checkbyte != 123)
                {
                    throw new Exception("Checkbyte Fail!");
                }
            }

            if (tankPos < Game1.tanks.Length)//Tank count may differ on round change
            {
                // Recently killed tanks ignore status updates.
                if (!recentlyKilledTanks.Contains(tankPos))
                {
                    Game1.tanks[tankPos].health = health;
                    Game1.tanks[tankPos].money = money;
                    // A tank that suicided on the network keeps its dead state.
                    if (!Game1.tanks[tankPos].networkHasSuicided)
                    {
                        Game1.tanks[tankPos].netSetDead(isDead);
                    }
                    // Only the hurling state is taken from the host, with its position and
                    // velocity as targets; other states are left to the local state machine.
                    if (tankstate == TankState.hurling)
                    {
                        Game1.tanks[tankPos].tankstate = tankstate;//Left to state machine..
                    }
                    if (tankstate == TankState.hurling)
                    {
                        Game1.tanks[tankPos].hostPos = pos;
                        Game1.tanks[tankPos].hostVel = vel;
                    }
                }
            }
        }

        /// <summary>
        /// Is needed for crate sync, plus consumes potential cpu with lots of networking..
        /// </summary>
        private static void writePlaneData(ref NetOutgoingMessage packetWriter)
        {
            //Only changes when active, and can only go from active to not..not the other way..

            packetWriter.Write(Game1.plane.isActive);
            // Facing is sent as one bool: true means LEFT.
            bool isFlipped = (Game1.plane.flyingDirection == Facing.LEFT);
            packetWriter.Write(isFlipped);

            packetWriter.WriteVec2Short(Game1.plane.position, 1);
            packetWriter.WriteVec2Short(Game1.plane.velocity, 2);

            packetWriter.Write((byte)Game1.plane.planeState);
        }

        /// <summary>
        /// Is needed for crate sync, plus consumes potential cpu with lots of networking..
        /// </summary>
        /// <returns></returns>
        private static void readPlaneData(ref NetIncomingMessage packetReader)
        {
            bool isactive = packetReader.ReadBoolean();
            Facing facing;
            if (packetReader.ReadBoolean())
            {
                facing = Facing.LEFT;
            }
            else
            {
                facing = Facing.RIGHT;
            }
            Vector2 pos = packetReader.ReadVec2Short(1);
            Vector2 vel = packetReader.ReadVec2Short(2);

            //Enforce
            if (Game1.plane.isActive && !isactive)
            {
                // When the host reports the plane gone while it is still active here, it is
                // deactivated, with an impact sound if it was crashing.
                if (Game1.plane.planeState == PlaneState.Crashing)
                {
                    SoundMgr.slidingPlaySound(SoundEffectType.mediumHit, Game1.plane.position.X);
                }
                Game1.plane.setInactive();
            }
            Game1.plane.hostPos = pos;
            Game1.plane.flyingDirection = facing; Game1.plane.hostVel = vel;
            // Plane position and velocity are snapped on every snapshot and also stored as host
            // targets.
            Game1.plane.position = pos;
            Game1.plane.velocity = vel;
            PlaneState planeState = (PlaneState)packetReader.ReadByte();
            // Entering Crashing from Normal restarts the plane's sounds with the crash sound; any
            // other state is copied directly.
            if (Game1.plane.planeState == PlaneState.Normal && planeState == PlaneState.Crashing)
            {
                SoundMgr.stopSpriteSounds(Game1.plane, false);
                SoundMgr.slidingPlaySoundFromSprite(SoundEffectType.planeCrashing, Game1.plane.position.X, Game1.plane, true);
                Game1.plane.planeState = PlaneState.Crashing;
            }
            else
            {
                Game1.plane.planeState = planeState;
            }
            // Smoothing for the plane is keyed by the host gamer.
            lagPosProcessor.AddItem(networkingEnvMgr.Host, Game1.plane);
        }

        private static void readCloudData(ref NetIncomingMessage packetReader)
        {
            //Initial/incidental cloud data, we don't really care much about
            if (packetReader.ReadBoolean())
            {
                // Only the last sixth of the clouds travel: with 12 clouds, indexes 10 and 11.
                // Both machines need the same cloud count.
                for (int i = Game1.theGame.clouds.Length * 5 / 6; i < Game1.theGame.clouds.Length; i++)
                {
                    Vector2 pos = packetReader.ReadVector2();
                    Game1.theGame.clouds[i].hostPos = pos;
                    Game1.theGame.clouds[i].scale = packetReader.ReadSingle();
                }
            }
        }

        private static void writeCloudData(ref NetOutgoingMessage packetWriter)
        {
            // Cloud data is included only on woodland landscapes, signalled by one bool.
            bool writeCloudInfo = GameVariables.landscapeType == LandscapeType.Woodland;
            packetWriter.Write(writeCloudInfo);
            if (writeCloudInfo)
            {
                for (int i = Game1.theGame.clouds.Length * 5 / 6; i < Game1.theGame.clouds.Length; i++)
                {
                    packetWriter.Write(Game1.theGame.clouds[i].position);
                    packetWriter.Write(Game1.theGame.clouds[i].scale);
                }
            }
        }

        private static void writeCrateData(ref NetOutgoingMessage packetWriter)
        {
            //First find out which crates are active..
            int numActiveCrates = 0;
            // Active crates are counted first because the count is written before the records.
            foreach (Sprite c in Game1.theGame.crates)
            {
                if (((Crate)c).IsActive)
                {
                    numActiveCrates++;
                }
            }

            // The count is written as a byte, so it must stay below 256.
            packetWriter.Write((byte)numActiveCrates);
            foreach (Crate cr in Game1.theGame.crates)
            {
                if (cr.IsActive)
                {
                    packetWriter.Write(cr.crateNetID);
                    packetWriter.Write((byte)cr.crateType);
                    packetWriter.Write(cr.position);
                    packetWriter.Write(cr.velocity);
                    // Portal time, or 0 when not portalling; the reader treats any value above 0
                    // as a running portal.
                    if (cr.isPortalling)
                    {
                        packetWriter.Write((float)cr.portal.timer.currentTime);
                    }
                    else
                    {
                        packetWriter.Write((float)0);
                    }
                    packetWriter.Write(cr.settled);
                }
            }
        }

        //Returns the ids of all crates on the host
        private static List<int> readCrateData(ref NetIncomingMessage packetReader)
        {
            // Returns every crate id in the snapshot, including unmatched or suppressed ones, so
            // removeInactiveCrates keeps them.
            int crCount = (int)packetReader.ReadByte();
            List<int> allCrateIdsOnHost = new List<int>();
            for (int i = 0; i < crCount; i++)
            {
                int cratenetId = packetReader.ReadInt32();
                allCrateIdsOnHost.Add(cratenetId);
                CrateType crateType = (CrateType)packetReader.ReadByte();
                Vector2 pos = packetReader.ReadVector2();
                Vector2 vel = packetReader.ReadVector2();
                float portalTimerVal = packetReader.ReadSingle();
                bool settled = packetReader.ReadBoolean();

                Crate match = getCrateById(cratenetId);
                if (match != null)
                {
                    //Therefore we don't need to instantiate, just update
                    match.hostPos = pos;
                    match.hostVel = vel;

                    // A positive portal time creates the portal if needed and sets its timer
                    // running; otherwise any portal is dropped.
                    if (portalTimerVal > 0)
                    {
                        if (match.portal == null)
                        {
                            match.portal = new Portal(pos, match);
                        }
                        match.portal.timer.currentTime = portalTimerVal;
                        match.portal.timer.isRunning = true;
                    }
                    else
                    {
                        match.portal = null;
                    }

                    match.settled = settled;
                    if (settled)//Only interfere too much when settled
                    {
                        match.position = pos;
                        match.velocity = vel;
                    }
                }
                else
                {
                    //Instantiate, we checked to see if we'd made it recently, if not we make it now (could be we made this same crate at
                    //different points of host time calculation)
                    if (!recentlyDeletedCrates.Contains(cratenetId))
                    {
                        // A missing crate is created unless its id was recently deleted.
                        match = new Crate(pos, Game1.crate_energy, portalTimerVal > 0, cratenetId, crateType);
                        Game1.theGame.crates.Add(match);
                    }
                }
            }
            return allCrateIdsOnHost;
        }

        /// <summary>
        /// Writes each EMP's and each sonic wave's position and lifetime, each list preceded by its
        /// count.
        /// </summary>
        private static void writeSpecialsData(ref NetOutgoingMessage packetWriter)
        {
            //Write EMP
            packetWriter.Write(Game1.EMPs.Count);
            for (int i = 0; i < Game1.EMPs.Count; i++)
            {
                packetWriter.Write(Game1.EMPs[i].position);
                packetWriter.Write(Game1.EMPs[i].lifetime);
            }

            //Write SonicWave
            packetWriter.Write(Game1.SonicWaves.Count);
            for (int i = 0; i < Game1.SonicWaves.Count; i++)
            {
                packetWriter.Write(Game1.SonicWaves[i].position);
                packetWriter.Write(Game1.SonicWaves[i].lifetime);
            }
        }

        private static void removeInactiveProjectiles(List<int> allActiveProjIds, bool doExplosion, List<int> typesToIgnore, NetGamer packetSender)
        {

            // Gathers the projectile lists whose type is not in typesToIgnore.
            List<Sprite> allProjsToCheck = new List<Sprite>();
            if (!typesToIgnore.Contains((int)ProjectileType.bomb))
            {
                allProjsToCheck.AddRange(Game1.theGame.bombs);
            }
            if (!typesToIgnore.Contains((int)ProjectileType.largeBomb))
            {
                allProjsToCheck.AddRange(Game1.theGame.largeBombs);
            }
            if (!typesToIgnore.Contains((int)ProjectileType.mine))
            {
                allProjsToCheck.AddRange(Game1.theGame.mines);
            }
            if (!typesToIgnore.Contains((int)ProjectileType.merv))
            {
                allProjsToCheck.AddRange(Game1.theGame.mervs);
            }
            if (!typesToIgnore.Contains((int)ProjectileType.missile))
            {
                allProjsToCheck.AddRange(Game1.theGame.missiles);
            }
            if (!typesToIgnore.Contains((int)ProjectileType.nuke))
            {
                allProjsToCheck.AddRange(Game1.theGame.nukes);
            }

            foreach (ProjectileSprite p in allProjsToCheck)
            {
                // A missile is judged only against snapshots from the gamer that created it; other
                // types against any sender.
                bool isState = p.projectileType != ProjectileType.missile || (p.projectileType == ProjectileType.missile && packetSender == p.netCreator);
                // Removed when it is active, judged by this sender, missing from the sender's list
                // and not owned locally.
                if (p.active && isState && !allActiveProjIds.Contains(p.projNetID) && !NetworkMgr.isProjLocal(p))
                {
                    if (p.projectileType == ProjectileType.missile)
                    {
                        ((MissileProjectileSprite)p).detachFromTank();
                    }
                    // Explosion effects happen only when requested and only on screen.
                    if (doExplosion && Game1.isOnScreen(p.position))
                    {
                        Game1.theGame.makeCrater(p.craterSize, p.position, true, p, false, true, -1);
                        if (p.projectileType == ProjectileType.nuke)
                        {
                            CollisionChecker.doNukeEffects(p.position);
                        }
                    }
                    p.setInactive(false);
                }
            }
        }

        //This function removes crates that are on the client yet not on the host
        private static void removeInactiveCrates(List<int> allActiveCrateIds, bool doExplosion)
        {
            // Active crates missing from the host's list are removed once: effects if on screen, a
            // cleanup timer, the delete list and the recent queue.
            foreach (Crate c in Game1.theGame.crates)
            {
                if (c.IsActive)//We only check active crates
                {
                    if (!allActiveCrateIds.Contains(c.crateNetID))
                    {
                        if (doExplosion && Game1.isOnScreen(c.position))//Don't waste explosions off the edge..
                        {
                            bool wasRecentlyDeleted = recentlyDeletedCrates.Contains(c.crateNetID) || NetworkMgr.DeletedCrateIdsArchive.Contains(c.crateNetID);
                            // Chunks are shown only if the crate was not already recorded as
                            // deleted.
                            Game1.theGame.crateDestroyEffect(c, false, !wasRecentlyDeleted, Vector2.Zero);
                        }
                        c.setInactive();
                        // After CRATE_HIT_ERROR_RECREATE_TIME, Update moves this id from the
                        // recent queue to the archive.
                        NetworkMgr.crateDirHitIdRemovers.Add(new Timer(NetworkMgr.CRATE_HIT_ERROR_RECREATE_TIME, true, c.crateNetID));
                        Game1.deleteList.Add(c);
                        Game1.removeStuffOnDeleteListFLAG = true;
                        recentlyDeletedCrates.Enqueue(c.crateNetID);
                    }
                }
            }
        }

        private static void removeAllProjectiles()
        {
            // Deactivates every projectile of every type without explosions; used between rounds.
            List<Sprite> allProjsToCheck = new List<Sprite>();
            allProjsToCheck.AddRange(Game1.theGame.bombs);
            allProjsToCheck.AddRange(Game1.theGame.largeBombs);
            allProjsToCheck.AddRange(Game1.theGame.mines);
            allProjsToCheck.AddRange(Game1.theGame.mervs);
            allProjsToCheck.AddRange(Game1.theGame.missiles);
            allProjsToCheck.AddRange(Game1.theGame.nukes);
            foreach (Sprite p in allProjsToCheck)
            {
                ((ProjectileSprite)p).setInactive(false);
            }
        }

        public static bool isProjLocal(ProjectileSprite proj)
        {
            // Missiles count as local when their id is in this node's range; other projectiles
            // when their nodeOwner equals this node's type, which readProjectileData sets to HOST
            // on every update of an existing one.
            bool mproj = proj.projectileType == ProjectileType.missile && ProjCreatedLocally((ProjectileSprite)proj);
            bool projLocal = proj.projectileType != ProjectileType.missile && proj.nodeOwner == NetMap.NodeType;
            if (mproj || projLocal)//missile created by this client, so any updates can be discarded - it's more accurate..
            {
                return true;
            }
            return false;
        }

        public static bool ProjCreatedLocally(ProjectileSprite proj)
        {
            // This node owns ids from its start up to, but not including, start + 357913941: with
            // start 357913941, ids 357913941 to 715827881.
            int currentStartIndex = projectileStartIndex + (0x7FFFFFFF / 6);//The real distance
            if (proj.projNetID >= projectileStartIndex && proj.projNetID < currentStartIndex)
            {
                return true;
            }
            return false;
        }

        //Needs to include recently deleted projectiles so we don't recreate on client..
        private static void addNewProjectiles(NetGamer packetSender, List<ProjectileSprite> projectiles)
        {
            List<int> clusterMervIds = new List<int>();
            List<ProjectileSprite> mervsToAdd = new List<ProjectileSprite>();
            //different types of projs get separate processing
            foreach (ProjectileSprite proj in projectiles)
            {
                // Projectiles whose parent merv id is recently deleted are skipped.
                if (!recentlyDeletedProjIds.Contains(proj.clusterMervNetId))
                {
                    // Most types join their game list at once; mervs wait until the cluster
                    // children in this batch are known.
                    switch (proj.projectileType)
                    {
                        case ProjectileType.bomb:
                            Game1.theGame.bombs.Add(proj);
                            break;
                        case ProjectileType.largeBomb:
                            Game1.theGame.largeBombs.Add(proj);
                            break;
                        case ProjectileType.merv:
                            mervsToAdd.Add(proj);
                            break;
                        case ProjectileType.nuke:
                            Game1.theGame.nukes.Add(proj);
                            break;
                        case ProjectileType.mine:
                            Game1.theGame.mines.Add(proj);
                            break;
                        case ProjectileType.missile:
                            Game1.theGame.missiles.Add(proj);
                            break;
                    }

                    //Cluster/nonClusterStuff
                    bool isClusterProj = !(proj.clusterMervNetId == -1);
                    if (isClusterProj)
                    {
                        lagPosProcessor.AddItem(packetSender, proj);

                        //This is again different from the non-clusters because the clusters need to be processed as mervs preclude them
                        int mervIdForCluster = proj.clusterMervNetId;
                        //If not already added, add to special pendingdeletes list..
                        if (mervIdForCluster != -1)
                        {
                            // Cluster children record each parent merv id once.
                            if (!clusterMervIds.Contains(mervIdForCluster))
                            {
                                clusterMervIds.Add(proj.clusterMervNetId);
                            }
                        }
                    }
                    if (!isClusterProj)
                    {
                        // Every projectile kept from the batch is handed to the smoothing
                        // processor.
                        lagPosProcessor.AddItem(packetSender, proj);
                    }
                    //if is a non-cluster type of projectile..
                    //if is not a merv..
                    //if is not local..
                    //if is not already deleted..
                    if (!isClusterProj && proj.projectileType != ProjectileType.merv && !ProjCreatedLocally(proj) && !DeletedProjIdsArchive.Contains(proj.projNetID))
                    {
                        // The creation sound plays only for non-cluster, non-merv projectiles that
                        // were not created here and are not already archived.
                        doProjCreationSound(proj);
                    }
                }
            }
            //merv mess - if a merv is already covered by a cluster id mention then it doesn't need to re-entrant
            foreach (ProjectileSprite merv in mervsToAdd)
            {
                // A merv that is the parent of children in this batch is not added, since it has
                // already split.
                if (!clusterMervIds.Contains(merv.projNetID))
                {
                    Game1.theGame.mervs.Add(merv);
                    doProjCreationSound(merv);
                }
            }
            //merv processing end

            //Cluster mess
            foreach (int triggeredMervId in clusterMervIds)
            {
                if (triggeredMervId != -1)//Must use these elements
                {
                    // Each parent merv is queued as deleted and, if still active here, shown
                    // bursting: 10 smoke puffs at offsets from -10 to 9, a detonate sound, then
                    // deactivation.
                    recentlyDeletedProjIds.Enqueue(triggeredMervId);
                    //Find that sprite and just set it inactive without an explosion (that way we won't have to bother
                    //modifying the deletelist with the proj's netId, or anything like that - passing does just fine)
                    ProjectileSprite toActivate = ProjectileSprite.getProjByNetId(triggeredMervId);
                    if (toActivate != null)
                    {
                        if (toActivate.active)
                        {
                            //Do mervdetonate effect..
                            Color sm = new Color();
                            if (toActivate.playerPos >= 0)
                            {
                                // Smoke colour is halfway between the owner's colour and white,
                                // e.g. red (1,0,0) gives (1,0.5,0.5); mervs with no owner use
                                // light grey.
                                sm = new Color((Game1.tanks[toActivate.playerPos].color.ToVector3() + Vector3.One) / 2);
                            }
                            else
                            {
                                sm = Color.LightGray;//!! because we don't know who's mines they are, just something that contrasts..
                            }
                            for (int s = 0; s < 10; s++)
                            {
                                new SmokeParticle(new Vector2(toActivate.drawPosition.X + Game1.random.Next(-10, 10), toActivate.drawPosition.Y + Game1.random.Next(-10, 10)),
                                    new Vector2(0, 0), 0, 5, sm, Size.large);
                            }
                            SoundMgr.slidingPlaySound(SoundEffectType.mervDetonate, toActivate.drawPosition.X);
                            toActivate.setInactive(false);//Just set as a catch all for mervs deleted on client but not on host
                        }
                    }
                }
            }
            //Cluster end.
        }

        private static void doProjCreationSound(ProjectileSprite proj)
        {
            //Some exceptions..
            switch (proj.projectileType)
            {
                case ProjectileType.bomb:
                    SoundMgr.slidingPlaySound(SoundEffectType.fireWeaponSmall, proj.position.X);
                    break;
                case ProjectileType.largeBomb:
                    SoundMgr.slidingPlaySound(SoundEffectType.fireWeapon, proj.position.X);
                    break;
                case ProjectileType.merv:
                    SoundMgr.slidingPlaySound(SoundEffectType.fireWeapon_merv, proj.position.X);
                    break;
                case ProjectileType.nuke:
                    SoundMgr.slidingPlaySound(SoundEffectType.nukeFire, proj.position.X);
                    break;
                case ProjectileType.mine:
                    // Mines dropped by the plane are silent.
                    if (!((MineProjectileSprite)proj).fromPlane)
                    {
                        SoundMgr.slidingPlaySound(SoundEffectType.fireMine, proj.position.X);
                    }
                    break;
                case ProjectileType.missile:
                    SoundMgr.slidingPlaySound(SoundEffectType.Missile, proj.position.X);
                    break;
            }
        }
        private static bool isSignedInLocally(String gamertag)
        {
            bool signedIn = false;
            // Compares against the gamertags of gamers signed in on this machine, through the XNA
            // SignedInGamers collection.
            foreach (SignedInGamer gamer in Gamer.SignedInGamers)
            {
                if (gamer.Gamertag == gamertag)
                {
                    signedIn = true;
                    break;
                }
            }
            return signedIn;
        }
        #endregion

        #region Public utilities
        /// <summary>
        /// End-of-session reset: clears the guards, drops the NetMap, refills the existing slot
        /// array with empty slots, and resets the environment manager if it is still in a game.
        /// </summary>
        public static void Reset()
        {
            //Clear static list
            recentlyDeletedCrates.Clear();
            recentlyDeletedProjIds.Clear();
            NetworkMgr.recentlyKilledTanks.Clear();
            NetworkMgr.DeletedProjIdsArchive.Clear();
            NetworkMgr.DeletedCrateIdsArchive.Clear();

            Game1.theGame.playerThatLeftNetworkGame = null;
            NetMap = null;
            for (int s = 0; s < slots.Length; s++)
            {
                slots[s] = new LobbyRoomSlot();
            }
            if (networkingEnvMgr.IsInActiveNetworkGame())
            {
                networkingEnvMgr.Reset();
            }
        }

        public static void displayClientKickMessage(KickReason reason)
        {
            // Each kick reason maps to its own overlay; unknown reasons throw.
            switch (reason)
            {
                case KickReason.NO_SPACE:
                    Game1.theGame.showOverlay(Translator.theTranslator.get(LangPhrase.OVERLAY_KICKNOSPACE_HEADER), Translator.theTranslator.get(LangPhrase.OVERLAY_KICKNOSPACE_TEXT));
                    break;
                case KickReason.HOST_KICKED:
                    Game1.theGame.showOverlay(Translator.theTranslator.get(LangPhrase.OVERLAY_KICKGEN_HEADER), Translator.theTranslator.get(LangPhrase.OVERLAY_KICKFORCED_TEXT));
                    break;
                case KickReason.TIMEOUT:
                    Game1.theGame.showOverlay(Translator.theTranslator.get(LangPhrase.OVERLAY_KICKGEN_HEADER), Translator.theTranslator.get(LangPhrase.OVERLAY_KICKIDLE_TEXT));
                    break;
                case KickReason.INIT_PROBLEM:
                    Game1.theGame.showOverlay(Translator.theTranslator.get(LangPhrase.OVERLAY_KICKGEN_HEADER), Translator.theTranslator.get(LangPhrase.OVERLAY_KICKINITCRASH_TEXT));
                    break;
                default:
                    throw new Exception("Error: Unknown kick reason");
            }
        }

        public static bool isSpaceInSession(int index, int numPlayers)
        {
            // Player counts are stored as strings and parsed here; there is space when the current
            // count is below the maximum.
            int currentNum = Convert.ToInt32(availableGames[index].CurrentNumPlayers);
            int maxNum = Convert.ToInt32(availableGames[index].MaxAllowedPlayers);
            if (availableGames != null && availableGames.Count > 0 && currentNum < maxNum)
            {
                return true;
            }
            return false;
        }

        public static int getSlotIndexFromGamertag(String tag)
        {
            // Returns the first slot whose gamertag matches, or -1.
            for (int s = 0; s < slots.Length; s++)
            {
                if (slots[s].gamertag.Equals(tag))
                {
                    return s;
                }
            }
            return -1;
        }

        public static int getTankPosFromGamertag(String tag)
        {
            // Returns the first tank whose gamer name matches, skipping tanks with no gamer; -1 if
            // none matches.
            for (int s = 0; s < Game1.tanks.Length; s++)
            {
                if (Game1.tanks[s].netGamer != null && Game1.tanks[s].netGamer.GamerName.Equals(tag))
                {
                    return s;
                }
            }
            return -1;
        }

        public static PlayerIndex? getPlayerIndex(LobbyRoomSlot slot)
        {
            // Controller of the signed-in gamer whose gamertag matches the slot's, or null.
            foreach (SignedInGamer x in Gamer.SignedInGamers)
            {
                if (slot.gamertag.Equals(x.Gamertag))
                {
                    return x.PlayerIndex;
                }
            }
            return null;
        }

        public static LocalNetGamer getLocalNetGamer(String tag)
        {
            // Null when no local gamer has that name; most send paths pass the result straight to
            // initNewNetMsg.
            foreach (LocalNetGamer g in networkingEnvMgr.LocalGamers)
            {
                if (g.GamerName == tag)
                {
                    return g;
                }
            }
            return null;
        }

        public static LocalNetGamer getLocalNetGamer(PlayerIndex pIndex)
        {
            // Local gamer bound to the given controller, or null.
            foreach (LocalNetGamer g in networkingEnvMgr.LocalGamers)
            {
                if (g.controllerNum == pIndex)
                {
                    return g;
                }
            }
            return null;
        }

        public static NetGamer getNetGamer(String tag)
        {
            // Searches both local and remote gamers; null if none matches.
            foreach (NetGamer g in networkingEnvMgr.GetNetGamers(NetGamerType.ALL))
            {
                if (g.GamerName == tag)
                {
                    return g;
                }
            }
            return null;
        }

        public static bool recievedAnyUpd(TankSprite tank)
        {
            // False when the tank's gamer has no primary in the map, and true for local groups.
            // Otherwise true only after at least one P2P tank packet was accepted, since UDP_INDEX
            // values start at 1.
            NetGamer pr = NetMap.getPrimaryGamer(tank.netGamer);
            if (pr == null)
            {
                return false;
            }
            if (isLocalPlayer(pr.GamerName))
            {
                return true;
            }
            else if (!lastRec_UDPindx.ContainsKey(pr) || lastRec_UDPindx[pr][GAMEUPDTYPE.UDP_P2P_TANK] == 0)
            {
                return false;
            }
            return true;
        }

        public static int numFreeSlots()
        {
            int available = 0;
            // Counts OPEN slots.
            for (int s = 0; s < slots.Length; s++)
            {
                if (slots[s].LobbyRoomSlotState == LobbyRoomSlotState.OPEN)
                {
                    available++;
                }
            }
            return available;
        }
        public static int numRemoteSlots()
        {
            int remote = 0;
            for (int s = 0; s < slots.Length; s++)
            {
                // Counts occupied slots whose gamer is not local.
                if (slots[s].LobbyRoomSlotState == LobbyRoomSlotState.OCCUPIED && !slots[s].Gamer.IsLocal)
                {
                    remote++;
                }
            }
            return remote;
        }

        public static int numPlayers()
        {
            int num = 0;
            // Counts every occupied slot.
            for (int s = 0; s < slots.Length; s++)
            {
                if (slots[s].LobbyRoomSlotState == LobbyRoomSlotState.OCCUPIED)
                {
                    num++;
                }
            }
            return num;
        }

        //Defines the amount of slots available for players, regardless of amount of players actually present..
        public static int getRoomCapacity()
        {
            // Every slot that is not CLOSED counts, so with two closed slots the capacity is 4.
            int cap = 0;
            for (int s = 0; s < slots.Length; s++)
            {
                if (slots[s].LobbyRoomSlotState != LobbyRoomSlotState.CLOSED)
                {
                    cap++;
                }
            }
            return cap;
        }

        public static bool isNetsession()
        {
            // Null-safe form of IsNetworkGame.
            if (networkingEnvMgr != null && networkingEnvMgr.IsInActiveNetworkGame())
            {
                return true;
            }
            return false;
        }

        public static bool isLocalPlayer(string gamertag)
        {
            // Compares names against this machine's local gamers only.
            foreach (LocalNetGamer g in networkingEnvMgr.LocalGamers)
            {
                if (g.GamerName == gamertag)
                {
                    return true;
                }
            }
            return false;
        }

        public static SignedInGamer getSignedInGamer(String gamertag)
        {
            foreach (SignedInGamer sig in Gamer.SignedInGamers)
            {
                if (sig.Gamertag.Equals(gamertag))
                {
                    return sig;
                }
            }
            return null;
        }

        public static bool isHost(String gamertag)
        {
            // Compares with the environment's host gamer name.
            return networkingEnvMgr.Host.GamerName.Equals(gamertag);
        }

        public static List<LobbyRoomSlot> getOccupiedSlots()
        {
            // A fresh list of occupied slots, in slot order.
            List<LobbyRoomSlot> player = new List<LobbyRoomSlot>();
            foreach (LobbyRoomSlot s in slots)
            {
                if (s.LobbyRoomSlotState == LobbyRoomSlotState.OCCUPIED)
                {
                    player.Add(s);
                }
            }
            return player;
        }

        public static void resetProjAutoIndex()
        {
            // Moves the projectile counter to this node's range start; projectileStartIndex must
            // already be set for the round.
            curProjAutoIndex = projectileStartIndex;
        }
        private static Crate getCrateById(int theId)
        {
            // Linear search over all crates, active or not; null if none matches.
            foreach (Crate c in Game1.theGame.crates)
            {
                if (c.crateNetID == theId)
                {
                    return c;
                }
            }
            return null;
        }

        private static string getNextAdditionalGamerName(NetGamer primaryGamer)
        {
            string pref = primaryGamer.GamerName;
            // Additional gamers are named primary_N, so a primary name containing an underscore is
            // rejected.
            if (pref.Contains("_"))
            {
                throw new Exception("Error: This function expects a primary gamer name");
            }
            int i = 1;

            string toTest;
            // Tries _1, _2 and so on, returning the first name not in use; e.g. Bob with Bob_1
            // taken gives Bob_2.
            do
            {
                toTest = pref + "_" + i;
                i++;
            } while (getNetGamer(toTest) != null);

            return toTest;
        }

        public static bool areAllClientsLoaded()
        {
            // Compares the number of CL_LOADED senders with the number of primaries in the map.
            return remotePrimaryClientsThatAreLoaded.Count == NetMap.GetPrims(true).Count;

        }

        public static void forceDropNonLoadedPlayers()
        {
            // Kicks, with INIT_PROBLEM, every remote gamer not in the loaded list.
            List<NetGamer> remotes = networkingEnvMgr.GetNetGamers(NetGamerType.REMOTE);
            List<NetGamer> toRem = new List<NetGamer>();
            foreach (NetGamer n in remotes)
            {
                if (!remotePrimaryClientsThatAreLoaded.Contains(n))
                {
                    toRem.Add(n);
                }
            }
            foreach (NetGamer torem in toRem)
            {
                networkingEnvMgr.Kick(torem, KickReason.INIT_PROBLEM);
            }
        }

        public static void removeDroppedTanks()
        {
            // Removes dropped tanks and then renumbers: tanks 0 to 3 with tank 1 dropped become 0
            // to 2.
            List<TankSprite> updatedTanks = Game1.tanks.ToList<TankSprite>();
            foreach (TankSprite remot in droppedPlayers)
            {
                updatedTanks.Remove(remot);
            }
            Game1.tanks = updatedTanks.ToArray();
            // A winner index past the new end resets to 0.
            if (Game1.tanks.Length < (Game1.theGame.roundWinner + 1))
            {
                Game1.theGame.roundWinner = 0;
            }
            Game1.theGame.numberOfPlayers = updatedTanks.Count;
            for (int i = 0; i < Game1.tanks.Length; i++)
            {
                Game1.tanks[i].tankPos = i;
            }
            // With one tank left, the played-rounds count jumps to the game's total number of
            // rounds.
            if (Game1.tanks.Length == 1)
            {
                Game1.theGame.numberOfRoundsPlayed = (int)GameVariables.NumberOfRoundsPerGame;
            }
        }

        //Guaranteed consistency on network state
        public static bool isWinnerLocal()
        {
            // Same winner test as updateSubFunc: true only if the winner tank's gamer is local.
            bool isWinner = false;
            foreach (TankSprite t in Game1.tanks)
            {
                if (t.tankPos == Game1.theGame.roundWinner)
                {
                    if (!t.netGamer.IsLocal)
                    {
                        break;
                    }
                    else
                    {
                        isWinner = true;
                    }
                }
            }
            return isWinner;
        }

        public static void updateAvailableGames()
        {
            networkingEnvMgr.UpdateAvailableGames();
        }

        public static bool isCurrentlySearchingLobbies()
        {
            return networkingEnvMgr.IsSearchingForLobbies;
        }

        public static long getTimestampMillis()
        {
            // Milliseconds since the Unix epoch, in UTC.
            DateTime epochStart = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            long currentEpochTime = (long)(DateTime.UtcNow - epochStart).TotalMilliseconds;
            return currentEpochTime;
        }

        public static void initDebugLobbyRooms()
        {
            // Four passes each append the same four entries, sixteen in total.
            for (int i = 0; i < 4; i++)
            {
                availableGames.Add(new LobbyGameInfo("", "TESTHOST_ONE", "Mirror Lottery", "1", "4", "20", "NO"));
                availableGames.Add(new LobbyGameInfo("", "TESTHOST_TWO", "Basic Survival", "1", "4", "20", "NO"));
                availableGames.Add(new LobbyGameInfo("", "TestHost3", "Mayhem", "2", "4", "20", "YES"));
                availableGames.Add(new LobbyGameInfo("", "TestHostFour", "Lottery", "3", "3", "10", "NO"));
            }
        }
        #endregion
    }
}
