/*
 * Enum of three level kinds, with Custom as the zero default.
 */
namespace RoboCritters
{
    public enum TypeOfLevel
    {
        Custom,
        Preset,
        Monochrome,
    }
}
