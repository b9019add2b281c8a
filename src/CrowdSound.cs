/*
 * Names thirteen crowd sounds and, as an internal enum, the tank categories ANY, SAME_TANK and
 * DIFF_TANK.
 */
namespace RoboCritters
{
    public enum CrowdSound
    {
        crowd_hurray, crowd_gasp, crowd_chant_kill, crowd_aww_seePain, crowd_aww_seeBigPain, crowd_aww_sad, crowd_yes, crowd_ohyeah, crowd_ohno, crowd_laugh_short, crowd_laugh_long, crowd_applause, crowd_seeBigPain_wowOnly
    }

    enum CrowdTankCat { ANY, SAME_TANK, DIFF_TANK };
}
