// Stand-in for Steamworks.NET's SteamMatchmaking (Steam lobbies). A lobby is a folder
// "lobby-<id>" in the shared folder: "data.json" (owner, joinable flag, size, key/value data),
// written only by the owner, and a "member-<user id>" file written by each member: empty while it
// is in, the time it left once it has left. Like Steam's servers, which pass a member's leaving on
// to the others a moment later, the others still see it in the lobby for LeaveRelayMs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace Steamworks
{
    public static class SteamMatchmaking
    {
        private class LobbyFile
        {
            public ulong Owner;
            public bool Joinable = true;
            public int Max;
            public Dictionary<string, string> Data = new Dictionary<string, string>();
        }

        private class Lobby
        {
            public LobbyFile File;
            public List<ulong> Members = new List<ulong>();
            public long Read;
        }

        private static readonly Dictionary<ulong, Lobby> cache = new Dictionary<ulong, Lobby>();
        private static readonly Dictionary<ulong, List<ulong>> joined = new Dictionary<ulong, List<ulong>>();
        private static List<ulong> found = new List<ulong>();
        private static readonly Random random = new Random();
        private const long LeaveRelayMs = 1500;

        private static string DirOf(ulong lobby)
        {
            return Path.Combine(Client.Dir, "lobby-" + lobby);
        }

        // The lobby as last read from its folder, re-read when older than 100 ms.
        private static Lobby Get(ulong id)
        {
            Lobby l;
            if (cache.TryGetValue(id, out l) && Environment.TickCount64 - l.Read < 100)
                return l;
            l = new Lobby { Read = Environment.TickCount64 };
            try
            {
                long now = DateTime.UtcNow.Ticks / 10000;
                foreach (string f in Directory.GetFiles(DirOf(id), "member-*"))
                {
                    ulong member = ulong.Parse(Path.GetFileName(f).Substring(7));
                    string left = File.ReadAllText(f);
                    if (left == "" || member != Client.Me.m_SteamID && now - long.Parse(left) < LeaveRelayMs)
                        l.Members.Add(member);
                }
                l.Members.Sort();
                l.File = JsonConvert.DeserializeObject<LobbyFile>(File.ReadAllText(Path.Combine(DirOf(id), "data.json")));
            }
            catch (IOException)
            {
            }
            return cache[id] = l;
        }

        private static void Save(ulong id, Lobby l)
        {
            string path = Path.Combine(DirOf(id), "data.json");
            File.WriteAllText(path + ".tmp", JsonConvert.SerializeObject(l.File));
            File.Move(path + ".tmp", path, true);
        }

        private static ulong Owner(Lobby l)
        {
            return l.File != null && l.Members.Contains(l.File.Owner) ? l.File.Owner : l.Members.FirstOrDefault();
        }

        private static bool IsOwner(CSteamID lobby, out Lobby l)
        {
            l = Get(lobby.m_SteamID);
            return joined.ContainsKey(lobby.m_SteamID) && l.File != null && Owner(l) == Client.Me.m_SteamID;
        }

        private static void Enter(ulong id)
        {
            File.WriteAllBytes(Path.Combine(DirOf(id), "member-" + Client.Me.m_SteamID), new byte[0]);
            cache.Remove(id);
            joined[id] = Get(id).Members;
        }

        public static SteamAPICall_t CreateLobby(ELobbyType eLobbyType, int cMaxMembers)
        {
            lock (Client.Sync)
            {
                ulong id = 0x0184000000000000UL + (uint)random.Next(1, int.MaxValue);
                Directory.CreateDirectory(DirOf(id));
                Enter(id);
                Save(id, new Lobby { File = new LobbyFile { Owner = Client.Me.m_SteamID, Max = cMaxMembers } });
                cache.Remove(id);
                return CallResult<LobbyCreated_t>.Post(new LobbyCreated_t { m_ulSteamIDLobby = id });
            }
        }

        /// <summary>Finds every joinable, not full lobby in the shared folder.</summary>
        public static SteamAPICall_t RequestLobbyList()
        {
            lock (Client.Sync)
            {
                found = new List<ulong>();
                foreach (string dir in Directory.GetDirectories(Client.Dir, "lobby-*"))
                {
                    ulong id = ulong.Parse(Path.GetFileName(dir).Substring(6));
                    Lobby l = Get(id);
                    if (l.File != null && l.File.Joinable && l.Members.Count > 0 && l.Members.Count < l.File.Max)
                        found.Add(id);
                }
                return CallResult<LobbyMatchList_t>.Post(new LobbyMatchList_t { m_nLobbiesMatching = (uint)found.Count });
            }
        }

        public static CSteamID GetLobbyByIndex(int iLobby)
        {
            lock (Client.Sync)
                return new CSteamID(iLobby < found.Count ? found[iLobby] : 0);
        }

        /// <summary>Enters the lobby if it exists, is joinable and not full; LobbyEnter_t follows either way.</summary>
        public static SteamAPICall_t JoinLobby(CSteamID steamIDLobby)
        {
            lock (Client.Sync)
            {
                cache.Remove(steamIDLobby.m_SteamID);
                Lobby l = Get(steamIDLobby.m_SteamID);
                if (l.File != null && l.File.Joinable && l.Members.Count > 0 && l.Members.Count < l.File.Max)
                    Enter(steamIDLobby.m_SteamID);
                return CallResult<LobbyEnter_t>.Post(new LobbyEnter_t { m_ulSteamIDLobby = steamIDLobby.m_SteamID });
            }
        }

        public static void LeaveLobby(CSteamID steamIDLobby)
        {
            lock (Client.Sync)
            {
                ulong id = steamIDLobby.m_SteamID;
                string file = Path.Combine(DirOf(id), "member-" + Client.Me.m_SteamID);
                joined.Remove(id);
                cache.Remove(id);
                if (!File.Exists(file))
                    return;
                File.WriteAllText(DirOf(id) + "/left-" + Client.Me.m_SteamID, (DateTime.UtcNow.Ticks / 10000).ToString());
                File.Move(DirOf(id) + "/left-" + Client.Me.m_SteamID, file, true);
                if (Directory.GetFiles(DirOf(id), "member-*").All(f => File.ReadAllText(f) != ""))
                    Directory.Delete(DirOf(id), true);
            }
        }

        // Drops what is known of lobbies, so the next question reads their folders.
        internal static void Reload()
        {
            cache.Clear();
        }

        // Leaves every lobby this user is listed in (also ones left behind by an earlier run).
        internal static void LeaveAll()
        {
            foreach (string dir in Directory.GetDirectories(Client.Dir, "lobby-*"))
            {
                string file = Path.Combine(dir, "member-" + Client.Me.m_SteamID);
                if (File.Exists(file) && File.ReadAllText(file) == "")
                    LeaveLobby(new CSteamID(ulong.Parse(Path.GetFileName(dir).Substring(6))));
            }
        }

        // Posts LobbyChatUpdate_t for each other user who entered or left a lobby this user is in.
        internal static void PollMembers()
        {
            foreach (KeyValuePair<ulong, List<ulong>> entry in joined.ToArray())
            {
                List<ulong> now = Get(entry.Key).Members;
                foreach (ulong user in now.Except(entry.Value))
                    PostChange(entry.Key, user, EChatMemberStateChange.k_EChatMemberStateChangeEntered);
                foreach (ulong user in entry.Value.Except(now))
                    PostChange(entry.Key, user, EChatMemberStateChange.k_EChatMemberStateChangeLeft);
                joined[entry.Key] = now;
            }
        }

        private static void PostChange(ulong lobby, ulong user, EChatMemberStateChange change)
        {
            if (user != Client.Me.m_SteamID)
                Callback<LobbyChatUpdate_t>.Post(new LobbyChatUpdate_t { m_ulSteamIDLobby = lobby, m_ulSteamIDUserChanged = user, m_rgfChatMemberStateChange = (uint)change });
        }

        public static string GetLobbyData(CSteamID steamIDLobby, string pchKey)
        {
            string value;
            lock (Client.Sync)
            {
                Lobby l = Get(steamIDLobby.m_SteamID);
                return l.File != null && l.File.Data.TryGetValue(pchKey, out value) ? value : "";
            }
        }

        public static bool SetLobbyData(CSteamID steamIDLobby, string pchKey, string pchValue)
        {
            Lobby l;
            string old;
            lock (Client.Sync)
            {
                if (!IsOwner(steamIDLobby, out l))
                    return false;
                if (!l.File.Data.TryGetValue(pchKey, out old) || old != pchValue || l.File.Owner != Client.Me.m_SteamID)
                {
                    l.File.Owner = Client.Me.m_SteamID;
                    l.File.Data[pchKey] = pchValue;
                    Save(steamIDLobby.m_SteamID, l);
                }
                return true;
            }
        }

        public static bool SetLobbyJoinable(CSteamID steamIDLobby, bool bLobbyJoinable)
        {
            Lobby l;
            lock (Client.Sync)
            {
                if (!IsOwner(steamIDLobby, out l))
                    return false;
                l.File.Owner = Client.Me.m_SteamID;
                l.File.Joinable = bLobbyJoinable;
                Save(steamIDLobby.m_SteamID, l);
                return true;
            }
        }

        public static CSteamID GetLobbyOwner(CSteamID steamIDLobby)
        {
            lock (Client.Sync)
                return new CSteamID(Owner(Get(steamIDLobby.m_SteamID)));
        }

        /// <summary>Like Steam, members are only seen in a lobby this user is in.</summary>
        public static int GetNumLobbyMembers(CSteamID steamIDLobby)
        {
            lock (Client.Sync)
                return joined.ContainsKey(steamIDLobby.m_SteamID) ? Get(steamIDLobby.m_SteamID).Members.Count : 0;
        }

        public static CSteamID GetLobbyMemberByIndex(CSteamID steamIDLobby, int iMember)
        {
            lock (Client.Sync)
            {
                List<ulong> members = joined.ContainsKey(steamIDLobby.m_SteamID) ? Get(steamIDLobby.m_SteamID).Members : new List<ulong>();
                return new CSteamID(iMember >= 0 && iMember < members.Count ? members[iMember] : 0);
            }
        }

        public static bool InviteUserToLobby(CSteamID steamIDLobby, CSteamID steamIDInvitee)
        {
            return false;
        }
    }
}
