using System.Linq;
using Assets.Game;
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
            var data = Isolated.NewDataFolder();
            Isolated.Run(() =>
            {
                var game = StartToMenu();
                Assert.True(game.Click("SettingsButton"));
                Assert.True(game.Click("SoundButton"));
                var image = World.Gui.Canvas.transform.FindChild("GUI_Settings/SoundButton").GetComponent<Image>();
                Assert.Equal("StateOff", image.sprite.name);
                Assert.True(game.Click("BackButton"));
                Assert.Equal("GUI_Splash", Session.OpenForm().name);
                game.Quit();
            }, data);
            Isolated.Run(() =>
            {
                var game = StartToMenu();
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
        public void StoreShowsFivePricedProductsAndAnUnpaidBuyGivesNothing() => Isolated.Run(() =>
        {
            var game = StartToMenu();
            Assert.True(game.Click("StoreButton"));
            var prices = Session.OpenForm().GetComponentsInChildren<SellButton>().Select(b => b.transform.FindChild("Price").GetComponent<Text>().text).ToArray();
            Assert.Equal(new[] { "DISABLE ADS", "BUY 1 500 COINS", "BUY 5 000 COINS", "BUY 25 000 COINS", "BUY 50 000 COINS" }, prices);
            Assert.True(game.Click("mbbuy1500"));
            Assert.True(game.Click("mbdisableads"));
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
            Assert.True(game.Click("mbbuy1500"));
            Assert.Equal(1500, GameCenterHelper.GetCoins());
            Assert.Equal("1500", TextOf("Coins/CoinsCount"));
        });
    }
}
