namespace RoboCritters
{
    /// <summary>
    /// Parameters of the bloom post-process. PresetSettings holds one preset per LandscapeType, in
    /// that order, then at index 5 a preset that leaves the picture unchanged (bloom off).
    /// </summary>
    public class BloomSettings
    {
        public string Name;
        // Brightness (0 to 1) a pixel must pass to bloom.
        public float BloomThreshold;
        // Standard deviation of the blur, in pixels.
        public float BlurAmount;
        public float BloomIntensity;
        public float BaseIntensity;
        public float BloomSaturation;
        public float BaseSaturation;

        public BloomSettings(string name, float bloomThreshold, float blurAmount, float bloomIntensity, float baseIntensity, float bloomSaturation, float baseSaturation)
        {
            Name = name;
            BloomThreshold = bloomThreshold;
            BlurAmount = blurAmount;
            BloomIntensity = bloomIntensity;
            BaseIntensity = baseIntensity;
            BloomSaturation = bloomSaturation;
            BaseSaturation = baseSaturation;
        }

        public static readonly BloomSettings[] PresetSettings =
        {
            new BloomSettings("Woodland", 0.3f, 3f, 0.8f, 1f, 1f, 1f),
            new BloomSettings("Winter", 0.4f, 4f, 0.9f, 1f, 0.5f, 0.9f),
            new BloomSettings("WildWest", 0.35f, 3f, 0.8f, 1f, 1.3f, 1.1f),
            new BloomSettings("Gothic", 0.45f, 5f, 1.2f, 0.9f, 0.6f, 0.8f),
            new BloomSettings("Cheesetastic", 0.25f, 4f, 1f, 1f, 1.5f, 1.2f),
            new BloomSettings("Off", 1f, 1f, 0f, 1f, 1f, 1f),
        };
    }
}
