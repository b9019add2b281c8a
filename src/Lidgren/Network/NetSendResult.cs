/*
 * Names four send outcomes, FailedNotConnected, Sent, Queued and Dropped, valued 0 to 3.
 */
namespace Lidgren.Network
{
    public enum NetSendResult
    {
        FailedNotConnected, Sent, Queued, Dropped
    }
}
