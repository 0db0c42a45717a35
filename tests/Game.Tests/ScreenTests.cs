/*
 * Checks menu screens through clicks, taps and keys, each inside Isolated.Run: selling a kitten,
 * the gifts, the vacation town, the language setting, the rating boards, back-key navigation and
 * mascot clicks. AllItems marks a kitten complete, and State reads the current game state. The
 * language test makes two runs on one data folder to show that the choice survives a restart.
 */
using Assets.Game;
using Assets.Helpers;
using Assets.Helpers.Contracts;
using Assets.Packs;
using CodeStage.AntiCheat.ObscuredTypes;
using Host;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.MenuTests;

namespace Game.Tests
{
    public class ScreenTests
    {
        /// <summary>
        /// All five item flags together mark a kitten as complete.
        /// </summary>
        private const SecurePrefs.ItemFlag AllItems = SecurePrefs.ItemFlag.One | SecurePrefs.ItemFlag.Two |
            SecurePrefs.ItemFlag.Three | SecurePrefs.ItemFlag.Four | SecurePrefs.ItemFlag.Five;

        private static GameState State => World.Instance.Cicle.State;

        [Fact]
        public void ACompleteKittenSellsForItsPriceFromItsPopup() => Isolated.Run(() =>
        {
            // The Apache kitten is complete before the game starts.
            SecurePrefs.SecureItems.SetKittenItem(SecurePrefs.KittenType.Apache, AllItems);
            var game = StartToMenu();
            Assert.True(game.Click("KittensButton"));
            Assert.Equal("GUI_Kittens", Session.OpenForm().name);
            game.Wait(0.1);
            // Inactive texts are included by passing true, so every Text on the screen uses the
            // pack's main font.
            Assert.All(Child("GUI_Kittens").GetComponentsInChildren<Text>(true), t => Assert.Same(PackManager.Factory.MainFont, t.font));
            // The popup sits off centre; its images keep their own x.
            Child("GUI_Kittens/Booble").transform.localPosition = new Vector3(40, 0);
            // Kitten_0 is not complete: its popup has no sell button, and Images sits at y −50.
            Assert.True(game.Click("Kitten_0"));
            Assert.True(IsActive("GUI_Kittens/Booble"));
            Assert.False(IsActive("GUI_Kittens/Booble/SellKittensButton"));
            Assert.Equal(new Vector3(0, -50), Child("GUI_Kittens/Booble/Images").transform.localPosition);
            Assert.True(game.Click("BoobleClose"));
            Assert.False(IsActive("GUI_Kittens/Booble"));

            // Kitten_5 is complete: its popup offers $50, and Images is back at the origin.
            Assert.True(game.Click("Kitten_5"));
            Assert.Equal("Take $50", TextOf("GUI_Kittens/Booble/SellKittensButton/Text"));
            Assert.Equal(Vector3.zero, Child("GUI_Kittens/Booble/Images").transform.localPosition);
            // A tap at (240, 400) leaves the popup open, and one at (240, 790) closes it.
            game.Tap(240, 400);
            Assert.True(IsActive("GUI_Kittens/Booble"));
            game.Tap(240, 790);
            Assert.False(IsActive("GUI_Kittens/Booble"));
            Assert.True(game.Click("Kitten_5"));
            // Selling pays 50, clears Apache's items to None, closes the popup and hides
            // Kitten_5's image.
            Assert.True(game.Click("SellKittensButton"));
            Assert.Equal(50, GameCenterHelper.GetCoins());
            Assert.Equal("50", TextOf("Coins/CoinsCount"));
            Assert.Equal(SecurePrefs.ItemFlag.None, SecurePrefs.SecureItems.Kittens[(byte)SecurePrefs.KittenType.Apache]);
            Assert.False(IsActive("GUI_Kittens/Booble"));
            Assert.False(World.Gui.Canvas.transform.FindChild("GUI_Kittens/Kittens/Kitten_5").GetComponent<Image>().enabled);
        });

