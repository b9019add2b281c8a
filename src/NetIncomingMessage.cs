/*
 * Wraps a Lidgren incoming message so each typed read goes through readChk and bumps a shared
 * static counter. The implicit conversion still lets the wrapper be used wherever the raw Lidgren
 * message is needed. PacketMgr builds one from decompressed packet bytes and passes it to the
 * recipient gamer.
 */
using System;
using Microsoft.Xna.Framework;
using Lidgren.Network;
using Lidgren.Network.Xna;


namespace RoboCritters
{
    public static class NetIncomingMessage_Extensions
    {
        /// <summary>
        /// Null maps to null, so no wrapper is built around a missing message.
        /// </summary>
        public static NetIncomingMessage toWrapped(this Lidgren.Network.NetIncomingMessage obj)
        {
            if (obj == null)
            {
                return null;
            }
            return new NetIncomingMessage() { lidgrenMsgIn = obj };
        }
    }

    public class NetIncomingMessage
    {
        /// <summary>
        /// Static, so it counts reads across all instances, not per message.
        /// </summary>
        private static int readCounter = 0;
        public Lidgren.Network.NetIncomingMessage lidgrenMsgIn;

        public static int ReadCounter
        {
            // Reading the property also resets the counter, so a second read right after returns
            // 0. Each caller sees only the reads since the previous query.
            get
            {
                int val = readCounter;
                readCounter = 0;
                return val;
            }
        }

        /// <summary>
        /// Construct a new, empty NetIncomingMessage
        /// </summary>
        public NetIncomingMessage()
        {
            // The caller must set Data and LengthBytes before reading; PacketMgr.Update does this
            // with decompressed packet bytes.
            this.lidgrenMsgIn = new Lidgren.Network.NetIncomingMessage();
        }

        public Boolean ReadBoolean()
        {
            Extensions.readChk(lidgrenMsgIn, "bool");
            NetIncomingMessage.readCounter++; return lidgrenMsgIn.ReadBoolean();
        }

        public float ReadSingle()
        {
            Extensions.readChk(lidgrenMsgIn, "float");
            NetIncomingMessage.readCounter++; return lidgrenMsgIn.ReadSingle();
        }

        public Vector2 ReadVector2()
        {
            Extensions.readChk(lidgrenMsgIn, "Vector2");
            NetIncomingMessage.readCounter++; return lidgrenMsgIn.ReadVector2();
        }

        public int ReadInt32() { Extensions.readChk(lidgrenMsgIn, "int"); NetIncomingMessage.readCounter++; return lidgrenMsgIn.ReadInt32(); }
        public int ReadUInt32() { Extensions.readChk(lidgrenMsgIn, "uint"); NetIncomingMessage.readCounter++; return lidgrenMsgIn.ReadInt32(); }

        public Byte ReadByte()
        {
            Extensions.readChk(lidgrenMsgIn, "byte");
            NetIncomingMessage.readCounter++; return lidgrenMsgIn.ReadByte();
        }
        public SByte ReadSByte() { Extensions.readChk(lidgrenMsgIn, "sbyte"); NetIncomingMessage.readCounter++; return lidgrenMsgIn.ReadSByte(); }

        public String ReadString()
        {
            Extensions.readChk(lidgrenMsgIn, "string");
            NetIncomingMessage.readCounter++; return lidgrenMsgIn.ReadString();
        }

        public Color ReadColor()
        {
            Extensions.readChk(lidgrenMsgIn, "Color");
            NetIncomingMessage.readCounter++; return lidgrenMsgIn.ReadColor();
        }

        public Vector3 ReadVector3()
        {
            Extensions.readChk(lidgrenMsgIn, "Vector3");
            NetIncomingMessage.readCounter++; return lidgrenMsgIn.ReadVector3();
        }

        /// <summary>
        /// Unlike the Int16 extension of the same name, this reads a full-width Vector2, and dp
        /// only enters the check label. It pairs with NetOutgoingMessage.WriteVec2Short, which
        /// writes a full Vector2.
        /// </summary>
        public Vector2 ReadVec2Short(int dp)
        {
            Extensions.readChk(lidgrenMsgIn, "Vec2Short_" + dp);
            NetIncomingMessage.readCounter++;
            return lidgrenMsgIn.ReadVector2();
        }

        public float ReadFloatShort(int dp)
        {
            Extensions.readChk(lidgrenMsgIn, "FloatShort_" + dp);
            NetIncomingMessage.readCounter++;
            // Likewise reads a full 32-bit float; dp does not scale the value.
            var result = lidgrenMsgIn.ReadSingle();
            return result;
        }

        public double ReadDoubleShort(int dp)
        {
            Extensions.readChk(lidgrenMsgIn, "DoubleShort_" + dp);
            NetIncomingMessage.readCounter++;
            // Reads a full 64-bit double, matching the full-width write in
            // NetOutgoingMessage.WriteDoubleShort.
            return lidgrenMsgIn.ReadDouble();
        }

        #region custom types
        public BitQueue ReadBitQueue()
        {
            Extensions.readChk(lidgrenMsgIn, "BitQueue");
            NetIncomingMessage.readCounter++;
            // Delegates to the Extensions reader, which takes an Int32 byte count, validates it
            // against the remaining data, then reads that many raw bytes.
            var bitqueue = lidgrenMsgIn.ReadBitQueue();
            Game1.Logger.Debug("Read "+ bitqueue.getBytes().Length);

            return bitqueue;
        }

        #endregion

        /// <summary>
        /// Lets a wrapper be passed straight to Lidgren APIs and extension methods. It returns the
        /// inner message, so reads through either advance the same position.
        /// </summary>
        public static implicit operator Lidgren.Network.NetIncomingMessage(NetIncomingMessage debugReader)
        {
            return debugReader.lidgrenMsgIn;
        }
    }
}
