/*
 * Enum of two particle fade styles; Standard is the zero default.
 */
namespace RoboCritters.Particles
{
    public enum ParticleFadeEffect
    {
        Standard,
        QuickAtEnd,
    }
}
