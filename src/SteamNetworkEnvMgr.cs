using System;
using System.Text;
using System.Collections.Generic;
using System.Threading;
using System.Diagnostics;
using Lidgren.Network;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Steamworks;

namespace RoboCritters
{
    /// <summary>
    /// Callbacks and call results registered in the constructor are dispatched from
    /// SteamAPI.RunCallbacks at the end of Update, so their handlers run on the thread calling
    /// Update and inside its lock on this object.
    /// </summary>
    class SteamNetworkEnvMgr : INetworkingEnvManager
    {
        // Private Member Variables

        private const uint STEAM_APP_ID = 0u; // Steam app id placeholder

        /// <summary>
        /// Id of the Steam lobby this machine is in. Set by cb_OnCreatedNewLobby and
        /// cb_OnLobbyEntered, replaced with a new CSteamID by Reset and leaveLobbyToStartGame, and
        /// read by IsInLobby and every lobby query.
        /// </summary>
        private CSteamID curLobbySteamId;
        /// <summary>
        /// Steam notifications this manager listens for, kept in fields so the registration objects
        /// created in the constructor stay referenced for the manager's lifetime.
        /// </summary>
        protected Callback<GameOverlayActivated_t> m_GameOverlayActivated;
        protected Callback<LobbyInvite_t> m_ReceivedInvite;
        protected Callback<LobbyChatUpdate_t> m_lobbyChatUpdate;
        protected Callback<P2PSessionRequest_t> m_p2pRequest;
        protected Callback<P2PSessionConnectFail_t> m_p2pConnectFail;
        protected Callback<GameLobbyJoinRequested_t> m_lobbyJoinReq;
        /// <summary>
        /// Each call result is bound to one outstanding asynchronous Steam request through Set, and
        /// its handler receives that request's result together with an I/O failure flag.
        /// </summary>
        protected CallResult<LobbyCreated_t> m_LobbyCreated;
        protected CallResult<LobbyMatchList_t> m_LobbyListReturned;
        protected CallResult<LobbyEnter_t> m_EnteredLobby;
        /// <summary>
        /// Held in a field so the delegate handed to native Steam code by SetWarningMessageHook
        /// stays referenced and is not collected.
        /// </summary>
        private SteamAPIWarningMessageHook_t m_SteamAPIWarningMessageHook;

        /// <summary>
        /// Number of pings sent to each peer; while it is below 5 a late pong is judged against the
        /// hard timeout, from 5 on against the soft one.
        /// </summary>
        private Dictionary<CSteamID, int> pingTotalCounter;
        /// <summary>
        /// Per-peer count of update cycles spent with no ping outstanding; a ping goes out each
        /// time it reaches a multiple of the cycle interval derived from
        /// PING_UPDATE_FREQUENCY_MILLIS.
        /// </summary>
        private Dictionary<CSteamID, int> pingCheckCounter;
        /// <summary>
        /// Per-peer send time in milliseconds of the ping still awaiting a pong, or null when none
        /// is outstanding. The three ping dictionaries always gain and lose keys together.
        /// </summary>
        private Dictionary<CSteamID, long?> pingTimeSent;

        /// <summary>
        /// Every gamer in the current session, including this machine's own LocalNetGamer entries;
        /// peers are matched by parsing NetEnvMachineId as a numeric Steam id.
        /// </summary>
        private ThreadSafeList<NetGamer> netGamers;
        /// <summary>
        /// Gamers playing on this machine; addNewNetgamer and updateNetgamerPings take index 0's
        /// machine id as this machine's Steam id.
        /// </summary>
        private ThreadSafeList<LocalNetGamer> localGamers;
        /// <summary>
        /// True for the duration of Reset; IsInActiveNetworkGame reports false while it is set.
        /// </summary>
        private bool isResetting;
        /// <summary>
        /// Set when a lobby join starts and cleared when the first game-data packet from the host
        /// arrives or on Reset; GetLobbyJoinStatus reports JOINING while it is set.
        /// </summary>
        private bool isJoiningGame;

        /// <summary>
        /// Countdown started by Reset when gamers remain listed; when it runs out Update closes
        /// every remote session and empties both gamer lists.
        /// </summary>
        private Timer p2pDisconnectTimer;

        /// <summary>
        /// Target spacing between pings to one peer, turned into a count of update cycles by
        /// dividing by NetworkMgr.TIME_BETWEEN_UPDATES.
        /// </summary>
        private int PING_UPDATE_FREQUENCY_MILLIS = 800;

        // Public Member Variables

        // Events
        public event EventHandler<EventArgs_GamerJoined> e_GamerJoined;
        /// <summary>
        /// e_GamerJoined, e_gamerLeft and e_packetReceived are raised by direct invocation with no
        /// null check, so each needs a handler attached whenever this manager can raise it;
        /// ResetEventHandlers detaches all four.
        /// </summary>
        public event EventHandler<EventArgs_GamerLeft> e_gamerLeft;
        public event EventHandler<EventArgs_SessionEnded> e_sessionEnded;
        public event EventHandler<EventArgs_DataPacketReceived> e_packetReceived;

        /// <summary>
        /// The public views return the result of Clone on the underlying lists rather than the
        /// lists themselves; code in this class iterates and edits netGamers and localGamers
        /// directly.
        /// </summary>
        public List<NetGamer> NetGamers { get { return netGamers.Clone(); } }
        public List<LocalNetGamer> LocalGamers { get { return localGamers.Clone(); } }
        /// <summary>
        /// The first gamer flagged IsHost, or null when none is; the flag is fixed when
        /// addNewNetgamer or initLocalGamers builds the entry.
        /// </summary>
        public NetGamer Host
        {
            get
            {
                if (NetGamers != null)
                {
                    foreach (NetGamer entry in NetGamers)
                    {
                        if (entry.IsHost)
                        {
                            return entry;
                        }
                    }
                }
                return null;
            }
        }
        /// <summary>
        /// Set by UpdateAvailableGames and cleared in cb_OnLobbyListDataReturned once the found
        /// lobbies have been published.
        /// </summary>
        public bool IsSearchingForLobbies { get; private set; }

        // Init process to be run BEFORE any graphics resources are required (even LoadContent() game routine is too late)
        public static void PreDirectX_SteamInit()
        {
            // Restart if program was not launched through steams
            try
            {
                // When the process was not started through Steam, RestartAppIfNecessary returns
                // true and Steam relaunches the game, so this copy kills itself instead of
                // carrying on.
                if (SteamAPI.RestartAppIfNecessary((AppId_t)STEAM_APP_ID))
                {
                    Process.GetCurrentProcess().Kill();
                    return;
                }
            }
            catch (DllNotFoundException e)
            { // We catch this exception here, as it will be the first occurrence of it.
                // A missing native Steam library first surfaces at this call as
                // DllNotFoundException; it is logged and the process is killed.
                Game1.Logger.Error("[Steamworks.NET] Could not load [lib]steam_api.dll/so/dylib. It's likely not in the correct location. Refer to the README for more details.\n" + e);
                Process.GetCurrentProcess().Kill();
                return;
            }
            // Init if API was found and our program was launched via steam
            if (!SteamAPI.Init())
            {
                // Without a successful Init no Steam interface can be used, so the process is
                // killed rather than left running without networking.
                Game1.Logger.Error("[Steamworks.NET] SteamAPI_Init() failed. Refer to Valve's documentation or the comment above this line for more information.");
                Process.GetCurrentProcess().Kill();
                return;
            }
        }
        /// <summary>
        /// Builds the manager: creates the disconnect timer and gamer lists, runs version checks,
        /// hooks Steam warnings, registers every callback and call result, then calls Reset to
        /// create the ping dictionaries and clear any leftover lobby or session state.
        /// </summary>
        public SteamNetworkEnvMgr()
        {
            // Reset starts this timer, and the debug log there describes it as a three-second
            // countdown.
            p2pDisconnectTimer = new Timer(3.0, false);

            // Both lists must exist before the Reset call below, since Reset reads Host through
            // NetGamers and checks netGamers.Count.
            netGamers = new ThreadSafeList<NetGamer>();
            localGamers = new ThreadSafeList<LocalNetGamer>();

            // Check that correct steam API dll was found
            if (!Packsize.Test())
                Game1.Logger.Error("[Steamworks.NET] Packsize Test returned false, the wrong version of Steamworks.NET is being run in this platform.");
            // Version mismatches are only logged; construction continues either way.
            if (!DllCheck.Test())
                Game1.Logger.Error("[Steamworks.NET] DllCheck Test returned false, One or more of the Steamworks binaries seems to be the wrong version.");

            // Initializers
            if (m_SteamAPIWarningMessageHook == null)
            {
                // The hook is registered only while the field is still null, so once per instance.
                m_SteamAPIWarningMessageHook = new SteamAPIWarningMessageHook_t(SteamAPIDebugTextHook);
                SteamClient.SetWarningMessageHook(m_SteamAPIWarningMessageHook);
            }

            // Callbacks from the steamworks API
            m_GameOverlayActivated = Callback<GameOverlayActivated_t>.Create(cb_OnGameOverlayActivated);
            // Plain callbacks fire for unsolicited Steam events such as invites, lobby member
            // changes, incoming session requests and failed sessions.
            m_ReceivedInvite = Callback<LobbyInvite_t>.Create(cb_ReceivedInvite);
            m_lobbyChatUpdate = Callback<LobbyChatUpdate_t>.Create(cb_lobbyChatUpdate);
            m_p2pRequest = Callback<P2PSessionRequest_t>.Create(cb_p2pRequest);
            m_p2pConnectFail = Callback<P2PSessionConnectFail_t>.Create(cb_p2pConnectFail);
            m_lobbyJoinReq = Callback<GameLobbyJoinRequested_t>.Create(cb_lobbyJoin);

            // Results from Asynchronous calls SteamAPI
            m_LobbyListReturned = CallResult<LobbyMatchList_t>.Create(cb_OnLobbyListDataReturned);
            // These are created here but only armed later, when UpdateAvailableGames,
            // host_createNewLobby or client_joinLobby pass them the handle of a new request.
            m_LobbyCreated = CallResult<LobbyCreated_t>.Create(cb_OnCreatedNewLobby);
            m_EnteredLobby = CallResult<LobbyEnter_t>.Create(cb_OnLobbyEntered);

            // Clear all gamers (and associated steam lobby / p2p states)
            Reset();
        }
        /// <summary>
        /// Forwards Steam warning text to the debug log; the severity is not used.
        /// </summary>
        static private void SteamAPIDebugTextHook(int nSeverity, System.Text.StringBuilder pchDebugText)
        {
            Game1.Logger.Debug(pchDebugText);
        }
        //            ************************************              //
        // Systolic Methods (called once per cycle):                     //
        //            ************************************              //

