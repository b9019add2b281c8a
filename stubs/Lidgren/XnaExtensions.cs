// Stands in for Lidgren.Network's XNA extensions (not served), plus the Color pair the game
// also calls.
using Microsoft.Xna.Framework;

namespace Lidgren.Network.Xna
{
    public static class XnaExtensions
    {
        public static void Write(this NetOutgoingMessage msg, Vector2 v) { msg.Write(v.X); msg.Write(v.Y); }
        public static void Write(this NetOutgoingMessage msg, Vector3 v) { msg.Write(v.X); msg.Write(v.Y); msg.Write(v.Z); }
        public static void Write(this NetOutgoingMessage msg, Color c) => msg.Write(c.PackedValue);
        public static Vector2 ReadVector2(this NetIncomingMessage msg) => new Vector2(msg.ReadSingle(), msg.ReadSingle());
        public static Vector3 ReadVector3(this NetIncomingMessage msg) => new Vector3(msg.ReadSingle(), msg.ReadSingle(), msg.ReadSingle());
        public static Color ReadColor(this NetIncomingMessage msg) => new Color((uint)msg.ReadInt32());
    }
}
