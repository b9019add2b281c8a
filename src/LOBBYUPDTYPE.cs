/*
 * Names thirteen lobby update kinds in blocks prefixed P2P_, CL_ and HO_, valued 0 to 12.
 */
namespace RoboCritters
{
    public enum LOBBYUPDTYPE
    {
        P2P_WANTEDAIM, P2P_EMOTE, CL_TOGGLE_RDY, CL_CHANGE_COLOR, CL_PRIMGAMER_RESP, CL_RECEIVED_PRIMS, CL_HEARTBEAT, CL_ADD_GAMER, HO_UDP, HO_PRIMGAMER_REQ, HO_NETMAP, HO_BEGIN_GAME, HO_KICK
    };
}
