using Assets.Game;
using Host;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class MenuTests
    {
        internal static Session StartToMenu()
        {
            var game = new Session();
            game.Start();
            game.Wait(3.5);
            return game;
        }

        internal static string TextOf(string path)
        {
            return World.Gui.Canvas.transform.FindChild(path).GetComponent<Text>().text;
        }

        [Fact]
        public void StartShowsPegiThenTheMainMenuWithCoinsAndGifts() => Isolated.Run(() =>
        {
            var game = new Session();
            game.Start();
            game.Wait(1);
            Assert.True(World.Gui.Canvas.transform.FindChild("Pegi").gameObject.activeSelf);
            Assert.Null(Session.OpenForm());
            game.Wait(2.5);
            Assert.Null(World.Gui.Canvas.transform.FindChild("Pegi"));
            Assert.Equal("GUI_Splash", Session.OpenForm().name);
            Assert.Equal("0", TextOf("Coins/CoinsCount"));
            Assert.Equal("2", TextOf("GUI_Splash/GiftsButton/Count"));
            Assert.NotEmpty(World.Balls);
            Assert.Empty(Engine.Errors);
        });
    }
}
