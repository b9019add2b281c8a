/*
 * Names energy rates from Off, explicitly 0, through Slow, Normal, Fast and Tesla as 1 to 4.
 */
using System.Xml.Serialization;

namespace RoboCritters
{
    public enum EnergyRate
    {
        Off = 0, Slow, Normal, Fast, Tesla
    }
}
