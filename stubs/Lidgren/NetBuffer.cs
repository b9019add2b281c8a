// Stands in for the Lidgren.Network library's message buffers (not served): values are packed
// back to back, least significant bit first, and read back in the order they were written.
using System;

namespace Lidgren.Network
{
    public enum NetDeliveryMethod : byte
    {
        Unknown = 0, Unreliable = 1, UnreliableSequenced = 2, ReliableUnordered = 34, ReliableSequenced = 35, ReliableOrdered = 67
    }

    public class NetException : Exception
    {
        public NetException(string message) : base(message) { }
    }

    public class NetBuffer
    {
        protected byte[] data = new byte[16];
        protected int bitLength;

        /// <summary>
        /// Getting trims the buffer to LengthBytes, so the array holds the written bytes only.
        /// </summary>
        public byte[] Data
        {
            get { if (data.Length != LengthBytes) Array.Resize(ref data, LengthBytes); return data; }
            set { data = value; }
        }
        public int LengthBytes { get => (bitLength + 7) >> 3; set => bitLength = value * 8; }
        public int LengthBits => bitLength;
        /// <summary>Read position in bits.</summary>
        public long Position { get; set; }
    }

    public class NetOutgoingMessage : NetBuffer
    {
        void WriteBits(ulong value, int bits)
        {
            int need = (bitLength + bits + 7) >> 3;
            if (need > data.Length) Array.Resize(ref data, Math.Max(need, data.Length * 2));
            for (int i = 0; i < bits; i++, bitLength++)
                if ((value >> i & 1) != 0) data[bitLength >> 3] |= (byte)(1 << (bitLength & 7));
        }

        public void Write(bool value) => WriteBits(value ? 1UL : 0, 1);
        public void Write(byte value) => WriteBits(value, 8);
        public void Write(sbyte value) => WriteBits((byte)value, 8);
        public void Write(short value) => WriteBits((ushort)value, 16);
        public void Write(int value) => WriteBits((uint)value, 32);
        public void Write(uint value) => WriteBits(value, 32);
        public void Write(float value) => WriteBits((uint)BitConverter.SingleToInt32Bits(value), 32);
        public void Write(double value) => WriteBits((ulong)BitConverter.DoubleToInt64Bits(value), 64);
        /// <summary>Raw bytes, no length prefix.</summary>
        public void Write(byte[] bytes)
        {
            foreach (byte b in bytes) WriteBits(b, 8);
        }
        /// <summary>UTF-8 byte count, then the bytes; null is written as empty.</summary>
        public void Write(string value)
        {
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(value ?? "");
            Write(bytes.Length);
            Write(bytes);
        }
    }

    public class NetIncomingMessage : NetBuffer
    {
        ulong ReadBits(int bits)
        {
            if (Position + bits > bitLength) throw new NetException("Trying to read past the buffer size");
            ulong value = 0;
            for (int i = 0; i < bits; i++, Position++)
                if ((data[Position >> 3] >> (int)(Position & 7) & 1) != 0) value |= 1UL << i;
            return value;
        }

        public bool ReadBoolean() => ReadBits(1) != 0;
        public byte ReadByte() => (byte)ReadBits(8);
        public sbyte ReadSByte() => (sbyte)ReadBits(8);
        public short ReadInt16() => (short)ReadBits(16);
        public int ReadInt32() => (int)ReadBits(32);
        public float ReadSingle() => BitConverter.Int32BitsToSingle((int)ReadBits(32));
        public double ReadDouble() => BitConverter.Int64BitsToDouble((long)ReadBits(64));
        public byte[] ReadBytes(int count)
        {
            byte[] bytes = new byte[count];
            for (int i = 0; i < count; i++) bytes[i] = ReadByte();
            return bytes;
        }
        public string ReadString() => System.Text.Encoding.UTF8.GetString(ReadBytes(ReadInt32()));
        /// <summary>Starts reading again from the first bit.</summary>
        public void Reset() => Position = 0;
    }
}
