/*
 * Names 34 in-game update kinds in declared order. The UDP and UDP_P2P_ entries come first, then
 * blocks prefixed P2P_, CL_ and HO_, which puts HO_CROWD last at value 33.
 */
namespace RoboCritters
{
    public enum GAMEUPDTYPE
    {
        UDP, UDP_P2P_TANK, UDP_P2P_MISSILE, P2P_DIRECTHIT, P2P_DEFORM, P2P_CH_WEAP, P2P_TAUNT, P2P_EMP, P2P_WAVE, P2P_JUMPEFF, P2P_MISSDISC, CL_LOADED, CL_MERVDET, CL_CRATEDEST, CL_SUICIDE, CL_COLLISION, CL_PLANEFUCK, HO_PLNCREATE, HO_DEFORM, HO_TANKDIE, HO_NEXTRND, HO_TNKPUSH, HO_CRATEDEST, HO_WAVE, HO_STRTCNTDOWN, HO_FLOATTEXT, HO_TANKKNOCKED, HO_TANKSHOTDOWN, HO_KNOCKEDSPLASH, HO_PLANETEXT, HO_PLANEACTIVE, HO_CRATEBUFF, HO_VIBRATION, HO_CROWD
    };
}
