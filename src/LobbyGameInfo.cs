/*
 * Holds one lobby listing. Every value is kept as a string, set by the constructor and changeable
 * through the properties.
 */
namespace RoboCritters
{
    public class LobbyGameInfo
    {
        public string UniqueLobbyId { get; set; }
        public string HostName { get; set; }
        public string GameModeType { get; set; }
        public string CurrentNumPlayers { get; set; }
        public string MaxAllowedPlayers { get; set; }
        public string TotalNumRounds { get; set; }
        public string LevelEditorEnabled { get; set; }

        public LobbyGameInfo(string uniqueLobbyId, string hostName, string gameModeType, string currentNumPlayers, string maxAllowedPlayers, string totalNumRounds, string levelEditorEnabled)
        {
            UniqueLobbyId = uniqueLobbyId;
            HostName = hostName;
            GameModeType = gameModeType;
            CurrentNumPlayers = currentNumPlayers;
            MaxAllowedPlayers = maxAllowedPlayers;
            TotalNumRounds = totalNumRounds;
            LevelEditorEnabled = levelEditorEnabled;
        }

        /// <summary>
        /// Joins the two counts with a slash, so "3" and "8" give "3/8". Because both are strings,
        /// nothing checks that they are numbers.
        /// </summary>
        public string getPlayrStr()
        {
            return CurrentNumPlayers + "/" + MaxAllowedPlayers;
        }


    }
}
