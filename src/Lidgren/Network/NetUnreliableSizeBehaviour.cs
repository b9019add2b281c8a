/*
 * Names three options, IgnoreMTU, NormalFragmentation and DropAboveMTU, valued 0 to 2.
 */
namespace Lidgren.Network
{
    public enum NetUnreliableSizeBehaviour
    {
        IgnoreMTU, NormalFragmentation, DropAboveMTU
    }
}
