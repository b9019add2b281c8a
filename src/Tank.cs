using Microsoft.Xna.Framework;

namespace RoboCritters
{
   // This is where all of the tank checkpoints are that we can
    // be checking for collisions against.  See the TankCollisionTesting
    // class for how these are used.
    // Fall checkpoints are for checking collisions when the tank is falling
    // Walk checkpoints are for checking collisions when the tank is grounded
    // Fly checkpoints are for checking collisions when the tank is FLYING.  :)
    public enum TankCheckPoint
    {
        BOTTOM,                 // gets the points of the bottom of the tank.
        BELOW_BOTTOM,           // goes a little below the bottom of the tank (for things like postion offsets)
        REAL_BOTTOM,            // the bottom pixel of the tank frame.
        UGROUND_CHCK_LOWER,     // the nominal location of checkpoint 3 (without movement)
        UGROUND_CHCK_UPPER,     // the nominal location of checkpoint 4 (without movement)
        FLY_LEFT,               // where to check for collision on left side when flying left
        FLY_RIGHT,              // where to check for collision on the right side when flying right
        FALL_LEFT,              // where to check when falling to the left
        FALL_RIGHT, 			// where to check when falling to the right
        FLY_TOP,				// the top of the tank when flying up?
        FLY_CHECK_LEFT,			// the check for collision left when flying
        FLY_CHECK_RIGHT			// right, when flying
    }

    /// <summary>
    /// Health presets in rising order, e.g. Low gives 100HP and Demigod gives 350HP; keep the order
    /// rising so comparisons by ordinal hold.
    /// </summary>
    public enum TankHealth
    {
        Instadeath,	// 1HP
        Low,		// 100HP
        Normal,		// 140HP
        High,		// 200HP
        Demigod,	// 350HP
    }
}
