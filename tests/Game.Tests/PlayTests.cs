/*
 * Plays the first Easy level through a Session with screen taps, key presses and timed waits, and
 * checks shots, scoring, the special-ball roulette, the detonate button, the end-level screens and
 * saved games. The helpers turn game actions into pixel taps and read the next-ball queue, GUI
 * text and a Snapshot string of the whole board. Each test body runs inside Isolated.Run. The save
 * tests make two runs on the same data folder, so the second start sees what the first stored.
 * Most tests end by asserting that Engine.Errors is empty.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Assets;
using Assets.Game;
using Assets.Helpers;
using Assets.Helpers.Contracts;
using CodeStage.AntiCheat.ObscuredTypes;
using Host;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.MenuTests;

namespace Game.Tests
{
    public class PlayTests
    {
        /// <summary>
        /// Copies the upcoming types into a new array, so a value taken before a shot does not
        /// change with it. Queue[0] is the ball about to be fired: roulette taps change it, and
        /// each shot drops it and moves the rest up by one.
        /// </summary>
        private static BallType[] Queue => World.StaticRenderer._nextBallTypes.ToArray();

        /// <summary>Nearly flat to the right: the ball leaves the screen without touching the board.</summary>
        private static void ShootPast(Session game) => game.Tap(479, 30);

        /// <summary>Pixel (240, 10) is 7 world units above the launcher, inside its 40-unit roulette circle.</summary>
        private static void TapLauncher(Session game) => game.Tap(240, 10);

        /// <summary>The button sits at canvas (-125, -235): pixel (52.5, 47.5).</summary>
        private static void TapDetonateButton(Session game) => game.Tap(52, 48);

        private static string[] TimerLines() => TextOf("TimerScoreCoins/Text").Replace("\r", "").Split('\n');

        /// <summary>
        /// Star i of the end-level screen; in these tests a revealed star turns Color.white.
        /// </summary>
        private static Color StarColour(int i) => World.Gui.Canvas.transform.FindChild("GUI_EndLevel/Stars/Star_" + i).GetComponent<Image>().color;

        /// <summary>Score, queue, and every ball: id, type and world position.</summary>
        private static string Snapshot() =>
            World.Instance.Cicle.BallContainer.Score + " " + string.Join(",", Queue) + " " +
            string.Join(";", World.Balls.Values.OrderBy(b => b.Id).Select(b => b.Id + " " + b.BallType + " " + b.CachedTransform.position));

        /// <summary>
        /// Takes the last canvas child named MoneyPrefab in child order, so after several paid
        /// shots the newest one is read.
        /// </summary>
        private static string LastMoneyText() => World.Gui.Canvas.transform.OfType<Transform>()
            .Last(t => t.name == "MoneyPrefab").GetComponent<Text>().text;

        /// <summary>
        /// Ids 0 and 1 are a same-colour pair at the left end of the bottom row of the first level's
        /// board. A ball of their colour aimed at ball 0 touches both, then only balls of other
        /// colours on its way up: a chain of three.
        /// </summary>
        private static void ShootTheLeftPair(Session game)
        {
            // Checks the precondition that balls 0 and 1 share a colour, so a changed board fails
            // here and not in a later count.
            var colour = World.Balls[0].BallType;
            Assert.Equal(colour, World.Balls[1].BallType);
            // Forces the queue's front ball to the pair's colour. SetCurrentSphere is then called
            // so that the launched ball has it, which the first play test checks against ball 0.
            World.StaticRenderer.SetBallType(0, colour);
            World.StaticRenderer.SetCurrentSphere();
            // Converts ball 0's world position to screen pixels, so the tap aims straight at it
            // wherever the camera is.
            var p = Camera.main.WorldToScreenPoint(World.Balls[0].CachedTransform.position);
            game.Tap(p.x, p.y);
        }

        [Fact]
        public void TapsFireBallsAChainOfThreeScoresAndRowsComeWithTheTaps() => Isolated.Run(() =>
        {
            var game = StartToMenu();
            Assert.True(game.Click("PlayButton"));
            Assert.Equal(GameState.GameStarted, World.Instance.Cicle.State);
            Assert.Null(Session.OpenForm());
            var manager = World.Instance.Cicle.BallContainer.HardManager;
            // A fresh first level holds 26 balls, so the first fired ball takes id 26.
            Assert.Equal(26, World.Balls.Count);

            var queue = Queue;
            ShootTheLeftPair(game);
            var shot = World.Balls[26];
            Assert.Equal(World.Balls[0].BallType, shot.BallType);
            var from = shot.CachedTransform.position;
            // After 0.1 s the shot has risen more than 50 world units, so it is in flight rather
            // than still in the launcher.
            game.Wait(0.1);
            Assert.True(shot.CachedTransform.position.y > from.y + 50);
            // The queue has moved up by one: the old second to fourth entries are now the first
            // three.
            Assert.Equal(queue.Skip(1).Take(3), Queue.Take(3));

            game.Wait(0.9);
            // One second after the tap, both pair balls and the shot itself are gone.
            Assert.False(World.Balls.ContainsKey(0) || World.Balls.ContainsKey(1) || World.Balls.ContainsKey(26));
            // 3 balls x 10 x multiplier 0.7 + 1/15 (Easy, player level 1), each digit 10 x multiplier
            Assert.Equal(23, World.Instance.Cicle.BallContainer.Score);
            // Only enabled Text children of Digits are counted; there is one per removed ball,
            // three here.
            var digits = World.Gui.Canvas.transform.FindChild("Digits").GetComponentsInChildren<Text>().Where(t => t.enabled).Select(t => t.text);
            Assert.Equal(new[] { "8", "8", "8" }, digits);
            game.Wait(0.8);
            var lines = TimerLines();
            Assert.Equal(new[] { "23(1500)", "0(8)" }, lines.Skip(1));
            var left = TimeSpan.ParseExact(lines[0], @"mm\:ss", CultureInfo.InvariantCulture);
            // About 1.8 s of waits plus the tap have passed, so the time left lies 1 to 3 s under
            // MaxSeconds.
            Assert.InRange(left.TotalSeconds, manager.MaxSeconds - 3, manager.MaxSeconds - 1);
            game.Wait(1.8);
            // Another 1.8 s later the countdown is lower, so the timer keeps running during play.
            Assert.True(TimeSpan.ParseExact(TimerLines()[0], @"mm\:ss", CultureInfo.InvariantCulture) < left);

            // The chain left fewer than 28 balls, so a row came at once; the next comes with the taps.
            var floors = manager.FloorCount;
            Assert.Equal(5, floors);
            // Fires TapsCountFloorBefore − 2 shots past the board with no new row. For example, if
            // it were 6, shots 1 to 4 add nothing and the next ShootPast adds the row.
            for (int shots = 1; shots < manager.TapsCountFloorBefore - 1; shots++)
            {
                ShootPast(game);
                game.Wait(0.2);
            }
            Assert.Equal(floors, manager.FloorCount);
            var camera = Camera.main.transform.position.y;
            ShootPast(game);
            // The row is added on the tap itself, before any wait.
            Assert.Equal(floors + 1, manager.FloorCount);
            game.Wait(0.7);
            // After 0.7 s the camera has risen exactly one ball height.
            Assert.Equal(camera + World.Phisics.BallSize.y, Camera.main.transform.position.y);
            Assert.Empty(Engine.Errors);
        });

        [Fact]
        public void TheRouletteRollsSpecialBallsThatArePaidWithCoinsOrRefused() => Isolated.Run(() =>
        {
            // Starts with 12 coins so that the Bomb can be afforded but the Electro after it
            // cannot.
            SecurePrefs.SecureItems.ChangeCoins(12);
            var game = StartToMenu();
            Assert.True(game.Click("PlayButton"));
            var colour = Queue[0];
            // These particle systems under the launcher's empty ball show which special type is
            // loaded.
            var bombParticle = World.StaticRenderer.EmptyBallTransform.FindChild("BombChildBall").GetComponent<ParticleSystem>();
            var electroParticle = World.StaticRenderer.EmptyBallTransform.FindChild("ElectricityChildBall").GetComponent<ParticleSystem>();
            // Each launcher tap moves Queue[0] one step through Multi, Bomb, Electro and back to
            // the colour. No ball is fired, so the count stays 26.
            TapLauncher(game);
            Assert.Equal(BallType.Multi, Queue[0]);
            TapLauncher(game);
            Assert.Equal(BallType.Bomb, Queue[0]);
            Assert.True(bombParticle.isPlaying);
            TapLauncher(game);
            Assert.Equal(BallType.Electro, Queue[0]);
            Assert.True(electroParticle.isPlaying);
            Assert.False(bombParticle.isPlaying);
            TapLauncher(game);
            Assert.Equal(colour, Queue[0]);
            Assert.False(electroParticle.isPlaying);
            Assert.Equal(26, World.Balls.Count);

            // Two taps load the Bomb again.
            TapLauncher(game);
            TapLauncher(game);
            var queue = Queue;
            // Firing the Bomb costs 10: 12 − 10 leaves 2, and the popup shows 10.
            ShootPast(game);
            Assert.Equal("10", LastMoneyText());
            Assert.Equal(2, GameCenterHelper.GetCoins());
            Assert.Equal(BallType.Bomb, World.Balls[26].BallType);
            Assert.Equal(queue.Skip(1).Take(3), Queue.Take(3));
            // After a paid shot the launcher is no longer in roll mode.
            Assert.False(World.StaticRenderer.IsRollType());

            game.Wait(0.9);
            colour = Queue[0];
            // Three taps reach Electro.
            TapLauncher(game);
            TapLauncher(game);
            TapLauncher(game);
            Assert.Equal(BallType.Electro, Queue[0]);
            // With 2 coins the Electro is refused: coins stay 2, the count stays 27 (the 26 plus
            // the Bomb), and the colour taken before the taps returns to the front.
            ShootPast(game);
            Assert.Equal("Not enough coins", LastMoneyText());
            Assert.Equal(2, GameCenterHelper.GetCoins());
            Assert.Equal(27, World.Balls.Count);
            Assert.Equal(colour, Queue[0]);
            Assert.False(World.StaticRenderer.IsRollType());

            game.Wait(0.9);
            // One tap gives Multi, which costs 2: 2 − 2 = 0. It takes the next id, 27.
            TapLauncher(game);
            ShootPast(game);
            Assert.Equal("2", LastMoneyText());
            Assert.Equal(0, GameCenterHelper.GetCoins());
            Assert.Equal(BallType.Multi, World.Balls[27].BallType);
            Assert.Empty(Engine.Errors);
        });

        [Fact]
        public void TheDetonateButtonCountsDownAndATapOnItExplodesTheBomb() => Isolated.Run(() =>
        {
            var game = StartToMenu();
            Assert.True(game.Click("PlayButton"));
            var container = World.Instance.Cicle.BallContainer;
            // Adds one bomb ball to the board, so the count becomes 27.
            container.AppendRandomBomb(BallType.Bomb);
            var bomb = World.Balls.Values.Single(b => b.IsBomb);
            // The expected blast is the bomb plus every joined ball that is not a floor ball. More
            // than one id means the explosion removes balls beyond the bomb.
            var blast = bomb.GetJoinsBalls().Where(b => !b.IsFloor).Select(b => b.Id).Append(bomb.Id).ToArray();
            Assert.True(blast.Length > 1);
            var button = World.Gui.Canvas.transform.FindChild("DetonateButton").gameObject;

            // Showing the button starts a countdown from 7. It reads 5 after 2.2 s, and after 6 s
            // more the button hides while the bomb stays unexploded.
            World.Gui.SetBoomVisible(true);
            Assert.True(button.activeSelf);
            Assert.Equal("7", TextOf("DetonateButton/Count"));
            game.Wait(2.2);
            Assert.Equal("5", TextOf("DetonateButton/Count"));
            game.Wait(6);
            Assert.False(button.activeSelf);
            Assert.True(bomb.IsBomb);
            // A tap where the hidden button was changes nothing.
            TapDetonateButton(game);
            Assert.Equal(27, World.Balls.Count);
            Assert.True(bomb.IsBomb);

            // Shown again and tapped after 0.2 s, the button hides at once, but the balls stay
            // until the 1.2 s wait ends.
            World.Gui.SetBoomVisible(true);
            game.Wait(0.2);
            TapDetonateButton(game);
            Assert.False(button.activeSelf);
            Assert.Equal(27, World.Balls.Count);
            game.Wait(1.2);
            Assert.All(blast, id => Assert.False(World.Balls.ContainsKey(id)));
            Assert.True(container.Score > 0);
            // Every blast id is gone, the score has risen and no bomb is left on the board.
            Assert.False(container.IsBombFound());
            Assert.Empty(Engine.Errors);
        });

        [Fact]
        public void AWonLevelRevealsThreeStarsAndABonusThenGoesOnToTheNextLevelOrBack() => Isolated.Run(() =>
        {
            var game = StartToMenu();
            Assert.True(game.Click("PlayButton"));
            // The D key wins the current level at once: the state becomes GameEnd and GUI_EndLevel
            // opens titled Level 1.
            game.Key(KeyCode.D);
            Assert.Equal(GameState.GameEnd, World.Instance.Cicle.State);
            Assert.Equal("GUI_EndLevel", Session.OpenForm().name);
            Assert.Equal("Level 1", TextOf("GUI_EndLevel/Title"));
            // Three stars are stored for Easy level 0.
            Assert.Equal(3, GameCenterHelper.GetStarsCount(3, HardMode.Easy, 0));
            // The first NextButton click keeps the end form open and starts the star reveal.
            Assert.True(game.Click("NextButton"));
            Assert.Equal("GUI_EndLevel", Session.OpenForm().name);
            // At 0.5 s only star 0 is white and the bonus title is still hidden; by 1.7 s all
            // three are white and the bonus is shown.
            game.Wait(0.5);
            Assert.Equal(Color.white, StarColour(0));
            Assert.NotEqual(Color.white, StarColour(1));
            Assert.False(IsActive("GUI_EndLevel/BonusTitleObject"));
            game.Wait(1.2);
            Assert.Equal(Color.white, StarColour(2));
            Assert.Equal("Bonus!", TextOf("GUI_EndLevel/BonusTitleObject"));
            // The text bonuses are checked by active state, but ItemImage is checked by its Image
            // being enabled.
            var bonus = new[] { "CoinsText", "ExpText", "KittenImage" }.Where(n => IsActive("GUI_EndLevel/" + n)).ToList();
            if (World.Gui.Canvas.transform.FindChild("GUI_EndLevel/ItemImage").GetComponent<Image>().enabled)
            {
                bonus.Add("ItemImage");
            }
            // One random bonus. The D key paid the level's 8 coins; the coin bonus pays them again.
            Assert.Single(bonus);
            // Worked: the D key paid 8, and a coin bonus adds 8 more for 16; any other bonus
            // leaves 8.
            Assert.Equal(bonus[0] == "CoinsText" ? 16 : 8, GameCenterHelper.GetCoins());
            // Each check written as "not this bonus, or its text matches" only tests the text of
            // the bonus that was drawn.
            Assert.True(bonus[0] != "CoinsText" || TextOf("GUI_EndLevel/CoinsText") == "+8");
            Assert.True(bonus[0] != "ExpText" || TextOf("GUI_EndLevel/ExpText") == "+1500");
            Assert.True(IsActive("GUI_EndLevel/BackButton"));
            Assert.False(IsActive("GUI_EndLevel/ReplayButton"));

            // The second Next starts level index 1 with the score back at 0.
            Assert.True(game.Click("NextButton"));
            Assert.Equal(GameState.GameStarted, World.Instance.Cicle.State);
            Assert.Null(Session.OpenForm());
            Assert.Equal(1, World.Instance.Cicle.BallContainer.HardManager.Level);
            Assert.Equal(0, World.Instance.Cicle.BallContainer.Score);
            game.Key(KeyCode.D);
            Assert.Equal("Level 2", TextOf("GUI_EndLevel/Title"));
            game.Wait(1.6);
            Assert.True(game.Click("BackButton"));
            Assert.Equal(GameState.SelectLevel, World.Instance.Cicle.State);
            Assert.Equal("GUI_SelectLevel", Session.OpenForm().name);
            // After two won levels, the current Easy level is 2.
            Assert.Equal(2, GameCenterHelper.GetCurrentLevel(3, HardMode.Easy));
            Assert.Empty(Engine.Errors);
        });

        [Fact]
        public void ALevelWonWithoutItsCoinsGetsTwoStarsNoBonusAndAReplayOfTheSameLevel() => Isolated.Run(() =>
        {
            var game = StartToMenu();
            Assert.True(game.Click("PlayButton"));
            var container = World.Instance.Cicle.BallContainer;
            // Adds exactly the level's target score (ScoreCount cast to int), which wins the level
            // without collecting its coins.
            container.AppendScore((int)container.HardManager.ScoreCount);
            Assert.Equal("GUI_EndLevel", Session.OpenForm().name);
            // After 1.3 s stars 0 and 1 are white and star 2 is not.
            game.Wait(1.3);
            Assert.Equal(Color.white, StarColour(1));
            Assert.NotEqual(Color.white, StarColour(2));
            Assert.Equal("No bonus", TextOf("GUI_EndLevel/BonusTitleObject"));
            Assert.Equal("Coins: 0/8", TextOf("GUI_EndLevel/NoBonus"));
            // With no bonus there is no Back button; Replay is offered instead.
            Assert.False(IsActive("GUI_EndLevel/BackButton"));
            Assert.Equal(2, GameCenterHelper.GetStarsCount(3, HardMode.Easy, 0));
            Assert.Equal(0, GameCenterHelper.GetCoins());

            // Replay builds a new container for the same level index 0 with a fresh 26-ball board
            // and score 0.
            Assert.True(game.Click("ReplayButton"));
            Assert.Equal(GameState.GameStarted, World.Instance.Cicle.State);
            Assert.NotSame(container, World.Instance.Cicle.BallContainer);
            Assert.Equal(0, World.Instance.Cicle.BallContainer.HardManager.Level);
            Assert.Equal(0, World.Instance.Cicle.BallContainer.Score);
            Assert.Equal(26, World.Balls.Count);
            Assert.Empty(Engine.Errors);
        });

        [Fact]
        public void APausedGameIsSavedAndResumedAfterARestart()
        {
            // Both runs share this folder, so the second sees the first run's saved game and the
            // expected file.
            var data = Isolated.NewDataFolder();
            Isolated.Run(() =>
            {
                var game = StartToMenu();
                Assert.True(game.Click("PlayButton"));
                ShootTheLeftPair(game);
                // The pause comes 2.5 s after the chain, and SecondAppend is then between 2 and 3.
                game.Wait(2.5);
                game.Pause(true);
                var manager = World.Instance.Cicle.BallContainer.HardManager;
                Assert.InRange(manager.SecondAppend, 2, 3);
                // Stores the board snapshot and SecondAppend separated by a newline; the second
                // run splits them apart again.
                File.WriteAllText(Path.Combine(data, "expected"), Snapshot() + "\n" + manager.SecondAppend);
            }, data);
            Isolated.Run(() =>
            {
                var expected = File.ReadAllText(Path.Combine(data, "expected")).Split('\n');
                var game = StartToMenu();
                Assert.True(game.Click("PlayButton"));
                Assert.Equal(GameState.GameStarted, World.Instance.Cicle.State);
                // Play resumes the saved game, and every ball id, type and position matches the
                // snapshot.
                Assert.Equal(expected[0], Snapshot());
                ShootPast(game);
                game.Wait(0.8);
                var lines = TimerLines();
                // A shot past the board leaves the saved score of 23 unchanged.
                Assert.Equal("23(1500)", lines[1]);
                var left = TimeSpan.ParseExact(lines[0], @"mm\:ss", CultureInfo.InvariantCulture).TotalSeconds;
                var max = World.Instance.Cicle.BallContainer.HardManager.MaxSeconds;
                // Worked: with MaxSeconds 300 and a saved 2, the time left must be 296 to 298, so
                // the clock resumes from the saved seconds plus at most 2 s of new play.
                Assert.InRange(left, max - int.Parse(expected[1]) - 2, max - int.Parse(expected[1]));
                Assert.Empty(Engine.Errors);
            }, data);
        }

        [Fact]
        public void ASavedGameThatFailsToLoadLeavesNoBallBehindAndAFreshGameStarts()
        {
            var data = Isolated.NewDataFolder();
            Isolated.Run(() =>
            {
                var game = StartToMenu();
                Assert.True(game.Click("PlayButton"));
                game.Pause(true);
                // The highest ball so far up that the camera cannot be placed under it.
                var name = LevelInfo.GetSavedGameName(HardMode.Easy, 3, false);
                var info = new SaveInfo();
                // The stored string is base64 of the SaveInfo binary form, so it is decoded,
                // edited and encoded back the same way.
                info.Deserialize(new BinaryReader(new MemoryStream(Convert.FromBase64String(ObscuredPrefs.GetString(name)))));
                info.Balls[info.Balls.Count - 1].Y = float.MaxValue;
                var saved = new MemoryStream();
                info.Serialize(new BinaryWriter(saved));
                ObscuredPrefs.SetString(name, Convert.ToBase64String(saved.ToArray()));
                // Persists the edited entry before the first run ends.
                ObscuredPrefs.Save();
            }, data);
            Isolated.Run(() =>
            {
                var game = StartToMenu();
                Assert.True(game.Click("PlayButton"));
                // The broken save is dropped and a fresh level is built with 26 balls.
                Assert.Equal(26, World.Balls.Count);
                // Exactly 26 Ball components have an enabled renderer, so no ball from the failed
                // load is still drawn.
                Assert.Equal(26, UnityEngine.Object.FindObjectsOfType<Ball>().Count(b => b.Renderer.enabled));
            }, data);
        }
    }
}
