namespace RoboCritters
{
    /// <summary>
    /// Keys describing a lobby; the names are the only contract shown, so renaming one changes what
    /// readers of lobby data look up.
    /// </summary>
    enum LobbyGameInfoType
    {
        UniqueLobbyId,
        CurrentNumPlayers,
        GameModeType,
        HostName,
        LevelEditorEnabled,
        MaxAllowedPlayers,
        TotalNumRounds,
    }

    public enum LobbyJoinState
    {
        NOT_IN_ROOM,
        JOINING,
        IN_ROOM,
    }

    /// <summary>
    /// Slot states; a slot holds exactly one of these at a time.
    /// </summary>
    public enum LobbyRoomSlotState
    {
        OPEN,       // free to use slot
        CLOSED,     // closed to joining
        OCCUPIED,   // somebody else is here
    }
}
