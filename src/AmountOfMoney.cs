/*
 * Names four money levels, Low, Normal, More and Flush, valued 0 to 3.
 */
using System.Xml.Serialization;

namespace RoboCritters
{
    public enum AmountOfMoney
    {
        Low, Normal, More, Flush
    }
}
