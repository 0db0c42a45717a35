/*
 * Three leaderboard kinds, coins, points and stars, numbered 0 to 2.
 */
namespace Assets.Game.Enums
{
    public enum LeaderBoardType
    {
        Coins,
        Points,
        Stars
    }
}
