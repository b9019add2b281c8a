/*
 * Names four crate types, health, weapon, energy and money, valued 0 to 3.
 */
using System.Xml.Serialization;

namespace RoboCritters
{
    public enum CrateType
    {
        HEALTH, WEAPON, ENERGY, MONEY
    }
}
