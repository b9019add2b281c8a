namespace RoboCritters
{
    /// <summary>
    /// Command codes are given explicitly, starting at 1, so that both peers agree on them and zero
    /// never stands for a real command.
    /// </summary>
    enum SteamNetCmd
    {
        // networking commands
        CONN_REQ     = 1,   // "here's my name, let me into your game
        CONN_RESP    = 2,   // "ok" or "no, wrong game, wrong or empty password

        KICK         = 3,   // "i hate you"
        GAMER_LEFT   = 4,   // "bye"

        PING         = 5,   // "respond if you're there"
        PONG         = 6,   // "here I am"
    }
}
