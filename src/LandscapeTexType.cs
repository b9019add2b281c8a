/*
 * Names three landscape texture kinds with explicit values: EARTH 0, GRASS 1 and FEATURES 2.
 */
using System.Xml.Serialization;

namespace RoboCritters
{
    public enum LandscapeTexType
    {
        EARTH = 0, GRASS = 1, FEATURES = 2
    }
}
