/*
 * Names three UPnP states, Discovering, NotAvailable and Available, valued 0 to 2.
 */
namespace Lidgren.Network
{
    public enum UPnPStatus
    {
        Discovering, NotAvailable, Available
    }
}
