/*
 * Names five landscape themes, Woodland through Cheesetastic, valued 0 to 4.
 */
using System.Xml.Serialization;

namespace RoboCritters
{
    public enum LandscapeType
    {
        Woodland, Winter, WildWest, Gothic, Cheesetastic
    }
}
