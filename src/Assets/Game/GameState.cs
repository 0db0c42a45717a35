namespace Assets.Game
{
    /// <summary>
    /// States of Cicle.StateChange. The first value is the one a new Cicle starts in.
    /// </summary>
    public enum GameState
    {
        Splash,
        SelectGame,
        HardMode,
        SelectLevel,
        Infinity,
        GameStarted,
        GameReplay,
        GameEnd,
        BuyBall,
        Store,
        Settings,
        Language,
        Cloud,
        Kittens,
        Aspen,
        Gifts,
        Help,
        Score
    }
}
