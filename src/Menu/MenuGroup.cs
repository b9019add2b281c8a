/*
 * Enum of three menu groups; values default to 0, 1 and 2.
 */
using Microsoft.Xna.Framework;

namespace RoboCritters.Menu
{
    public enum MenuGroup
    {
        Config,
        GameOptions,
        GameOptionsNetwork,
    }
}
