// Stand-in for the Steamworks.NET API (ids, enums, callback structs and callback dispatch),
// holding only the members the game calls. Values follow Steamworks.NET.
using System;
using System.Collections.Generic;

namespace Steamworks
{
    public struct CSteamID : IEquatable<CSteamID>
    {
        public ulong m_SteamID;

        public CSteamID(ulong id)
        {
            m_SteamID = id;
        }

        // Bits: 0-31 account, 32-51 instance, 52-55 account type, 56-63 universe.
        public bool IsValid()
        {
            ulong type = (m_SteamID >> 52) & 0xF, universe = m_SteamID >> 56;
            return type >= 1 && type <= 10 && universe >= 1 && universe <= 4 && (uint)m_SteamID != 0;
        }

        // A chat id (type 8) with the lobby instance flag.
        public bool IsLobby()
        {
            return ((m_SteamID >> 52) & 0xF) == 8 && ((m_SteamID >> 32) & 0x40000) != 0;
        }

        public bool Equals(CSteamID other) { return m_SteamID == other.m_SteamID; }
        public override bool Equals(object other) { return other is CSteamID && Equals((CSteamID)other); }
        public override int GetHashCode() { return m_SteamID.GetHashCode(); }
        public override string ToString() { return m_SteamID.ToString(); }
        public static bool operator ==(CSteamID a, CSteamID b) { return a.m_SteamID == b.m_SteamID; }
        public static bool operator !=(CSteamID a, CSteamID b) { return a.m_SteamID != b.m_SteamID; }
    }

    public struct AppId_t
    {
        public uint m_AppId;
        public static explicit operator AppId_t(uint value) { return new AppId_t { m_AppId = value }; }
    }

    public struct SteamAPICall_t
    {
        public ulong m_SteamAPICall;
    }

    public delegate void SteamAPIWarningMessageHook_t(int nSeverity, System.Text.StringBuilder pchDebugText);

    public enum EChatMemberStateChange
    {
        k_EChatMemberStateChangeEntered = 0x1,
        k_EChatMemberStateChangeLeft = 0x2,
        k_EChatMemberStateChangeDisconnected = 0x4,
        k_EChatMemberStateChangeKicked = 0x8,
        k_EChatMemberStateChangeBanned = 0x10,
    }

    public enum EFriendFlags { k_EFriendFlagAll = 0xFFFF }
    public enum ELobbyType { k_ELobbyTypePublic = 2 }
    public enum EP2PSend { k_EP2PSendUnreliable = 0, k_EP2PSendReliable = 2 }

    public struct GameOverlayActivated_t { public byte m_bActive; }
    public struct LobbyInvite_t { public ulong m_ulSteamIDLobby; }
    public struct GameLobbyJoinRequested_t { public CSteamID m_steamIDLobby; }
    public struct LobbyMatchList_t { public uint m_nLobbiesMatching; }
    public struct LobbyCreated_t { public ulong m_ulSteamIDLobby; }
    public struct LobbyEnter_t { public ulong m_ulSteamIDLobby; }
    public struct P2PSessionRequest_t { public CSteamID m_steamIDRemote; }
    public struct P2PSessionConnectFail_t { public CSteamID m_steamIDRemote; public byte m_eP2PSessionError; }
    public struct P2PSessionState_t { public byte m_bConnectionActive; public byte m_bConnecting; public byte m_eP2PSessionError; }

    public struct LobbyChatUpdate_t
    {
        public ulong m_ulSteamIDLobby;
        public ulong m_ulSteamIDUserChanged;
        public uint m_rgfChatMemberStateChange;
    }

    /// <summary>A handler for a callback that SteamAPI.RunCallbacks delivers to every registered handler.</summary>
    public sealed class Callback<T> where T : struct
    {
        public delegate void DispatchDelegate(T param);
        /// <summary>
        /// Handlers stay in this static list for good, unlike Steamworks.NET, whose Callback can be
        /// unregistered and disposed.
        /// </summary>
        private static readonly List<Callback<T>> all = new List<Callback<T>>();
        private DispatchDelegate func;

        public static Callback<T> Create(DispatchDelegate func)
        {
            Callback<T> c = new Callback<T> { func = func };
            lock (Client.Sync)
                all.Add(c);
            return c;
        }

        internal static void Post(T data)
        {
            Client.Queue.Enqueue(() => { foreach (Callback<T> c in all.ToArray()) c.func(data); });
        }
    }

    /// <summary>A handler for the result of one asynchronous call, delivered by SteamAPI.RunCallbacks
    /// (a result that comes before its handler is Set waits for it, as Steam keeps it).</summary>
    public sealed class CallResult<T> where T : struct
    {
        public delegate void APIDispatchDelegate(T param, bool bIOFailure);
        private static readonly List<CallResult<T>> all = new List<CallResult<T>>();
        private static readonly Dictionary<ulong, T> waiting = new Dictionary<ulong, T>();
        private static ulong lastCall;
        private APIDispatchDelegate func;
        private ulong call;

        public static CallResult<T> Create(APIDispatchDelegate func)
        {
            CallResult<T> c = new CallResult<T> { func = func };
            lock (Client.Sync)
                all.Add(c);
            return c;
        }

        public void Set(SteamAPICall_t hAPICall)
        {
            T data;
            lock (Client.Sync)
            {
                call = hAPICall.m_SteamAPICall;
                if (waiting.Remove(call, out data))
                    Deliver(call, data);
            }
        }

        internal static SteamAPICall_t Post(T data)
        {
            ulong id = ++lastCall;
            Deliver(id, data);
            return new SteamAPICall_t { m_SteamAPICall = id };
        }

        private static void Deliver(ulong id, T data)
        {
            Client.Queue.Enqueue(() =>
            {
                CallResult<T> c;
                lock (Client.Sync)
                {
                    c = all.Find(r => r.call == id);
                    if (c == null)
                        waiting[id] = data;
                    else
                        c.call = 0;
                }
                if (c != null)
                    c.func(data, false);
            });
        }
    }
}
