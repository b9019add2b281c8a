namespace RoboCritters
{
    public enum MISCUPDTYPE : byte
    {
        /// <summary>
        /// HO is sent by the host; W_ by the round winner on the landscape screen: progress to game, generate the level, start the timer.
        /// </summary>
        HO_LVLSCRNREADY, W_PROG, W_DOGEN, W_TIM
    };
}
