/*
 * Drives the game through its menus and checks what the main menu, difficulty screen, level screen
 * and realm screen show and what their buttons do. Most tests first seed saved state (stars,
 * coins) through the game's own helpers, then call StartToMenu, click buttons by name and read
 * texts, images and the open form back. Tests made of two Isolated.Run calls share one data
 * folder, so the second run starts with fresh static state but with the preferences the first run
 * saved, which is how a restart is checked.
 */
using System;
using System.Linq;
using Assets.Game;
using Assets.Helpers;
using Assets.Helpers.Contracts;
using Assets.Packs;
using Assets.UI;
using Host;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.MenuTests;

namespace Game.Tests
{
    public class MenuJobsTests
    {
        private static Image ImageOf(string path) => Child(path).GetComponent<Image>();

        /// <summary>"*" a lit star, "." a dim one, nothing for a hidden one.</summary>
        private static string StarsOf(int button) => string.Concat(Enumerable.Range(1, 3)
            .Select(s => ImageOf("GUI_SelectLevel/Level" + button + "/Star" + s))
            .Where(i => i.enabled)
            .Select(i => i.color == Color.white ? '*' : '.'));

        [Fact]
        public void TheMainMenuOpensTheRatingPageAndMoreAppsAndQuits() => Isolated.Run(() =>
        {
            var game = StartToMenu();
            // Both clicks print to the console through the stubs: the rating button's OpenURL line
            // and the ads line for more apps. Exactly two lines are expected, so any other output
            // during these clicks fails the test.
            var output = Printed(() =>
            {
                Assert.True(game.Click("RateUsButton"));
                Assert.True(game.Click("MoreButton"));
            });
            var lines = output.Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal(2, lines.Length);
            Assert.StartsWith("Application.OpenURL market://details?id=", lines[0]);
            Assert.Equal("[ads] more apps shown (Default)", lines[1]);
            // Neither click leaves the main menu.
            Assert.Equal("GUI_Splash", Session.OpenForm().name);
            Assert.False(game.Ended);
            // Ended turns true only after PowerButton, which matches the stub's Application.Quit
            // setting QuitRequested for the host.
            Assert.True(game.Click("PowerButton"));
            Assert.True(game.Ended);
        });

        [Fact]
        public void TheDifficultyScreenCountsThreeStarLevelsAndPricesTheLockedModes() => Isolated.Run(() =>
        {
            // 48 levels get three stars and level 49 gets two. Easy must read 48/192, so the
            // two-star level is not counted.
            var stars = new byte[LevelSelectorManager.LevelCount];
            for (int i = 0; i < 48; i++) stars[i] = 3;
            stars[48] = 2;
            GameCenterHelper.SaveStarsCount(3, HardMode.Easy, stars);
            var game = StartToMenu();
            Assert.True(game.Click("LevelsButton"));
            Assert.Equal("GUI_HardMode", Session.OpenForm().name);
            Assert.Equal("48/192", TextOf("GUI_HardMode/Easy/Count"));
            Assert.Equal(0.75f, ImageOf("GUI_HardMode/Easy/Fill").fillAmount);
            // Locked modes show a price instead of a count, with thousands split by a space, a
            // blocked sprite and no fill.
            Assert.Equal("$ 1 000", TextOf("GUI_HardMode/Medium/Count"));
            Assert.Equal("$ 10 000", TextOf("GUI_HardMode/NightMare/Count"));
            Assert.Equal("BlockedSprite", ImageOf("GUI_HardMode/Medium/Image").sprite.name);
            Assert.False(ImageOf("GUI_HardMode/Medium/Fill").enabled);
            // Clicking a locked mode stays on the same form and opens its Blob panel, which names
            // the mode and its price. A second locked mode replaces what the panel shows.
            Assert.True(game.Click("Hard"));
            Assert.Equal("GUI_HardMode", Session.OpenForm().name);
            Assert.True(Child("GUI_HardMode/Blob").activeSelf);
            Assert.Equal("HARD", TextOf("GUI_HardMode/Blob/Description/Difficulty"));
            Assert.Equal("$ 5 000", TextOf("GUI_HardMode/Blob/Description/Price"));
            Assert.Equal("HardSprite", ImageOf("GUI_HardMode/Blob/Mode/Image").sprite.name);
            Assert.True(game.Click("NightMare"));
            Assert.Equal("NIGHTMARE", TextOf("GUI_HardMode/Blob/Description/Difficulty"));
            Assert.Equal("$ 10 000", TextOf("GUI_HardMode/Blob/Description/Price"));
            // BackButton returns from the difficulty screen to the main menu.
            Assert.True(game.Click("BackButton"));
            Assert.Equal("GUI_Splash", Session.OpenForm().name);
        });

