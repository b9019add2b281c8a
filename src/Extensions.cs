/*
 * Extension methods for Lidgren messages. One set packs a float, double or Vector2 component into
 * a signed 16-bit integer scaled by 10^dp. Another gives BitQueue a length-prefixed byte encoding,
 * and its reader and writer must be used as a pair.
 */
using System;
using Lidgren.Network.Xna;
using Lidgren.Network;

namespace RoboCritters
{
    public static class Extensions
    {
        /// <summary>
        /// Each component is multiplied by 10^dp and cast to Int16, which drops the fraction toward
        /// zero. With dp 2, X = 12.345 becomes 1234 and reads back as 12.34. Scaled values must
        /// stay within -32768..32767, so dp 2 limits components to about ±327.
        /// </summary>
        public static void WriteVec2Short(this Lidgren.Network.NetOutgoingMessage writer, Microsoft.Xna.Framework.Vector2 vector, int dp)
        {
            writer.Write((Int16)(vector.X * Math.Pow(10, dp)));
            writer.Write((Int16)(vector.Y * Math.Pow(10, dp)));
        }

        public static Microsoft.Xna.Framework.Vector2 ReadVec2Short(this Lidgren.Network.NetIncomingMessage reader, int dp)
        {
            // Components are read X then Y, the order WriteVec2Short writes them, and dp must
            // equal the writer's.
            return new Microsoft.Xna.Framework.Vector2 {
                X = (float)(reader.ReadInt16() / Math.Pow(10, dp)),
                Y = (float)(reader.ReadInt16() / Math.Pow(10, dp))
            };
        }

        public static void WriteFloatShort(this Lidgren.Network.NetOutgoingMessage writer, float val, int dp)
        {
            writer.Write((Int16)(val * Math.Pow(10, dp)));
        }

        public static float ReadFloatShort(this Lidgren.Network.NetIncomingMessage reader, int dp)
        {
            return (float)(reader.ReadInt16() / Math.Pow(10, dp));
        }

        public static void WriteDoubleShort(this Lidgren.Network.NetOutgoingMessage writer, double val, int dp)
        {
            writer.Write((Int16)(val * Math.Pow(10, dp)));
        }

        public static double ReadDoubleShort(this Lidgren.Network.NetIncomingMessage reader, int dp)
        {
            return (double)(reader.ReadInt16() / Math.Pow(10, dp));
        }

        public static BitQueue ReadBitQueue(this Lidgren.Network.NetIncomingMessage reader)
        {

            var count = reader.ReadInt32();
            Game1.Logger.Debug("Read Test " + count);

            // The length is checked before any bytes are taken. It must be non-negative, and
            // count*8 bits must fit in what remains unread; the long cast keeps count*8 from
            // overflowing for large counts.
            if (count < 0 || (long)count * 8 > reader.LengthBits - reader.Position)
            {
                throw new NetException("BitQueue length " + count + " does not fit in the remaining message data");
            }

            return BitQueue.createReadBitQueue(reader.ReadBytes(count));
        }

        public static void Write(this Lidgren.Network.NetOutgoingMessage writer, BitQueue bitQueue)
        {
            var bytes = bitQueue.getBytes();

            Game1.Logger.Debug("Write Test " + bytes.Length);
            // The length goes first as an Int32 so ReadBitQueue knows how many raw bytes follow.
            writer.Write(bytes.Length);

            writer.Write(bytes);
        }


        public static void writChk(this Lidgren.Network.NetOutgoingMessage writer, String chkVal)
        {
        }
        public static void readChk(this Lidgren.Network.NetIncomingMessage reader, String chkVal)
        {
        }
    }
}
