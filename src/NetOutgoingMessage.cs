/*
 * Wraps a Lidgren outgoing message together with its sender, recipient and delivery method,
 * routing each typed write through writChk and a shared static counter. PacketMgr.initNewNetMsg
 * creates it and writes the routing header, and callers then append their fields.
 * PacketMgr.SendMessage compresses the buffer and sends it to ToGamer's machine with
 * DeliveryMethod. Each write here has a read of the same shape in NetIncomingMessage, and fields
 * must be read back in the order written.
 */
using System;
using Microsoft.Xna.Framework;
using Lidgren.Network;

using Lidgren.Network.Xna;


namespace RoboCritters
{

    public class NetOutgoingMessage
    {
        public Lidgren.Network.NetOutgoingMessage lidgrenMsgOut;
        /// <summary>
        /// Shared by all instances. The WriteCounter getter returns it and resets it to 0, so each
        /// query reports the writes since the last one.
        /// </summary>
        static int writeCounter = 0;
        private NetGamer fromGamer;
        private NetGamer toGamer;
        private NetDeliveryMethod deliveryMethod;

        public static int WriteCounter
        {
            get
            {
                int val = writeCounter;
                writeCounter = 0;
                return val;
            }
        }

        public NetGamer FromGamer { get => fromGamer; set => fromGamer = value; }
        public NetGamer ToGamer { get => toGamer; set => toGamer = value; }
        public NetDeliveryMethod DeliveryMethod { get => deliveryMethod; set => deliveryMethod = value; }

        /// <summary>
        /// fromGamer and toGamer must be non-null before initNewNetMsg runs, since it reads their
        /// GamerName.
        /// </summary>
        public NetOutgoingMessage(NetGamer fromGamer, NetGamer toGamer, NetDeliveryMethod deliveryMethod)
        {
            this.lidgrenMsgOut = new Lidgren.Network.NetOutgoingMessage();
            this.fromGamer = fromGamer;
            this.toGamer = toGamer;
            this.deliveryMethod = deliveryMethod;
        }


        public void Write(Boolean value)
        {
            Extensions.writChk(lidgrenMsgOut, "bool");
            NetOutgoingMessage.writeCounter++; lidgrenMsgOut.Write(value);
        }

        public void Write(int value) { Extensions.writChk(lidgrenMsgOut, "int"); NetOutgoingMessage.writeCounter++; lidgrenMsgOut.Write(value); }
        public void Write(uint value) { Extensions.writChk(lidgrenMsgOut, "uint"); NetOutgoingMessage.writeCounter++; lidgrenMsgOut.Write(value); }

        public void Write(float value)
        {
            Extensions.writChk(lidgrenMsgOut, "float");
            NetOutgoingMessage.writeCounter++; lidgrenMsgOut.Write(value);
        }

        public void Write(Vector2 value)
        {
            Extensions.writChk(lidgrenMsgOut, "Vector2");
            NetOutgoingMessage.writeCounter++; lidgrenMsgOut.Write(value);
        }

        public void Write(Vector3 value)
        {
            Extensions.writChk(lidgrenMsgOut, "Vector3");
            NetOutgoingMessage.writeCounter++; lidgrenMsgOut.Write(value);
        }

        public void Write(Color value)
        {
            Extensions.writChk(lidgrenMsgOut, "Color");
            NetOutgoingMessage.writeCounter++; lidgrenMsgOut.Write(value);
        }

        public void Write(Byte value)
        {
            Extensions.writChk(lidgrenMsgOut, "byte");
            NetOutgoingMessage.writeCounter++; lidgrenMsgOut.Write(value);
        }
        public void Write(SByte value) { Extensions.writChk(lidgrenMsgOut, "sbyte"); NetOutgoingMessage.writeCounter++; lidgrenMsgOut.Write(value); }

        public void Write(String value)
        {
            Extensions.writChk(lidgrenMsgOut, "string");
            NetOutgoingMessage.writeCounter++; lidgrenMsgOut.Write(value);
        }

        /// <summary>
        /// Writes a full-width Vector2 rather than an Int16 pair, and dp only enters the check
        /// label. This matches NetIncomingMessage.ReadVec2Short.
        /// </summary>
        public void WriteVec2Short(Vector2 vector, int dp)
        {
            Extensions.writChk(lidgrenMsgOut, "Vec2Short_" + dp);
            NetOutgoingMessage.writeCounter++;
            lidgrenMsgOut.Write(vector);
        }

        /// <summary>
        /// Same for floats: the full 32-bit value is written and dp is not applied.
        /// </summary>
        public void WriteFloatShort(float val, int dp)
        {
            Extensions.writChk(lidgrenMsgOut, "FloatShort_" + dp);
            NetOutgoingMessage.writeCounter++;
            lidgrenMsgOut.Write(val);
        }

        public void WriteDoubleShort(double val, int dp)
        {
            Extensions.writChk(lidgrenMsgOut, "DoubleShort_" + dp);
            NetOutgoingMessage.writeCounter++;
            lidgrenMsgOut.Write(val);
        }

        #region custom types
        /// <summary>
        /// Counted as one write, though the payload is an Int32 length followed by the raw bytes.
        /// </summary>
        public void Write(BitQueue value)
        {
            Game1.Logger.Debug("Write " + value.getBytes().Length);
            Extensions.writChk(lidgrenMsgOut, "BitQueue");
            NetOutgoingMessage.writeCounter++; Extensions.Write(lidgrenMsgOut, value);
        }

        #endregion

        /// <summary>
        /// Returns the inner message, so writes through the wrapper and through Lidgren directly
        /// land in the same buffer.
        /// </summary>
        public static implicit operator Lidgren.Network.NetOutgoingMessage(NetOutgoingMessage debugReader)
        {
            return debugReader.lidgrenMsgOut;
        }
    }
}
