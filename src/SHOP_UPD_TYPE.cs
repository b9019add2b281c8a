namespace RoboCritters
{
    public enum SHOP_UPD_TYPE : byte
    {
        /// <summary>
        /// CLIENT is a client's shop state, MONSTER the host's state of every tank, SHOPWEAP a weapon bought.
        /// </summary>
        CLIENT, MONSTER, SHOPWEAP
    };
}
