/*
 * Three-state connection status enum, valued 0 to 2 in declared order.
 */
namespace RoboCritters.Modules.Networking.Enums
{
    public enum ConnectionStatus
    {
        NOT_CONNECTED,
        CONNECTING,
        CONNECTED,
    }
}
