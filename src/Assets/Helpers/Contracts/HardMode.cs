namespace Assets.Helpers.Contracts
{
    /// <summary>
    /// Difficulty, from easiest to hardest. The names are stored and parsed, and the value seeds
    /// level generation.
    /// </summary>
    public enum HardMode
    {
        Easy = 0,
        Medium = 1,
        Hard = 2,
        NightMare = 3
    }
}
