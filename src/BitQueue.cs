/*
 * Packs values into bytes at bit granularity and unpacks them in the same order. A queue from
 * createWriteBitQueue gathers bits in curByte and enqueues each byte once all eight bits are
 * filled. A queue from createReadBitQueue hands those bits back. Reads must repeat the exact
 * sequence of types, bit counts, signedness and decimal places used for the writes, because
 * nothing in the bytes marks where one value ends. A signed value spends one of its bits on a sign
 * flag, and a float travels as a scaled integer.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;

namespace RoboCritters
{
    public class BitQueue
    {
        private Queue<byte> queue;
        /// <summary>
        /// When writing, this is the number of bits already placed in curByte, 0 to 7 between
        /// calls. When reading, it is the number of unread bits left in curByte, 1 to 8.
        /// </summary>
        private byte curPos;
        private byte curByte;

        public static BitQueue createWriteBitQueue() { return new BitQueue(); }
        public static BitQueue createReadBitQueue(byte[] bits) { return new BitQueue(bits); }

        private BitQueue()
        {
            queue = new Queue<byte>();
            curByte = 0x00000000;
            curPos = 0;
        }


        /// <summary>
        /// curPos starts at 8 so the first read takes the top bits of the first byte. With an empty
        /// array curByte stays 0, so every read yields zeros.
        /// </summary>
        private BitQueue(byte[] bits)
        {
            queue = new Queue<byte>(bits);
            curPos = 8;
            if (bits.Length > 0)
            {
                curByte = queue.Dequeue();
            }
        }

        /// <summary>
        /// Returns only the bytes still in the queue. The bits of a partly filled curByte are left
        /// out until later writes complete it.
        /// </summary>
        public byte[] getBytes()
        {
            return queue.ToArray<byte>();
        }

        /// <summary>
        /// Example on a fresh queue: writing 5 in 3 bits leaves curByte 0b101 with curPos 3.
        /// Writing 1 in 1 bit then shifts it to 0b1011 with curPos 4. Any bits of value above
        /// bitCount are dropped.
        /// </summary>
        protected void writeBits(long value, int bitCount, bool isSigned)
        {
            // The sign flag, 1 for negative, goes out before the value bits. bitCount includes the
            // flag, so a signed 8-bit write keeps 7 value bits.
            if (isSigned == true)
            {
                bitCount--;
                writeBits(((value < 0) ? 1 : 0), 1, false);
            }

            while (bitCount > 0)
            {
                // Takes only as many bits as fit in the space left in curByte. A longer value
                // spills into the following bytes, low bits first.
                int takeBits = ((bitCount > (8 - curPos)) ? (8 - curPos) : bitCount);
                bitCount -= takeBits;
                curByte <<= takeBits;
                curByte |= (byte)(value & ((long)Math.Pow(2, takeBits) - 1));
                value >>= takeBits;

                curPos += (byte)takeBits;
                if (curPos >= 8)
                {
                    curPos = 0;
                    queue.Enqueue(curByte);
                    curByte = 0x00000000;
                }
            }

        }

        /// <summary>
        /// For signed reads, one of the bitCount bits is a sign flag. When that flag is 1, the bits
        /// above the value bits are set.
        /// </summary>
        protected long readBits(int bitCount, bool isSigned)
        {
            long value = 0;
            bool negative = false;

            if (isSigned)
            {
                bitCount--;
                // The flag is read first, matching the order in which writeBits puts it out.
                negative = (readBits(1, false) == 1);
            }
            int valueBits = bitCount;

            while (bitCount > 0)
            {
                int takeBits = (bitCount > curPos) ? curPos : bitCount;
                // The writer puts earlier bits higher in a byte and the low bits of value first,
                // so the next bits are the top ones left in curByte, and they go above those read.
                value |= ((curByte >> (curPos - takeBits)) & ((long)Math.Pow(2, takeBits) - 1)) << (valueBits - bitCount);
                bitCount -= takeBits;

                curPos -= (byte)takeBits;

                if (curPos == 0)
                {
                    curPos = 8;
                    // Once the queue is empty, every further bit reads as zero.
                    curByte = (queue.Count > 0) ? queue.Dequeue() : (byte)0;
                }
            }

            if (isSigned)
            {
                if (negative)
                {
                    // This sign-extends the value. Example: -3 in 4 bits is stored as flag 1 then
                    // 101, which is 5. Then 5 | (-1L << 3) gives -3 again.
                    value |= (-1L << valueBits);
                }
            }

            return value;
        }

        //Write Functions
        public void writeBits(bool value) { writeBits((value) ? (sbyte)1 : (sbyte)0, 1, false);/* *******no dealing with signed booleans!********* */ }

        /// <summary>
        /// Values from -2^(bitCount-1) to 2^(bitCount-1)-1 come back unchanged through readInt32.
        /// For example, 4 bits cover -8 to 7.
        /// </summary>
        public void writeBits(Int32 value, int bitCount) { writeBits(value, bitCount, true); }
        public void writeBits(UInt32 value, int bitCount) { writeBits(value, bitCount, false); }

        public void writeBits(Int16 value, int bitCount) { writeBits(value, bitCount, true); }
        public void writeBits(UInt16 value, int bitCount) { writeBits(value, bitCount, false); }

        public void writeBits(Int64 value, int bitCount) { writeBits(value, bitCount, true); }

        public void writeBits(Byte value, int bitCount) { writeBits(value, bitCount, false); }

        public void writeBits(SByte value, int bitCount) { writeBits(value, bitCount, true); }

        /// <summary>
        /// Scales by 10^dp and truncates toward zero. For example, 2.5 with dp 1 is sent as 25, and
        /// -0.75 with dp 1 is sent as -7, which reads back as -0.7.
        /// </summary>
        public void writeBits(float value, int bitCount, int dp, bool signed) { writeBits((long)(value * Math.Pow(10, dp)), bitCount, signed); }
        public void writeBits(double value, int bitCount, int dp, bool signed) { writeBits((long)(value * Math.Pow(10, dp)), bitCount, signed); }

        public void writeBits(Vector2 value, int bitCount, int dp, bool signed) { writeBits(value, bitCount, dp, signed, 0.0f); }
        /// <summary>
        /// The offset is added to each component before encoding. readVector2 adds its own offset
        /// after decoding, so the reader must pass the negated offset to get back the original
        /// value.
        /// </summary>
        public void writeBits(Vector2 value, int bitCount, int dp, bool signed, float offset)
        {
            writeBits(value.X + offset, bitCount, dp, signed);
            writeBits(value.Y + offset, bitCount, dp, signed);
        }

        public void writeBits(Vector3 value, int bitCount, int dp, bool signed) { writeBits(value, bitCount, dp, signed, 0.0f); }
        public void writeBits(Vector3 value, int bitCount, int dp, bool signed, float offset)
        {
            writeBits(value.X + offset, bitCount, dp, signed);
            writeBits(value.Y + offset, bitCount, dp, signed);
            writeBits(value.Z + offset, bitCount, dp, signed);
        }

        /// <summary>
        /// Writes R, G and B as unsigned values. Alpha is not written.
        /// </summary>
        public void writeBits(Color value, int bitCount)
        {
            writeBits(value.R, bitCount);
            writeBits(value.G, bitCount);
            writeBits(value.B, bitCount);
        }

        //Read Functions
        public bool readBoolean() { /* *******no dealing with signed booleans!********* */ return (readBits(1, false) == 1); }

        public Int32 readInt32(int bitCount) { return (Int32)readBits(bitCount, true); }
        public UInt32 readUInt32(int bitCount) { return (UInt32)readBits(bitCount, false); }

        public Int16 readInt16(int bitCount) { return (Int16)readBits(bitCount, true); }
        public UInt16 readUInt16(int bitCount) { return (UInt16)readBits(bitCount, false); }

        public Int16 readShort(int bitCount) { return (Int16)readBits(bitCount, true); }
        public UInt16 readUShort(int bitCount) { return (UInt16)readBits(bitCount, false); }

        public Int64 readLong(int bitCount) { return readBits(bitCount, true); }

        public Byte readByte(int bitCount) { return (Byte)readBits(bitCount, false); }

        public SByte readSByte(int bitCount) { return (SByte)readBits(bitCount, true); }

        /// <summary>
        /// Dividing by 10^dp undoes the writer's scaling, so dp and signed must match the write.
        /// </summary>
        public float readSingle(int bitCount, int dp, bool signed) { return (float)(readBits(bitCount, signed) / Math.Pow(10, dp)); }
        public float readFloat(int bitCount, int dp, bool signed) { return (float)(readBits(bitCount, signed) / Math.Pow(10, dp)); }
        public double readDouble(int bitCount, int dp, bool signed) { return (readBits(bitCount, signed) / Math.Pow(10, dp)); }

        public Vector2 readVector2(int bitCount, int dp, bool signed) { return readVector2(bitCount, dp, signed, 0.0f); }
        public Vector2 readVector2(int bitCount, int dp, bool signed, float offset) { return new Vector2() { X = readFloat(bitCount, dp, signed) + offset, Y = readFloat(bitCount, dp, signed) + offset }; }

        public Vector3 readVector3(int bitCount, int dp, bool signed) { return readVector3(bitCount, dp, signed, 0.0f); }
        public Vector3 readVector3(int bitCount, int dp, bool signed, float offset) { return new Vector3() { X = readFloat(bitCount, dp, signed) + offset, Y = readFloat(bitCount, dp, signed) + offset, Z = readFloat(bitCount, dp, signed) + offset }; }

        public Color readColor(int bitCount, int dp, bool signed) { return new Color() { R = this.readByte(bitCount), G = this.readByte(bitCount), B = this.readByte(bitCount) }; }
    }
}
