namespace RoboCritters.Particles
{
    /// <summary>
    /// What effect should be applied to fade particles in and out; None is the default value (zero).
    /// </summary>
    public enum ParticleFadeEffect
    {
        None,
        Standard,
        QuickAtEnd,
    }
}