        public void Update()
        { // NOTE: THIS METHOD USES NO TIMEKEEPING - MEANING THAT UPDATE CYCLES ARE NOT EXECUTED AT FIXED TIME INTERVALS
            // Everything below runs under lock(this), the same lock Reset takes; the lock is
            // re-entrant, so a handler that calls Reset on this thread does not block on it.
            lock (this)
            {

                // Check the integratory of the steam lobby
                if (Game1.gameState == GameState.lobbyScreen)
                {
                    var gameState = GetLobbyJoinStatus();
                    if (gameState != LobbyJoinState.JOINING &&
                        gameState != LobbyJoinState.IN_ROOM &&
                        IsInLobby())
                    {
                        Game1.Logger.Warn("Returned to lobby screen but still in 'Steam Lobby'. Fixing by leaving lobby and resetting data structures..");
                        Reset();
                    }
                }

                // Packets are handled before connection and ping bookkeeping, so a pong or HELLO
                // read this cycle is already reflected when tryMakeP2pConnections and
                // updateNetgamerPings run.
                updatePackets();
                tryMakeP2pConnections();
                updateNetgamerPings();
                
            
                // The timer advances by Game1.gameTime; once the countdown started in Reset runs
                // out, remote sessions are closed and the gamer lists are replaced.
                p2pDisconnectTimer.update(Game1.gameTime);
                if (p2pDisconnectTimer.isRunning && p2pDisconnectTimer.timeUp())
                {
                    Game1.Logger.Debug("Now disconnecting all P2P connections");
                    if (netGamers != null)
                    {
                        foreach (NetGamer netGamer in netGamers)
                        {
                            if (!netGamer.IsLocal)
                            {
                                closeP2pConnection(netGamer.NetEnvMachineId);
                            }
                        }
                    }
                    // New list objects are assigned rather than cleared, so any reference still
                    // holding the old lists keeps their old contents.
                    netGamers = new ThreadSafeList<NetGamer>();
                    localGamers = new ThreadSafeList<LocalNetGamer>();
                    p2pDisconnectTimer.stop();
                }

                // Keep SteamAPI Interface updates working smoothly
                SteamAPI.RunCallbacks();
                
            }
        }


        /// <summary>
        /// Drains every packet Steam has queued and dispatches it: packets of one or two bytes are
        /// control messages keyed by their first byte, longer ones are game data raised through
        /// e_packetReceived while in a network game.
        /// </summary>
        private void updatePackets()
        {
            uint P2PPacketSize;
            // IsP2PPacketAvailable reports the size of the next packet, which sizes the receive
            // buffer for that read.
            while (SteamNetworking.IsP2PPacketAvailable(out P2PPacketSize))
            {
                byte[] P2PPacketData = new byte[P2PPacketSize];
                uint P2PPacketBytesRead;
                CSteamID P2PPacketSender;

                SteamNetworking.ReadP2PPacket(P2PPacketData, P2PPacketSize, out P2PPacketBytesRead, out P2PPacketSender);


                // NOTE: If data source is invalid (may be due to a connection timeout)
                if (!P2PPacketSender.IsValid())
                {
                    // Packets whose sender id is not valid are logged and skipped.
                    Game1.Logger.Info("Ignoring " + P2PPacketData.Length + " byte packet from invalid sender '" + P2PPacketSender.ToString() + "'");
                    continue; // Will ignore data packets from anyone we havent opened a P2P connection with ( or whose connection has recently timed out)
                }


                // A zero-length buffer is dropped here, which also keeps the first-byte checks
                // below from indexing an empty array.
                if (P2PPacketData.Length == 0)
                {
                    Game1.Logger.Info("Ignoring empty packet from '" + P2PPacketSender.ToString() + "'");
                    continue;
                }


                // Every packet of one or two bytes is treated as control; a first byte outside 1
                // to 6 matches no branch and the packet is dropped, so game data must be longer
                // than two bytes.
                if (P2PPacketData.Length <= 2)
                {   // These are our reserved PING-PONG and CONNECTION_ESTABLISHED control packets

                    // Check for Proof-Of-Concept "HELLO MSG" packet; This is sent by a p2p counter party trying to make a connection
                    if (P2PPacketData[0] == 1)
                    {
                        // Send a connection confirmation message back
                        byte[] connConfMsg = new byte[] { 2 };
                        // HELLO (1) is answered with CONNECTION ESTABLISHED (2) on a reliable
                        // send, whatever the current game state.
                        this.SendP2pDataPacket(connConfMsg, P2PPacketSender.m_SteamID.ToString(), NetDeliveryMethod.ReliableUnordered);

                        string otherSteamUserName = SteamFriends.GetFriendPersonaName(P2PPacketSender);
                        Game1.Logger.Info("Received P2P connection request from: " + otherSteamUserName + ". Sending confirmation Msg back..");

                    }
                    // 2nd-Stage P2P handshake: other party sending back a "CONNECTION ESTABLISHED" msg to confirm
                    else if (P2PPacketData[0] == 2)
                    {
                        // Receiving 2 moves this machine to the host screen unless it is already
                        // there, so repeated confirmations do not restart the transition.
                        if (Game1.gameState != GameState.hostScreen)
                        {
                            NameEntryObject.resetEmotes();
                            Game1.theGame.activateTransition(GameState.hostScreen);

                            string otherSteamUserName = SteamFriends.GetFriendPersonaName(P2PPacketSender);

                            Game1.Logger.Info("P2P connection established with '" + otherSteamUserName + "'");

                            //Always allow in lobby kick option (screen has a bug if we dont do this)
                            Game1.theGame.gameOptionMenuNetwork.IsDummyMenu = true;
                        }
                    }
                    // PING/PONG CONTROL PACKETS - A keep-alive mechanism
                    else if (P2PPacketData[0] == 5)
                    {
                        // PONG all PINGS...
                        byte[] pongMsg = new byte[] { 6 };
                        // PING (5) is answered with PONG (6) whether or not the sender is a known
                        // gamer.
                        this.SendP2pDataPacket(pongMsg, P2PPacketSender.m_SteamID.ToString(), NetDeliveryMethod.ReliableUnordered);
                    }
                    else if (P2PPacketData[0] == 6)
                    {
                        // Register a time delta 
                        long timeReceived = NetworkMgr.getTimestampMillis();
                        // Round-trip time is receive time minus the stored send time; for example
                        // a ping sent at 10,000 ms answered at 10,045 ms gives 45 ms, written to
                        // every gamer sharing that machine id.
                        CSteamID remoteEndpointSteamID = new CSteamID(P2PPacketSender.m_SteamID);
                        if (pingTimeSent.ContainsKey(remoteEndpointSteamID) && pingTimeSent[remoteEndpointSteamID] != null)
                        {
                            long delta = timeReceived - pingTimeSent[remoteEndpointSteamID].Value;

                            foreach (NetGamer gamer in netGamers)
                            {
                                if (gamer.NetEnvMachineId == P2PPacketSender.m_SteamID.ToString())
                                {
                                    gamer.RoundTripTime = TimeSpan.FromMilliseconds(delta);
                                }
                            }

                            // Clearing the entry marks no ping as outstanding, which lets
                            // updateNetgamerPings resume counting toward the next ping and ends
                            // the timeout check for this peer. A pong with no outstanding ping is
                            // ignored.
                            pingTimeSent[remoteEndpointSteamID] = null;
                        }
                    }else if (P2PPacketData[0] == 3)
                    {
                        // Kick commands are only respected when they come from the host
                        NetGamer currentHost = this.Host;
                        // The sender must be the current Host, that Host must be remote, and the
                        // packet must carry the reason byte; a host therefore never obeys a kick,
                        // since its own Host entry is local.
                        bool sentByHost = currentHost != null && !currentHost.IsLocal &&
                                          currentHost.NetEnvMachineId == P2PPacketSender.m_SteamID.ToString();
                        if (P2PPacketData.Length < 2 || !sentByHost)
                        {
                            Game1.Logger.Info("Ignoring kick packet from non-host sender '" + P2PPacketSender.ToString() + "'");
                            continue;
                        }
                        // The second byte is cast straight to KickReason, matching the layout Kick
                        // writes.
                        KickReason kickReason = (KickReason)P2PPacketData[1];
                        if (this.IsInActiveNetworkGame())
                        {
                            // The kick is acted on only while in an active network game, by
                            // flagging the session for disconnect and showing the reason to the
                            // player.
                            NetworkMgr.netSessionDisconect = true;
                            NetworkMgr.displayClientKickMessage(kickReason);
                        }
                    }
                    else if (P2PPacketData[0] == 4)
                    {
                        // Other user leaving network game (added this wa because steam messages sometimes dont get read until after the other user has quit the game)
                        List<NetGamer> leftGamers = getKnownGamers(P2PPacketSender); 

                        // GAMER_LEFT (4) removes every gamer sharing the sender's machine id; the
                        // log names only the first match.
                        if (leftGamers != null && leftGamers.Count > 0)
                        {
                            Game1.Logger.Info("Received 'GAMER_LEFT' notification-packet for gamer ('"+leftGamers[0].GamerName+"')");

                            // e_gamerLeft is raised for each gamer before it is removed, under a
                            // lock on the gamer list.
                            Action nonTrivialCases = () =>
                            {
                                lock (netGamers)
                                {
                                    Game1.Logger.Info("Removing netGamer(s) associated with ('" + leftGamers[0].GamerName + "')");
                                    foreach(NetGamer leftGamer in leftGamers)
                                    {
                                        EventArgs_GamerLeft args = new EventArgs_GamerLeft(leftGamer);
                                        e_gamerLeft(this, args);
                                        netGamers.Remove(leftGamer);
                                    }
                                }
                            };

                            //HACK: The below lines to fix freezing on player ingame screen when internal quit takes place on host screen..
                            if (Game1.gameState == GameState.hostScreen)
                            {
                                // On the host screen the removal is handed to DelayFor with a
                                // one-second span instead of running at once.
                                nonTrivialCases.DelayFor(TimeSpan.FromSeconds(1.0));
                            }
                            else
                            {
                                nonTrivialCases();
                            }   
                        }else
                        {
                            Game1.Logger.Info("Unknown gamer (SteamID: " + P2PPacketSender.ToString() + ") has left the network game. Ignoring as they known yet/anymore on this machine..");
                        }
                    }
                }
                else if (this.IsInActiveNetworkGame())
                {
                    // Game Data
                    EventArgs_DataPacketReceived args = new EventArgs_DataPacketReceived(P2PPacketSender.ToString(), P2PPacketData);
                    // Game data is raised with the sender's id as a decimal string, the same form
                    // NetEnvMachineId uses.
                    e_packetReceived(this,args);
                    if (P2PPacketData == null)
                    {
                        Game1.Logger.Info("Null packet received from " + P2PPacketSender.ToString());
                    }

                    // Check for complete lobby join
                    if (this.isJoiningGame)
                    {
                        // While joining, the first game-data packet from the host completes the
                        // join; this reads Host, so a host entry must exist by then.
                        CSteamID hostSteamId = new CSteamID((ulong)Convert.ToInt64(this.Host.NetEnvMachineId));
                        if (P2PPacketSender == hostSteamId)
                        {
                            this.isJoiningGame = false;
                            Game1.Logger.Info("Got first standard packet from host! Mark lobby join as completed..");
                        }
                    }
                }
                else
                {
                    // Game data arriving outside a network game is logged and discarded.
                    Game1.Logger.Info("Ignored " + P2PPacketData.Length + " byte packet from " + P2PPacketSender.ToString() + ". (Not currently in a network game)");
                }
            }
        }