        [Fact]
        public void CoinsUnlockAModeForGoodAndTooFewCoinsBuyNothing()
        {
            // Both runs use one data folder, so the second run is a restart that must still see
            // the first run's purchase.
            var data = Isolated.NewDataFolder();
            Isolated.Run(() =>
            {
                // The player has 1500 coins against Medium's 1 000 price. A three-star Medium
                // level 0 is saved before buying, so the mode shows 1/192 once it is unlocked.
                SecurePrefs.SecureItems.ChangeCoins(1500);
                GameCenterHelper.SaveStarsCount(3, HardMode.Medium, 0, 3);
                var game = StartToMenu();
                Assert.True(game.Click("LevelsButton"));
                Assert.True(game.Click("Medium"));
                Assert.Equal("BUY", TextOf("GUI_HardMode/Blob/Buy/BuyDescription"));
                Assert.True(game.Click("Buy"));
                // The price is taken once: 1500 - 1000 = 500. The coin counter shows the same sum,
                // and the Blob panel closes.
                Assert.Equal(500, GameCenterHelper.GetCoins());
                Assert.Equal("500", TextOf("Coins/CoinsCount"));
                Assert.False(Child("GUI_HardMode/Blob").activeSelf);
                Assert.Equal("1/192", TextOf("GUI_HardMode/Medium/Count"));
                Assert.Equal("MediumSprite", ImageOf("GUI_HardMode/Medium/Image").sprite.name);
                Assert.True(ImageOf("GUI_HardMode/Medium/Fill").enabled);
            }, data);
            Isolated.Run(() =>
            {
                var game = StartToMenu();
                // Static state is fresh here, yet the coins and the Medium unlock come back from
                // the saved data.
                Assert.Equal(500, GameCenterHelper.GetCoins());
                Assert.True(game.Click("LevelsButton"));
                Assert.Equal("1/192", TextOf("GUI_HardMode/Medium/Count"));
                Assert.True(game.Click("Hard"));
                // 500 coins are less than Hard's 5 000 price. Buy then labels itself NOT ENOUGH
                // COINS, takes no coins and leaves Hard locked with its price shown.
                Assert.Equal("NOT ENOUGH COINS", TextOf("GUI_HardMode/Blob/Buy/BuyDescription"));
                Assert.True(game.Click("Buy"));
                Assert.Equal(500, GameCenterHelper.GetCoins());
                Assert.True(SecurePrefs.SecureItems.IsModeLocked(HardMode.Hard));
                Assert.Equal("$ 5 000", TextOf("GUI_HardMode/Hard/Count"));
                // An unlocked mode opens the level screen directly instead of the Blob panel.
                Assert.True(game.Click("Medium"));
                Assert.Equal("GUI_SelectLevel", Session.OpenForm().name);
            }, data);
        }

