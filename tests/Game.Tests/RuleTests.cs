/*
 * Checks game rules, reached either through menu clicks or by calling game objects directly: the
 * endless game, the Medium board, the daily gift timer, the in-game gift button, boards built from
 * a level picture, the electro walk and player levels. Each body runs inside Isolated.Run. The
 * gift-timer test sets TZ before the run and restores it in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets;
using Assets.Game;
using Assets.Helpers;
using Assets.Helpers.Contracts;
using Assets.Infos;
using Host;
using UnityEngine;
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
            // Arcade on Easy builds an infinite game set at level 50.
            Assert.True(World.Instance.Cicle.BallContainer.HardManager.IsInfinity);
            Assert.Equal(50, World.Instance.Cicle.BallContainer.HardManager.Level);
        });

        [Fact]
        public void AMediumGameWithoutLevelPicturesBuildsItsFourRowsAtMediumWidth() => Isolated.Run(() =>
        {
            // 1000 coins pay for Medium in full, which the count of 0 after Buy confirms. Medium
            // is clicked again after buying to select it.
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
            // Medium rows alternate between 8 and 7 balls, so four rows make 30.
            Assert.Equal(8 + 7 + 8 + 7, World.Balls.Count);
        });

        [Fact]
        public void ADailyGiftTakenInTheAfternoonIsReadyAgainAtTheNextMidnight()
        {
            // Local time 17:xx whatever the clock says, so rounding the day number would show.
            var zone = Environment.GetEnvironmentVariable("TZ");
            // Worked: at 05 UTC, (17 − 5 + 36) % 24 − 12 = −12, giving Etc/GMT+12, which is UTC−12
            // in tz naming, so the local hour is 17. At 20 UTC the result is −3, giving Etc/GMT+3.
            // The offset always falls between −12 and 11.
            var offset = (17 - DateTime.UtcNow.Hour + 36) % 24 - 12;
            Environment.SetEnvironmentVariable("TZ", "Etc/GMT" + (offset > 0 ? "-" : "+") + Math.Abs(offset));
            // Clears the cached zone so DateTime.Now reads the new TZ.
            TimeZoneInfo.ClearCachedData();
            try
            {
                Isolated.Run(() =>
                {
                    var game = StartToMenu();
                    Assert.Equal(17, DateTime.Now.Hour);
                    Assert.True(game.Click("GiftsButton"));
                    Assert.True(game.Click("DayGiftButton"));
                    // The day gift pays 120.
                    Assert.Equal(120, GameCenterHelper.GetCoins());
                    var remaining = QuestHelper.GiftOfTheDay();
                    // The time until the next gift ends at the next local midnight, within one
                    // second.
                    Assert.Equal(DateTime.Today.AddDays(1), DateTime.Now + remaining, TimeSpan.FromSeconds(1));
                });
            }
            finally
            {
                // Restores the previous TZ and clears the cache again even if the run failed, so
                // later tests see the usual zone.
                Environment.SetEnvironmentVariable("TZ", zone);
                TimeZoneInfo.ClearCachedData();
            }
        }

        [Fact]
        public void TheGiftButtonShowsInAGameWhileAGiftIsReadyAndLeadsToTheGiftsAndBack() => Isolated.Run(() =>
        {
            var game = StartToMenu();
            Assert.True(game.Click("PlayButton"));
            // A gift is ready on a fresh start, so the gift image shows during play.
            Assert.True(World.Gui.GiftExistImage.gameObject.activeSelf);
            game.Wait(0.2);
            // After 0.2 s, a tap at (427, 130) opens the gifts screen, and Back returns to the
            // game with no form open.
            game.Tap(427, 130);
            Assert.Equal(GameState.Gifts, World.Instance.Cicle.State);
            Assert.Equal("GUI_Gifts", Session.OpenForm().name);
            Assert.True(game.Click("BackButton"));
            Assert.Equal(GameState.GameStarted, World.Instance.Cicle.State);
            Assert.Null(Session.OpenForm());
        });

        [Fact]
        public void ALevelPictureBuildsEveryRowWithPairsButNoRunsOfThree() => Isolated.Run(() =>
        {
            // Every cell of the 7 x 12 grid holds a ball, the last column of odd rows included.
            var picture = new Texture2D(14, 12, TextureFormat.RGBA32, false);
            // Every pixel is black, so each cell of the picture is filled.
            picture.SetPixels(Enumerable.Repeat(Color.black, 14 * 12).ToArray());
            var game = new Session();
            game.Start();
            // Levels is replaced after Start but before the wait and the Play click, so the level
            // is built from this picture.
            World.Prefabs.Factory.Levels = new[] { Sprite.Create(picture, new Rect(0, 0, 14, 12), Vector2.zero) };
            game.Wait(3.5);
            Assert.True(game.Click("PlayButton"));
            Assert.Equal(12, World.Instance.Cicle.BallContainer.HardManager.FloorCount);

            // A second grid is loaded from the same picture so each node's six neighbours can be
            // inspected.
            var grid = new BallNodeContainer();
            grid.LoadImage(World.Instance.Cicle.BallContainer, picture);
            var nodes = grid.Nodes.Cast<BallNode>().ToList();
            Assert.All(nodes, Assert.NotNull);
            // Counts, for each node, the neighbours of its own type.
            var sameNeighbours = nodes.Select(n => new[] { n.TL, n.TR, n.L, n.R, n.BL, n.BR }
                .Count(o => o != null && o.BallType == n.BallType)).ToList();
            // Every count is 0 or 1, so no ball touches two of its colour, and at least one pair
            // exists.
            Assert.All(sameNeighbours, count => Assert.InRange(count, 0, 1));
            Assert.Contains(1, sameNeighbours);
        });

        [Fact]
        public void TheElectroWalkOverLinkedBallsCountsEachBallOnce() => Isolated.Run(() =>
        {
            var game = StartToMenu();
            Assert.True(game.Click("PlayButton"));
            // Board balls off the bottom row: the hit ball hangs on A alone; A holds X and Y,
            // which touch each other, and Z.
            var balls = Enumerable.Range(0, 5).Select(i => Ball.CreateBall(BallType.B1)).ToArray();
            // None of the balls is a floor ball.
            Array.ForEach(balls, b => b.UnsetFloor());
            var (hit, a, x, y, z) = (balls[0], balls[1], balls[2], balls[3], balls[4]);
            hit.AppendJoint(a);
            a.AppendJoint(x);
            a.AppendJoint(y);
            x.AppendJoint(y);
            a.AppendJoint(z);
            var found = new List<int>();
            // Starts from an empty list and with 5 passed in. The lists are compared after
            // sorting, so an id found twice would make the lengths differ and fail, even though X
            // and Y each reach the other.
            Assert.True(hit.GetInnerJoinBalls(new List<int>(), found, 5));
            Assert.Equal(balls.Select(b => b.Id).OrderBy(id => id), found.OrderBy(id => id));
        });

        [Fact]
        public void ThePlayerLevelRisesOnlyAtItsThreshold() => Isolated.Run(() =>
        {
            // Level 2 takes 2800 points.
            SecurePrefs.SecureItems.AppendPoints(2500);
            // Worked: 2500 of 2800 is 89.29 %, reported as 89, and the level stays 1.
            Assert.Equal(1, SecurePrefs.SecureItems.PointLevel);
            Assert.Equal(89, SecurePrefs.SecureItems.PointResiduePercent);
            SecurePrefs.SecureItems.AppendPoints(300);
            // At exactly 2800 the level becomes 2 and the percentage restarts at 0.
            Assert.Equal(2, SecurePrefs.SecureItems.PointLevel);
            Assert.Equal(0, SecurePrefs.SecureItems.PointResiduePercent);
        });
    }
}
