using Assets.Game;
using Assets.Helpers.Contracts;
using Host;
using Xunit;
using static Game.Tests.MenuTests;

namespace Game.Tests
{
    public class GameEndTests
    {
        /// <summary>
        /// Fires nearly flat to the right, past the board, until the rows that each few shots
        /// add push the board down to the roof.
        /// </summary>
        internal static void PlayUntilTheRoof(Session game)
        {
            for (int i = 0; i < 300 && Session.OpenForm() == null; i++)
            {
                game.Tap(479, 30);
                game.Wait(0.15);
            }
            game.Wait(0.5);
        }

        [Fact]
        public void ALevelWhoseRowsReachTheRoofIsFailed() => Isolated.Run(() =>
        {
            // Level 50 of the first realm: its target is far beyond what chains of the board
            // itself can score before the roof.
            GameCenterHelper.SaveCurrentLevel(3, HardMode.Easy, 49);
            var game = StartToMenu();
            Assert.True(game.Click("PlayButton"));
            PlayUntilTheRoof(game);
            Assert.Equal("GUI_FailedLevel", Session.OpenForm().name);
            Assert.Equal("Level 50 failed", TextOf("GUI_FailedLevel/Title"));
            Assert.Equal("18650", TextOf("GUI_FailedLevel/ScoreRequeredValue"));
            Assert.Equal(0, GameCenterHelper.GetStarsCount(3, HardMode.Easy, 49));
        });

        [Fact]
        public void AnEndlessGameEndsWhenItsRowsReachTheRoof() => Isolated.Run(() =>
        {
            var game = StartToMenu();
            Assert.True(game.Click("LevelsButton"));
            Assert.True(game.Click("Easy"));
            Assert.True(game.Click("ArcadeButton"));
            Assert.True(World.Instance.Cicle.BallContainer.HardManager.IsInfinity);
            PlayUntilTheRoof(game);
            Assert.Equal("GUI_EndInfinity", Session.OpenForm().name);
            var score = World.Instance.Cicle.BallContainer.Score;
            Assert.Equal("+" + score, TextOf("GUI_EndInfinity/ScoreValue"));
            Assert.Matches("^00:[0-9][0-9]$", TextOf("GUI_EndInfinity/Timer/TimerValue"));
            Assert.Equal(score, UnityEngine.PlayerPrefs.GetInt(GameCenterHelper.LastScoreKey));
        });
    }
}
