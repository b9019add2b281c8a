/*
 * Carries game messages between peers under simulated network conditions. Outgoing messages get a
 * header of delivery method, sender name and recipient name, then are gzip-compressed and sent by
 * machine id. Incoming packets are queued by e_packetReceived with their arrival time and handled
 * in Update only after a randomised latency has passed. Update then decompresses, may skip
 * unreliable packets to mimic loss, resolves both gamer names and passes the message to the
 * recipient. Reliable packets whose gamers are not yet known are retried.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lidgren.Network;
using RoboCritters.OtherClasses;


namespace RoboCritters
{
    public class DelayedPacket
    {
        public const int MILLIS_VARIATION = 20;

        /// <summary>
        /// Set on arrival in milliseconds and never changed, so a retried packet is measured
        /// against its first arrival.
        /// </summary>
        public long timestampMillis;
        /// <summary>
        /// Still compressed; Update decompresses it on every attempt.
        /// </summary>
        public byte[] packetData;
        public string uniqueMachineId;
        public bool processed;
        private int numProcessingAttempts;

        public int NumProcessingAttempts { get => numProcessingAttempts; set => numProcessingAttempts = value; }

        public DelayedPacket(EventArgs_DataPacketReceived packetRecEvent)
        {
            timestampMillis = NetworkMgr.getTimestampMillis();
            packetData = packetRecEvent.packetData;
            uniqueMachineId = packetRecEvent.NetEnvMachineId;
            processed = false;
            NumProcessingAttempts = 0;
        }

    }

    public class PacketMgr
    {
        List<DelayedPacket> delayedPackets = new List<DelayedPacket>();
        private Random random;
        public PacketMgr()
        {
            random = new Random();
        }

        public void Update()
        {
            List<DelayedPacket> toRemove = new List<DelayedPacket>();
            long nowMillis = NetworkMgr.getTimestampMillis();
            foreach (var item in delayedPackets)
            {
                // Jitter is drawn fresh for every pending packet on every Update, from -20 to 19
                // ms, since Next excludes its upper bound. With SIM_LATENCY 100 and a draw of -20,
                // a packet older than 80 ms is due.
                var relDelay = random.Next(-DelayedPacket.MILLIS_VARIATION, DelayedPacket.MILLIS_VARIATION);
                long simDelaySugg = NetworkMgr.SIM_LATENCY + relDelay;
                long actualDelay = Math.Max(0, simDelaySugg); //make sure we have non negative

                if (nowMillis - item.timestampMillis > actualDelay)
                {
                    NetIncomingMessage msgIn = new NetIncomingMessage();

                    var decompressedPacketData = GzipHelper.Decompress(item.packetData);
                    msgIn.lidgrenMsgIn.Data = decompressedPacketData;
                    msgIn.lidgrenMsgIn.LengthBytes = decompressedPacketData.Length;

                    // The header is read in the order initNewNetMsg wrote it: delivery method
                    // byte, sender name, recipient name.
                    NetDeliveryMethod delivMethod = (NetDeliveryMethod)msgIn.ReadByte();
                    bool isReliable = delivMethod == NetDeliveryMethod.ReliableOrdered || delivMethod == NetDeliveryMethod.ReliableSequenced || delivMethod == NetDeliveryMethod.ReliableUnordered;
                    bool Simulatepacketloss = random.NextDouble() < NetworkMgr.SIM_PACKLOSS;
                    // Reliable methods are never subject to simulated loss. A packet skipped here
                    // is not removed, so it stays pending and gets a new delay and loss roll on a
                    // later Update.
                    bool shouldProcessPacket = isReliable || !Simulatepacketloss;
                    if (shouldProcessPacket)
                    {
                        String remoteGamerTag = msgIn.ReadString();
                        String recipientGamerTag = msgIn.ReadString();
                        NetGamer remoteGamer = NetworkMgr.getNetGamer(remoteGamerTag);
                        NetGamer recipient = NetworkMgr.getNetGamer(recipientGamerTag);
                        bool shouldRemovePacket = false;

                        if (remoteGamer == null)
                        {
                            Game1.Logger.Warn("PACKET ERROR: Unknown sender '" + remoteGamerTag + "' (attempt #" + (item.NumProcessingAttempts + 1) + " )");
                        }
                        else if (recipient == null)
                        {
                            Game1.Logger.Warn("PACKET ERROR: Unknown recipient '" + recipientGamerTag + "' (attempt #" + (item.NumProcessingAttempts + 1) + " )");
                        }

                        if (remoteGamer != null && recipient != null)
                        {
                            if (msgIn == null)
                            {
                                throw new Exception("Null packet received");
                            }
                            recipient.assignPacketToGamer(remoteGamer, msgIn);
                            shouldRemovePacket = true;
                        }
                        else
                        {
                            // Reliable packets with an unknown sender or recipient stay queued and
                            // count an attempt; unreliable ones are removed at once.
                            if (isReliable)
                            {
                                msgIn.lidgrenMsgIn.Reset();
                                item.NumProcessingAttempts++;
                            }
                            else
                            {
                                shouldRemovePacket = true;
                                Game1.Logger.Warn("Dropped non-critical packet from unknown gamer ('" + remoteGamerTag + "')");
                            }
                        }


                        // The count rises only on failed reliable attempts, so such a packet is
                        // dropped on the pass that takes it to 6.
                        if (item.NumProcessingAttempts > 5)
                        {
                            shouldRemovePacket = true;
                            Game1.Logger.Warn("PACKET ERROR: Max packet read attempts. Gamer still unknown ('" + remoteGamerTag + "'). Dropping a reliably sent packet (could cause problems)..");
                        }

                        if (shouldRemovePacket)
                        {
                            toRemove.Add(item);
                        }

                    }
                }

            }
            // Removal happens after the loop because changing delayedPackets inside its foreach
            // would throw.
            foreach (var item in toRemove)
            {
                delayedPackets.Remove(item);
            }
            toRemove.Clear();
        }

        public void SendMessage(NetOutgoingMessage msgOut)
        {
            byte[] data = msgOut.lidgrenMsgOut.Data;
            var compLevel = System.IO.Compression.CompressionLevel.NoCompression;
            // Compression scales with size: up to 450 bytes uses none, 451 to 849 uses Fastest,
            // and 850 and up uses Optimal. Data goes through GzipHelper at every level, so Update
            // can always decompress.
            if (data.Length >450 && data.Length < 850)
            {
                compLevel = System.IO.Compression.CompressionLevel.Fastest;
            }
            if (data.Length >= 850)
            {
                compLevel = System.IO.Compression.CompressionLevel.Optimal;
            }
            byte[] compressedData = GzipHelper.Compress(data, compLevel);

            // The target is ToGamer's machine id. The delivery method is passed on here and also
            // sits in the first header byte.
            NetworkMgr.networkingEnvMgr.SendP2pDataPacket(compressedData, msgOut.ToGamer.NetEnvMachineId, msgOut.DeliveryMethod);
        }

        public void e_packetReceived(Object sender, EventArgs_DataPacketReceived event_prData)
        {
            //sets up delayed processing of packet 
            if (event_prData.packetData != null)
            {
                DelayedPacket delayedPacket = new DelayedPacket(event_prData);
                this.delayedPackets.Add(delayedPacket);
            }

        }

        public NetOutgoingMessage initNewNetMsg(
            NetGamer from,
            NetGamer to,
            NetDeliveryMethod delivMethod)
        {
            NetOutgoingMessage msgOut = new NetOutgoingMessage(from, to, delivMethod);
            // Written through the wrapper, so the header counts as three writes in WriteCounter.
            // Its order must match the reads in Update.
            msgOut.Write((byte)msgOut.DeliveryMethod);
            msgOut.Write(msgOut.FromGamer.GamerName);
            msgOut.Write(msgOut.ToGamer.GamerName);
            return msgOut;
        }
    }




}
