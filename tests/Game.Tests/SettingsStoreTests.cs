/*
 * Tests that drive the game from its menu into the settings, cloud and store screens by clicking
 * named buttons, then check form names, sprite names, label text and stored values. The
 * persistence tests create one data folder and pass it to two Isolated.Run calls, so the second
 * run starts from whatever the first left behind. StartToMenu and TextOf come from MenuTests
 * through the static import. The store tests check the product labels and that coins change only
 * when the purchase client answers as paid.
 */
using System.Linq;
using Assets.Game;
using Assets.Helpers;
using Assets.Helpers.Contracts;
using Assets.UI.Controls;
using Host;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.MenuTests;

namespace Game.Tests
{
    public class SettingsStoreTests
    {
        [Fact]
        public void SoundTurnedOffInSettingsStaysOffAfterARestart()
        {
            // The same folder goes to both runs below; that sharing is what lets the second run
            // stand in for a restart.
            var data = Isolated.NewDataFolder();
            Isolated.Run(() =>
            {
                var game = StartToMenu();
                Assert.True(game.Click("SettingsButton"));
                Assert.True(game.Click("SoundButton"));
                var image = World.Gui.Canvas.transform.FindChild("GUI_Settings/SoundButton").GetComponent<Image>();
                // The button's sprite name is the visible sign of the toggle, so after one click
                // it must read StateOff.
                Assert.Equal("StateOff", image.sprite.name);
                Assert.True(game.Click("BackButton"));
                Assert.Equal("GUI_Splash", Session.OpenForm().name);
                game.Quit();
            }, data);
            Isolated.Run(() =>
            {
                var game = StartToMenu();
                // Only sound was toggled, so music must still be on.
                Assert.False(GameCenterHelper.IsSoundOn());
                Assert.True(GameCenterHelper.IsMusicOn());
                Assert.True(game.Click("SettingsButton"));
                Assert.True(game.Click("LanguageButton"));
                Assert.Equal("GUI_Language", Session.OpenForm().name);
                Assert.True(game.Click("BackButton"));
                Assert.True(game.Click("SettingsButton"));
                Assert.True(game.Click("CloudButton"));
                Assert.Equal("GUI_Cloud", Session.OpenForm().name);
            }, data);
        }

        [Fact]
        public void CloudSavesCoinsAndStarsAndRestoresThemAfterARestart()
        {
            var data = Isolated.NewDataFolder();
            Isolated.Run(() =>
            {
                SecurePrefs.SecureItems.ChangeCoins(300);
                GameCenterHelper.SaveStarsCount(3, HardMode.Easy, 0, 3);
                var game = StartToMenu();
                Assert.True(game.Click("SettingsButton"));
                Assert.True(game.Click("CloudButton"));
                Assert.Equal("Cloud empty", TextOf("GUI_Cloud/CloudText"));
                Assert.True(game.Click("SaveButton"));
                Assert.Equal("Data saved", TextOf("GUI_Cloud/CloudText"));
            }, data);
            Isolated.Run(() =>
            {
                // Local coins and stars are overwritten with other values before starting, so 300
                // coins and 3 stars afterwards can only come from the restore.
                SecurePrefs.SecureItems.ChangeCoins(5);
                GameCenterHelper.SaveStarsCount(3, HardMode.Easy, 0, 0);
                var game = StartToMenu();
                Assert.True(game.Click("SettingsButton"));
                Assert.True(game.Click("CloudButton"));
                // The cloud text must end with the saved coin total, with each part on its own
                // CRLF-separated line.
                Assert.EndsWith("\r\nCoins\r\n300", TextOf("GUI_Cloud/CloudText"));
                Assert.True(game.Click("RestoreButton"));
                Assert.Equal("Data restored", TextOf("GUI_Cloud/CloudText"));
                Assert.Equal(300, GameCenterHelper.GetCoins());
                Assert.Equal(3, GameCenterHelper.GetStarsCount(3, HardMode.Easy, 0));
            }, data);
        }

        [Fact]
        public void StoreShowsFivePricedProductsAndAnUnpaidBuyGivesNothing() => Isolated.Run(() =>
        {
            var game = StartToMenu();
            Assert.True(game.Click("StoreButton"));
            // Reads the Price label of every SellButton on the open store form, in child order, so
            // the expected array below also checks the order of the products.
            var prices = Session.OpenForm().GetComponentsInChildren<SellButton>().Select(b => b.transform.FindChild("Price").GetComponent<Text>().text).ToArray();
            Assert.Equal(new[] { "DISABLE ADS", "BUY 1 500 COINS", "BUY 5 000 COINS", "BUY 25 000 COINS", "BUY 50 000 COINS" }, prices);
            Assert.True(game.Click("mbbuy1500"));
            Assert.True(game.Click("mbdisableads"));
            // AnswerPaidForTests is not set here, so neither click may credit coins or turn ads
            // off.
            Assert.Equal(0, GameCenterHelper.GetCoins());
            Assert.True(GameCenterHelper.IsFreeGame);
        });

        [Fact]
        public void APaidCoinPackIsCreditedOnce() => Isolated.Run(() =>
        {
            var game = StartToMenu();
            AndroidInAppPurchaseManager.Client.AnswerPaidForTests = true;
            Assert.True(game.Click("StoreButton"));
            Assert.True(game.Click("mbbuy1500"));
            // The second click of the same pack must not add coins again: the total stays at 1500,
            // not 3000.
            Assert.True(game.Click("mbbuy1500"));
            Assert.Equal(1500, GameCenterHelper.GetCoins());
            Assert.Equal("1500", TextOf("Coins/CoinsCount"));
        });
    }
}
