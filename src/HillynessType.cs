/*
 * Names four hill levels, None, Some, Medium and High, valued 0 to 3.
 */
using System.Xml.Serialization;

namespace RoboCritters
{
    public enum HillynessType
    {
        None, Some, Medium, High
    }
}
