namespace RoboCritters
{
    public enum NetMessageType : byte
    {
        /// <summary>
        /// The first byte of every NetworkMgr message; the second names the update within that group.
        /// </summary>
        GAME, LOBBYUDP, MISC, SHOP
    };
}
