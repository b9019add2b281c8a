namespace RoboCritters
{
    /// <summary>
    /// Marker values in a weapon stock count: excluded (drawn as "-") and unlimited (drawn as a sideways 8).
    /// </summary>
    public enum Telegraph
    {
        ExcludeWeapon = -2,
        DefaultToPureWhenOutOfStock = -1
    }
}
