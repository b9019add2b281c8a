using Microsoft.Xna.Framework;

namespace RoboCritters
{
    /// <summary>
    /// Control state for one tank in a replay, one per recorded step; being a struct, it is copied
    /// by value when stored or passed.
    /// </summary>
    public struct tankReplayControls
    {
        public Vector2 commandMoveDirection;
        public Vector2 commandWantedAim;
        /// <summary>
        /// Jetpack lift is stored as a float, unlike the other controls, which are on/off flags.
        /// </summary>
        public float commandJetpackLift;
        public bool commandWeaponChageForward;
        public bool commandWeaponChageBackward;
        public bool commandShoot;
        public bool commandSuicide;
        public bool commandShield;
        public bool commandJump;
        public bool commandEMP;
        public bool commandSonicWave;
        public bool commandPrecisionAim;
        public bool commandEmoteTaunt;
        public bool commandEmoteScared;
        public bool commandDash;
        public bool commandHop;
        public bool commandWeaponChangeChoose;
    };
}
