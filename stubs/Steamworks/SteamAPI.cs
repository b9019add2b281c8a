// Stand-in for the Steamworks.NET API and a running Steam client that launched the game for a
// signed-in user. One running game is one user, set by environment variables:
// STEAM_STANDIN_ID (account number 1, 2, ... or a full 64-bit id; default 1),
// STEAM_STANDIN_NAME (persona name; default "Player <account>"),
// STEAM_STANDIN_PORT (UDP port on 127.0.0.1; default 27100 + account) and
// STEAM_STANDIN_DIR (folder shared by all copies for users and lobbies; default <temp>/robocritters-steam).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace Steamworks
{
    internal static class Client
    {
        internal static readonly object Sync = new object();
        internal static readonly Queue<Action> Queue = new Queue<Action>();
        internal static CSteamID Me;
        internal static string Name;
        internal static string Dir;
        internal static Socket Udp;
        private static readonly Dictionary<ulong, string> names = new Dictionary<ulong, string>();
        private static readonly Dictionary<ulong, KeyValuePair<int, long>> ports = new Dictionary<ulong, KeyValuePair<int, long>>();

        internal static string UserFile(ulong id)
        {
            return Path.Combine(Dir, "user-" + id + ".txt");
        }

        // The peer's port from its user file (0 once it has shut down), re-read at most once a second.
        internal static int PortOf(ulong id)
        {
            KeyValuePair<int, long> p;
            if (!ports.TryGetValue(id, out p) || Environment.TickCount64 - p.Value > 1000)
            {
                int port = 0;
                try
                {
                    string[] lines = File.ReadAllLines(UserFile(id));
                    port = int.Parse(lines[0]);
                    names[id] = lines[1];
                }
                catch (Exception e) when (e is IOException || e is FormatException || e is IndexOutOfRangeException)
                {
                }
                ports[id] = p = new KeyValuePair<int, long>(port, Environment.TickCount64);
            }
            return p.Key;
        }

        internal static string NameOf(ulong id)
        {
            string name;
            if (id == Me.m_SteamID)
                return Name;
            PortOf(id);
            return names.TryGetValue(id, out name) ? name : id.ToString();
        }
    }

    public static class SteamAPI
    {
        public static bool RestartAppIfNecessary(AppId_t unOwnAppID)
        {
            return false;
        }

        public static bool Init()
        {
            lock (Client.Sync)
            {
                string id = Environment.GetEnvironmentVariable("STEAM_STANDIN_ID");
                ulong account = string.IsNullOrEmpty(id) ? 1 : ulong.Parse(id);
                Client.Me = new CSteamID(account > uint.MaxValue ? account : 0x0110000100000000UL + account);
                account = (uint)Client.Me.m_SteamID;
                Client.Name = Environment.GetEnvironmentVariable("STEAM_STANDIN_NAME") ?? "Player " + account;
                string port = Environment.GetEnvironmentVariable("STEAM_STANDIN_PORT");
                Client.Dir = Environment.GetEnvironmentVariable("STEAM_STANDIN_DIR") ?? Path.Combine(Path.GetTempPath(), "robocritters-steam");
                Directory.CreateDirectory(Client.Dir);
                try
                {
                    Client.Udp = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                    Client.Udp.ReceiveBufferSize = 1 << 20;
                    Client.Udp.Bind(new IPEndPoint(IPAddress.Loopback, string.IsNullOrEmpty(port) ? 27100 + (int)(account % 20000) : int.Parse(port)));
                }
                catch (SocketException e)
                {
                    Console.Error.WriteLine("Steam stand-in: cannot open the UDP port (" + e.Message + "); give each copy its own STEAM_STANDIN_ID or STEAM_STANDIN_PORT.");
                    return false;
                }
                SteamMatchmaking.LeaveAll();
                File.WriteAllLines(Client.UserFile(Client.Me.m_SteamID), new[] { ((IPEndPoint)Client.Udp.LocalEndPoint).Port.ToString(), Client.Name });
                return true;
            }
        }

        /// <summary>Receives packets, notes lobby member changes, then runs every queued callback and call result.</summary>
        public static void RunCallbacks()
        {
            Action[] due;
            lock (Client.Sync)
            {
                SteamNetworking.Receive();
                SteamMatchmaking.PollMembers();
                due = Client.Queue.ToArray();
                Client.Queue.Clear();
            }
            foreach (Action a in due)
                a();
        }

        public static void Shutdown()
        {
            lock (Client.Sync)
            {
                SteamMatchmaking.LeaveAll();
                File.Delete(Client.UserFile(Client.Me.m_SteamID));
                Client.Udp.Close();
            }
        }
    }

    public static class Packsize
    {
        public static bool Test() { return true; }
    }

    public static class DllCheck
    {
        public static bool Test() { return true; }
    }

    public static class SteamClient
    {
        private static SteamAPIWarningMessageHook_t hook;

        public static void SetWarningMessageHook(SteamAPIWarningMessageHook_t pFunction) { hook = pFunction; }
    }

    public static class SteamUser
    {
        public static CSteamID GetSteamID() { return Client.Me; }
    }

    /// <summary>Persona names come from each user's file in the shared folder; there are no friends and no overlay.</summary>
    public static class SteamFriends
    {
        public static string GetPersonaName() { return Client.Name; }

        public static string GetFriendPersonaName(CSteamID steamIDFriend)
        {
            lock (Client.Sync)
                return Client.NameOf(steamIDFriend.m_SteamID);
        }

        public static string GetPlayerNickname(CSteamID steamIDPlayer) { return null; }
        public static bool HasFriend(CSteamID steamIDFriend, EFriendFlags iFriendFlags) { return false; }
        public static int GetMediumFriendAvatar(CSteamID steamIDFriend) { return 0; }
        public static void ActivateGameOverlay(string pchDialog) { }
    }

    public static class SteamUtils
    {
        public static bool GetImageSize(int iImage, out uint pnWidth, out uint pnHeight)
        {
            pnWidth = pnHeight = 0;
            return false;
        }

        public static bool GetImageRGBA(int iImage, byte[] pubDest, int nDestBufferSize) { return false; }
    }
}
