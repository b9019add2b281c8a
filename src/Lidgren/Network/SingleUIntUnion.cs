/*
 * Overlays a float and a uint on the same four bytes, so setting SingleValue to 1.0f makes
 * UIntValue read 0x3F800000.
 */
using System;
using System.Runtime.InteropServices;

namespace Lidgren.Network
{
    [StructLayout( LayoutKind.Explicit )]
    public struct SingleUIntUnion
    {
        [FieldOffset( 0 )]
        public float SingleValue;

        [FieldOffset( 0 )]
        [CLSCompliant( false )]
        public uint UIntValue;
    }
}
