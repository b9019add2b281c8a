namespace RoboCritters
{
    /// <summary>
    /// Which players an operation covers; ALL is the union of LOCAL and REMOTE.
    /// </summary>
    public enum NetGamerType
    {
        LOCAL,	// player at this computer
        REMOTE, // player on someone else's computer
        ALL,	// all active players.
    }

}
