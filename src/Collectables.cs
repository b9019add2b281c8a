/*
 * Names six collectable settings, OFF through CHRISTMAS, valued 0 to 5.
 */
using System.Xml.Serialization;

namespace RoboCritters
{
    public enum Collectables
    {
        OFF, DROUGHT, SCARCE, NORMAL, HIGH, CHRISTMAS
    }
}
