/*
 * Names five crater sizes, each with an explicit integer value rising from tiny to large.
 */
using System.Xml.Serialization;

namespace RoboCritters
{
    public enum CraterSize
    {
        tiny = 20, small = 29, smallish = 45, medium = 60, large = 150
    }
}
