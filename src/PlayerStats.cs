/*
 * Enum keys for eight player statistics, Name through BestScore, valued 0–7.
 */
namespace RoboCritters
{
    public enum PlayerStats
    {
        Name,
        GamesPlayed,
        GamesWon,
        Frags,
        Suicides,
        Hits,
        Misses,
        BestScore,
    }
}
