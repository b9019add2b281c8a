/*
 * Names fire rates from Slow, explicitly 0, through Normal, Fast and Blitz as 1 to 3.
 */
using System.Xml.Serialization;

namespace RoboCritters
{
    public enum FireRate
    {
        Slow = 0, Normal, Fast, Blitz
    }
}
