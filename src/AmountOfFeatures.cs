/*
 * Names five feature amounts, from None to Lots, valued 0 to 4.
 */
using System.Xml.Serialization;

namespace RoboCritters
{
    public enum AmountOfFeatures
    { 
        None, Few, Some, Many, Lots
    }
}