        [Fact]
        public void TheLevelScreenPagesShowsStarsCapsTheChoiceAndPlaysOrReplaysTheChosenLevel() => Isolated.Run(() =>
        {
            // Levels 1-13 have three stars, 14 one, 15 two: 16 is the first unplayed.
            var stars = new byte[LevelSelectorManager.LevelCount];
            for (int i = 0; i < 13; i++) stars[i] = 3;
            stars[13] = 1;
            stars[14] = 2;
            GameCenterHelper.SaveStarsCount(3, HardMode.Easy, stars);
            var game = StartToMenu();
            Assert.True(game.Click("LevelsButton"));
            Assert.True(game.Click("Easy"));
            Assert.Equal("GUI_SelectLevel", Session.OpenForm().name);
            // The screen opens on the page that holds the first unplayed level, 16. Pages hold
            // twelve levels, so button Level1 is level 13 and Level12 is level 24.
            Assert.Equal("13", TextOf("GUI_SelectLevel/Level1/Level"));
            Assert.Equal("24", TextOf("GUI_SelectLevel/Level12/Level"));
            // Buttons 1-4 are levels 13-16: three lit stars, one lit and two dim, two lit and one
            // dim, and no stars at all for the unplayed level.
            Assert.Equal(new[] { "***", "*..", "**.", "" }, new[] { 1, 2, 3, 4 }.Select(StarsOf));
            Assert.NotEqual(Color.white, Child("GUI_SelectLevel/Level2/Level").GetComponent<Text>().color);
            // The first unplayed level, on button Level4, is preselected.
            Assert.True(Child("GUI_SelectLevel/Level4/Selected").activeSelf);
            Assert.True(game.Click("PrevButton"));
            Assert.Equal("1", TextOf("GUI_SelectLevel/Level1/Level"));
            Assert.Equal("12", TextOf("GUI_SelectLevel/Level12/Level"));
            Assert.True(game.Click("NextButton"));
            Assert.Equal("13", TextOf("GUI_SelectLevel/Level1/Level"));

            // Choosing level 13, which already has three stars, hides PlayButton. Such a level is
            // started later through Replay.
            Assert.True(game.Click("Level1"));
            Assert.False(Child("GUI_SelectLevel/PlayButton").activeSelf);
            // Level6 is level 18, beyond the first unplayed level 16. The selection therefore
            // stays on Level4, so the choice is capped.
            Assert.True(game.Click("Level6"));
            Assert.True(Child("GUI_SelectLevel/Level4/Selected").activeSelf);
            Assert.False(Child("GUI_SelectLevel/Level6/Selected").activeSelf);
            // Playing level 16 stores the zero-based index 15, both in the running game and as the
            // saved current level.
            Assert.True(game.Click("PlayButton"));
            Assert.Equal(GameState.GameStarted, World.Instance.Cicle.State);
            Assert.Equal(15, World.Instance.Cicle.BallContainer.HardManager.Level);
            Assert.Equal(15, GameCenterHelper.GetCurrentLevel(3, HardMode.Easy));

            // Escape leaves the running game and returns to the level screen.
            game.Key(KeyCode.Escape);
            Assert.Equal("GUI_SelectLevel", Session.OpenForm().name);
            Assert.True(game.Click("Level1"));
            // Replaying level 13 sets the zero-based index 12 in the same two places.
            Assert.True(game.Click("Replay"));
            Assert.Equal(GameState.GameStarted, World.Instance.Cicle.State);
            Assert.Equal(12, World.Instance.Cicle.BallContainer.HardManager.Level);
            Assert.Equal(12, GameCenterHelper.GetCurrentLevel(3, HardMode.Easy));
        });

        [Fact]
        public void EachRealmIsChosenFromItsButtonAndTheLastOneIsKeptAfterARestart()
        {
            var data = Isolated.NewDataFolder();
            Isolated.Run(() =>
            {
                // Realm 0 gets one three-star level. Realm 1 gets two three-star Easy levels, a
                // two-star one and a three-star Hard level. Realm 1 reads 3, so counts add
                // three-star levels over the modes of a realm and skip the two-star level.
                GameCenterHelper.SaveStarsCount(0, HardMode.Easy, 0, 3);
                GameCenterHelper.SaveStarsCount(1, HardMode.Easy, 0, 3);
                GameCenterHelper.SaveStarsCount(1, HardMode.Easy, 1, 3);
                GameCenterHelper.SaveStarsCount(1, HardMode.Easy, 2, 2);
                GameCenterHelper.SaveStarsCount(1, HardMode.Hard, 0, 3);
                var game = StartToMenu();
                Assert.True(game.Click("RealmsButton"));
                Assert.Equal("GUI_SelectMod", Session.OpenForm().name);
                Assert.Equal(new[] { "1/768", "3/768", "0/768", "0/768" },
                    Enumerable.Range(0, 4).Select(i => TextOf("GUI_SelectMod/Realm_" + i + "/Count")));
                Assert.True(game.Click("BackButton"));
                // Realms are visited in the order 0, 2, 3, 1, which leaves realm 1 as the last
                // choice. Each pick returns to the main menu.
                foreach (var realm in new[] { 0, 2, 3, 1 })
                {
                    Assert.True(game.Click("RealmsButton"));
                    Assert.True(game.Click("Realm_" + realm));
                    Assert.Equal(realm, PackManager.CurentPackId);
                    Assert.Equal("GUI_Splash", Session.OpenForm().name);
                }
                // Only realm 1's Easy levels count here: two with three stars.
                Assert.True(game.Click("LevelsButton"));
                Assert.Equal("2/192", TextOf("GUI_HardMode/Easy/Count"));
            }, data);
            Isolated.Run(() =>
            {
                // After the restart, the last realm chosen, 1, is restored from the saved data.
                StartToMenu();
                Assert.Equal(1, PackManager.CurentPackId);
            }, data);
        }
    }
}
