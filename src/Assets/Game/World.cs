/*
 * Sets up the game scene and runs its per-frame loop. At Start it finds scene objects and stores
 * them in the static holders Phisics and StaticRenderer, builds every sound source in Audios,
 * publishes Instance, then starts a coroutine that handles screen orientation and a logo before
 * switching Cicle to the splash state. Each Update reads the back key and touch input, forwards
 * taps to Cicle's ball container or the Gui buttons, and runs Cicle.OnCicleUpdate at most once
 * every 15 ms. BallJoint records links between balls and the chains built from them, and the pause
 * and quit hooks save a game that is in progress. Start must finish before the static helpers are
 * used, because they depend on the references it stores.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Assets.Game.Enums;
using Assets.Helpers;
using Assets.Packs;
using Assets.UI;
using Assets.UI.Base;
using ChartboostSDK;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

namespace Assets.Game
{
    public class World : MonoBehaviour
    {
        /// <summary>
        /// Assigned near the end of Start, so it is still null during Awake and during the first
        /// part of Start. StaticRenderer.CreateTimeScoreCoinsText and Gui.SetBoomVisible read Cicle
        /// through it.
        /// </summary>
        public static World Instance;
        public static DriveType DriveType;
        public static Dictionary<int, Ball> Balls = new Dictionary<int, Ball>();

        public static int Width;
        public static int Height;


        /// <summary>
        /// Built in the constructor, so it already exists when Start, Update and the lifecycle
        /// hooks call it. Every state change, and every path into the ball container, goes through
        /// this object.
        /// </summary>
        public Cicle Cicle;
        /// <summary>
        /// Time of the last splash sound. PlaySplash uses it to play the sound at most once per 250
        /// ms, however many ball pairs touch.
        /// </summary>
        private DateTime _prevSplash;
        private int _color = 0;
        /// <summary>
        /// Time of the last back-key press that was acted on. Update uses it to ignore a second
        /// press that comes within 1000 ms.
        /// </summary>
        private DateTime prevEscape;
        /// <summary>
        /// Time of the last Cicle.OnCicleUpdate call. Update only calls it again once more than 15
        /// ms have passed.
        /// </summary>
        private DateTime _prevCicleUpdate15;
        private static Dictionary<string, bool> _handledException = new Dictionary<string, bool>();

        /// <summary>
        /// Cicle is created here, when Unity constructs the component, so it exists before any
        /// Unity message runs.
        /// </summary>
        public World()
        {
            Cicle = new Cicle();
        }

        public void Awake()
        {
            // At 60 fps a frame lasts about 16.7 ms, which is longer than the 15 ms gate in
            // Update, so Cicle.OnCicleUpdate runs on nearly every frame.
            Application.targetFrameRate = 60;
        }
        /// <summary>
        /// The order matters. Audios.Init attaches its sources to StaticRenderer.EmptyBall and
        /// reads clips from Prefabs.Factory, so EmptyBall must be assigned first. Instance is set
        /// only after all the lookups, and the coroutine starts last.
        /// </summary>
        public void Start()
        {
            AdHelper.Init();

            // Single throws if no active GameObject is named Floor, or if more than one is. This
            // scans every active object in the scene, once.
            Phisics.FloorTransform = GameObject.FindObjectsOfType<GameObject>().Single(p => p.name == "Floor").transform;
            Phisics.CameraTransform = Camera.main.transform;

            // FindChild looks for a direct child of the main camera. If the child is missing it
            // returns null, and the GetComponent call then throws.
            StaticRenderer.EmptyBall = Phisics.CameraTransform.FindChild("EmptyBall").GetComponent<SpriteRenderer>();
            StaticRenderer.EmptyBallTransform = StaticRenderer.EmptyBall.gameObject.transform;

            Phisics.Roof = Phisics.CameraTransform.FindChild("Roof").gameObject;
            Phisics.WallL = Phisics.CameraTransform.FindChild("WallL").gameObject;
            Phisics.WallR = Phisics.CameraTransform.FindChild("WallR").gameObject;

            // Holds four preview slots, in step with StaticRenderer._nextBallTypes, which also has
            // four entries. Slot 0 is the current ball shown on EmptyBall.
            StaticRenderer.NextBalls = new SpriteRenderer[4];

            for (int i = 0; i < 4; i++)
            {
                // Children named NextBall1 to NextBall4 map to array indices 0 to 3.
                var name = "NextBall" + (i + 1);
                var nextBall = Phisics.CameraTransform.FindChild(name).gameObject;
                var sprite = nextBall.GetComponent<SpriteRenderer>();
                StaticRenderer.NextBalls[i] = sprite;
            }

            StaticRenderer.Splash = Phisics.CameraTransform.FindChild("Cover").GetComponent<SpriteRenderer>();

            UnityUiHelper.InitDigits();
            Audios.Init();

            Instance = this;

            // The orientation check runs before the coroutine, and the coroutine then polls until
            // OrientationManager clears its landscape-calculation flag.
            OrientationManager.CheckOrientation();

            StartCoroutine(BeginGameCourotine());
        }

        public void Update()
        {
            // One timestamp serves both the back-key debounce and the 15 ms gate, so both compare
            // against the same instant.
            var now = DateTime.Now;
            Vector2 position;
            if (Input.GetKeyUp(KeyCode.Escape))
            {
                // The press is passed to CBExternal before the debounce check, so every release
                // reaches it, even one that is then ignored.
                CBExternal.onBackPressed();
                // For example, presses at 0 ms and 600 ms: the second one returns here without
                // updating prevEscape, so a third press at 1100 ms is still handled.
                if ((now - prevEscape).TotalMilliseconds < 1000)
                {
                    return;
                }
                prevEscape = now;
                // What the back key does in each state: Splash quits the app, SelectLevel and
                // Infinity go to HardMode, a running game is paused and saved before returning to
                // SelectLevel in its current mode, GameEnd returns to SelectLevel, and the menu
                // states go back to Splash. A state not listed, such as BuyBall, falls through and
                // nothing changes.
                switch (Cicle.State)
                {
                    case GameState.Splash:
                        Application.Quit();
                        return;
                    case GameState.SelectLevel:
                    case GameState.Infinity:
                        Cicle.StateChange(GameState.HardMode);
                        // This case uses break rather than return, so the rest of Update,
                        // including the tap handling and the Cicle tick, still runs this frame.
                        break;
                    case GameState.GameStarted:
                        // The game is paused before it is saved, which is the same order used in
                        // OnApplicationQuit and OnApplicationPause.
                        Cicle.BallContainer.HardManager.Pause();
                        Cicle.BallContainer.Save();
                        Cicle.StateChange(GameState.SelectLevel, Cicle.BallContainer.HardManager.Mode);
                        return;
                    case GameState.GameEnd:
                        Cicle.StateChange(GameState.SelectLevel, Cicle.BallContainer.HardManager.Mode);
                        break;
                    case GameState.Gifts:
                    case GameState.Help:
                    case GameState.Score:
                    case GameState.SelectGame:
                    case GameState.HardMode:
                    case GameState.Settings:
                    case GameState.Language:
                    case GameState.Cloud:
                    case GameState.Kittens:
                    case GameState.Aspen:
                    case GameState.Store:
                        Cicle.StateChange(GameState.Splash);
                        return;
                }
            }
            // Releasing D in any state adds the HardManager's current CoinsCount to its coins, and
            // adds its ScoreCount, cut down to an int, to the container's score.
            if (Input.GetKeyUp(KeyCode.D))
            {
                Cicle.BallContainer.HardManager.AppendCoins(Cicle.BallContainer.HardManager.CoinsCount);
                Cicle.BallContainer.AppendScore((int)Cicle.BallContainer.HardManager.ScoreCount);
            }
            // A tap is handled only while a game is running, and in this order: the detonate
            // button (within 50 units), then the gift button (within 30), then the current-ball
            // preview (within 40), and anywhere else fires a ball toward the tap. The distances
            // use the units HitTest returns.
            if (GamePad.HitTest(out position) && Cicle.State == GameState.GameStarted)
            {
                if (Gui.IsBoomVisible && Math.Abs(Vector2.Distance(position, Gui.BoomTransform.position)) < 50f)
                {
                    try
                    {
                        Cicle.BallContainer.DestroyBomb();
                    }
                    finally
                    {
                        Gui.SetBoomVisible(false);
                    }
                    return;
                }
                if (Gui.IsGiftExistVisible && Math.Abs(Vector2.Distance(position, Gui.GiftExistTransform.position)) < 30f)
                {
                    Cicle.StateChange(GameState.Gifts, true);
                    return;
                }
                // A tap on the current-ball preview cycles its type through the roulette instead
                // of firing a ball.
                if (Math.Abs(Vector2.Distance(position, StaticRenderer.EmptyBallTransform.position)) < 40f)
                {
                    StaticRenderer.RollType();
                }
                else
                {
                    Cicle.BallContainer.ForceBall(position);
                }
            }
            if (Cicle != null)
            {
                if ((now - _prevCicleUpdate15).TotalMilliseconds > 15)
                {
                    _prevCicleUpdate15 = now;
                    Cicle.OnCicleUpdate(now);
                }
            }
            // IsEnd is set by StopSplashIntro. DampingSplashIntro checks it again and applies its
            // own 100 ms step limit.
            if (Audios.IsEnd)
            {
                Audios.DampingSplashIntro();
            }
        }

        /// <summary>
        /// Holds scene references that Start fills in. HalfWidth and HalfHeight stay 0 until
        /// something assigns them, while Size and BallSize have fixed starting values.
        /// </summary>
        public static class Phisics
        {
            public static UnityEngine.GameObject WallR;
            public static UnityEngine.GameObject WallL;
            public static Transform FloorTransform;
            public static Transform CameraTransform;
            public static UnityEngine.GameObject Roof;
            public static float HalfWidth = 0;
            public static float HalfHeight = 0;
            public static Vector2 Size = new Vector2(7f, 14f);
            public static Vector2 BallSize = new Vector2(45f, 45f);
        }

        /// <summary>
        /// Names of the GUI objects as string constants, plus access to the PrefubFactoryScript on
        /// the main camera, which supplies the audio clips and prefabs.
        /// </summary>
        public static class Prefabs
        {
            public const string BuyMod="GUI_BuyMod";
            public const string KittensPrefab = "GUI_Kittens";
            public const string CloudPrefab = "GUI_Cloud";
            public const string DayGiftPrefab = "GUI_DayGift";
            public const string EndInfinity = "GUI_EndInfinity";
            public const string EndLevelPrefab = "GUI_EndLevel";
            public const string FailedLevelPrefab = "GUI_FailedLevel";
            public const string HardMode = "GUI_HardMode";
            public const string Infinity = "GUI_Infinity";
            public const string LanguagePrefab = "GUI_Language";
            public const string SelectLevelPrefab = "GUI_SelectLevel";
            public const string SelectModPrefab = "GUI_SelectMod";
            public const string SettingsPrefab = "GUI_Settings";
            public const string SplashPrefab = "GUI_Splash";
            public const string WelcomePrefab = "GUI_Welcome";
            public const string AspenPrefab = "GUI_Aspen";
            public const string GUI_GiftsPrefub = "GUI_Gifts";
            public const string GUI_StorePrefub = "GUI_Store";


            static PrefubFactoryScript _factory;
            static object _lock = new object();
            /// <summary>
            /// Fetched with a double-checked lock and cached once it is non-null. If the main
            /// camera has no PrefubFactoryScript the field stays null, and every read repeats the
            /// GetComponent call.
            /// </summary>
            public static PrefubFactoryScript Factory
            {
                get
                {
                    if (_factory == null)
                    {
                        lock (_lock)
                        {
                            if (_factory == null)
                            {
                                _factory = Camera.main.GetComponent<PrefubFactoryScript>();
                            }
                        }
                    }
                    return _factory;
                }
            }
        }

        /// <summary>
        /// Each sound has its own AudioSource, and all of them sit on the EmptyBall GameObject.
        /// Every effect is gated by the sound setting when it is played; the looping intro is gated
        /// by the music setting instead.
        /// </summary>
        public static class Audios
        {
            private static AudioSource _newBall;
            private static AudioSource _destrorBall;
            private static AudioSource _deadElecBall;
            private static AudioSource _splash;
            private static AudioSource _splash2;
            private static AudioSource _noMoney;
            private static AudioSource _splashIntro;
            private static AudioSource _getMoney;


            //game ending
            private static AudioSource _comboSource;
            private static AudioSource _lossSource;
            private static AudioSource _nextFloorSource;
            private static AudioSource _bombTickSource;
            private static AudioSource _bravoSource;
            private static AudioSource _winItemSource;
            private static AudioSource _levelUpSource;
            private static AudioSource _star1Source;
            private static AudioSource _star2Source;
            private static AudioSource _star3Source;
            private static AudioSource _mechanicClick;

            /// <summary>
            /// Must run after StaticRenderer.EmptyBall is assigned and while Prefabs.Factory can be
            /// reached. Each call adds 18 AudioSource components, so calling it again would add 18
            /// more.
            /// </summary>
            public static void Init()
            {
                _mechanicClick = StaticRenderer.EmptyBall.gameObject.AddComponent<AudioSource>();
                _mechanicClick.playOnAwake = false;
                _mechanicClick.clip = Prefabs.Factory.MechanicClickClip;
                _mechanicClick.volume = 0.4f;


                _star1Source = StaticRenderer.EmptyBall.gameObject.AddComponent<AudioSource>();
                _star1Source.playOnAwake = false;
                _star1Source.clip = Prefabs.Factory.Star1Clip;
                _star1Source.volume = 0.4f;


                _star2Source = StaticRenderer.EmptyBall.gameObject.AddComponent<AudioSource>();
                _star2Source.playOnAwake = false;
                _star2Source.clip = Prefabs.Factory.Star2Clip;
                _star2Source.volume = 0.4f;


                _star3Source = StaticRenderer.EmptyBall.gameObject.AddComponent<AudioSource>();
                _star3Source.playOnAwake = false;
                _star3Source.clip = Prefabs.Factory.Star3Clip;
                _star3Source.volume = 0.4f;

                _levelUpSource = StaticRenderer.EmptyBall.gameObject.AddComponent<AudioSource>();
                _levelUpSource.playOnAwake = false;
                _levelUpSource.clip = Prefabs.Factory.LevelUpClip;
                _levelUpSource.volume = 0.4f;

                _winItemSource = StaticRenderer.EmptyBall.gameObject.AddComponent<AudioSource>();
                _winItemSource.playOnAwake = false;
                _winItemSource.clip = Prefabs.Factory.YouWinItemClip;
                _winItemSource.volume = 0.4f;


                _bravoSource = StaticRenderer.EmptyBall.gameObject.AddComponent<AudioSource>();
                _bravoSource.playOnAwake = false;
                _bravoSource.clip = Prefabs.Factory.YouWinClip;
                _bravoSource.volume = 0.4f;

                _bombTickSource = StaticRenderer.EmptyBall.gameObject.AddComponent<AudioSource>();
                _bombTickSource.playOnAwake = false;
                _bombTickSource.clip = Prefabs.Factory.BombTick;
                _bombTickSource.volume = 0.5f;


                // No volume is set for this source or the ones after it (except combo), so they
                // play at the AudioSource default of 1.
                _nextFloorSource = StaticRenderer.EmptyBall.gameObject.AddComponent<AudioSource>();
                _nextFloorSource.playOnAwake = false;
                _nextFloorSource.clip = Prefabs.Factory.NextFloorAudio;

                _lossSource = StaticRenderer.EmptyBall.gameObject.AddComponent<AudioSource>();
                _lossSource.playOnAwake = false;
                _lossSource.clip = Prefabs.Factory.LossAudio;

                _destrorBall = StaticRenderer.EmptyBall.gameObject.AddComponent<AudioSource>();
                _destrorBall.playOnAwake = false;
                _destrorBall.clip = Prefabs.Factory.DeadAudio;

                _deadElecBall = StaticRenderer.EmptyBall.gameObject.AddComponent<AudioSource>();
                _deadElecBall.playOnAwake = false;
                _deadElecBall.clip = Prefabs.Factory.DeadElectricityAudio;

                _splash = StaticRenderer.EmptyBall.gameObject.AddComponent<AudioSource>();
                _splash.playOnAwake = false;
                _splash.clip = Prefabs.Factory.SplashAudio;

                _splash2 = StaticRenderer.EmptyBall.gameObject.AddComponent<AudioSource>();
                _splash2.playOnAwake = false;


                _noMoney = StaticRenderer.EmptyBall.gameObject.AddComponent<AudioSource>();
                _noMoney.playOnAwake = false;
                _noMoney.clip = Prefabs.Factory.NoMoneyAudio;

                _getMoney = StaticRenderer.EmptyBall.gameObject.AddComponent<AudioSource>();
                _getMoney.playOnAwake = false;
                _getMoney.clip = Prefabs.Factory.GetCoinsAudio;


                // Only the volume is set here; PlayCombo picks the clip on each call.
                _comboSource = StaticRenderer.EmptyBall.gameObject.AddComponent<AudioSource>();
                _comboSource.playOnAwake = false;
                _comboSource.volume = 0.6f;

                // The intro loops and has no clip until OnPackChanged assigns one for the current
                // pack.
                _splashIntro = StaticRenderer.EmptyBall.gameObject.AddComponent<AudioSource>();
                _splashIntro.playOnAwake = false;
                _splashIntro.loop = true;
            }

            /// <summary>
            /// The sound setting is read on every call, so turning sound off affects the next play
            /// without changing any source.
            /// </summary>
            public static void PlayMechanicClick()
            {
                if (GameCenterHelper.IsSoundOn())
                {
                    _mechanicClick.Play();
                }
            }
            public static void PlayStar1()
            {
                if (GameCenterHelper.IsSoundOn())
                {
                    _star1Source.Play();
                }
            }
            public static void PlayStar2()
            {
                if (GameCenterHelper.IsSoundOn())
                {
                    _star2Source.Play();
                }
            }
            public static void PlayStar3()
            {
                if (GameCenterHelper.IsSoundOn())
                {
                    _star3Source.Play();
                }
            }

            public static void PlayLevelUp()
            {
                if (GameCenterHelper.IsSoundOn())
                {
                    _levelUpSource.Play();
                }
            }

            public static void PlayWinItem()
            {
                if (GameCenterHelper.IsSoundOn())
                {
                    _winItemSource.Play();
                }
            }

            public static void PlayWin()
            {
                if (GameCenterHelper.IsSoundOn())
                {
                    _bravoSource.Play();
                }
            }

            public static void PlayBombTick()
            {
                if (GameCenterHelper.IsSoundOn())
                {
                    _bombTickSource.Play();
                }
            }

            public static void PlayNextFloor()
            {
                if (GameCenterHelper.IsSoundOn())
                {
                    _nextFloorSource.Play();
                }
            }

            public static void PlayLoss()
            {
                if (GameCenterHelper.IsSoundOn())
                {
                    _lossSource.Play();
                }
            }

            /// <summary>
            /// comboIndex should not be negative. The % operator wraps larger values: with 4 clips,
            /// index 5 plays clip 1. But it keeps the sign of the left operand, so -1 would remain
            /// -1 and index out of range.
            /// </summary>
            public static void PlayCombo(int comboIndex)
            {
                if (GameCenterHelper.IsSoundOn())
                {
                    // A null or empty clip list returns quietly here, which also avoids taking %
                    // of zero below.
                    if (Prefabs.Factory.Combos == null || Prefabs.Factory.Combos.Length == 0)
                    {
                        return;
                    }
                    var clip = Prefabs.Factory.Combos[comboIndex % Prefabs.Factory.Combos.Length];
                    _comboSource.clip = clip;
                    _comboSource.Play();
                }
            }

            /// <summary>
            /// Stops the intro, then swaps clips by pack id. Packs 0 to 3 each set the intro,
            /// splash and destroy clips, and pack 3 reuses DeadAudio. Any other id clears only the
            /// intro clip and leaves splash and destroy on the previous pack's clips. Resetting the
            /// volume to 1 undoes any fade that was in progress.
            /// </summary>
            public static void OnPackChanged()
            {
                if (_splashIntro.isPlaying)
                {
                    _splashIntro.Stop();
                }
                switch (PackManager.CurentPackId)
                {
                    case 0:
                        _splashIntro.clip = Prefabs.Factory.ForestIntroAudio;
                        _splash.clip = Prefabs.Factory.SplashAudio;
                        _destrorBall.clip = Prefabs.Factory.DeadAudio;
                        break;
                    case 1:
                        _splashIntro.clip = Prefabs.Factory.GlassIntroAudio;
                        _splash.clip = Prefabs.Factory.GlassSplash1Audio;
                        _destrorBall.clip = Prefabs.Factory.GlassBoomAudio;
                        break;
                    case 2:
                        _splashIntro.clip = Prefabs.Factory.VolcanoIntroAudio;
                        _splash.clip = Prefabs.Factory.VolcanoSplash1Audio;
                        _destrorBall.clip = Prefabs.Factory.VolcanoBoomAudio;
                        break;
                    case 3:
                        _splashIntro.clip = Prefabs.Factory.MagnetIntroAudio;
                        _splash.clip = Prefabs.Factory.MagnetSplash1Audio;
                        _destrorBall.clip = Prefabs.Factory.DeadAudio;
                        break;
                    default:
                        _splashIntro.clip = null;
                        break;
                }
                _splashIntro.volume = 1;
            }

            /// <summary>
            /// Fades the intro out. Once at least 100 ms have passed it lowers the volume by 0.03,
            /// so from 1 it takes about 34 steps, about 3.4 seconds, to reach zero. The next call
            /// then stops the track, restores the volume for the next play and clears IsEnd.
            /// </summary>
            public static void DampingSplashIntro()
            {
                if (!IsEnd)
                {
                    return;
                }

                if ((DateTime.Now - _prevDampingDelay).TotalMilliseconds < 100)
                {
                    return;
                }
                _prevDampingDelay = DateTime.Now;
                if (_splashIntro.volume <= 0)
                {
                    _splashIntro.Stop();
                    _splashIntro.volume = 1;
                    IsEnd = false;
                }
                else
                {
                    _splashIntro.volume -= 0.03f;
                }
            }

            public static void PlayGetMoney()
            {
                if (GameCenterHelper.IsSoundOn())
                {
                    _getMoney.Play();
                }
            }

            /// <summary>
            /// True while a fade-out is pending. World.Update keeps calling DampingSplashIntro
            /// until the fade clears the flag.
            /// </summary>
            public static bool IsEnd = false;
            private static DateTime _prevDampingDelay;
            /// <summary>
            /// With isForce the intro stops at once and IsEnd is left unchanged. Without it, the
            /// fade starts on the following frames and the fire and snow effects are hidden
            /// straight away.
            /// </summary>
            public static void StopSplashIntro(bool isForce = false)
            {
                if (isForce)
                {
                    _splashIntro.Stop();
                }
                else
                {
                    IsEnd = true;
                    StaticRenderer.SnowParticle.SetActive(false);
                    StaticRenderer.FireParticle.SetActive(false);
                }
            }

            /// <summary>
            /// The pack effects are set even when music is off: pack 2 shows fire, pack 3 shows
            /// snow, and any other pack hides both. If a fade is under way it is cancelled at full
            /// volume. A track that is already playing is not restarted.
            /// </summary>
            public static void PlaySplashIntro()
            {
                if (Assets.Packs.PackManager.CurentPackId == 2)
                {
                    StaticRenderer.FireParticle.SetActive(true);
                    StaticRenderer.SnowParticle.SetActive(false);
                }
                else if (Assets.Packs.PackManager.CurentPackId == 3)
                {
                    StaticRenderer.FireParticle.SetActive(false);
                    StaticRenderer.SnowParticle.SetActive(true);
                }
                else
                {
                    StaticRenderer.SnowParticle.SetActive(false);
                    StaticRenderer.FireParticle.SetActive(false);
                }

                if (GameCenterHelper.IsMusicOn())
                {
                    if (IsEnd)
                    {
                        _splashIntro.Stop();
                        _splashIntro.volume = 1;
                        IsEnd = false;
                    }
                    if (!_splashIntro.isPlaying)
                    {
                        _splashIntro.Play();
                    }
                }
            }

            public static void PlayNoMoney()
            {
                if (GameCenterHelper.IsSoundOn())
                {
                    _noMoney.Play();
                }
            }

            /// <summary>
            /// If the splash is already playing it is stopped and started again from the beginning,
            /// so hits close together do not overlap.
            /// </summary>
            public static void PlaySplash()
            {
                if (GameCenterHelper.IsSoundOn())
                {
                    if (_splash.isPlaying)
                    {
                        _splash.Stop();
                    }
                    _splash.Play();
                }
            }

            public static void PlaySplash2()
            {
                if (GameCenterHelper.IsSoundOn())
                {
                    _splash2.Play();
                }
            }

            public static void PlayElectDestroy()
            {
                if (GameCenterHelper.IsSoundOn())
                {
                    _deadElecBall.Play();
                }
            }

            public static void PlayDestroy()
            {
                if (GameCenterHelper.IsSoundOn())
                {
                    _destrorBall.Play();
                }
            }
        }

        /// <summary>
        /// Links two balls. Null or destroyed balls are ignored. A Multi ball first takes the other
        /// ball's type. Then, under the container lock, and only when Joints.AppendNotExists
        /// returns false or isFloorJoint is set, it plays the splash, builds an electro chain or
        /// adds to a same-type or bomb chain, and records the joint on ball.
        /// </summary>
        public void BallJoint(Ball ball, Ball otherBall, bool isFloorJoint = false)
        {
            if (ball == null || otherBall == null || ball.IsDestroyed || otherBall.IsDestroyed)
            {
                return;
            }
            if (ball.BallType == BallType.Multi || otherBall.BallType == BallType.Multi)
            {
                // The locks are taken in argument order, ball first and then otherBall.
                lock(ball)
                lock (otherBall)
                {
                    // For example, a Multi ball meeting a Bomb ball makes both Bomb. Two Multi
                    // balls stay Multi, since type remains Multi. This change happens before the
                    // type checks below, so a former Multi ball is then handled as its new type.
                    var type = BallType.Multi;
                    if (ball.BallType == BallType.Multi)
                    {
                        type = otherBall.BallType;
                    }
                    else if (otherBall.BallType == BallType.Multi)
                    {
                        type = ball.BallType;
                    }
                    if (type != BallType.Multi)
                    {
                        ball.BallType = type;
                        otherBall.BallType = type;
                    }
                }
            }
            
            // Locking the container keeps the joint and chain updates for one pair together, apart
            // from any other BallJoint call that takes this lock.
            lock (Cicle.BallContainer)
            {
                if (!Cicle.BallContainer.Joints.AppendNotExists(ball, otherBall) || isFloorJoint)
                {
                    if (!isFloorJoint)
                    {
                        PlaySplash(ball, otherBall);
                    }
                    // A chain is keyed by the Electro ball's Id and built from the other ball's
                    // GetInnerJoinBalls result. It is created only if that Id has no chain yet. If
                    // both balls are Electro, the first branch uses ball.
                    if (ball.BallType == BallType.Electro || otherBall.BallType == BallType.Electro)
                    {
                        if (ball.BallType == BallType.Electro)
                        {
                            if (!Cicle.BallContainer.Chains.ContainsKey(ball.Id))
                            {
                                List<int> innerJoinBalls = new List<int>();
                                otherBall.GetInnerJoinBalls(new List<int>(), innerJoinBalls, 5);

                                Cicle.BallContainer.Chains.AllocateChain(ball.Id, innerJoinBalls);
                            }
                        }
                        else
                        {
                            if (!Cicle.BallContainer.Chains.ContainsKey(otherBall.Id))
                            {
                                List<int> innerJoinBalls = new List<int>();
                                ball.GetInnerJoinBalls(new List<int>(), innerJoinBalls, 5);

                                Cicle.BallContainer.Chains.AllocateChain(otherBall.Id, innerJoinBalls);
                            }
                        }
                    }
                    else if (ball.BallType == otherBall.BallType || ball.BallType == BallType.Bomb || otherBall.BallType == BallType.Bomb)
                    {
                        if (!otherBall.IsFloor || ball.BallType == BallType.Bomb)
                        {
                            Cicle.BallContainer.Chains.TryAppend(ball, otherBall);
                        }
                    }
                    // Floor joints update the chains but are not added to ball's joint list.
                    if (!isFloorJoint)
                    {
                        ball.AppendJoint(otherBall);
                    }
                }
            }
        }

        /// <summary>
        /// Floor contacts make no effect and no sound. A same-type pair plays the burst at the
        /// midpoint of the two balls. A mixed pair raises both SplashPlayCount values while either
        /// is below 3, so counts of 5 and 2 become 6 and 3. The sound is limited to one play per
        /// 250 ms across all pairs.
        /// </summary>
        private void PlaySplash(Ball ball, Ball otherBall)
        {
            if (ball == null || otherBall == null)
            {
                return;
            }
            if (ball.IsFloor || otherBall.IsFloor)
            {
                return;
            }
            if (ball.BallType == otherBall.BallType)
            {
                Vector3 position = (ball.CachedTransform.position + otherBall.CachedTransform.position) / 2;
                ball.BurstEffectTransform.position = position;
                ball.BurstEffect.Play();
            }
            else
            {
                if (ball.SplashPlayCount < 3 || otherBall.SplashPlayCount < 3)
                {
                    ball.SplashPlayCount++;
                    otherBall.SplashPlayCount++;
                }
            }

            if ((DateTime.Now - _prevSplash).TotalMilliseconds > 250)
            {
                Audios.PlaySplash();
                _prevSplash = DateTime.Now;
            }
        }

        /// <summary>
        /// Saves a game that is running or in BuyBall on exit. Any exception is only logged, so
        /// quitting continues.
        /// </summary>
        private void OnApplicationQuit()
        {
            try
            {
                if (Cicle != null)
                {
                    switch (Cicle.State)
                    {
                        case GameState.GameStarted:
                        case GameState.BuyBall:
                            {
                                Cicle.BallContainer.HardManager.Pause();
                                Cicle.BallContainer.Save();
                            }
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.Log(ex.Message);
            }
        }

        /// <summary>
        /// Starts false, so the SDKs hear only real changes. A first call with isPaused false does
        /// not reach them.
        /// </summary>
        private bool _prevPaused;
        private void OnApplicationPause(bool isPaused)
        {
            try
            {
                if (_prevPaused != isPaused)
                {
                    _prevPaused = isPaused;
                    // CBExternal and Vungle are told only when the paused state actually changes,
                    // so repeated calls with the same value do not resend it.
                    CBExternal.pause(isPaused);
                    if (isPaused)
                    {
                        Vungle.onPause();
                    }
                    else
                    {
                        Vungle.onResume();
                    }
                }
                // The save runs on every pause call, including repeated ones, because this check
                // is outside the change test above.
                if (isPaused)
                {
                    if (Cicle != null)
                    {
                        switch (Cicle.State)
                        {
                            case GameState.GameStarted:
                            case GameState.BuyBall:
                                {
                                    Cicle.BallContainer.HardManager.Pause();
                                    Cicle.BallContainer.Save();
                                }
                                break;
                        }
                    }
                }


            }
            catch (Exception ex)
            {
                Debug.Log(ex.Message);
            }
        }

        /// <summary>
        /// Holds the state of the preview slots and the current ball on EmptyBall, the colour
        /// table, the roulette used to cycle the current ball's type, and the timer, score and
        /// coins panel.
        /// </summary>
        public static class StaticRenderer
        {
            public static Color ComboColor;
            public static Transform EmptyBallTransform;
            private static GameObject _snowParticle;

            /// <summary>
            /// Found under the canvas on first use and cached. If Effect_Fire is missing, FindChild
            /// returns null and reading gameObject throws.
            /// </summary>
            public static GameObject FireParticle
            {
                get
                {
                    if (_fireParticle == null)
                    {
                        _fireParticle = Gui.Canvas.transform.FindChild("Effect_Fire").gameObject;
                    }
                    return _fireParticle;
                }
            }

            public static GameObject SnowParticle
            {
                get
                {
                    if (_snowParticle == null)
                    {
                        _snowParticle = Gui.Canvas.transform.FindChild("Effect_Snow").gameObject;
                    }
                    return _snowParticle;
                }
            }

            public static SpriteRenderer Splash;  
            public static SpriteRenderer EmptyBall;
            public static SpriteRenderer[] NextBalls;
            public static Color SplashColor =new Color(0.94117647058823529411764705882353f, 0.94117647058823529411764705882353f, 0.94117647058823529411764705882353f);
            public static Color BackGroundColor = new Color(0.11764705882352941176470588235294f, 0.2196078431372549019607843137255f, 0.14509803921568627450980392156863f);


            private static Text _timeScoreCoinsText;

            private static GameObject _timeScoreCoinsObject;
            private static GameObject _coinsObject;
            private static Text _coinsText;
            /// <summary>
            /// Starts false. EndGame swaps the timer panel and the coins panel only when this value
            /// changes.
            /// </summary>
            private static bool _isEndGame;
            /// <summary>
            /// The cutoff MemoBall uses: only a type whose value is below this number is remembered
            /// as the type to return to.
            /// </summary>
            public static int ColorMax = 7;
            /// <summary>
            /// Indexed in step with NextBalls, and entry 0 is the current ball that
            /// SetCurrentSphere draws.
            /// </summary>
            public static BallType[] _nextBallTypes = new BallType[4];
            /// <summary>
            /// The seed comes from the current millisecond, so it is one of only 1000 values, 0 to
            /// 999.
            /// </summary>
            public static System.Random Rand = new System.Random(DateTime.Now.Millisecond);
            /// <summary>
            /// SetBallType indexes this table by the BallType's byte value. Its 11 entries cover
            /// values 0 to 10.
            /// </summary>
            public static Color[] Colors = new[] 
            { 
                new Color(Color.green.r, Color.green.g, Color.green.b, 0.8627451f), 
                new Color(0.22745098f, 0.49019608f, 1, 0.9019608f),
                new Color(1, 0.54901963f, 0, 0.8627451f), 
                new Color(1, 0.21176471f, 0.21176471f, 0.8627451f), 
                Color.magenta,
                Color.yellow, 
                new Color(0.67058825f, 1, 0.94509804f, 0.8627451f),
                Color.white,
                Color.gray,      
                new Color(0.62352943f, 0.4745098f, 0.93333334f),
                Color.gray,
            };

            public static void DisableBallChangeMenu()
            {

            }

            public static void EnableBallChangeMenu()
            {

            }

            public static void UpdateTimeScoreCoinsText(string text)
            {
                _timeScoreCoinsText.text = text;
            }

            /// <summary>
            /// Builds three lines: the time, the score, and the coins. Outside infinity mode the
            /// score is followed by the HardManager's ScoreCount in brackets, and the coins by any
            /// positive extra coins. For example, 01:05, score 120, ScoreCount 300, coins 40 and
            /// extra 15 give "01:05", "120(300)" and "40(15)". It needs World.Instance to be set.
            /// </summary>
            public static string CreateTimeScoreCoinsText(DateTime? time, int score, int coins, bool isInfinity)
            {
                StringBuilder builder = new StringBuilder();
                if (time == null)
                {
                    builder.AppendLine("00:00");
                }
                else
                {
                    // The mm:ss format takes only the minute and second parts of the DateTime, so
                    // a time of 1:02:05 shows as 02:05.
                    builder.AppendLine(time.Value.ToString("mm:ss"));
                }
                builder.Append(score.ToString());
                if (!isInfinity)
                {
                    builder.Append("(" + World.Instance.Cicle.BallContainer.HardManager.ScoreCount + ")");
                }
                builder.AppendLine();
                builder.Append(coins.ToString());
                if (!isInfinity)
                {
                    var additiveCoins = World.Instance.Cicle.BallContainer.HardManager.GetCurrentCoinsValue();
                    if (additiveCoins > 0)
                    {
                        builder.Append("(" + additiveCoins + ")");
                    }
                }
                return builder.ToString();
            }
            /// <summary>
            /// The first call looks up both panels and their text fields. Because _isEndGame starts
            /// false, a first call with false changes no visibility. A call with true shows the
            /// coins panel and hides the timer panel.
            /// </summary>
            public static void EndGame(bool isEndGame)
            {
                if (_timeScoreCoinsText == null)
                {
                    _timeScoreCoinsObject = World.Gui.Canvas.transform.FindChild("TimerScoreCoins").gameObject;
                    _timeScoreCoinsText = _timeScoreCoinsObject.transform.FindChild("Text").GetComponent<Text>();
                    _coinsObject = World.Gui.Canvas.transform.FindChild("Coins").gameObject;
                    _coinsText = _coinsObject.transform.FindChild("CoinsCount").GetComponent<Text>();
                }
                if (_isEndGame != isEndGame)
                {
                    _timeScoreCoinsObject.SetActive(!isEndGame);
                    _coinsObject.SetActive(isEndGame);
                    _isEndGame = isEndGame;
                }
            }
            /// <summary>
            /// EndGame must have run at least once, because the text fields used here are looked up
            /// there. In the end state only the coins count is updated.
            /// </summary>
            public static void UpdateTimeScoreCoins(DateTime? time, int score, int coins, bool isInfinity = true)
            {
                if (_isEndGame)
                {
                    _coinsText.text = coins.ToString();
                }
                else
                {
                    UpdateTimeScoreCoinsText(CreateTimeScoreCoinsText(time, score, coins, isInfinity));
                }
            }

            /// <summary>
            /// Replaces the current ball with Electro and redraws EmptyBall. The As-Last methods
            /// change only the colour of the last preview slot.
            /// </summary>
            public static void SetElectroAsFirst()
            {
                SetBallType(0, BallType.Electro);
                SetCurrentSphere();
            }

            public static void SetElectroAsLast()
            {
                try
                {
                    SetBallType(NextBalls.Length - 1, BallType.Electro);
                }
                catch (Exception ex)
                {
                    Debug.Log(ex.Message);
                }
            }

            public static void SetMultidimenisionAsLast()
            {
                SetBallType(NextBalls.Length - 1, BallType.Multi);
            }

            public static void SetBombeAsLast()
            {
                try
                {
                    SetBallType(NextBalls.Length - 1, BallType.Bomb);
                }
                catch (Exception ex)
                {
                    Debug.Log(ex.Message);
                }
            }
            public static void SetBombeAsFirst()
            {
                SetBallType(0, BallType.Bomb);
                SetCurrentSphere();
            }

            public static void SetMultidimenisionAsFirst()
            {
                SetBallType(0, BallType.Multi);
                SetCurrentSphere();
            }

            /// <summary>
            /// Draws EmptyBall with the pack's colour and sprite for the type in slot 0. The
            /// particle systems are found on first use. A bomb plays only the bomb effect, an
            /// Electro ball plays only the electricity effect, and any other type stops both.
            /// </summary>
            public static void SetCurrentSphere()
            {
                BallType type = _nextBallTypes[0];
                EmptyBall.color = PackManager.Factory.GetBallColor(type);
                EmptyBall.sprite = PackManager.Factory.GetBallSprite(type);

                if (_electricityChildBallParticle == null)
                {
                    _electricityChildBallParticle = EmptyBallTransform.FindChild("ElectricityChildBall").GetComponent<ParticleSystem>();
                    _bombChildBallParticle = EmptyBallTransform.FindChild("BombChildBall").GetComponent<ParticleSystem>();
                }
                switch (_nextBallTypes[0])
                {
                    case BallType.Bomb:
                        _electricityChildBallParticle.Stop();
                        _bombChildBallParticle.Play();
                        break;
                    case BallType.Electro:
                        _electricityChildBallParticle.Play();
                        _bombChildBallParticle.Stop();
                        break;
                    default:
                        _electricityChildBallParticle.Stop();
                        _bombChildBallParticle.Stop();
                        break;
                }
            }

            private static ParticleSystem _electricityChildBallParticle;
            private static ParticleSystem _bombChildBallParticle;
            private static GameObject _fireParticle;

            /// <summary>
            /// _memdType is the type the current ball had before the roulette started. _rouletBall
            /// is the type the roulette is showing now.
            /// </summary>
            private static BallType? _memdType;
            private static BallType? _rouletBall;


            /// <summary>
            /// A type at or above ColorMax is not remembered, so any earlier remembered type stays
            /// in place.
            /// </summary>
            private static void MemoBall()
            {
                if (_nextBallTypes[0] < (BallType)ColorMax)
                {
                    _memdType = _nextBallTypes[0];
                }
            }

            /// <summary>
            /// Ends the roulette. Slot 0 goes back to the remembered type, or to Default if none
            /// was remembered, and both values are cleared.
            /// </summary>
            public static void RollToDefault()
            {
                _memdType = _memdType ?? BallType.Default;
                _rouletBall = null;
                SetBallType(0, _memdType.Value);
                _memdType = null;
                SetCurrentSphere();
            }

            public static bool IsRollType()
            {
                return _memdType != null;
            }
            /// <summary>
            /// The first tap remembers the current type and shows PackActive3. Each later tap moves
            /// to the next byte value until Electro is reached, and the tap after that returns to
            /// the remembered type (or Default). The next tap finds _rouletBall equal to _memdType
            /// and starts the cycle again. This works only if Electro can be reached from
            /// PackActive3 in +1 steps.
            /// </summary>
            public static void RollType()
            {
                if (_rouletBall == null || _rouletBall == _memdType)
                {
                    MemoBall();
                    _rouletBall = BallType.PackActive3;
                }
                else if (_rouletBall == BallType.Electro)
                {
                    _memdType = _memdType ?? BallType.Default;
                    _rouletBall = _memdType;
                }
                else
                {
                    _rouletBall = (BallType)((byte)_rouletBall.Value + 1);
                }
                SetBallType(0, _rouletBall.Value);
                SetCurrentSphere();
            }

            /// <summary>
            /// Records the type and tints that preview sprite. index must be 0 to 3, and the type's
            /// byte value must be a valid index into Colors.
            /// </summary>
            public static void SetBallType(int index, BallType ballType)
            {
                var sprite = NextBalls[index];
                _nextBallTypes[index] = ballType;
                sprite.color = Colors[(byte)ballType];
            }

            /// <summary>
            /// The previews are not shown while the digits-balls setting is on. DisableNextBalls
            /// hides them whatever the setting.
            /// </summary>
            public static void EnableNextBalls()
            {
                if (GameCenterHelper.IsDigitsBalls())
                {
                    return;
                }
                for (int i = 0; i < NextBalls.Length; i++)
                {
                    NextBalls[i].enabled = true;
                }
            }

            public static void DisableNextBalls()
            {
                for (int i = 0; i < NextBalls.Length; i++)
                {
                    NextBalls[i].enabled = false;
                }
            }
        }

        public static class Gui
        {
            public static readonly Color DisabledColor = new Color(0.29411765f, 0.38431373f, 0.40392157f);
            public static readonly Color HightLightColor = new Color(1, 0.76470588f, 0, 1);
            public static readonly Color DefaultColor = new Color(1, 1,1 , 1);
            static object _lock = new object();

            /// <summary>
            /// Starts true, and Update checks it before treating a tap as a press on the detonate
            /// button.
            /// </summary>
            public static bool IsBoomVisible = true;
            private static int _prevBoomCounter = 0;
            private static DateTime _boomVisibleChangeDateTime;

            public static bool IsGiftExistVisible = true;
            private static Image _giftExistImage;
            private static Transform _giftExistTransform;

            private static Transform _boomTransform;
            private static Text _boomCountText;

            public static void SetGiftExistsButtonVisible(bool visible)
            {
                GiftExistImage.gameObject.SetActive(visible);
                IsGiftExistVisible = visible;
            }

            /// <summary>
            /// The button is not shown unless the container has a bomb. Showing it resets the
            /// countdown text to 7. Both showing and hiding record the time that UpdateBoomCount
            /// counts from.
            /// </summary>
            public static void SetBoomVisible(bool visible)
            {
                if (visible && !World.Instance.Cicle.BallContainer.IsBombFound())
                {
                    return;
                }
                BoomTransform.gameObject.SetActive(visible);
                if (visible)
                {
                    _boomCountText.text = "7";
                }
                _boomVisibleChangeDateTime = DateTime.Now;
                IsBoomVisible = visible;
            }

            /// <summary>
            /// Counts whole seconds since the last visibility change. For example, at 2.4 s it
            /// shows 5 and at 7.9 s it shows 0. Once more than 7 whole seconds have passed, or once
            /// no bomb is left, the button is hidden. A click sounds each time the whole-second
            /// count changes.
            /// </summary>
            public static void UpdateBoomCount(DateTime now)
            {
                if (_boomCountText == null)
                {
                    _boomCountText = BoomTransform.FindChild("Count").GetComponent<Text>();
                }
                var seconds = (int)(DateTime.Now - _boomVisibleChangeDateTime).TotalSeconds;
                if (seconds < 0 || seconds > 7 || !World.Instance.Cicle.BallContainer.IsBombFound())
                {
                    SetBoomVisible(false);
                }
                else
                {
                    _boomCountText.text = (7-seconds).ToString();
                    if (_prevBoomCounter != seconds)
                    {
                        Audios.PlayMechanicClick();
                        _prevBoomCounter = seconds;
                    }
                }
            }

            /// <summary>
            /// The cache is filled only when FindChild finds the child. If DetonateButton is
            /// missing, every read searches again and returns null.
            /// </summary>
            public static Transform BoomTransform
            {
                get
                {
                    if (_boomTransform == null)
                    {
                        _boomTransform = Canvas.transform.FindChild("DetonateButton");
                    }
                    return _boomTransform;
                }
            }

            public static Transform GiftExistTransform
            {
                get
                {
                    if (_giftExistTransform == null)
                    {
                        _giftExistTransform = Canvas.transform.FindChild("GiftExistButton");
                    }
                    return _giftExistTransform;
                }
            }
            
            public static Image GiftExistImage
            {
                get
                {
                    if (_giftExistImage == null)
                    {
                        _giftExistImage = Canvas.transform.FindChild("GiftExistButton").GetComponent<Image>();
                    }
                    return _giftExistImage;
                }
            }

            static Text _comboText;
            /// <summary>
            /// A double-checked lock, like Canvas, so the search runs once after the first value is
            /// found.
            /// </summary>
            public static Text ComboText
            {
                get
                {
                    if (_comboText == null)
                    {
                        lock (_lock)
                        {
                            if (_comboText == null)
                            {
                                _comboText = Canvas.transform.FindChild("ComboText").GetComponent<Text>();
                            }
                        }
                    }
                    return _comboText;
                }
            }

            static GameObject _canvas;
            /// <summary>
            /// Single throws if no active GameObject is named Canvas, or if there are several.
            /// Every canvas lookup in this file goes through this property.
            /// </summary>
            public static GameObject Canvas
            {
                get
                {
                    if (_canvas == null)
                    {
                        lock (_lock)
                        {
                            if (_canvas == null)
                            {
                                _canvas = GameObject.FindObjectsOfType<GameObject>().Single(p => p.name == "Canvas");
                            }
                        }
                    }
                    return _canvas;
                }
            }

		
			public static string RateUsLabel;
			public static float ButtonHeight;			
			public static float Title;
			
			public static Vector2 Offset;
			public static Rect WindowRect;
			public static float ScoreX;
			public static float MascotXOffset;
			
			/// <summary>
			/// Unity adds "(Clone)" to the names of instantiated objects, so the name is copied
			/// back from the prefab. Setting the parent keeps the world scale, so the scale is
			/// reset to 1, and the position is set after parenting so it is relative to the canvas.
			/// </summary>
			public static GameObject CreateMoneyPrefab(Vector2 position)
			{
				GameObject money = UnityEngine.Object.Instantiate(World.Prefabs.Factory.MoneyPrefab) as GameObject;
				money.name = World.Prefabs.Factory.MoneyPrefab.name;
				money.transform.parent = Canvas.transform;
				money.transform.localScale = new Vector3(1,1,1);
				money.SetActive(true);
				money.transform.localPosition = position;
				
				return money;
			}

            /// <summary>
            /// The one form that is visible now. AppendToCanvas hides it before showing another
            /// form.
            /// </summary>
            private static GameObject _prevActive;

            public static IManager CurrentManager;

            /// <summary>
            /// Forms cached by name after the first FindChild, so later calls do not search the
            /// canvas.
            /// </summary>
            private static Dictionary<string, GameObject> _uiPrefabs = new Dictionary<string, GameObject>();

            public static void HideForm()
            {
                if (_prevActive != null)
                {
                    lock (_uiPrefabs)
                    {
                        _prevActive.SetActive(false);
                        _prevActive = null;
                        CurrentManager = null;
                    }
                }
            }

            /// <summary>
            /// Only one form is active at a time. The previous form is hidden, even if it is the
            /// one being requested, and then the new form is shown. In landscape it is moved to the
            /// canvas origin. Its managers and labels are then refreshed. C# locks can be
            /// re-entered, so the nested lock and the call to HideForm do not block this thread.
            /// </summary>
            public static GameObject AppendToCanvas(string name)
            {
                lock (_uiPrefabs)
                {
                    GameObject form;
                    if (!_uiPrefabs.TryGetValue(name, out form))
                    {
                        lock (_uiPrefabs)
                        {
                            if (!_uiPrefabs.TryGetValue(name, out form))
                            {
                                // If no child has this name, FindChild returns null and reading
                                // gameObject throws before anything is cached.
                                form = Canvas.transform.FindChild(name).gameObject;
                                _uiPrefabs.Add(name, form);
                            }
                        }
                    }
                    if (_prevActive != null)
                    {
                        HideForm();
                    }
                    try
                    {
                        form.SetActive(true);
                        if (OrientationManager.IsLandscapeOrientation)
                        {
                            form.transform.localPosition = new Vector3();
                        }
                    }
                    catch (Exception ex)
                    {
                        Debug.Log(ex.Message);
                    }
                    _prevActive = form;
                    // Every component that implements IManager is refreshed. If there is more than
                    // one, the last one found becomes CurrentManager.
                    var all = form.GetComponents<MonoBehaviour>();
                    foreach (var item in all)
                    {
                        var manager = item as IManager;
                        if (manager != null)
                        {
                            CurrentManager = manager;
                            manager.RefreshManager();
                        }
                    }
                    var localization = form.GetComponent<LocalizationScript>();
                    if (localization != null)
                    {
                        localization.RefreshLabels();
                    }
                    return form;
                }
            }

        }
		
		/// <summary>
		/// While the landscape calculation is pending, the coroutine checks every 0.2 s. If the
		/// screen is taller than it is wide, it switches to portrait handling and clears the flag,
		/// which ends the loop; otherwise it asks for portrait. After that the Pegi object shows
		/// for 3 seconds, with sound if sound is on, and is destroyed. Then the pack is set, the
		/// splash state starts and rendering is switched on.
		/// </summary>
		public IEnumerator BeginGameCourotine()
		{			
			while (OrientationManager.IsLandscapeOrientationCalc)
			{
				if (Screen.width < Screen.height)
				{						
					OrientationManager.ChangeOrientation(false);					
					OrientationManager.IsLandscapeOrientationCalc = false;
				}
				else
				{ 
					Screen.orientation = ScreenOrientation.Portrait;
				}
				
				yield return new WaitForSeconds(0.2f);
			}
			
			GameObject pegi = Gui.Canvas.transform.FindChild("Pegi").gameObject;
			
			try
			{
				pegi.SetActive(true);
				if(GameCenterHelper.IsSoundOn())
				{
					pegi.GetComponent<UnityEngine.AudioSource>().Play ();
				}
			}
			catch(Exception ex)
			{
				// A failure while showing the logo is only logged, so the 3-second wait and the
				// switch to the splash state still happen.
				Debug.Log(ex.Message);
			}
			
			yield return new WaitForSeconds(3f);
			
			if(pegi!=null)
			{
				Destroy(pegi);
			}
			// The pack is set before the state change, so the splash state starts with the current
			// pack already chosen.
			PackManager.SetPack();
            Instance.Cicle.StateChange(GameState.Splash);
			
			EnableRendering();
		}
		
		/// <summary>
		/// The wall sprites follow OrientationManager.WallSpriteEnabled, while the splash cover and
		/// the current ball are always switched on. This runs only after the logo, so these are not
		/// switched on during it.
		/// </summary>
		public void EnableRendering()
		{			
			Phisics.WallL.GetComponent<SpriteRenderer>().enabled = OrientationManager.WallSpriteEnabled;
			Phisics.WallR.GetComponent<SpriteRenderer>().enabled = OrientationManager.WallSpriteEnabled;
			
			World.StaticRenderer.Splash.enabled = true;
			
			World.StaticRenderer.EmptyBall.enabled = true;
		}

        /// <summary>
        /// Draws an empty 1×1 IMGUI button at the screen's top-left corner on every OnGUI pass.
        /// </summary>
        private void OnGUI()
        {
            GUI.Button(new Rect(0f, 0f, 1f, 1f), string.Empty);
        }
    }
}
