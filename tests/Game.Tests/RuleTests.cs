using System;
using Assets.Game;
using Assets.Helpers;
using Assets.Helpers.Contracts;
using Host;
using Xunit;
using static Game.Tests.MenuTests;

namespace Game.Tests
{
    public class RuleTests
    {
        [Fact]
        public void AnEndlessGameIsBuiltAtLevel50() => Isolated.Run(() =>
        {
            var game = StartToMenu();
            Assert.True(game.Click("LevelsButton"));
            Assert.True(game.Click("Easy"));
            Assert.True(game.Click("ArcadeButton"));
            Assert.True(World.Instance.Cicle.BallContainer.HardManager.IsInfinity);
            Assert.Equal(50, World.Instance.Cicle.BallContainer.HardManager.Level);
        });

        [Fact]
        public void AMediumGameWithoutLevelPicturesBuildsItsFourRowsAtMediumWidth() => Isolated.Run(() =>
        {
            SecurePrefs.SecureItems.ChangeCoins(1000);
            var game = StartToMenu();
            Assert.True(game.Click("LevelsButton"));
            Assert.True(game.Click("Medium"));
            Assert.True(game.Click("Buy"));
            Assert.Equal(0, GameCenterHelper.GetCoins());
            Assert.True(game.Click("Medium"));
            Assert.True(game.Click("PlayButton"));
            var manager = World.Instance.Cicle.BallContainer.HardManager;
            Assert.Equal(HardMode.Medium, manager.Mode);
            Assert.Equal(8, manager.BallCount);
            Assert.Equal(4, manager.FloorCount);
            Assert.Equal(8 + 7 + 8 + 7, World.Balls.Count);
        });

        [Fact]
        public void ADailyGiftTakenInTheAfternoonIsReadyAgainAtTheNextMidnight()
        {
            // Local time 17:xx whatever the clock says, so rounding the day number would show.
            var zone = Environment.GetEnvironmentVariable("TZ");
            var offset = (17 - DateTime.UtcNow.Hour + 36) % 24 - 12;
            Environment.SetEnvironmentVariable("TZ", "Etc/GMT" + (offset > 0 ? "-" : "+") + Math.Abs(offset));
            TimeZoneInfo.ClearCachedData();
            try
            {
                Isolated.Run(() =>
                {
                    var game = StartToMenu();
                    Assert.Equal(17, DateTime.Now.Hour);
                    Assert.True(game.Click("GiftsButton"));
                    Assert.True(game.Click("DayGiftButton"));
                    Assert.Equal(120, GameCenterHelper.GetCoins());
                    var remaining = QuestHelper.GiftOfTheDay();
                    Assert.Equal(DateTime.Today.AddDays(1), DateTime.Now + remaining, TimeSpan.FromSeconds(1));
                });
            }
            finally
            {
                Environment.SetEnvironmentVariable("TZ", zone);
                TimeZoneInfo.ClearCachedData();
            }
        }

        [Fact]
        public void TheGiftButtonShowsInAGameWhileAGiftIsReadyAndLeadsToTheGiftsAndBack() => Isolated.Run(() =>
        {
            var game = StartToMenu();
            Assert.True(game.Click("PlayButton"));
            Assert.True(World.Gui.GiftExistImage.gameObject.activeSelf);
            game.Wait(0.2);
            game.Tap(427, 130);
            Assert.Equal(GameState.Gifts, World.Instance.Cicle.State);
            Assert.Equal("GUI_Gifts", Session.OpenForm().name);
            Assert.True(game.Click("BackButton"));
            Assert.Equal(GameState.GameStarted, World.Instance.Cicle.State);
            Assert.Null(Session.OpenForm());
        });
    }
}
