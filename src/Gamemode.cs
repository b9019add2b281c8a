/*
 * Names thirteen game modes, from Skirmish at 0 to Mayhem at 12.
 */
using System.Xml.Serialization;

namespace RoboCritters
{
    public enum Gamemode
    {
        Skirmish, Pure, DogFight, Basic_Survival, Lottery, Survival, Mirror_Lottery, Nuke_DogFight, Missile_Madness, Jet_Skirmish, Flying_Lottery, Shuffle, Mayhem
    }
}
