/*
 * Extension methods that read a level file's composite values from a BinaryReader. A Point is two
 * Int32s, X then Y. Each list or byte array starts with an Int32 count, followed by that many
 * items.
 */
using System.Collections.Generic;
using System.IO;

using Microsoft.Xna.Framework;

namespace RoboCritters
{
    static class BinaryReaderExtFuncs
    {

        public static List<Point> ReadPointList(this BinaryReader reader)
        {
            List<Point> list = new List<Point>();
            int numElems = reader.ReadInt32();
            for (int i = 0; i < numElems; i++)
            {
                list.Add(reader.ReadPoint());
            }

            return list;
        }

        public static List<int> ReadIntList(this BinaryReader reader)
        {
            List<int> list = new List<int>();
            int numElems = reader.ReadInt32();
            for (int i = 0; i < numElems; i++)
            {
                list.Add(reader.ReadInt32());
            }

            return list;
        }

        public static byte[] ReadByteArray(this BinaryReader reader)
        {
            int arrLength = reader.ReadInt32();

            // ReadBytes returns fewer bytes than arrLength if the stream ends first.
            return reader.ReadBytes(arrLength);
        }

        public static Point ReadPoint(this BinaryReader reader)
        {
            return new Point { X = reader.ReadInt32(), Y = reader.ReadInt32() };
        }
    }
}
