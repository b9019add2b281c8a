/*
 * Enum naming four music kinds, valued 0 to 3 by order.
 */
namespace RoboCritters
{
    public enum MusicType
    {
        INTRO,
        OPTIONS,
        ENDING,
        GAME
    }
}