        [Fact]
        public void EachGiftPaysOnceThenRefuses() => Isolated.Run(() =>
        {
            // The first kitten complete: one kitten, and its 50000 bonus points make level 5.
            SecurePrefs.SecureItems.SetKittenItem(SecurePrefs.KittenType.Valentine, AllItems);
            var game = StartToMenu();
            Assert.True(game.Click("GiftsButton"));
            // Each gift is clicked twice, but coins grow only once per gift: 120, then 160, 260
            // and 360.
            Assert.Equal("TAKE $120", TextOf("GUI_Gifts/DayGiftButton/TakeDay"));
            Assert.True(game.Click("DayGiftButton"));
            Assert.True(game.Click("DayGiftButton"));
            Assert.Equal(120, GameCenterHelper.GetCoins());

            Assert.True(game.Click("ShowVideoButton"));
            Assert.True(game.Click("ShowVideoButton"));
            Assert.Equal(160, GameCenterHelper.GetCoins());

            Assert.Equal("TAKE $100", TextOf("GUI_Gifts/ReachLevelButton/TakeLevel"));
            Assert.True(game.Click("ReachLevelButton"));
            Assert.True(game.Click("ReachLevelButton"));
            Assert.Equal(260, GameCenterHelper.GetCoins());
            // After paying, the level gift moves on to a target of 10 and shows the current level,
            // 5.
            Assert.Equal("REACH LEVEL 10", TextOf("GUI_Gifts/ReachLevelDescription"));
            Assert.Equal("LEVEL 5", TextOf("GUI_Gifts/ReachLevelButton/TakeLevel"));

            Assert.Equal("TAKE $100", TextOf("GUI_Gifts/CollectKittensButton/TakeKitten"));
            Assert.True(game.Click("CollectKittensButton"));
            Assert.True(game.Click("CollectKittensButton"));
            Assert.Equal(360, GameCenterHelper.GetCoins());
            // The kitten gift moves on to a target of 4 and shows the 1 kitten owned.
            Assert.Equal("COLLECT 4 KITTENS", TextOf("GUI_Gifts/CollectKittensDescription"));
            Assert.Equal("KITTENS 1", TextOf("GUI_Gifts/CollectKittensButton/TakeKitten"));

            game.Wait(0.6);
            // After 0.6 s the video gift shows a countdown in the 0:19 minute range, and the day
            // gift shows an h:mm:ss countdown.
            Assert.Matches("^0:19:[0-9][0-9]$", TextOf("GUI_Gifts/ShowVideoButton/TakeVideo"));
            Assert.Matches("^[0-9]+:[0-9][0-9]:[0-9][0-9]$", TextOf("GUI_Gifts/DayGiftButton/TakeDay"));
            Assert.Equal("360", TextOf("Coins/CoinsCount"));
            Assert.True(game.Click("BackButton"));
            // With every gift taken, the gift count on the splash is hidden.
            Assert.False(World.Gui.Canvas.transform.FindChild("GUI_Splash/GiftsButton/Count").GetComponent<Text>().enabled);
        });

