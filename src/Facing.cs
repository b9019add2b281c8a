/*
 * Names two facings whose integer values, -1 and +1, differ only in sign.
 */
namespace RoboCritters
{
    public enum Facing
    {
        LEFT = -1, RIGHT = +1
    }
}
