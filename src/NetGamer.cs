/*
 * Represents one player, local or remote, with identity details and its own FIFO queue of incoming
 * messages. assignPacketToGamer wraps each message with its sender and enqueues it, and
 * tryGetNewPacket hands messages out in arrival order. Both lock the queue so that filling and
 * draining can happen from different threads.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace RoboCritters
{
    public class NetGamer
    {
        public string NetEnvMachineId { get; private set; }

        private string gamerName;
        public string GamerName { get { return gamerName; } private set { gamerName = value; } }

        public bool IsHost { get; private set; }
        public bool IsLocal { get; private set; }
        public Texture2D profilePic { get; private set; }

        private Queue<NetMessageWrap> netMsgs;
        /// <summary>
        /// Only incrementFailedConnectAttempts changes this value, and nothing here resets it.
        /// </summary>
        public int failedConnectionAttempts { get; private set; }

        public TimeSpan RoundTripTime { get; set; }

        public NetGamer(string NetEnvMachineId, String pGamertag, bool pIsHost, bool pIsLocal, Texture2D pProfilePic)
        {
            this.NetEnvMachineId = NetEnvMachineId;
            this.GamerName = pGamertag;
            this.IsHost = pIsHost;
            this.IsLocal = pIsLocal;
            this.profilePic = pProfilePic;

            netMsgs = new Queue<NetMessageWrap>();
            failedConnectionAttempts = 0;
        }

        public bool tryGetNewPacket(out NetMessageWrap netMsg)
        {
            lock (netMsgs)
            {
                // Null entries are filtered out by rebuilding the queue, which keeps the order of
                // the remaining messages.
                if (netMsgs.Contains(null))
                {
                    netMsgs = new Queue<NetMessageWrap>(netMsgs.Where(p => p != null));
                }
                if (netMsgs.Count == 0)
                {
                    netMsg = null;
                    return false;
                }
                // Returns false with a null netMsg when nothing is waiting.
                netMsg = netMsgs.Dequeue();
            }

            return true;
        }

        public void assignPacketToGamer(NetGamer sentFrom, NetIncomingMessage netMsg)
        {
            lock (netMsgs)
            {
                // A null message throws instead of being queued.
                if (netMsg == null)
                {
                    throw new Exception("Net message must not be null");
                }

                NetMessageWrap nmw = new NetMessageWrap(sentFrom, netMsg);

                if (nmw == null)
                {
                    throw new Exception("Dequeued a null Net-Msg from NetGamer queue. This should never happen..");
                }

                netMsgs.Enqueue(nmw);
            }
        }

        public void incrementFailedConnectAttempts()
        {
            failedConnectionAttempts++;
        }

    }
}
