// Stand-in for Steamworks.NET's SteamNetworking (Steam P2P packets). Packets go as UDP datagrams
// on 127.0.0.1 (8-byte sender id, then the data) to the port in the peer's user file; a peer
// without that file has shut down, and sending to it posts P2PSessionConnectFail_t.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

namespace Steamworks
{
    public static class SteamNetworking
    {
        private class Session
        {
            public bool Accepted, Heard;
            public byte Error;
            public long Failed;
            public List<byte[]> Held = new List<byte[]>();
        }

        private static readonly Dictionary<ulong, Session> sessions = new Dictionary<ulong, Session>();
        private static readonly Queue<KeyValuePair<ulong, byte[]>> inbox = new Queue<KeyValuePair<ulong, byte[]>>();
        private static readonly byte[] buffer = new byte[65536];

        private static Session SessionWith(ulong id)
        {
            Session s;
            if (!sessions.TryGetValue(id, out s))
                sessions[id] = s = new Session();
            return s;
        }

        private static void Accept(ulong id, Session s)
        {
            s.Accepted = true;
            s.Heard |= s.Held.Count > 0;
            foreach (byte[] data in s.Held)
                inbox.Enqueue(new KeyValuePair<ulong, byte[]>(id, data));
            s.Held.Clear();
        }

        // Packets from a user whose session is not accepted yet are held and P2PSessionRequest_t is
        // posted; those still not accepted once the handlers have run are dropped, as Steam drops them.
        internal static void Receive()
        {
            EndPoint from = new IPEndPoint(IPAddress.Loopback, 0);
            while (Client.Udp.Available > 0)
            {
                int n;
                try
                {
                    n = Client.Udp.ReceiveFrom(buffer, ref from);
                }
                catch (SocketException)
                {
                    continue; // an earlier datagram went to a port that no longer answers
                }
                if (n < 8)
                    continue;
                ulong sender = BitConverter.ToUInt64(buffer, 0);
                Session s = SessionWith(sender);
                s.Held.Add(buffer.AsSpan(8, n - 8).ToArray());
                if (s.Accepted)
                {
                    s.Error = 0;
                    Accept(sender, s);
                }
                else
                {
                    SteamMatchmaking.Reload();
                    Callback<P2PSessionRequest_t>.Post(new P2PSessionRequest_t { m_steamIDRemote = new CSteamID(sender) });
                    Client.Queue.Enqueue(() => { lock (Client.Sync) if (!s.Accepted) s.Held.Clear(); });
                }
            }
        }

        /// <summary>Sends one datagram (up to 65000 bytes); sending also accepts the session with that user.</summary>
        public static bool SendP2PPacket(CSteamID steamIDRemote, byte[] pubData, uint cubData, EP2PSend eP2PSendType)
        {
            lock (Client.Sync)
            {
                ulong id = steamIDRemote.m_SteamID;
                Session s = SessionWith(id);
                Accept(id, s);
                int port = Client.PortOf(id);
                if (port == 0)
                {
                    if (Environment.TickCount64 - s.Failed > 1000)
                    {
                        s.Failed = Environment.TickCount64;
                        s.Error = 3; // destination not logged in
                        s.Heard = false;
                        Callback<P2PSessionConnectFail_t>.Post(new P2PSessionConnectFail_t { m_steamIDRemote = steamIDRemote, m_eP2PSessionError = s.Error });
                    }
                    return false;
                }
                // Steam limits unreliable packets to 1200 bytes and takes reliable ones up to 1
                // MB; this stub takes either send type up to 65000 bytes.
                if (cubData > 65000)
                    return false;
                byte[] packet = new byte[8 + cubData];
                BitConverter.TryWriteBytes(packet, Client.Me.m_SteamID);
                Array.Copy(pubData, 0, packet, 8, cubData);
                // eP2PSendType is ignored here: every packet is one UDP datagram, so unlike Steam,
                // reliable sends are never resent or kept in order.
                try
                {
                    Client.Udp.SendTo(packet, new IPEndPoint(IPAddress.Loopback, port));
                }
                catch (SocketException)
                {
                    Client.Udp.SendTo(packet, new IPEndPoint(IPAddress.Loopback, port)); // the error was an earlier datagram's
                }
                return true;
            }
        }

        public static bool IsP2PPacketAvailable(out uint pcubMsgSize)
        {
            lock (Client.Sync)
            {
                Receive();
                pcubMsgSize = inbox.Count > 0 ? (uint)inbox.Peek().Value.Length : 0;
                return inbox.Count > 0;
            }
        }

        public static bool ReadP2PPacket(byte[] pubDest, uint cubDest, out uint pcubMsgSize, out CSteamID psteamIDRemote)
        {
            lock (Client.Sync)
            {
                pcubMsgSize = 0;
                psteamIDRemote = new CSteamID();
                if (inbox.Count == 0)
                    return false;
                KeyValuePair<ulong, byte[]> packet = inbox.Dequeue();
                pcubMsgSize = Math.Min(cubDest, (uint)packet.Value.Length);
                Array.Copy(packet.Value, pubDest, pcubMsgSize);
                psteamIDRemote = new CSteamID(packet.Key);
                return true;
            }
        }

        public static bool AcceptP2PSessionWithUser(CSteamID steamIDRemote)
        {
            lock (Client.Sync)
                Accept(steamIDRemote.m_SteamID, SessionWith(steamIDRemote.m_SteamID));
            return true;
        }

        public static bool GetP2PSessionState(CSteamID steamIDRemote, out P2PSessionState_t pConnectionState)
        {
            Session s;
            pConnectionState = new P2PSessionState_t();
            lock (Client.Sync)
            {
                if (!sessions.TryGetValue(steamIDRemote.m_SteamID, out s))
                    return false;
                pConnectionState.m_bConnectionActive = (byte)(s.Accepted && s.Heard && s.Error == 0 ? 1 : 0);
                pConnectionState.m_bConnecting = (byte)(s.Accepted && !s.Heard ? 1 : 0);
                pConnectionState.m_eP2PSessionError = s.Error;
                return true;
            }
        }

        public static bool CloseP2PSessionWithUser(CSteamID steamIDRemote)
        {
            lock (Client.Sync)
                return sessions.Remove(steamIDRemote.m_SteamID);
        }
    }
}
