// Stands in for XNA's Microsoft.Xna.Framework.Net (Xbox Live sessions, absent from MonoGame).
namespace Microsoft.Xna.Framework.Net
{
    public enum NetworkSessionEndReason
    {
        Disconnected
    }
}