        [Fact]
        public void TheVacationTownPaysItsBonusOnceAndSellsUpgradesForCoins() => Isolated.Run(() =>
        {
            // A fresh town (first house) earns 50 / 20 = 2 coins each six hours.
            SecurePrefs.SecureItems.ChangeCoins(98);
            var game = StartToMenu();
            Assert.True(game.Click("VacationButton"));
            Assert.Equal("GUI_Aspen", Session.OpenForm().name);
            Assert.True(IsActive("GUI_Aspen/BoobleBonusHp"));
            Assert.Equal("+ $2", TextOf("GUI_Aspen/BoobleBonusHp/BonusHpText"));
            // The 98 coins are already 100 when the screen opens, before GetBonus is clicked.
            Assert.Equal(100, GameCenterHelper.GetCoins());
            Assert.True(game.Click("GetBonus"));
            Assert.False(IsActive("GUI_Aspen/BoobleBonusHp"));
            Assert.Equal("100", TextOf("Coins/CoinsCount"));

            Assert.True(game.Click("Upgrade"));
            Assert.True(IsActive("GUI_Aspen/Booble"));
            Assert.Equal("100", TextOf("GUI_Aspen/Booble/EnvUpgrade/Text"));
            Assert.Equal("500", TextOf("GUI_Aspen/Booble/HospitalUpgrade/Text"));
            // Hospital costs 500 against 100 coins, so it is refused: coins and level stay, and
            // the popup stays open.
            Assert.True(game.Click("HospitalUpgrade"));
            Assert.Equal(100, GameCenterHelper.GetCoins());
            Assert.Equal(0, SecurePrefs.SecureItems.Staffs[(byte)SecurePrefs.StuffType.Hospital]);
            Assert.True(IsActive("GUI_Aspen/Booble"));
            // Env costs 100, leaving 0. The popup closes, Envs_1 replaces Envs_0 and the next Env
            // price is 500.
            Assert.True(game.Click("EnvUpgrade"));
            Assert.Equal(0, GameCenterHelper.GetCoins());
            Assert.Equal("0", TextOf("Coins/CoinsCount"));
            Assert.False(IsActive("GUI_Aspen/Booble"));
            Assert.False(IsActive("GUI_Aspen/Items/Envs/Envs_0"));
            Assert.True(IsActive("GUI_Aspen/Items/Envs/Envs_1"));
            Assert.Equal("500", TextOf("GUI_Aspen/Booble/EnvUpgrade/Text"));

            // Leaving and reopening the town pays no second bonus.
            Assert.True(game.Click("Exit"));
            Assert.True(game.Click("VacationButton"));
            Assert.False(IsActive("GUI_Aspen/BoobleBonusHp"));
            Assert.Equal(0, GameCenterHelper.GetCoins());
        });

        [Fact]
        public void AChosenLanguageRelabelsTheMenuAndIsKeptAfterARestart()
        {
            // Both runs share this folder, so the second start reads the language chosen in the
            // first.
            var data = Isolated.NewDataFolder();
            Isolated.Run(() =>
            {
                var game = StartToMenu();
                Assert.Equal("STORE", TextOf("GUI_Splash/StoreButton/Menu_Store"));
                Assert.True(game.Click("SettingsButton"));
                Assert.True(game.Click("LanguageButton"));
                Assert.True(game.Click("Russian"));
                // Only Russian is marked selected.
                Assert.True(IsActive("GUI_Language/Russian/Selected"));
                Assert.False(IsActive("GUI_Language/English/Selected"));
                Assert.True(game.Click("BackButton"));
                Assert.Equal("МАГАЗИН", TextOf("GUI_Splash/StoreButton/Menu_Store"));
            }, data);
            Isolated.Run(() =>
            {
                StartToMenu();
                Assert.Equal("МАГАЗИН", TextOf("GUI_Splash/StoreButton/Menu_Store"));
            }, data);
        }

        [Fact]
        public void TheRatingButtonsSubmitStarsAndCoinsAndShowTheirBoards() => Isolated.Run(() =>
        {
            // Three stars on Easy level 0 plus two on Hard level 5 make the 5 submitted to the
            // stars board.
            GameCenterHelper.SaveStarsCount(0, HardMode.Easy, 0, 3);
            GameCenterHelper.SaveStarsCount(3, HardMode.Hard, 5, 2);
            SecurePrefs.SecureItems.ChangeCoins(250);
            var game = StartToMenu();
            // Printed collects the console lines written by the two clicks, which are then
            // searched for the submitted values.
            var output = Printed(() =>
            {
                Assert.True(game.Click("StarsRaitingButton"));
                Assert.True(game.Click("CoinsRatingButton"));
            });
            // Boards below 4000 stars and 200000 coins.
            Assert.Contains("[google play] leaderboard CggIiNmQyGgQAhAl: 5", output);
            Assert.Contains("[google play] leaderboard CggIiNmQyGgQAhAk: 250", output);
        });

