/*
 * Two-value enum separating read traffic from write traffic; READ is zero.
 */
namespace RoboCritters
{
    public enum TrafficType
    {
        READ,
        WRITE
    }
}
