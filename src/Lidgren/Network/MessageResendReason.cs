/*
 * Names two internal resend reasons, Delay and HoleInSequence, valued 0 and 1.
 */
namespace Lidgren.Network
{
    internal enum MessageResendReason
    {
        Delay, HoleInSequence
    }
}
