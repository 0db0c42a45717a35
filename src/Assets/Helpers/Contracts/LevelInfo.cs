namespace Assets.Helpers.Contracts
{
    /// <summary>
    /// One level of a pack and mode, and the names of the prefs keys that hold the level data.
    /// </summary>
    public class LevelInfo
    {
        public int PackId;
        public HardMode Mode;
        /// <summary>
        /// Zero-based level index.
        /// </summary>
        public int Number;
        public int Stars;
        public bool IsFirstNotPlayed;

        /// <summary>
        /// Key of the running game saved for a mode and pack; endless games have their own key.
        /// </summary>
        public static string GetSavedGameName(HardMode mode, int packId, bool isInfinity)
        {
            return "SavedGame_" + mode + "_" + packId + (isInfinity ? "_Infinity" : string.Empty);
        }

        /// <summary>
        /// Key of the level the player plays now in a mode and pack (-1 is the endless game).
        /// </summary>
        public static string GetCurrentLevel(HardMode mode, int packId)
        {
            return "CurrentLevel_" + mode + "_" + packId;
        }

        /// <summary>
        /// Key of the stars of one level, as older versions stored them.
        /// </summary>
        public static string GetStarsLevelName(int packId, HardMode mode, int levelIndex)
        {
            return "Stars_" + packId + "_" + mode + "_" + levelIndex;
        }

        /// <summary>
        /// Key of the 192-byte stars array of a pack and mode.
        /// </summary>
        public static string GetStarsModeName(int packId, HardMode mode)
        {
            return "Stars_" + packId + "_" + mode;
        }
    }
}
