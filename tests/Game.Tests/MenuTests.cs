/*
 * Xunit tests and shared helpers that drive a Session to the main menu and read its canvas.
 * StartToMenu starts a session and waits 3.5 seconds of game time, which the start test shows is
 * past the Pegi screen and on GUI_Splash. The other test classes import these helpers with using
 * static. Child, TextOf and IsActive find canvas objects by slash path, and Printed captures
 * console output around an action.
 */
using System;
using System.IO;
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
            // At 1 s the Pegi screen is still up with no form open; by 3.5 s it is gone and
            // GUI_Splash is open.
            game.Wait(3.5);
            return game;
        }

        internal static GameObject Child(string path)
        {
            // A missing path makes FindChild return null, so this line throws and the test fails
            // there.
            return World.Gui.Canvas.transform.FindChild(path).gameObject;
        }

        internal static string TextOf(string path)
        {
            return Child(path).GetComponent<Text>().text;
        }

        internal static bool IsActive(string path)
        {
            return Child(path).activeSelf;
        }

        /// <summary>
        /// What the action prints on standard output.
        /// </summary>
        internal static string Printed(Action action)
        {
            // The writer in use is kept so the finally block can put it back even when the action
            // throws; otherwise later output would still go into this StringWriter.
            var console = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(console);
            }
            // Read after the writer is restored, so it holds only what the action printed.
            return output.ToString();
        }

        [Fact]
        public void StartShowsPegiThenTheMainMenuWithCoinsAndGifts() => Isolated.Run(() =>
        {
            var game = new Session();
            game.Start();
            game.Wait(1);
            // At 1 s the Pegi screen is active and no form is open yet.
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