        /// <summary>
        /// Acts only while in a lobby on the host screen: turns lobby members with an active peer
        /// session into NetGamers, now and then re-sends HELLO to those still unconnected, and
        /// makes this machine leave when the host is gone before a game has started.
        /// </summary>
        private void tryMakeP2pConnections()
        {
            // Holds the gamer-list lock for the whole pass, the same lock the GAMER_LEFT removal
            // takes.
            lock(netGamers)
            {
                if (IsInLobby())
                {

                    // Check 1; Make sure host is still here,
                    // Check 2; Make sure we arent in hosting screen because the host has left, somehow not read this message..
                    bool stillHaveHost = false;
                    bool hostHasRetreated = false;
                    bool thisMachineIsHost = false;
                    if (Host != null)
                    {
                        // Members are enumerated only when a Host entry exists; otherwise every
                        // flag stays false and the leave rule further down applies straight away.
                        int memberCount = SteamMatchmaking.GetNumLobbyMembers(this.curLobbySteamId);
                        for (int i = 0; i < memberCount; i++)
                        {
                            CSteamID id = SteamMatchmaking.GetLobbyMemberByIndex(this.curLobbySteamId, i);
                            if (id.IsValid())
                            {
                                if (Host.NetEnvMachineId.Equals(id.ToString()))
                                {
                                    stillHaveHost = true;
                                }

                                // If a person joins - make P2P SessionState call to force a timeout if we cant connect
                                List<NetGamer> matches = GetNetGamers(id.ToString());
                                // A member with no NetGamer yet is added only once Steam reports
                                // its session active; one still connecting stays out of the list
                                // for now.
                                if(matches.Count == 0)
                                {
                                    P2PSessionState_t p2pssn;
                                    SteamNetworking.GetP2PSessionState(id, out p2pssn);
                                    if (p2pssn.m_bConnectionActive != 0)
                                    {
                                        // add as netgamer
                                        NetGamer newNetGamer;
                                        // e_GamerJoined fires only when addNewNetgamer actually
                                        // created an entry, so a name already listed raises
                                        // nothing.
                                        if (this.addNewNetgamer(id, out newNetGamer))
                                        {
                                            Game1.Logger.Info("Added '" + newNetGamer.GamerName + "' to Gamer List");

                                            EventArgs_GamerJoined args = new EventArgs_GamerJoined(newNetGamer);
                                            e_GamerJoined(this, args);
                                        }
                                    }
                                    else
                                    {
                                        // Occassinoally re-send 'HELLO' msg if unable to make connection..
                                        if (Game1.random.Next(1000) == 0)
                                        {
                                            // Each unconnected member has a 1 in 1000 chance per
                                            // call to get a fresh HELLO; at 60 calls per second
                                            // that averages one resend about every 17 seconds.
                                            string HEllOsteamId = SteamFriends.GetFriendPersonaName(id);
                                            byte[] helloMsg = new byte[] { 1 };
                                            this.SendP2pDataPacket(helloMsg, id.ToString(), NetDeliveryMethod.ReliableUnordered);
                                            Game1.Logger.Info("Still no P2P yet with '" + HEllOsteamId + "'. Sending a P2P connection request");
                                        }
                                    }
                                }
                            }
                        }

                        // hostHasRetreated is set when Steam reports a lobby owner whose id
                        // differs from the Host entry's id.
                        CSteamID host = SteamMatchmaking.GetLobbyOwner(this.curLobbySteamId);
                        hostHasRetreated = host.m_SteamID != 0 && !host.Equals(new CSteamID(Convert.ToUInt64(Host.NetEnvMachineId)));
                        thisMachineIsHost = host.m_SteamID != 0 && Host.NetEnvMachineId == "0";
                    }


                    // Force Host to leave lobby (DO NOT re-join lobby, game has effectively ended for this user..)
                    if (!Game1.theGame.clientGamestartCommandRecieved && !NetworkMgr.hostBeginningGame)
                    {
                        // The leave happens only before a game start has been signalled on either
                        // side; it shows the host-left overlay, leaves the lobby and resets,
                        // without rejoining.
                        if (Host == null || stillHaveHost == false || hostHasRetreated || thisMachineIsHost)
                        {
                            Game1.theGame.showOverlay(Translator.theTranslator.get(LangPhrase.OVERLAY_HOSTLEFT_HEADER),
                                                    Translator.theTranslator.get(LangPhrase.OVERLAY_HOSTLEFT_TEXT));
#pragma warning disable
                            SteamMatchmaking.LeaveLobby(this.curLobbySteamId);
#pragma warning restore
                            this.Reset();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Keeps ping entries for each remote Steam id in the gamer list, sends a PING to each peer
        /// on a cycle count, and drops peers whose PONG has not come back in time. Pings go out
        /// only when this machine has a local gamer.
        /// </summary>
        private void updateNetgamerPings()
        {
            List<CSteamID> knownGamers = new List<CSteamID>();
            foreach (NetGamer gamer in NetGamers)
            {
                // Ids are gathered without duplicates because several gamers can share one machine
                // id; invalid ids are skipped.
                CSteamID gamerSteamId = new CSteamID((UInt64)Convert.ToInt64(gamer.NetEnvMachineId));
                if (gamerSteamId.IsValid() && !knownGamers.Contains(gamerSteamId))
                {
                    knownGamers.Add(gamerSteamId);
                }
            }
            foreach (CSteamID steamId in knownGamers)
            {
                // It's a new connection..
                if (!pingTimeSent.ContainsKey(steamId))
                {
                    // A newly seen peer starts with no ping outstanding and both counters at zero,
                    // so its first ping goes out in this same cycle.
                    pingTimeSent.Add(steamId, null);
                    pingCheckCounter.Add(steamId, 0);
                    pingTotalCounter.Add(steamId, 0);
                }
            }

            // A connection has terminated..
            List<CSteamID> toRemove = new List<CSteamID>();
            // Entries for peers no longer listed are collected first and removed afterwards, since
            // a Dictionary cannot be changed while it is being enumerated.
            foreach (KeyValuePair<CSteamID, long?> entry in pingTimeSent)
            {
                if (!knownGamers.Contains(entry.Key))
                {
                    toRemove.Add(entry.Key);
                }
            }
            foreach (CSteamID steamId in toRemove)
            {
                pingTimeSent.Remove(steamId);
                pingCheckCounter.Remove(steamId);
                pingTotalCounter.Remove(steamId);
            }

            // Only ping if it is a local user..
            if (localGamers.Count > 0)
            {

                // Both loops below read this copy, so pingTimeSent can be changed inside them; it
                // also means a ping sent in the first loop still shows null in the second and
                // cannot time out in the same cycle.
                Dictionary<CSteamID, long?> pingedSteamIds = new Dictionary<CSteamID, long?>(pingTimeSent);

                // This machine's own id, taken from the first local gamer, is excluded so it never
                // pings itself.
                CSteamID localEndpointSteamId = new CSteamID((UInt64)Convert.ToInt64(localGamers[0].NetEnvMachineId));
                foreach (KeyValuePair<CSteamID, long?> entry in pingedSteamIds)
                {
                    bool inTheCounters = (pingCheckCounter.ContainsKey(entry.Key) && pingTotalCounter.ContainsKey(entry.Key) && pingTimeSent.ContainsKey(entry.Key));

                    // Only peers with no ping outstanding advance their cycle counter; while a
                    // pong is awaited the counter stays where it is.
                    if (entry.Key != localEndpointSteamId && entry.Value == null && inTheCounters)
                    {
                        // Integer division; for example, if TIME_BETWEEN_UPDATES were 100,
                        // frequencyToCheck is 8 and pings go out at counter values 0, 8, 16 and so
                        // on. TIME_BETWEEN_UPDATES must stay at or below 800, since a quotient of
                        // 0 makes the modulo throw DivideByZeroException.
                        int frequencyToCheck = PING_UPDATE_FREQUENCY_MILLIS / NetworkMgr.TIME_BETWEEN_UPDATES;
                        if (pingCheckCounter[entry.Key] % frequencyToCheck == 0)
                        {
                            long timeSend = NetworkMgr.getTimestampMillis();
                            byte[] pingMsg = new byte[] { 5 };
                            this.SendP2pDataPacket(pingMsg, entry.Key.ToString(), NetDeliveryMethod.ReliableUnordered);
                            // Storing the send time marks the ping as outstanding until a PONG
                            // clears it, and pingTotalCounter records one more ping sent.
                            pingTimeSent[entry.Key] = timeSend;
                            pingTotalCounter[entry.Key]++;
                        }

                        pingCheckCounter[entry.Key]++;
                    }
                }

                foreach (KeyValuePair<CSteamID, long?> entry in pingedSteamIds)
                {
                    if (entry.Key != localEndpointSteamId)
                    {
                        // Only peers with a ping outstanding in the snapshot are checked against
                        // the timeouts.
                        if (entry.Value != null && pingTotalCounter.ContainsKey(entry.Key))
                        {
                            long currentTimeMillis = NetworkMgr.getTimestampMillis();
                            long timeDiff = currentTimeMillis - entry.Value.Value;

                            // Exactly one limit applies: a peer pinged fewer than 5 times is
                            // judged by PING_NO_RESP_DISC_TIME_HARD, one pinged 5 or more times by
                            // PING_NO_RESP_DISC_TIME_SOFT.
                            bool softDisconnect = pingTotalCounter[entry.Key] >= 5 && timeDiff > NetworkMgr.PING_NO_RESP_DISC_TIME_SOFT;
                            bool hardDisconnect = pingTotalCounter[entry.Key] < 5 && timeDiff > NetworkMgr.PING_NO_RESP_DISC_TIME_HARD;
                            if (softDisconnect || hardDisconnect)
                            {
                                // A timed-out peer loses its session, its ping entries and every
                                // gamer sharing its id, with e_gamerLeft raised for each of those
                                // gamers.
                                SteamNetworking.CloseP2PSessionWithUser(entry.Key);

                                pingTimeSent.Remove(entry.Key);
                                pingCheckCounter.Remove(entry.Key);
                                pingTotalCounter.Remove(entry.Key);

                                // These events will in turn set gamer.Status = NOT_CONNECTED
                                foreach (NetGamer gamer in getKnownGamers(entry.Key))
                                {
                                       // Just in case callbacks havent triggered a gamer removal..
                                    netGamers.Remove(gamer);
                                    EventArgs_GamerLeft args = new EventArgs_GamerLeft(gamer);
                                    e_gamerLeft(this, args);
                                }
                                // Log a warning
                                {
                                    // The warning reports elapsed time in whole seconds; for
                                    // example a timeDiff of 12,750 ms logs SECS: 12.
                                    string steamUserName = SteamFriends.GetFriendPersonaName(entry.Key);
                                    {
                                        string disconnTypeName = "SOFT";
                                        if (hardDisconnect)
                                        {
                                            disconnTypeName = "HARD";
                                        }
                                        Game1.Logger.Warn("P2P Connection disconnected from Steam user '" + steamUserName + "' : (Error: Ping/Pong timeout >> TYPE: " + disconnTypeName + "  SECS: " + (int)(timeDiff / 1000) + ")");
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        //            ************************************              //
        // Public OPERATIONS:                                            //
        //            ************************************              //

        public void Reset()
        {
            // Returns the manager to no lobby and no game: leaves any Steam lobby, clears the join
            // flag and ping state, and either starts the countdown that closes peer sessions or
            // replaces the gamer lists at once.
            bool wasInActiveNetworkGame = this.IsInActiveNetworkGame();
            this.isResetting = true;
            do
            {
                Thread.Sleep(10); // Need to avoid simutaneous update and reset functions being called
            } while (NetworkMgr.IsWithinUpdateFunc);
            lock (this)
            {
                // Clear all dynamic data
                if (this.curLobbySteamId.IsValid())
                {
#pragma warning disable
                    // Only a valid lobby id is left; the id is then replaced so IsInLobby turns
                    // false.
                    SteamMatchmaking.LeaveLobby(this.curLobbySteamId);
#pragma warning restore
                    this.curLobbySteamId = new CSteamID();
                }
                this.isJoiningGame = false;

                // Ping state is rebuilt from empty; updateNetgamerPings re-adds entries for any
                // gamers still listed until the countdown clears them.
                pingTimeSent = new Dictionary<CSteamID, long?>();
                pingCheckCounter = new Dictionary<CSteamID, int>();
                pingTotalCounter = new Dictionary<CSteamID, int>();

                // Disconnect the p2p connections if they exist
                if (!p2pDisconnectTimer.isRunning)
                {
                    // With gamers listed, sessions stay open for the countdown so the GAMER_LEFT
                    // notice sent below can still go out, and Update closes them when it expires.
                    // If the countdown is already running, neither branch runs and the lists are
                    // left as they are.
                    if (netGamers.Count > 0)
                    {
                        Game1.Logger.Debug("Started countdown to disconnect all P2P connections (in 3 secs..)");
                        p2pDisconnectTimer.reset();
                        p2pDisconnectTimer.start();

                        // Only non-host machines in an active game tell their peers they are
                        // leaving. The game state is read before isResetting is set, since
                        // IsInActiveNetworkGame returns false while it is set.
                        if (wasInActiveNetworkGame && (Host == null || !Host.IsLocal))
                        {
                            notifyAllOnLeftNetworkGame();
                        }
                    }
                    else
                    {
                        // With no gamers there are no sessions to close, so the lists are replaced
                        // straight away.
                        netGamers = new ThreadSafeList<NetGamer>();
                        localGamers = new ThreadSafeList<LocalNetGamer>();
                    }
                }
                this.isResetting = false;
            }
        }
        /// <summary>
        /// Shuts down the Steam API for the whole process; nothing here initialises it again.
        /// </summary>
        public void Shutdown()
        {
            SteamAPI.Shutdown();
        }

        /// <summary>
        /// Sends KICK (3, then the reason byte) to one gamer. Throws when not in an active network
        /// game, and while in a lobby also throws unless this machine's Steam user owns it; once
        /// the lobby has been left to start a game, the owner check is skipped.
        /// </summary>
        public void Kick(NetGamer gamer, KickReason reason)
        {
            if (!this.IsInActiveNetworkGame())
            {
                throw new System.Exception("Error: Not currently in a network game");
            }
            if (this.IsInLobby())
            {
                // Make sure we're the host / lobby creator
                CSteamID lobbyCreator = SteamMatchmaking.GetLobbyOwner(this.curLobbySteamId);
                CSteamID hostId = SteamUser.GetSteamID();
                if (lobbyCreator != hostId)
                {
                    throw new System.Exception("Error: This machine is not the host - Can't send kick command");
                }
            }
            // we should broadcast this (not too relaiant though as a hacker could send a false message - but everyone respects host anyway..)
            byte[] kickMessage = new byte[] { 3, (byte)reason };
            // Sent only to the kicked gamer's machine, which obeys it only when this machine is
            // its Host.
            this.SendP2pDataPacket(kickMessage, gamer.NetEnvMachineId, NetDeliveryMethod.ReliableUnordered);
        }
        /// <summary>
        /// Sends raw bytes to the Steam user whose id is NetEnvMachineId and returns
        /// SendP2PPacket's result. The three reliable Lidgren delivery methods map to Steam's
        /// reliable send; every other method goes unreliable.
        /// </summary>
        public bool SendP2pDataPacket(byte[] data, string NetEnvMachineId, NetDeliveryMethod sendType)
        {
            EP2PSend P2PSendType = EP2PSend.k_EP2PSendUnreliable;

            // Determine Send Type
            if (sendType == NetDeliveryMethod.ReliableUnordered ||
                sendType == NetDeliveryMethod.ReliableSequenced ||
                sendType == NetDeliveryMethod.ReliableOrdered)
            {
                P2PSendType = EP2PSend.k_EP2PSendReliable;
            }
            // Send data packet to network endpoint
            CSteamID destSteamId = new CSteamID((UInt64)Convert.ToInt64(NetEnvMachineId));
            // The id string must hold a decimal number, parsed as a signed 64-bit value and
            // reinterpreted as unsigned; a non-numeric string throws FormatException.
            return SteamNetworking.SendP2PPacket(destSteamId, data, (UInt32)data.Length, P2PSendType);
        }
        /// <summary>
        /// Local gamers always count as connected. For remote ones, a session still connecting with
        /// no error is CONNECTING, an active one is CONNECTED, and anything else is NOT_CONNECTED.
        /// </summary>
        public Modules.Networking.Enums.ConnectionStatus getConnectionStatus(NetGamer gamer)
        {
            if (gamer.IsLocal) // Your gamer is indeed CONNECTED to itself!
            {
                return Modules.Networking.Enums.ConnectionStatus.CONNECTED;
            }
            P2PSessionState_t p2pssn;
            CSteamID steamMachineId = new CSteamID((UInt64)Convert.ToInt64(gamer.NetEnvMachineId));
            SteamNetworking.GetP2PSessionState(steamMachineId, out p2pssn);
            if (p2pssn.m_bConnecting != 0 && p2pssn.m_eP2PSessionError == 0)
            {
                return Modules.Networking.Enums.ConnectionStatus.CONNECTING;
            }
            if (p2pssn.m_bConnectionActive == 1)
            {
                return Modules.Networking.Enums.ConnectionStatus.CONNECTED;
            }
            return Modules.Networking.Enums.ConnectionStatus.NOT_CONNECTED;
        }
        /// <summary>
        /// Closes the Steam session with the user whose id string is given, parsed the same way as
        /// in SendP2pDataPacket.
        /// </summary>
        public void closeP2pConnection(string machineId)
        {
            CSteamID steamMachineId = new CSteamID((UInt64)Convert.ToInt64(machineId));
            Game1.Logger.Info("STEAMP2P - Closing P2P connection with ('" + machineId + "')");
            SteamNetworking.CloseP2PSessionWithUser(steamMachineId);
        }
        /// <summary>
        /// JOINING takes precedence over IN_ROOM, so a join in progress reports JOINING even after
        /// the lobby has been entered.
        /// </summary>
        public LobbyJoinState GetLobbyJoinStatus()
        {
            LobbyJoinState result = LobbyJoinState.NOT_IN_ROOM;
            if (this.isJoiningGame)
            {
                result = LobbyJoinState.JOINING;
            }
            else if (this.IsInActiveNetworkGame())
            {
                result = LobbyJoinState.IN_ROOM;
            }
            return result;
        }
        /// <summary>
        /// After this, handlers must be attached again before anything can raise e_GamerJoined,
        /// e_gamerLeft or e_packetReceived.
        /// </summary>
        public void ResetEventHandlers()
        {
            e_GamerJoined = null;
            e_gamerLeft = null;
            e_sessionEnded = null;
            e_packetReceived = null;
        }
        /// <summary>
        /// ALL returns every gamer, LOCAL and REMOTE filter on IsLocal, and any other value returns
        /// an empty list.
        /// </summary>
        public List<NetGamer> GetNetGamers(NetGamerType gamerType)
        {
            List<NetGamer> result = new List<NetGamer>();

            foreach (NetGamer tempGamer in netGamers)
            {
                if (gamerType == NetGamerType.ALL ||
                    ((gamerType == NetGamerType.LOCAL && tempGamer.IsLocal) ||
                    (gamerType == NetGamerType.REMOTE && !tempGamer.IsLocal)))
                {
                    result.Add(tempGamer);
                }
            }

            return result;
        }
        /// <summary>
        /// Looks gamers up by numeric Steam id, so different string forms of the same number, such
        /// as "7" and "007", match the same gamers.
        /// </summary>
        public List<NetGamer> GetNetGamers(string machineId)
        {
            CSteamID steamID = new CSteamID((UInt64)Convert.ToInt64(machineId));
            return getKnownGamers(steamID);
        }
        public string getLobbySessionUniqueId()
        {
            return this.curLobbySteamId.m_SteamID.ToString(); // Utilize SteamID for no-conflict session ID across all host games
        }
        public int getCurLobbyCapacity()
        {
            return -1; 
        }

        /// <summary>
        /// Starts an asynchronous lobby search; the results arrive in cb_OnLobbyListDataReturned
        /// during a later RunCallbacks.
        /// </summary>
        public void UpdateAvailableGames()
        {
            this.IsSearchingForLobbies = true;
            SteamAPICall_t x = SteamMatchmaking.RequestLobbyList();
            m_LobbyListReturned.Set(x);
        }
        /// <summary>
        /// Checked in order: false while resetting, then true if in a lobby on the host screen,
        /// then true whenever a Host entry exists, which keeps a started game active after
        /// leaveLobbyToStartGame has left the lobby.
        /// </summary>
        public bool IsInActiveNetworkGame()
        {
            // If we're in process of leaving a lobby or 'IsInit' - Lets return false to avoid major state-related bugs
            if (isResetting)
            {
                return false;
            }
            // If we're currently in a steam lobby..
            if (IsInLobby())
            {
                return true;
            }
            // If we just received a 'Hello Packet' from a host, and - not yet returned Host =Null
            if (Host != null)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Requires a valid lobby id and the host screen to be showing; on any other screen this
        /// returns false even while curLobbySteamId is still set.
        /// </summary>
        private bool IsInLobby()
        {
            return curLobbySteamId != null && curLobbySteamId.IsValid() && curLobbySteamId.IsLobby() && Game1.gameState == GameState.hostScreen;
        }
        /// <summary>
        /// With an id, sends a lobby invite only if that user is on the friends list and otherwise
        /// does nothing; an id that is not a valid Steam id throws. Without an id, opens the Steam
        /// overlay's invite dialog.
        /// </summary>
        public void InviteFriend(string friendId = null)
        {
            if (friendId != null)
            {
                // Steam ids here are parsed as unsigned 64-bit values.
                CSteamID inviteFriendSteamId = new CSteamID(Convert.ToUInt64(friendId));
                if (!inviteFriendSteamId.IsValid())
                {
                    throw new System.Exception("Error: Friend ID not valid");
                }
                if (SteamFriends.HasFriend(inviteFriendSteamId, EFriendFlags.k_EFriendFlagAll))
                {
                    SteamMatchmaking.InviteUserToLobby(this.curLobbySteamId, inviteFriendSteamId);
                }
            }
            else
            {
                SteamFriends.ActivateGameOverlay("LobbyInvite");
            }
        }
        /// <summary>
        /// Adds a gamer under a given machine id and display name and raises e_GamerJoined; returns
        /// null when a gamer with that name is already listed.
        /// </summary>
        public NetGamer registerAdditionalNetGamer(string machineId, string name, PlayerIndex controllerNum = (PlayerIndex)(-1))
        {
            CSteamID steamId = new CSteamID((UInt64)Convert.ToInt64(machineId));
            NetGamer result = null;
            if (addNewNetgamer(steamId, out result, name, controllerNum))
            {
                EventArgs_GamerJoined args = new EventArgs_GamerJoined(result);
                e_GamerJoined(this, args);
            }

            return result;
        }
        /// <summary>
        /// Makes this machine's single local gamer the host and the only entry in netGamers, then
        /// asks Steam for a public lobby of up to 6 members. curLobbySteamId stays unset until
        /// cb_OnCreatedNewLobby runs.
        /// </summary>
        public void host_createNewLobby(PlayerIndex controllerNum)
        {
            this.initLocalGamers(controllerNum, true);
            this.netGamers.Clear();
            foreach (LocalNetGamer localNetGamer in this.LocalGamers)
            {
                netGamers.Add(localNetGamer);
            }

            SteamAPICall_t createLobby;
            createLobby = SteamMatchmaking.CreateLobby(ELobbyType.k_ELobbyTypePublic, 6);
            m_LobbyCreated.Set(createLobby);
            Game1.Logger.Info("Host triggered new lobby creation");
        }
        /// <summary>
        /// Publishes the lobby settings as Steam lobby data under the LobbyGameInfoType names,
        /// which cb_OnLobbyListDataReturned reads back on searching machines; does nothing outside
        /// a lobby.
        /// </summary>
        public void host_updateLobbyConfig(LobbyGameInfo lobbyConfigData)
        {
            if (IsInLobby())
            {
                SteamMatchmaking.SetLobbyData(this.curLobbySteamId, LobbyGameInfoType.UniqueLobbyId.ToString(), this.curLobbySteamId.m_SteamID.ToString());
                SteamMatchmaking.SetLobbyData(this.curLobbySteamId, LobbyGameInfoType.CurrentNumPlayers.ToString(), lobbyConfigData.CurrentNumPlayers.ToString());
                SteamMatchmaking.SetLobbyData(this.curLobbySteamId, LobbyGameInfoType.GameModeType.ToString(), lobbyConfigData.GameModeType.ToString());
                SteamMatchmaking.SetLobbyData(this.curLobbySteamId, LobbyGameInfoType.HostName.ToString(), lobbyConfigData.HostName.ToString());
                SteamMatchmaking.SetLobbyData(this.curLobbySteamId, LobbyGameInfoType.LevelEditorEnabled.ToString(), lobbyConfigData.LevelEditorEnabled.ToString());
                SteamMatchmaking.SetLobbyData(this.curLobbySteamId, LobbyGameInfoType.MaxAllowedPlayers.ToString(), lobbyConfigData.MaxAllowedPlayers.ToString());
                SteamMatchmaking.SetLobbyData(this.curLobbySteamId, LobbyGameInfoType.TotalNumRounds.ToString(), lobbyConfigData.TotalNumRounds.ToString());
            }
        }
        /// <summary>
        /// Marks the join as started, sets up this machine's local gamer as non-host and asks Steam
        /// to enter the lobby whose decimal id is given; cb_OnLobbyEntered carries the join on.
        /// </summary>
        public void client_joinLobby(PlayerIndex controllerNum, string uniqueLobbyId)
        {
            this.isJoiningGame = true;
            this.initLocalGamers(controllerNum, false);
            UInt64 steamLobbyId = Convert.ToUInt64(uniqueLobbyId);
            SteamAPICall_t enterLobby = SteamMatchmaking.JoinLobby(new CSteamID((steamLobbyId)));
            m_EnteredLobby.Set(enterLobby);
        }
        /// <summary>
        /// Sends GAMER_LEFT (4) to every remote gamer, so each peer's updatePackets removes all
        /// gamers carrying this machine's id.
        /// </summary>
        public void notifyAllOnLeftNetworkGame()
        {
            byte[] leftText = new byte[] { 4 };

            foreach (NetGamer remoteGamer in GetNetGamers(NetGamerType.REMOTE))
            {
                this.SendP2pDataPacket(leftText, remoteGamer.NetEnvMachineId, NetDeliveryMethod.ReliableUnordered);
            }
        }
        /// <summary>
        /// Used when a game starts: throws unless in a lobby on the host screen, has the host make
        /// the lobby unjoinable, then leaves it and clears the id. Peer sessions stay open, and
        /// IsInActiveNetworkGame keeps returning true through the Host entry.
        /// </summary>
        public void leaveLobbyToStartGame()
        {
            if (!IsInLobby())
            {
                throw new System.Exception("Error: Not in lobby!");
            }
            // This machine is host when its local gamers include the Host entry.
            if (GetNetGamers(NetGamerType.LOCAL).Contains(this.Host))
            {
                //we are host - stop lobby receiving new connections (note: we leave the lobby 2x the usual way as we need lobbyid of hosts game when it ends (and connecting players need it while leaving the lobby so that their Hosts returns true)
                SteamMatchmaking.SetLobbyJoinable(this.curLobbySteamId, false);
            }
            //leave the lobby (no p2p info is needed for just starting a game - we'll get that for each gamer in preGame radars...)
            SteamMatchmaking.LeaveLobby(this.curLobbySteamId);
            this.curLobbySteamId = new CSteamID();
        }

        //            ************************************              //
        // Callback Methods:                                             //
        //            ************************************              //

        private void cb_OnGameOverlayActivated(GameOverlayActivated_t pCallback)
        {
            // Only logs the overlay opening and closing.
            if (pCallback.m_bActive != 0)
            {
                Game1.Logger.Debug("Steam Overlay has been activated");
            }
            else
            {
                Game1.Logger.Debug("Steam Overlay has been closed");
            }
        }
        /// <summary>
        /// Only logs; a join the user accepts through Steam arrives as GameLobbyJoinRequested_t in
        /// cb_lobbyJoin.
        /// </summary>
        private void cb_ReceivedInvite(LobbyInvite_t pCallback)
        {
            Game1.Logger.Debug("Received Invite - LobbyID(" + pCallback.m_ulSteamIDLobby + ")");
        }
        /// <summary>
        /// Only kicks and bans reported by the lobby remove gamers here; members entering are
        /// picked up by tryMakeP2pConnections, and members leaving by GAMER_LEFT packets or ping
        /// timeouts.
        /// </summary>
        private void cb_lobbyChatUpdate(LobbyChatUpdate_t pCallback)
        {
            EChatMemberStateChange stateChange = (EChatMemberStateChange)pCallback.m_rgfChatMemberStateChange;
            CSteamID lobbyId = new CSteamID(pCallback.m_ulSteamIDLobby);
            CSteamID playerId = new CSteamID(pCallback.m_ulSteamIDUserChanged);
            string steamUserName = SteamFriends.GetFriendPersonaName(playerId);
            switch (stateChange)
            {
                case EChatMemberStateChange.k_EChatMemberStateChangeEntered:
                    Game1.Logger.Info("Received 'new lobby member entered' steam update (Ignoring, instead will await p2p connect..)");
                    break;
                case EChatMemberStateChange.k_EChatMemberStateChangeLeft: // Graceful disconnect/exit
                case EChatMemberStateChange.k_EChatMemberStateChangeDisconnected:
                    Game1.Logger.Info("STEAM - Received Steam Lobby player left notification for user '" + steamUserName+"'. Ignoring - We handle these separately with our own 'CLIENT_LEFT' packets..");
                    break;
                case EChatMemberStateChange.k_EChatMemberStateChangeKicked: // Kicked by Host
                case EChatMemberStateChange.k_EChatMemberStateChangeBanned: // Banned by host
                    // Every gamer with the affected Steam id is removed, with e_gamerLeft raised
                    // before each removal.
                    List<NetGamer> knownGamers = getKnownGamers(playerId);
                    Game1.Logger.Info("Received steam player kicked/banned notification (" + stateChange + "). Removing netGamer(s) for user '"+steamUserName+"'");
                    foreach (NetGamer gamer in knownGamers)
                    {
                        EventArgs_GamerLeft args = new EventArgs_GamerLeft(gamer);
                        e_gamerLeft(this, args);
                        netGamers.Remove(gamer);
                    }
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Accepts an incoming session request only from a member of the current lobby;
        /// stillHaveHost here is set for any matching member, not only the host. Requests from
        /// anyone else are logged and left unanswered.
        /// </summary>
        private void cb_p2pRequest(P2PSessionRequest_t pCallback)
        {
            string steamUserName = SteamFriends.GetFriendPersonaName(pCallback.m_steamIDRemote);
            Game1.Logger.Info("Received P2P Request - RemoteID(" + pCallback.m_steamIDRemote + ")");

            int memberCount = SteamMatchmaking.GetNumLobbyMembers(this.curLobbySteamId);
            bool stillHaveHost = false;
            for (int i = 0; i < memberCount; i++)
            {
                CSteamID id = SteamMatchmaking.GetLobbyMemberByIndex(this.curLobbySteamId, i);
                if (pCallback.m_steamIDRemote == id)
                {
                    stillHaveHost = true;
                    break;
                }
            }
            if (stillHaveHost)
            {
                SteamNetworking.AcceptP2PSessionWithUser(pCallback.m_steamIDRemote);
                Game1.Logger.Info("Accepting P2P Request with " + steamUserName);
            }
            else
            {
                Game1.Logger.Info("REJECTED P2P Request - User not found in current lobby '" + steamUserName + "' ("+memberCount+" members)");
            }
        }
        /// <summary>
        /// Counts failed session attempts for a remote gamer until
        /// NetworkMgr.MAX_PLAYER_CONNECTION_ATTEMPTS is reached. Then a host drops that peer's
        /// gamers and raises e_gamerLeft, while a non-host resets, ending its whole session, and
        /// shows an overlay naming the peer.
        /// </summary>
        private void cb_p2pConnectFail(P2PSessionConnectFail_t pCallback)
        {
            // Quit the game for all Dude-Callers 
            List<NetGamer> losers = getKnownGamers(pCallback.m_steamIDRemote);

            P2PSessionError errorType = (P2PSessionError)pCallback.m_eP2PSessionError;

            if (losers.Count > 0)
            {
                // The first matching gamer's count decides; for example with a maximum of 3 and a
                // count starting at 0, the first three failures raise it to 1, 2 and 3, and the
                // fourth takes this branch.
                if (losers[0].failedConnectionAttempts >= NetworkMgr.MAX_PLAYER_CONNECTION_ATTEMPTS)
                {
                    // Reads Host.IsLocal, so a Host entry must exist when this fires.
                    if (this.Host.IsLocal)
                    {
                        // We're the host, so only boot the other player from the game..
                        foreach (NetGamer loser in getKnownGamers(pCallback.m_steamIDRemote))
                        {
                            this.netGamers.Remove(loser);
                            EventArgs_GamerLeft args = new EventArgs_GamerLeft(loser);
                            e_gamerLeft(this, args);
                        }

                        Game1.Logger.Warn("P2P Connection failed (after " + NetworkMgr.MAX_PLAYER_CONNECTION_ATTEMPTS + " attempts) with Steam user '" + losers[0].GamerName + "' : (Last SteamP2PError was: " + errorType + ")");
                    }
                    else
                    {
                        // Warning: This will close all p2p connections with the other players - killing the game for them too
                        Game1.Logger.Warn("P2P Connection Issue - Unable to make P2P connection with '" + losers[0].GamerName + "' after " + NetworkMgr.MAX_PLAYER_CONNECTION_ATTEMPTS + " attempts (Last SteamP2PError was: '" + errorType.ToString() + "'). ");

                        // Reset runs before the overlay; losers was captured earlier, so the
                        // peer's name is still available afterwards.
                        this.Reset();
                        Game1.theGame.showOverlay(Translator.theTranslator.get(LangPhrase.OVERLAY_P2PCONN_HEADER),
                                                    Translator.theTranslator.get(LangPhrase.OVERLAY_P2PCONN_TEXT)+" " + losers[0].GamerName);
                    }

                }
                else
                {
                    // Try to connect again - Update counts for loser
                    foreach (NetGamer loser in losers)
                    {
                        // Every gamer sharing the id is incremented, not just the first.
                        loser.incrementFailedConnectAttempts();
                    }

                    Game1.Logger.Warn("P2P Connection unsuccessful with Steam user '" + losers[0].GamerName + "' (SteamP2PError: " + errorType + "). Retrying... (Attempt " + (losers[0].failedConnectionAttempts + 1) + "/" + NetworkMgr.MAX_PLAYER_CONNECTION_ATTEMPTS + ")");
                }
            }
            else
            {
                Game1.Logger.Warn("P2P Connection fail notification for an unknown gamer ("+pCallback.m_steamIDRemote+"), ignoring..");
            }
        }
        /// <summary>
        /// Handles the user accepting a lobby join from Steam: unless already in that lobby on the
        /// host screen, it moves to the lobby screen and starts joining with the first connected
        /// gamepad as controller.
        /// </summary>
        private void cb_lobbyJoin(GameLobbyJoinRequested_t pCallback)
        {
            if (!this.IsInLobby() || this.curLobbySteamId != pCallback.m_steamIDLobby)
            {
                PlayerIndex pi = (PlayerIndex)(-1);
                // Pads 0 to 3 are checked in order; if none is connected the controller index
                // stays -1, the same value used as the default controller elsewhere in this class.
                for (int i = 0; i < 4; i++)
                {
                    if (Input.getGpadState((PlayerIndex)i).IsConnected)
                    {
                        pi = (PlayerIndex)(i);
                        break;
                    }
                }
                Game1.theGame.activateTransition(GameState.lobbyScreen);
                Game1.theGame.lobbySprites.Clear();

                //IMPORTANT: Set client join steam lobby condition now so that when the lobby comes back with a 'LobbyDataOBject'; Game1 checks that and sees its not null and immediately asks to join (rather than wait for inputs..)
                this.isJoiningGame = true;
                // The lobby id goes over as its decimal string, which client_joinLobby parses
                // back.
                this.client_joinLobby(pi, pCallback.m_steamIDLobby.ToString()); //More compatible join lobby code
                NetworkMgr.initClientOnBeginJoinLobby();
            }
            else
            {
                Game1.Logger.Warn("Warning: Attempt to join lobby already in!");
            }
        }
        /// <summary>
        /// Rebuilds NetworkMgr.availableGames from the search result under a lock on that list,
        /// keeping only lobbies that carry every setting host_updateLobbyConfig writes apart from
        /// the unique id, then keeps the selection index in range.
        /// </summary>
        private void cb_OnLobbyListDataReturned(LobbyMatchList_t pCallback, bool bIOFailure)
        {
            uint size = pCallback.m_nLobbiesMatching;
            Game1.Logger.Debug(size + " lobbies found");
            lock (NetworkMgr.availableGames)
            {
                NetworkMgr.availableGames.Clear();
                for (var i = 0; i < size; i++)
                {
                    var lobby = SteamMatchmaking.GetLobbyByIndex(i);
                    string uniqueLobbyId = SteamMatchmaking.GetLobbyData(lobby, LobbyGameInfoType.UniqueLobbyId.ToString());
                    string currentNumPlayers = SteamMatchmaking.GetLobbyData(lobby, LobbyGameInfoType.CurrentNumPlayers.ToString());
                    string gameModeType = SteamMatchmaking.GetLobbyData(lobby, LobbyGameInfoType.GameModeType.ToString());
                    string hostName = SteamMatchmaking.GetLobbyData(lobby, LobbyGameInfoType.HostName.ToString());
                    string levelEditorEnabled = SteamMatchmaking.GetLobbyData(lobby, LobbyGameInfoType.LevelEditorEnabled.ToString());
                    string maxAllowedPlayers = SteamMatchmaking.GetLobbyData(lobby, LobbyGameInfoType.MaxAllowedPlayers.ToString());
                    string totalNumRounds = SteamMatchmaking.GetLobbyData(lobby, LobbyGameInfoType.TotalNumRounds.ToString()); // used by lobby screen to show game-lobby info

                    if (currentNumPlayers != "" && gameModeType != "" && hostName != "" && levelEditorEnabled != "" && maxAllowedPlayers != "" && totalNumRounds != "")
                    {
                        LobbyGameInfo availableGame = new LobbyGameInfo(uniqueLobbyId, hostName, gameModeType, currentNumPlayers, maxAllowedPlayers, totalNumRounds, levelEditorEnabled);
                        NetworkMgr.availableGames.Add(availableGame);
                    }
                }

                // Selection rules: no games sets it to -1, any result after -1 selects 0, and a
                // selection past the end is pulled back to the last entry; for example with 2
                // games and selection 4 it becomes 1.
                if (NetworkMgr.availableGames.Count == 0)
                {
                    Game1.theGame.lobbySelection = -1; // so that we dont keep having to click down arrow
                }
                else if (NetworkMgr.availableGames.Count > 0 && Game1.theGame.lobbySelection == -1)
                {
                    Game1.theGame.lobbySelection = 0; // select the first on creation so they dont have to use down arrow
                }
                else if (NetworkMgr.availableGames.Count < Game1.theGame.lobbySelection + 1)
                { // since there might be less than 10 and the last selection has last to be
                    Game1.theGame.lobbySelection = NetworkMgr.availableGames.Count - 1;
                }
            }
            this.IsSearchingForLobbies = false;
        }
        /// <summary>
        /// Runs once Steam has entered the requested lobby: records its id, backs out with an
        /// overlay if only this machine is there or the member count exceeds the advertised
        /// maximum, and otherwise lists the local gamers plus each other member and sends every new
        /// one a HELLO.
        /// </summary>
        private void cb_OnLobbyEntered(LobbyEnter_t pCallback, bool bIOFailure)
        {
            CSteamID lobbyId = new CSteamID(pCallback.m_ulSteamIDLobby);
            this.curLobbySteamId = lobbyId;
            Game1.Logger.Info("Entered Lobby - LobbyID(" + lobbyId + ")");
            //Edge Cases - Check for: lobby just disappeared, lobby filled up before blocked
            int numUsersWaitingInLobby = SteamMatchmaking.GetNumLobbyMembers(lobbyId);
            // The maximum comes from the MaxAllowedPlayers lobby data written by
            // host_updateLobbyConfig.
            int maxAllowedPlayers = Convert.ToInt32(SteamMatchmaking.GetLobbyData(lobbyId, LobbyGameInfoType.MaxAllowedPlayers.ToString()));
            if (numUsersWaitingInLobby == 1)
            {
                // its just us in the lobby, so the host has left..
                Game1.theGame.showOverlay(Translator.theTranslator.get(LangPhrase.OVERLAY_LOBBYNOEXIST_HEADER),
                                                Translator.theTranslator.get(LangPhrase.OVERLAY_LOBBYNOEXIST_TEXT));
                SteamMatchmaking.LeaveLobby(lobbyId);
                this.Reset();
            }
            else if (numUsersWaitingInLobby > maxAllowedPlayers)
            {
                // More members than the maximum, for example 5 members against a maximum of 4,
                // makes this machine leave the lobby and reset.
                Game1.theGame.showOverlay(Translator.theTranslator.get(LangPhrase.OVERLAY_LOBBYFULL_HEADER),
                                                Translator.theTranslator.get(LangPhrase.OVERLAY_LOBBYFULL_TEXT));
                SteamMatchmaking.LeaveLobby(lobbyId);
                this.Reset();
            }
            else
            {
                Game1.Logger.Info("Adding local gamers to netgamer list");
                netGamers.Clear(); // remove gamer from game we left (whether random-leave, back to lobby, or host finish)
                foreach (LocalNetGamer localNetGamer in this.LocalGamers)
                {
                    netGamers.Add(localNetGamer);
                }
                int numLobbyMembers = SteamMatchmaking.GetNumLobbyMembers(lobbyId);
                for (int i = 0; i < numLobbyMembers; i++)
                {
                    CSteamID netgamerID = SteamMatchmaking.GetLobbyMemberByIndex(lobbyId, i);
                    // Every member except this Steam user is added and sent HELLO (1), starting
                    // the handshake that their updatePackets answers with 2.
                    if (SteamUser.GetSteamID() != netgamerID)
                    {
                        NetGamer newNetGamer;
                        // A name already listed gets no entry and no HELLO, so known gamers are
                        // not greeted twice.
                        if (this.addNewNetgamer(netgamerID, out newNetGamer))
                        {
                            byte[] helloMsg = new byte[] { 1 };
                            this.SendP2pDataPacket(helloMsg, netgamerID.ToString(), NetDeliveryMethod.ReliableUnordered);
                            Game1.Logger.Info("Added '" + newNetGamer.GamerName + "' to netGamer list and sending HELLO packet..");
                        }
                        else
                        {
                            string steamUserName = SteamFriends.GetFriendPersonaName(netgamerID);
                            Game1.Logger.Info("Gamer '" + steamUserName + "' is already registered. No need to add to netGamer list..");
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Stores the new lobby's id once Steam has created it; IsInLobby and
        /// host_updateLobbyConfig only start acting after this.
        /// </summary>
        private void cb_OnCreatedNewLobby(LobbyCreated_t pCallback, bool bIOFailure)
        {
            this.curLobbySteamId = new CSteamID(pCallback.m_ulSteamIDLobby);
        }

        //            ************************************              //
        // Helper methods:                                               //
        //            ************************************              //

        // Note: Only returns true if a new netgamer instance has been created
        private bool addNewNetgamer(CSteamID steamId, out NetGamer newNetgamer, string nameOverride = null, PlayerIndex controllerNum = (PlayerIndex)(-1))
        {
            // Builds a NetGamer for a Steam user unless a gamer with the same display name is
            // already listed. It becomes a LocalNetGamer, also added to localGamers, when the id
            // matches the first local gamer, and is flagged host when the id owns the current
            // lobby.
            string steamUserName;
            if (nameOverride != null)
            {
                steamUserName = nameOverride;
            }
            else
            {
                steamUserName = SteamFriends.GetFriendPersonaName(steamId);
            }

            CSteamID host = SteamMatchmaking.GetLobbyOwner(this.curLobbySteamId);
            bool isThisMachine = false;
            // Requires at least one local gamer, so initLocalGamers must have run first.
            if (this.LocalGamers[0].NetEnvMachineId.Equals(steamId.ToString()))
            {
                isThisMachine = true;
            }

            // Duplicates are detected by name rather than id, which is what lets
            // registerAdditionalNetGamer list a second gamer under the same machine id with
            // another name.
            if (!this.isKnownNetgamer(steamUserName))
            {
                Texture2D avatar = getAvatarTex(steamId);

                bool isHost = (host == steamId);
                if (isThisMachine)
                {
                    newNetgamer = new LocalNetGamer(controllerNum, steamId.ToString(), steamUserName, isHost, avatar);
                }
                else
                {
                    newNetgamer = new NetGamer(steamId.ToString(), steamUserName, isHost, false, avatar);
                }
                
                this.netGamers.Add(newNetgamer);

                if (isThisMachine)
                {
                    this.localGamers.Add((LocalNetGamer)newNetgamer);
                }
                return true;
            }
            else
            {
                newNetgamer = null;
                return false;
            }
        }
        /// <summary>
        /// Replaces localGamers with a single entry for the signed-in Steam user, using their
        /// persona name and avatar; netGamers is not touched.
        /// </summary>
        private void initLocalGamers(PlayerIndex controllerNum, bool isHost)
        {
            string steamUserName = SteamFriends.GetPersonaName();
            CSteamID steamid = SteamUser.GetSteamID();
            Texture2D avatarNew = getAvatarTex(steamid);
            LocalNetGamer entry = new LocalNetGamer(controllerNum, steamid.ToString(), steamUserName, isHost, avatarNew);
            localGamers.Clear();
            localGamers.Add(entry);
        }
        /// <summary>
        /// Looks up the user's medium-size avatar handle and converts it to a texture.
        /// </summary>
        private Texture2D getAvatarTex(CSteamID userSteamId)
        {
            String username = SteamFriends.GetPlayerNickname(userSteamId);
            username = SteamFriends.GetPlayerNickname(userSteamId);
            int userAvatar = SteamFriends.GetMediumFriendAvatar(userSteamId);
            return getAvatarTex(userAvatar);
        }
        /// <summary>
        /// Copies a Steam image into a new texture on the game's graphics device. An image whose
        /// size cannot be read yields Game1.noPicErr; one whose size is known but whose pixels
        /// cannot be read throws.
        /// </summary>
        private Texture2D getAvatarTex(int avatarId)
        {
            // FORMAT OF EXISTING AVATAR RETRIEVAL
            Texture2D userAvatarImage = null;
            uint avatarWidth, avatarHeight;
            if (SteamUtils.GetImageSize(avatarId, out avatarWidth, out avatarHeight))
            {
                // Four bytes per pixel for RGBA; a 64 by 64 avatar needs 16,384 bytes.
                var bytes = avatarWidth * avatarHeight * 4;
                var imageData = new byte[bytes];
                if (SteamUtils.GetImageRGBA(avatarId, imageData, (int)bytes))
                {
                    userAvatarImage = new Texture2D(Game1.theGame.GraphicsDevice, (int)avatarWidth, (int)avatarHeight);
                    userAvatarImage.SetData<byte>(imageData);
                }
                else
                {
                    throw new System.Exception("Error: Couldn't get image stream");
                }
            }
            else
            {
                // Have to return something here - default pic
                return Game1.noPicErr;
            }
            return userAvatarImage;
        }
        /// <summary>
        /// Matches on exact, case-sensitive GamerName.
        /// </summary>
        private bool isKnownNetgamer(string gamerName)
        {
            foreach (NetGamer nullGamer in netGamers)
            {
                if (nullGamer.GamerName.Equals(gamerName))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Returns every gamer whose machine id parses to the given Steam id, possibly several per
        /// machine, or an empty list when none match.
        /// </summary>
        private List<NetGamer> getKnownGamers(CSteamID steamId)
        {
            List<NetGamer> matches = new List<NetGamer>();

            foreach (NetGamer existingGamer in netGamers)
            {
                CSteamID existingGamerSteamId = new CSteamID((UInt64)Convert.ToInt64(existingGamer.NetEnvMachineId));
                if (steamId == existingGamerSteamId)
                {
                    matches.Add(existingGamer);
                }
            }
            return matches;
        }
    }
}
