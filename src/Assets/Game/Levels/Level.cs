/*
 * Sets up and runs the difficulty rules of one level: HardManager turns a mode and level number
 * into a target score, colour count, taps per new floor, immortal ball quota, coin goal and time
 * limit, using per-mode ranges from HardSchemas. ChangeHardMode must run before GenerateLevel,
 * GenerateFloors and GetNextBall, because they read BallCount and MaxColor, which it sets. The
 * starting layout comes from a sprite decoded into a node grid and pushed into the shared
 * BallContainer row by row. Later rows and the queue of upcoming balls come from two generators
 * seeded from pack and level, so the same calls on the same level give the same balls. Elapsed
 * time is a start moment plus seconds saved across pauses, and EndGame turns score, coins and time
 * into a star count of 0 to 3.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Game.Tools;
using Assets.Infos;
using Assets.Packs;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

using Assets.Helpers;
using Assets.Helpers.Contracts;
using static Assets.Helpers.SecurePrefs;
using Assets.UI;

namespace Assets.Game.Levels
{
    public class HardManager
    {
        #region ctor

        /// <summary>
        /// Taps allowed between appended floors; IsFloorAppend turns true on every
        /// (TapsCountFloorBefore + 1)-th tap.
        /// </summary>
        public int TapsCountFloorBefore;
        /// <summary>
        /// Draws balls for generated floors and may swap in immortals; it is kept apart from
        /// _forceRand so that queue draws do not shift this sequence.
        /// </summary>
        private readonly System.Random _rand;
        /// <summary>
        /// Draws the balls for the upcoming-ball queue, through GetNextBall with isforce set.
        /// </summary>
        private System.Random _forceRand;

        /// <summary>
        /// Счетчик удаленных и добавленных рядов
        /// </summary>
        private int _floorCount;

        public HardManager(BallContainer container, int packId, int level, bool isInfinity)
        {
            _container = container;

            if (isInfinity)
            {
                // Infinity mode caps the level at LevelCount, which keeps stepLevel in
                // ChangeHardMode at or below 1.
                level = Math.Min(level, LevelSelectorManager.LevelCount);
            }

            Level = level;
            _packId = packId;
            IsInfinity = isInfinity;
            // The seed depends only on pack and level, e.g. pack 2 at level 5 gives 2 * LevelCount
            // + 5, so every replay of a level draws the same balls; the force generator adds 10000
            // to get a separate sequence.
            _rand = new System.Random(packId * LevelSelectorManager.LevelCount + level);
            _forceRand = new System.Random(packId * LevelSelectorManager.LevelCount + level + 10000);
        }

        #endregion

        #region Variables

        public int TapCount;
        /// <summary>
        /// Immortal balls still allowed; GetNextBall decrements it and AppendFloor resets it to
        /// ImmortalsCount on every eighth floor.
        /// </summary>
        private int _immortalCount;

        //True if infinity mode true
        public bool IsInfinity;

        private BallContainer _container;

        public int Level;

        public int BallCount;
        /// <summary>
        /// Difficulty factor from HardSchemas.CalcMultiplier; the coin goal and the time limit are
        /// divided by it.
        /// </summary>
        public float Multiplier;

        private List<BallType> _dispersionList = new List<BallType>();

        public int MaxSeconds;
        public int MaxColor;

        public int ImmortalsCount;

        /// <summary>
        /// Score the container must reach before any star is given.
        /// </summary>
        public ObscuredInt ScoreCount;
        public int CoinsCount;
        /// <summary>
        /// Coins collected this game; GetCurrentCoinsValue subtracts it from CoinsCount.
        /// </summary>
        public ObscuredInt CoinsAdded = 0;
        private int _packId;
        public int BallOffset;

        #endregion

        #region Properties
        public HardMode Mode;

        #region Time

        /// <summary>
        /// Seconds played before the latest pause; BeginGame backdates the start time by this
        /// amount.
        /// </summary>
        public int SecondAppend;
        /// <summary>
        /// Null before the first BeginGame and while paused; a value means the clock is running.
        /// </summary>
        public DateTime? GameBeginDateTime;

        /// <summary>
        /// Elapsed seconds captured by EndGame and compared with MaxSeconds for the time star.
        /// </summary>
        public int SecondsEnd;

        public bool IsGameBegin
        {
            get { return GameBeginDateTime != null; }
        }

        #endregion

        #endregion

        #region Initilisation

        /// <summary>
        /// Derives every per-level limit from the mode and Level. stepLevel is Level's share of
        /// LevelCount and interpolates between each two-value schema range; e.g. at half of
        /// LevelCount in Easy, Colors {6, 7} gives MaxColor = (int)(1 * 0.9 + 6) = 6. It also sets
        /// the static ball size and the physics field, so the change reaches every Ball and not
        /// only this manager.
        /// </summary>
        public void ChangeHardMode(HardMode mode)
        {
            Mode = mode;
            Multiplier = HardSchemas.CalcMultiplier(mode);

            float stepLevel = (float)Level / LevelSelectorManager.LevelCount;

            var schemas = HardSchemas.Create(Mode);

            Ball.BallsSizeMultiplier = schemas.BallsSizeMultiplier;
            // The base ball size of 45 is scaled by the mode, e.g. Hard's .78 gives 35.1 by 35.1.
            World.Phisics.BallSize = new Vector2(
                45f * Ball.BallsSizeMultiplier,
                45f * Ball.BallsSizeMultiplier);

            BallCount = schemas.BallCount;

            // The physics field is BallCount wide and 14 high.
            World.Phisics.Size = new Vector2(BallCount, 14f);

            UnityUiHelper.SetDigitsScale(Ball.BallsSizeMultiplier);
            Ball.ApplyChanges();

            BallOffset = schemas.BallsOffset;

            MaxColor = (int)((schemas.Colors[1] - schemas.Colors[0]) * (stepLevel + .4f) + schemas.Colors[0]);

            // The target grows by ScoreStep (350) per level, e.g. Easy level 10 needs 1500 + 3500
            // = 5000.
            ScoreCount = schemas.ScoreOffset + Level * HardSchemas.ScoreStep;

            // From this level on, the target is lowered by 5000.
            if (Level >= 116)
            {
                ScoreCount -= 5000;
            }

            // taps1 and taps2 start at stepLevel. Except on Easy levels up to 10, they get a shift
            // from a generator seeded with Level and mode, so a given level and mode always get
            // the same values.
            float taps1 = stepLevel, taps2 = stepLevel;
            if (Level > 10 || Mode != HardMode.Easy)
            {
                var random = new System.Random(Level + (int)Mode);
                // Next(-7, 7) yields -7 to 6, so the shift is -0.7 to 0.6. A result at or below 0
                // falls back to stepLevel and one above 1 is capped at 1; e.g. stepLevel 0.3 with
                // -5 gives -0.2, which resets to 0.3.
                taps1 += (float)random.Next(-7, 7) / 10;
                if (taps1 <= 0) taps1 = stepLevel;
                if (taps1 > 1) taps1 = 1;

                taps2 += (float)random.Next(-6, 6) / 10;
                if (taps2 <= 0) taps2 = stepLevel;
                if (taps2 > 1) taps2 = 1;
            }

            // The tap range is interpolated with taps1 lowered by .15, and the immortal range with
            // taps2 raised by .15. E.g. taps1 = taps2 = 0.5 in Easy gives (7 - 8) * 0.35 + 8 =
            // 7.65, truncated to 7 taps, and (4 - 0) * 0.65 = 2.6, truncated to 2 immortals.
            TapsCountFloorBefore = (int)((schemas.Taps[1] - schemas.Taps[0]) * (taps1 - .15F) + schemas.Taps[0]);
            ImmortalsCount = (int)((schemas.Immortals[1] - schemas.Immortals[0]) * (taps2 + .15F) + schemas.Immortals[0]);

            try
            {
                // The coin goal is coinPersent percent of ScoreCount / Multiplier / 60, e.g. score
                // 5000, multiplier 1 and 30 percent give 5000 / 60 * 30 / 100 = 25. If the
                // conversion throws, the goal falls back to 3.
                int coinPersent = (int)((schemas.CoinsPersentValues[1] - schemas.CoinsPersentValues[0]) * stepLevel +
                                        schemas.CoinsPersentValues[0]);
                CoinsCount = Convert.ToInt32((int)ScoreCount / Multiplier / 60 * coinPersent / 100);
            }
            catch (Exception e)
            {
                Debug.Log(e.Message);
                CoinsCount = 3;
            }

            // The time limit is 30 seconds plus a score-based budget. The inner product is
            // truncated to int and divided by 1000 as an integer before the division by
            // Multiplier. E.g. stepLevel 0.5, score 5000, Time 30 and multiplier 1 give 2000 * 5 *
            // 30 = 300000, then 300, so MaxSeconds is 330.
            MaxSeconds = 30 + Convert.ToInt32((int)((-2000 * stepLevel + 3000) * ((int)ScoreCount / 1000f) * schemas.Time) / 1000 /
                                              Multiplier);

            // The bonus seconds stack: level 105 gets +30, level 115 gets +120, level 135 gets
            // +180, and level 141 and above get +240.
            if (Level > 100)
            {
                MaxSeconds += 30;
                if (Level > 110)
                {
                    MaxSeconds += 90;
                }
                if (Level > 130)
                {
                    MaxSeconds += 60;
                }
                if (Level > 140)
                {
                    MaxSeconds += 60;
                }
            }
        }

        /// <summary>
        /// Coins still missing to reach the coin goal; the result is negative once more than
        /// CoinsCount have been collected.
        /// </summary>
        public int GetCurrentCoinsValue()
        {
            return CoinsCount - CoinsAdded;
        }

        #endregion

        #region Level Generation

        /// <summary>
        /// Builds the starting layout from a level sprite and appends its non-empty rows to the
        /// container, returning false if the sprite cannot be loaded. It reads BallCount, so
        /// ChangeHardMode must run first.
        /// </summary>
        public bool GenerateLevel()
        {
            var sprites = World.Prefabs.Factory.Levels;

            // Picks the sprite index. In infinity mode it is random; otherwise it is Level shifted
            // by PackManager's current pack (pack 3 gets no shift), clamped to 191, then raised by
            // the mode. E.g. pack 1, level 5 on Hard gives 5 + 33 + 15 = 53. The mode offset is
            // added after the clamp, and the final index wraps modulo the sprite count.
            var levelPixel = Level;
            if (IsInfinity)
            {
                levelPixel = World.StaticRenderer.Rand.Next(0, LevelSelectorManager.LevelCount);
            }
            else
            {
                if (PackManager.CurentPackId != 3)
                {
                    levelPixel += (PackManager.CurentPackId + 10) * 3;
                }

                if (levelPixel > 191)
                {
                    levelPixel = 191;
                }

                switch (Mode)
                {
                    case HardMode.Medium: levelPixel += 10; break;
                    case HardMode.Hard: levelPixel += 15; break;
                    case HardMode.NightMare: levelPixel += 20; break;
                }
            }

            var info = new BallNodeContainer();
            // Any failure while picking or decoding the sprite is logged and ends generation
            // before a single row is appended.
            try
            {
                var sprite = sprites[levelPixel % sprites.Length];
                info.LoadImage(_container, sprite.texture);
            }
            catch (Exception e)
            {
                Debug.Log(e.Message);
                return false;
            }

            // Each pass builds one row along the grid's second index, read from last to first, so
            // row i takes index GetLength(1) - i - 1 at every first index.
            var size = info.Nodes.GetLength(1);
            for (int i = 0; i < size; i++)
            {
                var current = new List<BallType?>();
                for (int j = 0; j < info.Nodes.GetLength(0); j++)
                {
                    //Reverse row list
                    var node = info.Nodes[j, info.Nodes.GetLength(1) - i - 1];
                    if (node != null)
                    {
                        current.Add(node.BallType);
                    }
                    else current.Add(null);
                }

                // Rows are widened from the image width to BallCount. The last three rows copy
                // edge balls outward, while earlier rows get empty slots. For BallCount 8 to 10,
                // current[6] is read, so these rows need at least seven entries.
                if (i >= size - 3)
                {
                    if (BallCount == 8)
                    {
                        current.Add(current[6]);
                    }
                    else if (BallCount == 9)
                    {
                        current.Add(current[6]);
                        current.Insert(0, current[0]);
                    }
                    else if (BallCount == 10)
                    {
                        // For ten columns, an extra ball one colour step past current[6] is added,
                        // wrapping to B1 past 6. Then current[6] is copied again and current[0] is
                        // inserted at the front, which gives three extra slots.
                        var newBall = current[6];
                        if (newBall != null)
                        {
                            newBall = (BallType?)(((byte)newBall) + 1);
                            if ((byte)newBall > 6)
                                newBall = BallType.B1;
                        }

                        current.Add(newBall);
                        current.Add(current[6]);
                        current.Insert(0, current[0]);
                    }
                }
                else
                {
                    if (BallCount == 8)
                    {
                        current.Add(null);
                    }
                    else if (BallCount == 9)
                    {
                        current.Add(null);
                        current.Insert(0, null);
                    }
                    else if (BallCount == 10)
                    {
                        current.Add(null);
                        current.Add(null);
                        current.Insert(0, null);
                    }
                }

                // Rows with no ball at all are skipped, so the container can receive fewer rows
                // than the image has.
                if (current.Any(p => p != null))
                {
                    _container.AppendFloor(current);
                }
            }

            return true;
        }

        /// <summary>
        /// Appends floorCount generated rows in runs of two balls of one colour. The run counter
        /// carries across rows, so a pair can be split between two rows. Even rows hold BallCount
        /// balls and odd rows one fewer, e.g. 7, 6, 7 for BallCount 7.
        /// </summary>
        public void GenerateFloors(int floorCount)
        {
            var ball = GetNextBall();
            var dispersion = 0;

            for (int i = 0; i < floorCount; i++)
            {
                var count = i % 2 == 1 ? BallCount - 1 : BallCount;
                var row = new List<BallType?>();

                for (int j = 0; j < count; j++)
                {
                    // Every second ball steps the colour up by one, going back to B1 when the
                    // value is already at or above MaxColor.
                    if (dispersion == 2)
                    {
                        dispersion = 0;
                        if ((byte)ball >= MaxColor)
                        {
                            ball = BallType.B1;
                        }
                        else ball = (BallType)(((byte)ball) + 1);
                    }
                    row.Add(ball);
                    dispersion++;
                }

                _container.AppendFloor(row);
            }
        }

        #endregion

        #region Game Mode Functions

        /// <summary>
        /// Folds the running time into SecondAppend and stops the clock; BeginGame resumes from it.
        /// </summary>
        public void Pause()
        {
            SecondAppend = CalculateSecondsEnd();
            GameBeginDateTime = null;
        }

        /// <summary>
        /// Whole seconds played: the saved value while paused, otherwise the time since the
        /// backdated start.
        /// </summary>
        public int CalculateSecondsEnd()
        {
            if (GameBeginDateTime == null)
                return SecondAppend;

            return (int)(DateTime.Now - GameBeginDateTime.Value).TotalSeconds;
        }

        /// <summary>
        /// SecondsEnd is taken before the stars are computed because the time star compares it with
        /// MaxSeconds. Stars are saved only outside infinity mode and only when they beat the
        /// stored count. A winner's score is added to points in the finally block, even if the star
        /// update throws.
        /// </summary>
        public void EndGame()
        {
            World.Gui.SetBoomVisible(false);
            var gameCount = GameCenterHelper.UpdateGameCount();
            SecondsEnd = CalculateSecondsEnd();

            try
            {
                if (!IsInfinity)
                {
                    var starsCount = GetStarsCount();
                    var prevStarsCount = GameCenterHelper.GetStarsCount(_packId, Mode, Level);
                    if (prevStarsCount < starsCount)
                    {
                        GameCenterHelper.SaveStarsCount(_packId, Mode, Level, starsCount);
                    }
                }
            }
            catch (Exception e)
            {
                Debug.Log(e.Message);
            }
            finally
            {
                if (_container.IsWinner)
                {
                    SecureItems.AppendPoints(_container.Score);
                }
            }
        }

        public void BeginGame()
        {
            if (GameBeginDateTime == null)
            {
                // Backdating by SecondAppend lets CalculateSecondsEnd continue from the paused
                // total, e.g. 40 saved seconds make the clock read 40 at once. While the clock is
                // already running, the call does nothing.
                GameBeginDateTime = DateTime.Now.AddSeconds(-SecondAppend);
                World.StaticRenderer.EndGame(false);
            }
        }

        #endregion

        #region Stars

        /// <summary>
        /// Returns 0 below the target score; otherwise 1, plus one for reaching the coin goal and
        /// one for finishing within MaxSeconds, for at most 3.
        /// </summary>
        public byte GetStarsCount()
        {
            if (_container.Score < ScoreCount)
                return 0;

            var stars = (byte)1;
            if (CoinsAdded >= CoinsCount)
                stars++;
            if (MaxSeconds >= SecondsEnd)
                stars++;

            return stars;
        }

        #endregion

        #region Coin

        /// <summary>
        /// Counts the coins toward this game's coin star and also adds them through
        /// GameCenterHelper.
        /// </summary>
        public void AppendCoins(int coins)
        {
            CoinsAdded += coins;
            GameCenterHelper.AddCoins(coins);
        }

        #endregion

        #region Floor And Balls

        public void SetFloorCount(int floorCount)
        {
            _floorCount = floorCount;
        }

        /// <summary>
        /// Counts a new floor; on every eighth floor (8, 16, ...) the immortal quota is refilled to
        /// ImmortalsCount, discarding whatever was left.
        /// </summary>
        public void AppendFloor()
        {
            _floorCount++;

            if (_floorCount % 8 == 0)
            {
                _immortalCount = ImmortalsCount;
            }
        }

        public int FloorCount
        {
            get { return _floorCount; }
        }

        /// <summary>
        /// True on every (TapsCountFloorBefore + 1)-th tap, e.g. with 7 on taps 7, 15 and 23, and
        /// with 0 on every tap.
        /// </summary>
        public bool IsFloorAppend
        {
            get { return TapCount % (TapsCountFloorBefore + 1) == TapsCountFloorBefore; }
        }

        /// <summary>
        /// Under a lock on NextBalls, shifts the upcoming-ball queue one slot forward, fills the
        /// last slot from the force generator and makes the front ball current. The ascending loop
        /// reads each slot i + 1 before that slot is overwritten.
        /// </summary>
        public void SetNextSphere()
        {
            lock (World.StaticRenderer.NextBalls)
            {
                if (World.StaticRenderer.IsRollType())
                {
                    World.StaticRenderer.RollToDefault();
                }

                for (int i = 0; i < World.StaticRenderer.NextBalls.Length - 1; i++)
                {
                    World.StaticRenderer.SetBallType(i, World.StaticRenderer._nextBallTypes[i + 1]);
                }

                var type = GetNextBall(true);
                World.StaticRenderer.SetBallType(World.StaticRenderer.NextBalls.Length - 1, type);

                World.StaticRenderer.SetCurrentSphere();
            }
        }

        /// <summary>
        /// Fills the first four queue slots, which assumes NextBalls has at least four.
        /// </summary>
        public void InitRandomBalls()
        {
            for (int i = 0; i < 4; i++)
            {
                World.StaticRenderer.SetBallType(i, GetNextBall(true));
            }
        }

        /// <summary>
        /// Counts a tap and hands out the front queued ball; SetNextSphere advances the queue
        /// separately.
        /// </summary>
        public BallType ForceBall()
        {
            TapCount++;
            return World.StaticRenderer._nextBallTypes[0];
        }

        /// <summary>
        /// The colour is drawn from 0 to MaxColor - 1. Only non-forced draws can become an
        /// immortal, with a 1 in 6 chance while the quota lasts, and that extra draw also advances
        /// _rand. On an exception it falls back to the renderer's shared generator, then to B1.
        /// </summary>
        public BallType GetNextBall(bool isforce = false)
        {
            try
            {
                var ball = (BallType)(isforce ? _forceRand.Next(0, MaxColor) : _rand.Next(0, MaxColor));
                if (!isforce && _immortalCount > 0 && _rand.Next(0, 6) == 1)
                {
                    _immortalCount--;
                    ball = BallType.Immortal;
                }
                return ball;
            }
            catch (Exception e)
            {
                Debug.Log(e.Message);
                try { return (BallType)World.StaticRenderer.Rand.Next(0, MaxColor); }
                catch { return BallType.B1; }
            }
        }

        #endregion
    }

    /// <summary>
    /// Содержит все схемы хардкорности в игре
    /// </summary>
    public struct HardSchemas
    {
        public float BallsSizeMultiplier;
        public int ScoreOffset;
        /// <summary>
        /// Static and shared by all modes: the score added per level.
        /// </summary>
        public static int ScoreStep = 350;
        /// <summary>
        /// Two-value ranges that ChangeHardMode interpolates; Colors and CoinsPersentValues use
        /// stepLevel, while Taps and Immortals use the shifted taps1 and taps2.
        /// </summary>
        public int[] Colors;
        public int[] CoinsPersentValues;
        public int[] Taps;
        public int[] Immortals;
        public int BallsOffset;
        public int Time;
        public int BallCount;

        /// <summary>
        /// Easy gives 0.7, Hard 1.2, NightMare 1.5, and Medium or any other mode 1, plus
        /// SecureItems.PointLevel / 15; e.g. PointLevel 3 on Hard gives 1.4.
        /// </summary>
        public static float CalcMultiplier(HardMode mode)
        {
            float m = 1;

            switch (mode)
            {
                case HardMode.Easy: m = 0.7F; break;
                case HardMode.Hard: m = 1.2F; break;
                case HardMode.NightMare: m = 1.5F; break;
            }

            m += SecureItems.PointLevel / 15.0F;
            return m;
        }

        public static HardSchemas Create(HardMode mode)
        {
            switch (mode)
            {
                case HardMode.Easy: return new HardSchemas()
                    {
                        BallsSizeMultiplier = 1f,
                        ScoreOffset = 1500,
                        Colors = new int[] { 6, 7 },
                        CoinsPersentValues = new[] { 25, 35 },
                        Taps = new int[] { 8, 7 },
                        Immortals = new[] { 0, 4 },
                        BallsOffset = 4,
                        Time = 30,
                        BallCount = 7
                    };
                case HardMode.Medium: return new HardSchemas()
                    {
                        BallsSizeMultiplier = .88f,
                        ScoreOffset = 40000,
                        Colors = new int[] { 6, 7 },
                        CoinsPersentValues = new[] { 25, 35 },
                        Taps = new int[] { 8, 6 },
                        Immortals = new[] { 1, 5 },
                        BallsOffset = 4,
                        Time = 20,
                        BallCount = 8
                    };
                case HardMode.Hard: return new HardSchemas()
                    {
                        BallsSizeMultiplier = .78f,
                        ScoreOffset = 80000,
                        Colors = new int[] { 7, 7 },
                        CoinsPersentValues = new[] { 30, 35 },
                        Taps = new int[] { 7, 7 },
                        Immortals = new[] { 2, 5 },
                        BallsOffset = 5,
                        Time = 18,
                        BallCount = 9
                    };
                case HardMode.NightMare: return new HardSchemas()
                    {
                        BallsSizeMultiplier = .71f,
                        ScoreOffset = 120000,
                        Colors = new int[] { 7, 7 },
                        CoinsPersentValues = new[] { 30, 35 },
                        Taps = new int[] { 7, 7 },
                        Immortals = new[] { 2, 5 },
                        BallsOffset = 5,
                        Time = 18,
                        BallCount = 10
                    };
            }

            // Any other mode gets these values, with BallCount, BallsSizeMultiplier and
            // ScoreOffset left at 0.
            Debug.Log("x_X hard mode not implemented");
            return new HardSchemas()
            {
                Colors = new int[] { 6, 7 },
                CoinsPersentValues = new[] { 25, 35 },
                Taps = new int[] { 9, 7 },
                Immortals = new[] { 1, 5 },
                BallsOffset = 4,
                Time = 25
            };
        }
    }
}
