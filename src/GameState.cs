/*
 * Names twelve game states, eleven screens plus game, valued 0 to 11.
 */
using System.Xml.Serialization;

namespace RoboCritters
{
    public enum GameState
    {
        manualScreen, startScreen, helpScreen, configScreen, gameSetupScreen, lobbyScreen, hostScreen, levelSelectScreen, nameEntryScreen, game, shopScreen, winnerScreen
    }
}