        [Fact]
        public void TheBackKeyLeadsEachScreenToItsParentAndQuitsFromTheMenu() => Isolated.Run(() =>
        {
            var game = StartToMenu();
            // Presses Escape, checks the state and the open form (a null form gives a null name),
            // then waits 1.05 s before the next input.
            void Back(GameState expected, string form)
            {
                game.Key(KeyCode.Escape);
                Assert.Equal(expected, State);
                Assert.Equal(form, Session.OpenForm()?.name);
                game.Wait(1.05);
            }

            // Each entry's space-separated buttons are clicked in order, and one Escape returns to
            // the splash, even from the nested Language and Cloud screens.
            foreach (var path in new[] { "GiftsButton", "RealmsButton", "KittensButton", "VacationButton", "StoreButton",
                "SettingsButton", "SettingsButton LanguageButton", "SettingsButton CloudButton", "LevelsButton" })
            {
                foreach (var button in path.Split(' ')) Assert.True(game.Click(button));
                Back(GameState.Splash, "GUI_Splash");
            }

            Assert.True(game.Click("LevelsButton"));
            Assert.True(game.Click("Easy"));
            // From Easy, two Escapes land on HardMode rather than on the splash.
            game.Key(KeyCode.Escape);
            game.Key(KeyCode.Escape);
            Assert.Equal(GameState.HardMode, State);
            game.Wait(1.05);
            // Sets the Infinity state directly; Escape from it goes to HardMode and then to the
            // splash.
            World.Instance.Cicle.StateChange(GameState.Infinity);
            Back(GameState.HardMode, "GUI_HardMode");
            Back(GameState.Splash, "GUI_Splash");

            Assert.True(game.Click("PlayButton"));
            // After a tap the game has begun. Escape then goes to SelectLevel, ends the game and
            // leaves a saved game under the Easy key.
            game.Tap(479, 30);
            Assert.True(World.Instance.Cicle.BallContainer.HardManager.IsGameBegin);
            Back(GameState.SelectLevel, "GUI_SelectLevel");
            Assert.False(World.Instance.Cicle.BallContainer.HardManager.IsGameBegin);
            Assert.True(ObscuredPrefs.HasKey(LevelInfo.GetSavedGameName(HardMode.Easy, 3, false)));

            Assert.True(game.Click("PlayButton"));
            // From the won level's end screen, three Escapes climb to the splash, and one more
            // ends the session.
            game.Key(KeyCode.D);
            Assert.Equal("GUI_EndLevel", Session.OpenForm().name);
            Back(GameState.SelectLevel, "GUI_SelectLevel");
            Back(GameState.HardMode, "GUI_HardMode");
            Back(GameState.Splash, "GUI_Splash");
            game.Key(KeyCode.Escape);
            Assert.True(game.Ended);
        });

        [Fact]
        public void MascotClicksActOnTheOpenScreen() => Isolated.Run(() =>
        {
            var game = StartToMenu();
            Assert.True(game.Click("LevelsButton"));
            // 3_Settings on the levels screen opens GUI_SelectMod.
            Assert.True(game.Click("3_Settings"));
            Assert.Equal("GUI_SelectMod", Session.OpenForm().name);
            Assert.True(game.Click("BackButton"));

            Assert.True(game.Click("PlayButton"));
            // Setting GameEnd without a win opens GUI_FailedLevel.
            World.Instance.Cicle.StateChange(GameState.GameEnd);
            Assert.Equal("GUI_FailedLevel", Session.OpenForm().name);
            var failed = World.Instance.Cicle.BallContainer;
            // 3_Sad on the failed screen restarts level 0 with a new container.
            Assert.True(game.Click("3_Sad"));
            Assert.Equal(GameState.GameStarted, State);
            Assert.NotSame(failed, World.Instance.Cicle.BallContainer);
            Assert.Equal(0, World.Instance.Cicle.BallContainer.HardManager.Level);

            game.Key(KeyCode.D);
            Assert.Equal("GUI_EndLevel", Session.OpenForm().name);
            game.Wait(1.6);
            // After a 1.6 s wait on the end screen, 3_ThumbsUp starts level 1 with no form open.
            Assert.True(game.Click("3_ThumbsUp"));
            Assert.Equal(GameState.GameStarted, State);
            Assert.Null(Session.OpenForm());
            Assert.Equal(1, World.Instance.Cicle.BallContainer.HardManager.Level);
        });
    }
}
