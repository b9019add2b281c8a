namespace RoboCritters
{
    /// <summary>
    /// Error kinds for a peer session; Max sits last and can serve as a count of the real errors.
    /// </summary>
    public enum P2PSessionError
    {
        None,
        NotRunningApp,          // ...meaning this program must be run from Steam
        NoRightsToApp,          // this user doesn't own a license to use RobCritters
        DestinationNotLoggedIn,
        Timeout,
        Max,
    }
}
