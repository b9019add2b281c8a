/*
 * Declares the contract for a networking environment manager, together with NodeType, placed in
 * the global namespace, and KickReason. The interface covers per-frame Update, Reset and Shutdown,
 * creating or joining lobbies, and finding gamers by type or by machine id. It also covers sending
 * raw bytes to a machine id with a chosen delivery method, and events for received packets,
 * joining and leaving gamers, and ended sessions.
 */
using System;
using System.Collections.Generic;
using Lidgren.Network;
using RoboCritters.Modules.Networking.Enums;
using Steamworks;


public enum NodeType
{
    HOST, CLIENT
}

namespace RoboCritters
{
    public interface INetworkingEnvManager
    {
        bool IsInActiveNetworkGame( );

        bool IsSearchingForLobbies{ get; }

        void Update( );

        void Reset( );

        void Shutdown( );

        void Kick(NetGamer gamer, KickReason reason );

        void UpdateAvailableGames();

        LobbyJoinState GetLobbyJoinStatus();

        #region Properties
        NetGamer Host { get; }

        List<LocalNetGamer> LocalGamers { get; }
        #endregion

        #region Machines & Gamers
        List<NetGamer> GetNetGamers( NetGamerType gamerType );

        List<NetGamer> GetNetGamers( string machineId );

        /// <summary>
        /// controllerNum defaults to PlayerIndex cast from -1, which lies outside XNA's named
        /// members One to Four, valued 0 to 3.
        /// </summary>
        NetGamer registerAdditionalNetGamer( string machineId, string name, Microsoft.Xna.Framework.PlayerIndex controllerNum = (Microsoft.Xna.Framework.PlayerIndex)(-1) );
        #endregion

        #region Host
        // HOST ONLY
        void leaveLobbyToStartGame();
        void host_createNewLobby( Microsoft.Xna.Framework.PlayerIndex controllerNum );
        void host_updateLobbyConfig( LobbyGameInfo gameInfo );
        #endregion

        #region Client
        // CLIENT ONLY
        void client_joinLobby( Microsoft.Xna.Framework.PlayerIndex controllerNum, string uniqueGameId );
        #endregion
        
        // METHODS
        void notifyAllOnLeftNetworkGame();

        #region MessageHandling
        /// <summary>
        /// friendId is optional and defaults to null.
        /// </summary>
        void InviteFriend( string friendId = null );

        int getCurLobbyCapacity();

        string getLobbySessionUniqueId();

        bool SendP2pDataPacket( byte[] data, string NetEnvMachineId, NetDeliveryMethod sendType );

        void closeP2pConnection( string machineId );
        #endregion


        #region Events
        // EVENTS
        event EventHandler<EventArgs_DataPacketReceived> e_packetReceived;
        ConnectionStatus getConnectionStatus( NetGamer gamer );
        void ResetEventHandlers();

        event EventHandler<EventArgs_GamerJoined> e_GamerJoined;
        event EventHandler<EventArgs_GamerLeft> e_gamerLeft;
        event EventHandler<EventArgs_SessionEnded> e_sessionEnded;
        #endregion
    }
    
    /// <summary>
    /// Lists four kick reasons, passed together with a gamer to Kick.
    /// </summary>
    public enum KickReason
    {
        NO_SPACE, HOST_KICKED, TIMEOUT, INIT_PROBLEM
    }
}
