/*
 * Runs the game's per-tick work and its screen transitions. A host calls OnCicleUpdate with the
 * current time on each tick. It runs every registered IUpdate and drops the ones that report they
 * are finished. During play it also handles chain destruction, the blinking gift icon and the
 * time/score/coins label, each on its own interval. StateChange switches screens under a lock on
 * this object: it hides the current form, sets the mascot and builds the next GUI, while the game
 * states create or reuse a BallContainer. FixLongDistanceJoints works through a snapshot of
 * World.Balls, one ball per call. It shares the BallContainer lock with DestroyContainer, which
 * discards that snapshot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Game.Base;
using Assets.Game.Enums;
using Assets.Helpers;
using Assets.Helpers.Contracts;
using Assets.Packs;
using Assets.UI;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Assets.Game
{
    public class Cicle
    {
        /// <summary>
        /// Stops Load from rebuilding the container on repeated splash entries; ForceLoad and
        /// GameEnd clear it so the next Load builds again.
        /// </summary>
        private bool _loaded;
        /// <summary>
        /// Locked for every add and for the whole update pass; the same thread can re-enter the
        /// lock, so an update that calls back into StateChange can change the list mid-pass.
        /// </summary>
        private readonly List<IUpdate> _updateList = new List<IUpdate>();
        public GameState State;
        public BallContainer BallContainer;

        /// <summary>
        /// Snapshot of World.Balls values that FixLongDistanceJoints works through across calls;
        /// null means the next call takes a fresh snapshot from index 0.
        /// </summary>
        private List<Ball> _fixBallList;
        private int _fixIndex;

        /// <summary>
        /// Together with the next two fields, these timestamps throttle the joint fixing (100 ms),
        /// the combo text fade (400 ms) and the time/score/coins label (500 ms).
        /// </summary>
        private DateTime _prevFixDate;
        private DateTime _comboDateTime;
        private DateTime _prevFixedUpdate;

        /// <summary>
        /// Last time the 150 ms gameplay block ran in OnCicleUpdate.
        /// </summary>
        private DateTime _prevCicleUpdate150;
        private DateTime _prevCicleUpdate120s;

        private string _timeScoreCoinsText;

        /// <summary>
        /// Does one small step per call, so the cost of fixing joints is spread over many ticks
        /// instead of walking every ball at once.
        /// </summary>
        public void FixLongDistanceJoints(DateTime now)
        {
            if ((now - _prevFixDate).TotalMilliseconds < 100)
                return;

            try
            {
                lock (BallContainer)
                {
                    if (_fixBallList == null)
                    {
                        _fixBallList = World.Balls.Values.ToList();
                        _fixIndex = 0;
                    }

                    // Processes at most one ball per call: with 10 balls and _fixIndex 3, toIndex
                    // is 4 and only index 3 is handled; with an empty snapshot toIndex is 0, the
                    // loop is skipped and the snapshot is cleared below.
                    var toIndex = Math.Min(_fixIndex + 1, _fixBallList.Count);
                    for (var i = _fixIndex; i < toIndex; i++)
                    {
                        var ball = _fixBallList[i];
                        // Null entries and Electro or Bomb balls are skipped but still count as
                        // visited.
                        if (ball == null || ball.BallType == BallType.Electro || ball.BallType == BallType.Bomb) continue;
                        ball.FixLongDistanceJoint();
                    }

                    _fixIndex = toIndex;
                    // After the last ball the snapshot is dropped, so balls added or removed since
                    // then are picked up on the next pass.
                    if (toIndex == _fixBallList.Count)
                        _fixBallList = null;
                }
            }
            catch (Exception ex)
            {
                Debug.Log(ex.Message);
                // A failure discards the snapshot, so the walk restarts from a fresh list instead
                // of resuming at a stale index.
                _fixBallList = null;
            }
            finally
            {
                // Uses the wall clock rather than the passed time, so the 100 ms gap counts from
                // the end of this call.
                _prevFixDate = DateTime.Now;
            }
        }

        /// <summary>
        /// Counts 150 ms ticks for the gift icon blink: it reaches 4 on the fourth tick, the fifth
        /// tick flips the colour and resets the counter, and after that the colour flips every
        /// fourth tick.
        /// </summary>
        private int PrevCicleUpdateCount;
        /// <summary>
        /// The update list runs in every state. The combo, chain, label and bomb work below runs
        /// only while a container exists, and most of it only in GameStarted. The UI and ad checks
        /// at the end run on every tick.
        /// </summary>
        public void OnCicleUpdate(DateTime now)
        {
            if (_updateList.Count > 0)
            {
                lock (_updateList)
                {
                    for (var i = 0; i < _updateList.Count; i++)
                    {
                        var update = _updateList[i];
                        // A false result means the update has finished. It is destroyed if it asks
                        // for that, then removed and disposed.
                        if (!update.UpdateMethod(now))
                        {
                            if (update.DestroyOnEnd)
                                update.Destroy();
                                
                            _updateList.Remove(update);
                            update.Dispose();
                            // Steps back after a removal so the element that shifted into slot i
                            // is not skipped: removing index 2 of 5 moves the old index 3 to index
                            // 2, which runs next.
                            i--;
                        }
                    }
                }
            }
	    
            if (BallContainer != null)
            {
                // Grows the combo text by 4 points per tick until it reaches 50, then hides it 400
                // ms after the last growth; for example, 42 becomes 46 and then 50, and the next
                // 400 ms leave it visible.
                if(BallContainer.InComboProcess() && World.Gui.ComboText.enabled)
                {
                    if (World.Gui.ComboText.fontSize < 50)
                    {
                        World.Gui.ComboText.fontSize += 4;
                        _comboDateTime = now;
                    }
                    else if ((now - _comboDateTime).TotalMilliseconds > 400)
                        World.Gui.ComboText.enabled = false;
                }
                
                if (State == GameState.GameStarted)
                {
                    if ((now - _prevCicleUpdate150).TotalMilliseconds > 150)
                    {
                        _prevCicleUpdate150 = now;
                        // Destroying chains changes the container and is done under its lock; the
                        // floor is checked for appending only on ticks with no pending
                        // destruction.
                        if (BallContainer.Chains.IsNeedDestroyChains())
                        {
                            lock (BallContainer)
                            {
                                BallContainer.Chains.DestroyNextChains(now);
                            }
                        }
                        else
                        {
                            BallContainer.Chains.CheckAppendFloor();
                        }

                        if (PrevCicleUpdateCount >= 4)
                        {
                            if (World.Gui.GiftExistImage.color == World.Gui.HightLightColor)
                                World.Gui.GiftExistImage.color = World.Gui.DefaultColor;
                            else
                                World.Gui.GiftExistImage.color = World.Gui.HightLightColor;

                            PrevCicleUpdateCount = 0;
                        }
                        PrevCicleUpdateCount++;

                        if (World.Gui.IsBoomVisible)
                        {
                            World.Gui.UpdateBoomCount(now);
                        }

                        // Nested in the 150 ms block, so the label refreshes on the first 150 ms
                        // tick after 500 ms have passed.
                        if ((now - _prevFixedUpdate).TotalMilliseconds > 500)
                        {
                            // Seconds since the game began; a null start time counts as 0 seconds.
                            var time = (now - (BallContainer.HardManager.GameBeginDateTime ?? now)).TotalSeconds;
                            var isInfinity = BallContainer.HardManager.IsInfinity;
                            // Infinity mode shows elapsed time counting up. The time is encoded as
                            // DateTime.MinValue plus seconds, and 0 or less shows a zero clock.
                            if (isInfinity)
                            {
                                if (time <= 0)
                                {
                                    _timeScoreCoinsText = World.StaticRenderer.CreateTimeScoreCoinsText(DateTime.MinValue,
                                                                                                         BallContainer.Score,
                                                                                                         GameCenterHelper.GetCoins(),
                                                                                                         isInfinity);
                                }

                                else
                                {
                                    _timeScoreCoinsText = World.StaticRenderer.CreateTimeScoreCoinsText(DateTime.MinValue.AddSeconds(time),
                                                                                                         BallContainer.Score,
                                                                                                         GameCenterHelper.GetCoins(),
                                                                                                         isInfinity);
                                }
                            }
                            else
                            {
                                // Other modes count down: MaxSeconds 120 and time 30.7 give rTime
                                // 89.3, shown as 89 seconds after the int cast; once time runs out
                                // the clock stays at zero.
                                var rTime = BallContainer.HardManager.MaxSeconds - time;
                                if (rTime <= 0)
                                {
                                    _timeScoreCoinsText = World.StaticRenderer.CreateTimeScoreCoinsText(DateTime.MinValue,
                                                                                                         BallContainer.Score,
                                                                                                         GameCenterHelper.GetCoins(),
                                                                                                         isInfinity);
                                }
                                else
                                {
                                    _timeScoreCoinsText = World.StaticRenderer.CreateTimeScoreCoinsText(DateTime.MinValue.AddSeconds((int)rTime),
                                                                                                         BallContainer.Score,
                                                                                                         GameCenterHelper.GetCoins(),
                                                                                                         isInfinity);
                                }
                            }
                            
                            _prevFixedUpdate = now;
                            World.StaticRenderer.UpdateTimeScoreCoinsText(_timeScoreCoinsText);
                        }
                    }
                        
                    // Runs on every GameStarted tick, outside the throttles.
                    BallContainer.UpdateBombList(now);
                }
            }

            UnityUiHelper.CheckForced(now);
            AdHelper.RetriveAds(now);
        }

        public void AppendUpdate(IUpdate update)
        {
            lock (_updateList)
            {
                _updateList.Add(update);
            }
        }

        public void AppendDestinationUpdate(GameObject obj, float totalMs, float speedPerSecond, Action onEnd = null, bool destroyOnEnd = true)
        {
            lock (_updateList)
            {
                _updateList.Add(new DestinationUpdate(obj, totalMs, speedPerSecond, onEnd, destroyOnEnd));
            }
        }

        public void AppendAnimation(float framePerMs, SpriteRenderer render, Sprite[] animationSprites, bool disableOnEnd = true)
        {
            lock (_updateList)
            {
                _updateList.Add(new AnimationUpdater(framePerMs, render, animationSprites, disableOnEnd));
            }
        }

        /// <summary>
        /// Runs under a lock on this object; DestroyForm takes the same lock again, which is
        /// allowed because the lock is re-entrant. State is set before the switch, so the updates
        /// read the new state right away.
        /// </summary>
        public void StateChange(GameState state, object opt = null, object opt2 = null)
        {
            lock (this)
            {
                State = state;
                // The gift button stays visible only in GameStarted; GameBegin decides whether it
                // is shown.
                if (state != GameState.GameStarted)
                {
                    World.Gui.SetGiftExistsButtonVisible(false);
                }

                switch (state)
                {
                    case GameState.Store:
                        DestroyForm();
                        MascotHelper.Set(MascotType.None);
                        World.Gui.AppendToCanvas("GUI_Store");
                        break;
                    case GameState.Settings:
                        DestroyForm();
                        MascotHelper.Set(MascotType.Settings);
                        World.Gui.AppendToCanvas("GUI_Settings");
                        break;
                    case GameState.Infinity:
                        DestroyForm();
                        MascotHelper.Set(MascotType.Point);
                        InfinityBegin();
                        break;
                    case GameState.HardMode:
                        DestroyForm();
                        MascotHelper.Set(MascotType.Settings);
                        HardModeBegin();
                        break;
                    case GameState.SelectLevel:
                        DestroyForm();
                        MascotHelper.Set(MascotType.None);
                        // opt must be a boxed HardMode here; unboxing a null reference throws.
                        BeginSelectLevel((HardMode) opt);
                        break;
                    case GameState.SelectGame:
                        DestroyForm();
                        MascotHelper.Set(MascotType.Point);
                        BeginSelectGame();
                        break;
                    case GameState.Splash:
                        DestroyForm();
                        MascotHelper.Set(MascotType.Splash);
                        SplashBegin();
                        break;
                    case GameState.GameReplay:
                        // Replay records the state as GameStarted and always starts a new game,
                        // which replaces the container.
                        State = GameState.GameStarted;
                        SplashEnd();
                        GameBegin((HardMode) opt, true);
                        break;
                    case GameState.GameStarted:
                        SplashEnd();
                        _prevCicleUpdate120s = DateTime.MinValue;
                        // opt2, when given, is the new-game flag. Without it the game resumes with
                        // the container that Load prepared during the splash.
                        if (opt2 != null)
                            GameBegin((HardMode) opt, (bool) opt2);
                        else
                            GameBegin((HardMode) opt, false);
                        break;
                    case GameState.GameEnd:
                        GameEnd();
                        break;
                    case GameState.Language:
                        DestroyForm();
                        MascotHelper.Set(MascotType.Settings);
                        BeginLanguage();
                        break;
                    case GameState.Cloud:
                        DestroyForm();
                        MascotHelper.Set(MascotType.Settings);
                        BeginCloud();
                        break;
                    case GameState.Kittens:
                        DestroyForm();
                        MascotHelper.Set(MascotType.None);
                        BeginKittens();
                        break;
                    case GameState.Aspen:
                        DestroyForm();
                        MascotHelper.Set(MascotType.None);
                        BeginAspen();
                        break;
                    case GameState.Gifts:
                        DestroyForm();
                        MascotHelper.Set(MascotType.None);
                        if (opt != null)
                            BeginGifts((bool)opt);
                        else
                            BeginGifts(false);
                        break;
                    default:
                        // Any state value not listed here throws.
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// Tells the gifts screen whether closing it should return to the running game.
        /// </summary>
        void BeginGifts(bool backToGame)
        {
            var obj = World.Gui.AppendToCanvas("GUI_Gifts");
            var manager = obj.GetComponent<GiftsManager>();
            manager.IsBackToGame = backToGame;
        }

        void BeginAspen()
        {
            World.Gui.AppendToCanvas("GUI_Aspen");
        }

        void BeginKittens()
        {
            World.Gui.AppendToCanvas("GUI_Kittens");
        }

        void BeginCloud()
        {
            World.Gui.AppendToCanvas("GUI_Cloud");
        }

        void BeginLanguage()
        {
            World.Gui.AppendToCanvas("GUI_Language");
        }

        void BeginSelectGame()
        {
            var obj = World.Gui.AppendToCanvas("GUI_SelectMod");
            var manager = obj.GetComponent<ModSelectManager>();
        }

        /// <summary>
        /// Clears the joint-fix snapshot under the container lock first, so FixLongDistanceJoints
        /// cannot keep walking balls from the container being disposed. Failures are logged, not
        /// thrown.
        /// </summary>
        void DestroyContainer()
        {
            if (BallContainer != null)
            {
                try
                {
		            lock (BallContainer)
		            {
						_fixBallList = null;
		                _fixIndex = 0;
		            }
                    BallContainer.Dispose();
                    BallContainer = null;
                }
                catch (Exception ex)
                {
                    Debug.Log(ex.Message);
                }
            }
        }

        /// <summary>
        /// Rebuilds the container for the mode even if one is already loaded, and keeps the current
        /// pack.
        /// </summary>
        public void ForceLoad(HardMode mode)
        {
            _loaded = false;
            Load(mode, false);
        }

        /// <summary>
        /// Runs once until _loaded is cleared. It optionally sets the pack, replaces the container,
        /// restores a saved game when BallContainer.Load succeeds, and otherwise creates a new
        /// board.
        /// </summary>
        void Load(HardMode mode, bool packChange = true)
        {
            if (_loaded)
                return;

            _loaded = true;

            if (packChange)
                PackManager.SetPack();
            
            DestroyContainer();
            BallContainer = new BallContainer(mode);
            if (!BallContainer.Load())
                BallContainer.CreateNew();
        }

        void InfinityBegin()
        {
            World.Audios.PlaySplashIntro();
            World.Gui.AppendToCanvas("GUI_Infinity");
        }

        void HardModeBegin()
        {
            World.Gui.AppendToCanvas("GUI_HardMode");
        }

        void BeginSelectLevel(HardMode mode)
        {
            World.Audios.PlaySplashIntro();
            var obj = World.Gui.AppendToCanvas("GUI_SelectLevel");
            var manager = obj.GetComponent<LevelSelectorManager>();
            manager.SetMode(mode);
        }

        void StopFireworks()
        {
        }

        /// <summary>
        /// Loads the container for the last played mode, so the splash screen and a later resume
        /// both have a board; renderer failures are logged so the splash GUI still appears.
        /// </summary>
        void SplashBegin()
        {
            Load(GameCenterHelper.GetLastHardMode());
            
            try
            {
                World.StaticRenderer.EndGame(true);
                World.StaticRenderer.UpdateTimeScoreCoins(null, 0, GameCenterHelper.GetCoins(), true);
            }
            catch (Exception ex)
            {
                Debug.Log(ex.Message);
            }
            StopFireworks();
            World.Gui.AppendToCanvas("GUI_Splash");

            World.Audios.PlaySplashIntro();
        }

        /// <summary>
        /// Resets the splash sprite to the field sprite at order 0 on the "Prev plan" layer, then
        /// hides the current form.
        /// </summary>
        void DestroyForm()
        {
            lock (this)
            {
                MascotHelper.Set(MascotType.None);
                World.StaticRenderer.Splash.color = World.StaticRenderer.SplashColor;
                World.StaticRenderer.Splash.sprite = PackManager.Factory.GetFieldSprite();
                World.StaticRenderer.Splash.sortingLayerName = "Prev plan";
                World.StaticRenderer.Splash.sortingOrder = 0;
                World.Gui.HideForm();
            }
        }

        void SplashEnd()
        {
            DestroyForm();
        }

        /// <summary>
        /// With isNewGame the camera and floor are reset and a new container replaces the old one;
        /// otherwise the container already loaded is kept as it is.
        /// </summary>
        public void GameBegin(HardMode mode, bool isNewGame = true)
        {
            World.Audios.StopSplashIntro(false);
            MascotHelper.Set(MascotType.None);
            World.StaticRenderer.EnableBallChangeMenu();
            StopFireworks();
            if (isNewGame)
            {
                World.Phisics.CameraTransform.position = new Vector3(0, 0, -1);
                // The floor height is rounded to a whole number: with camera y 0, HalfHeight 10
                // and BallSize.y 1, it becomes 0 + 10 + 1 - 12 = -1.
                World.Phisics.FloorTransform.position = new Vector3(World.Phisics.CameraTransform.position.x,
                                                                     Convert.ToInt32(World.Phisics.CameraTransform.position.y +
                                                                                     World.Phisics.HalfHeight +
                                                                                     World.Phisics.BallSize.y - 12),
                                                                     World.Phisics.CameraTransform.position.z);
                DestroyContainer();
                BallContainer = new BallContainer(mode);
                BallContainer.CreateNew();
            }
            World.StaticRenderer.EnableNextBalls();
            World.Gui.SetGiftExistsButtonVisible(QuestHelper.CompletedCount > 0);

            AdHelper.ShowInterstetial();
        }

        /// <summary>
        /// Clears _loaded so the next splash reloads the container. Renderer and save failures are
        /// logged so the end screen still appears.
        /// </summary>
        void GameEnd()
        {
            World.StaticRenderer.DisableNextBalls();

            _loaded = false;
            try
            {
                BallContainer.RemoveSavedGame();
                BallContainer.HardManager.EndGame();
                World.StaticRenderer.EndGame(true);
                World.StaticRenderer.UpdateTimeScoreCoins(null, 0, GameCenterHelper.GetCoins(), true);
                World.Gui.ComboText.enabled = false;
            }
            catch (Exception ex)
            {
                Debug.Log(ex.Message);
            }

            if (BallContainer.IsWinner)
            {
                MascotHelper.Set(MascotType.ThumbsUp);
            }
            else
            {
                MascotHelper.Set(MascotType.Sad);
            }

            // Works on a copy of the ball values; each non-null ball is stopped and made kinematic
            // so the board freezes under the end screen.
            var ballList = World.Balls.Values.ToList();
            foreach (var ball in ballList)
            {
                if (ball == null)
                    continue;

                ball.CachedRigidBody.velocity = new Vector2(0, 0);
                ball.CachedRigidBody.isKinematic = true;
            }

            // Empties the pending updates, destroying those flagged DestroyOnEnd.
            lock (_updateList)
            {
                while (_updateList.Count > 0)
                {
                    var update = _updateList[0];
                    if (update != null && update.DestroyOnEnd)
                        update.Destroy();

                    _updateList.RemoveAt(0);
                }
            }

            // Infinity games save their score; other modes show the failed screen for zero stars
            // and the level-end screen otherwise.
            if (BallContainer.HardManager.IsInfinity)
            {
                World.Gui.AppendToCanvas("GUI_EndInfinity");
                GameCenterHelper.SaveScore(BallContainer.Score);
            }
            else if (BallContainer.HardManager.GetStarsCount() == 0)
            {
                World.Gui.AppendToCanvas("GUI_FailedLevel");
            }
            else
            {
                World.Gui.AppendToCanvas("GUI_EndLevel");
            }
	    
            if (!BallContainer.IsWinner)
                World.Audios.PlayLoss();
        }
    }
}
