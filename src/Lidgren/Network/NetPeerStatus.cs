/*
 * Names four peer statuses, NotRunning through ShutdownRequested, valued 0 to 3.
 */
namespace Lidgren.Network
{
    public enum NetPeerStatus
    {
        NotRunning, Starting, Running, ShutdownRequested
    }
}
