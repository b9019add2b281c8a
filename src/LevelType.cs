/*
 * Names five level shapes, Pointy through Jagged, valued 0 to 4.
 */
using System.Xml.Serialization;

namespace RoboCritters
{
    public enum LevelType
    {
        Pointy, Flat, Uneven, Mounds, Jagged
    }
}
