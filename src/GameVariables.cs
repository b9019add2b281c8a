namespace RoboCritters
{
    /// <summary>
    /// Match and level settings that the option, level-select and network screens change. The
    /// starting values are those of a fresh game with every option at its default (Normal).
    /// </summary>
    public static class GameVariables
    {
        // Level
        public static LandscapeType landscapeType;
        public static LandscapeType landscapeTypeCopy;
        public static TypeOfLevel typeOfLevel;
        public static AmountOfFeatures featureAmount = AmountOfFeatures.Some;
        public static PlateudnessType plateudness;
        public static HillynessType hillyness;
        /// <summary>Preset level number 1 to 74; the level-select screen moves it in fractions.</summary>
        public static float PresetLevelNo = 1f;
        public static bool autoLevelGen;

        // Generator numbers (see Game1.convertLscapeSetupVars)
        public static int LvlCnfg_features = 6;
        public static int LvlCnfg_Hillyness;
        public static int LvlCnfg_Flatness;
        public static int TerrainJagginess = 7;
        public static int Persistance = 6;
        public static int MinYofLandscape = 300;
        public static int MaxYofLandscape = 500;
        /// <summary>How far a tank may start from its slot centre, as a fraction of the slot width.</summary>
        public static float TankDistanceApart = 0.25f;

        // Match options
        public static float NumberOfRoundsPerGame = 10;
        public static float tankHealth = 160f;
        public static float MoneyRate = 1.5f;
        public static float FireWaitWeight = 1f;
        public static float EnergyRate = 1f;
        public static bool destructibleTerrain = true;
        public static bool shopping = true;
        public static bool ReplayModeEnabled = true;

        // Plane (PlaneType.NORMAL) and crates (Collectables.NORMAL), in seconds
        public static float SecondsPerChance = 30f;
        public static float TimeBetweenDrops = 0.64f;
        public static int MinTimeBetweenCrates = 15;
        public static int MaxTimeBetweenCrates = 35;
        public static float MineFuseTime = GameConstants.MineFuseTimer;
        public static int planeNumDroppedOnExplosion = (int)GameConstants.PlaneMinesDroppedOnExplode;

        // Physics, per frame: a jetpack at the AI's hover lift (0.53) pushes up about 0.15
        public static float Gravity = 0.15f;
        /// <summary>Launch speed per unit of a tank's shot power (1 to 3).</summary>
        public static float ShotPower = 5f;

        // Presentation
        public static float nukeStartTransparency = 2.2f;
        public static float AudioMusicVolume = 1f;
        public static float AudioEffectsVolume = 1f;
        public static Facing cloudDirection = Facing.LEFT;
    }
}
