namespace RoboCritters
{
    /// <summary>
    /// What the plane's next bomb will be; Normal is the default value.
    /// </summary>
    public enum PlaneState
    {
        Normal, // about to release regular bomb
        Crashing, // about to release flaming bomb
    }

    /// <summary>
    /// Bombing-plane settings; OFF is zero, so a default-initialised setting means no planes.
    /// </summary>
    public enum PlaneType
    {
        OFF,
        CASUAL,			// 1-2 planes coming over every 7-10 secs
        NORMAL,			// 1-3 planes coming over every 5-8 secs
        FREQUENT_FLYER,	// 1-3 planes coming over every 3-6 secs
        INFREQUENT_DOOM,// 1-3 planes coming over every 12-20 secs
        HEAVY_BOMBER,	// 3-8 planes coming over every 5-8 secs
        CRAZY_IVAN,     // 1 every 2-5 seconds
        SURVIVAL_MODE,	// planes before 200, then last for 10 planes every 10s
    }


    /// <summary>
    /// Amount of bubbles in a level, in rising order from None to High, so comparisons like
    /// greater-than work by ordinal.
    /// </summary>
    public enum PlateudnessType
    {
        None,     // no bubbles
        Some,     // a few bubbles
        Medium,   // medium amount of bubbles
        High      // all I can eat
    }

    // The type matters for reloading as it helps determine the scale
    // of the projectile
    public enum ProjectileType
    {
        bomb,
        largeBomb,
        mine,
        missile,
        merv,
        nuke,
        jetPack,
    }

    // Indicates the side of a rectangle
    public enum Side
    {
        Left,
        Top,
        Right,
        Bottom,
    }

    /// <summary>
    /// Sizes in rising order, so a larger value always means a bigger size.
    /// </summary>
    public enum Size
    {
        tiny,
        small,
        medium,
        large,
        larger,
    }

    /// <summary>
    /// Start screen entries; the order likely matches the on-screen menu order, so keep them
    /// aligned.
    /// </summary>
    public enum StartScreenChoice
    {
        LOCAL,
        NETWORK,
        MANUAL,
        HELP,
        OPTIONS,
        EXIT,
    }


    // This is the state of a tank with regards to movement and
    // controls so we know what to do when we want to.  IE: We don't
    // want them to be able to start shooting while they're flying.
    public enum TankState
    {
        normal,		// able to jump, move, shiend, heal, emp, etc.
        falling,    // in a state of falling
        flying,     // jumping/launching through air.  Can't do anything but weapon charge/launch
        hurling,	// spinning around with Ivan's hooks
    }
}
