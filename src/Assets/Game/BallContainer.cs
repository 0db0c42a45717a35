/*
 * Keeps the state of one game session: the score, the current floor row, the joints and chains
 * between balls, the combo counter and the armed bombs, together with a HardManager that applies
 * the level rules. A session starts in one of two ways. CreateNew resets the camera and floor and
 * generates rows. Load rebuilds balls, rows, joints and chains from the Base64 binary snapshot
 * that Save writes under a key built from the mode, pack and infinity flag. During play, ForceBall
 * launches a ball toward a tap, AppendFloor adds a staggered row, AppendCombo turns quick
 * successive removals into score, bombs and coins, and UpdateBombList ticks armed bombs. Dispose
 * destroys every ball in World.Balls and clears the collections, and Load calls it when a snapshot
 * cannot be applied.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Game;
using Assets.Helpers;
using Assets.Helpers.Contracts;
using Assets.Infos;
using Assets.Packs;
using CodeStage.AntiCheat.Common;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Game {
    public class BallContainer : IDisposable {
        private static readonly string fileName = Application.persistentDataPath + "/PlayerPrefs.txt";
        private static readonly System.Text.Encoding DefaultEncoding = new System.Text.UTF8Encoding(encoderShouldEmitUTF8Identifier: false);
        /// <summary>
        /// Backing value for Score. AppendScore and Load write through the Score setter, so the
        /// end-of-level check runs on each change.
        /// </summary>
        private int _score;
        public Levels.HardManager HardManager;
        /// <summary>
        /// Balls armed by AppendRandomBomb. UpdateBombList drops those whose UpdateBomb returns
        /// false, and StopBombs disarms all of them and empties the list.
        /// </summary>
        private List<Ball> _bombList = new List<Ball>();


        /// <summary>
        /// компбоненты отвечающие за объекты тянущиеся к низу и соединенные между собой. 
        /// </summary>
        public ChainCollection Chains = new ChainCollection();
        /// <summary>
        /// Объекты, которые соединены между собой "резинкой"
        /// </summary>
        public BallJointCollection Joints = new BallJointCollection();
        /// <summary>
        /// список линии пола
        /// </summary>
        public List<Ball> Lines = new List<Ball>();
        /// <summary>
        /// Running combo total, where -1 means no combo. A first removal with count 1 only brings
        /// it to 0, which shows no text and adds no score.
        /// </summary>
        private int _comboCount = -1;
        /// <summary>
        /// Time of the previous AppendCombo call. A gap of more than 1900 ms starts a new combo
        /// chain.
        /// </summary>
        private DateTime _prevComboTime;

        /// <summary>
        /// One-shot flags, so each combo reward fires at most once per chain. They are all cleared
        /// when the chain resets.
        /// </summary>
        private bool _addedBomb,
                     _appendExtra1,
                     _appendExtra2,
                     _appendExtra3;


        /// <summary>
        /// Resumes the level that GameCenterHelper stored for this pack and mode. The value -1,
        /// which Save stores for infinity play, starts HardManager in infinity mode with level 50.
        /// Any other value starts at that level.
        /// </summary>
        public BallContainer(HardMode mode) {
            var level = GameCenterHelper.GetCurrentLevel(PackManager.CurentPackId, mode);
            if (level == -1) {
                HardManager = new Levels.HardManager(this, PackManager.CurentPackId, 50, true);
            }
            else {
                HardManager = new Levels.HardManager(this, PackManager.CurentPackId, level, false);
            }

            // The mode is applied after construction in both branches, so HardManager always
            // carries the requested mode.
            HardManager.ChangeHardMode(mode);
        }


        /// <summary>
        /// In infinity play the session counts as won whatever the star count.
        /// </summary>
        public bool IsWinner {
            get {
                return HardManager.IsInfinity || HardManager.GetStarsCount() > 0;
            }
        }

        public int Score {
            get {
                return _score;
            }
            // Outside infinity play, reaching ScoreCount ends the game. Example: with ScoreCount
            // 1000, a score of 950 plus 50 gives 1000 and requests GameEnd. Every later assignment
            // at or above the threshold requests it again.
            set {
                _score = value;
                if (!HardManager.IsInfinity && _score >= (int)HardManager.ScoreCount) {
                    World.Instance.Cicle.StateChange(GameState.GameEnd, null, null);
                }
            }
        }

        /// <summary>
        /// The key combines mode, pack and infinity flag, so each combination keeps its own save
        /// slot.
        /// </summary>
        private string SaveGameName {
            get {
                return LevelInfo.GetSavedGameName(HardManager.Mode, PackManager.CurentPackId, HardManager.IsInfinity);
            }
        }

        /// <summary>
        /// Web player builds keep no saves, so there is nothing to remove.
        /// </summary>
        public void RemoveSavedGame() {
            if (Application.isWebPlayer) {
                return;
            }

            if (ObscuredPrefs.HasKey(SaveGameName)) {
                ObscuredPrefs.DeleteKey(SaveGameName);
                ObscuredPrefs.Save();
            }
        }

        /// <summary>
        /// Returns false on a web player, when no save exists, or when decoding or applying the
        /// save throws. It returns true only after the whole snapshot has been applied.
        /// </summary>
        public bool Load() {
            if (Application.isWebPlayer) {
                return false;
            }

            try {
                if (!ObscuredPrefs.HasKey(SaveGameName)) {
                    return false;
                }
                // Locks on this, as Save, AppendScore and Dispose do, so the snapshot is not
                // applied while those run on the same container.
                lock (this) {
                    SaveInfo info;

                    // Mirrors Save: the stored string is decoded from Base64 and read back by
                    // SaveInfo.Deserialize.
                    using (var memStream = new System.IO.MemoryStream(Convert.FromBase64String(ObscuredPrefs.GetString(SaveGameName)))) {
                        using (var reader = new System.IO.BinaryReader(memStream)) {
                            info = new SaveInfo();
                            info.Deserialize(reader);
                        }
                    }
                    // Joints and Chains are replaced with the deserialized collections, not merged
                    // into the current ones.
                    Joints = info.Joints;
                    Chains = info.DestroyChains;
                    HardManager.SetFloorCount(info.FloorCount);
                    HardManager.TapCount = info.BallCount;
                    HardManager.CoinsAdded = info.Coins;
                    HardManager.SecondAppend = info.Seconds;
                    // Score is set to 0 and the saved score is then added through AppendScore, so
                    // the setter's end-of-level check runs on the restored value.
                    Score = 0;
                    AppendScore(info.Score);
                    Lines.Clear();
                    // Queue entries restore the upcoming ball types by their position in the
                    // queue.
                    for (int i = 0; i < info.BallsInQueue.Count; i++) {
                        var ballinfo = info.BallsInQueue[i];
                        World.StaticRenderer.SetBallType(i, ballinfo.BallType);
                    }

                    // maxId lets GamePad.NextId start past every restored id. maxY, the highest
                    // saved ball, places the camera and floor.
                    var maxId = 0;
                    float maxY = int.MinValue;
                    foreach (var ballinfo in info.Balls) {
                        var ball = Ball.CreateBall(ballinfo.BallType, ballinfo.Id);
                        // Loaded balls get SplashPlayCount 3, while ForceBall gives launched balls
                        // 0.
                        ball.SplashPlayCount = 3;
                        if (ball.Id > maxId) {
                            maxId = ball.Id;
                        }

                        // Floor balls rebuild Lines. The other balls get the standard Ball.Mass.
                        if (ballinfo.IsFloor) {
                            ball.SetFloor();
                            Lines.Add(ball);
                        }
                        else {
                            ball.IsFloor = false;
                            ball.CachedRigidBody.mass = Ball.Mass;
                        }

                        ball.CachedTransform.position = new Vector3(ballinfo.X, ballinfo.Y);
                        ball.CachedRigidBody.velocity = new Vector2(ballinfo.VelocityX, ballinfo.VelocityY);
                        if (ballinfo.Y > maxY) {
                            maxY = ballinfo.Y;
                        }
                    }

                    // Camera Y is maxY minus HalfHeight minus 12 × BallsSizeMultiplier, rounded to
                    // an integer. Example: maxY 100, HalfHeight 40 and multiplier 1 give 48.
                    World.Phisics.CameraTransform.position = new Vector3(
                        0,
                        Convert.ToInt32(
                            maxY -
                            World.Phisics.HalfHeight -
                            12 * Ball.BallsSizeMultiplier
                        ),
                        -1
                    );

                    // The floor transform goes half a ball above the highest saved ball.
                    World.Phisics.FloorTransform.position = new Vector3(
                        World.Phisics.FloorTransform.position.x,
                        Convert.ToInt32(maxY + World.Phisics.BallSize.y / 2),
                        World.Phisics.FloorTransform.position.z
                    );
                    // Adding 10 to maxId keeps new ids clear of the restored ones.
                    GamePad.NextId = maxId + 10;

                    // Joints are restored only after every ball exists. Then non-floor balls
                    // become dynamic and all colliders solid. Floor balls keep whatever kinematic
                    // state SetFloor gave them.
                    Joints.RestoreJoints();
                    foreach (var ball in World.Balls.Values) {
                        if (!ball.IsFloor) {
                            ball.CachedRigidBody.isKinematic = false;
                        }
                        ball.CachedCollider2D.isTrigger = false;
                    }

                    World.StaticRenderer.SetCurrentSphere();
                }
            }
            catch (Exception ex) {
                // A save that fails to decode or apply leaves no partly built balls, rows, joints
                // or chains behind. The caller gets false and can start a fresh game.
                Dispose();
                // The failure is only logged. Dispose has already run by this point.
                Debug.Log(ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Сериализация базы на устройстве
        /// </summary>
        public void Save() {          
            // Like Load and RemoveSavedGame, this does nothing on a web player.
            if (Application.isWebPlayer) {
                return;
            }           
            lock (this) {
                // Stores -1 for infinity play and the level number otherwise, which is the
                // encoding the constructor reads back.
                if (HardManager.IsInfinity) {
                    GameCenterHelper.SaveCurrentLevel(PackManager.CurentPackId, HardManager.Mode, -1);
                }
                else {
                    GameCenterHelper.SaveCurrentLevel(PackManager.CurentPackId, HardManager.Mode, HardManager.Level);
                }

                // Snapshots every ball in World.Balls. The launcher queue is read from
                // _nextBallTypes and stored as BallInfo entries that carry only BallType.
                var ballsInfo = new SerializebleList<BallInfo>();
                var queueInfo = new SerializebleList<BallInfo>();
                foreach (var pair in World.Balls) {
                    ballsInfo.Add(pair.Value.ToInfo());
                }

                foreach (var type in World.StaticRenderer._nextBallTypes) {
                    queueInfo.Add(new BallInfo() { BallType = type });
                }

                // Collects floor count, tap count, score, balls, queue, joints, chains, the
                // seconds from CalculateSecondsEnd and the added coins. Load reads these back into
                // the same HardManager fields.
                var binfo = new SaveInfo(HardManager.FloorCount, HardManager.TapCount, 1, Score, ballsInfo,
                    queueInfo, Joints, Chains, HardManager.CalculateSecondsEnd(), HardManager.CoinsAdded);
                try {                  
                    using (var memStream = new System.IO.MemoryStream()) {
                        using (var writer = new System.IO.BinaryWriter(memStream)) {
                            binfo.Serialize(writer);
                            memStream.Position = 0;
                            // The bytes are Base64-encoded so they fit a string preference. Load
                            // reverses this before deserializing.
                            ObscuredPrefs.SetString(SaveGameName, Convert.ToBase64String(memStream.ToArray()));
                            ObscuredPrefs.Save();                           
                        }
                    }
                }
                catch (Exception ex) {
                    // A serialization or storage failure is only logged, and Save returns
                    // normally.
                    Debug.Log(ex.Message);
                }
            }
        }

        /// <summary>
        /// Сброс состояния на новый
        /// </summary>
        public void CreateNew() {
            // Puts the camera at the origin. The floor is then placed HalfHeight plus one ball
            // height minus 12 × BallsSizeMultiplier above it, rounded to an integer.
            World.Phisics.CameraTransform.position = new Vector3(0, 0, -1);

            World.Phisics.FloorTransform.position = new Vector3(
                World.Phisics.CameraTransform.position.x,
                Convert.ToInt32(
                    World.Phisics.CameraTransform.position.y +
                    World.Phisics.HalfHeight +
                    World.Phisics.BallSize.y -
                    12 * Ball.BallsSizeMultiplier
                ),
                World.Phisics.CameraTransform.position.z);

            // TapCount is zeroed again after generation and SetNextSphere, so whatever those calls
            // leave in it is discarded.
            HardManager.InitRandomBalls();
            HardManager.TapCount = 0;
            Score = 0;
            AppendScore(0);
            HardManager.SetFloorCount(0);

            // When GenerateLevel returns false, four generated rows are used instead.
            if (!HardManager.GenerateLevel()) {
                HardManager.GenerateFloors(4);
            }

            HardManager.SetNextSphere();
            HardManager.TapCount = 0;
            // Camera Y is (FloorCount − 3) × ball height. Example: 4 rows with a ball height of 10
            // give 10.
            World.Phisics.CameraTransform.position = new Vector3(World.Phisics.CameraTransform.position.x, Convert.ToInt32((HardManager.FloorCount - 3) * World.Phisics.BallSize.y), World.Phisics.CameraTransform.position.z);
        }

        /// <summary>
        /// Добавляет очки за каждый удаленный объект
        /// </summary>
        /// <param name="score">Количество очков</param>
        public void AppendScore(int score) {
            // Takes the same lock as Load and Save, so the score is not changed while a snapshot
            // is read or written.
            lock (this) {
                Score += score;
            }
        }
        /// <summary>
        /// Добавление пола в игру
        /// </summary>
        /// <param name="types">шары для ручного добваления</param>
        public void AppendFloor(List<BallType?> types = null) {
            // Placement uses FloorCount as it stands before HardManager.AppendFloor runs at the
            // end. Example: FloorCount 4, ball height 10, HalfHeight 40 and multiplier 1 put the
            // floor at 3 × 10 + 40 − 12 = 58.
            lock (this) {
                var newFloorBalls = new List<Ball>();
                World.Phisics.FloorTransform.position = new Vector3(
                    World.Phisics.FloorTransform.position.x,
                    Convert.ToInt32(
                        (HardManager.FloorCount - 1) *
                        World.Phisics.BallSize.y +
                        World.Phisics.HalfHeight -
                        12 * Ball.BallsSizeMultiplier
                    ),
                    World.Phisics.FloorTransform.position.z
                );
                // A normal new row (types null) snaps the camera to (FloorCount − 3) ball heights,
                // then animates it two ball heights over 500 and plays a sound, and only when
                // FloorCount is above 0. A row of explicit types sets the camera to (FloorCount −
                // 2) ball heights with no animation or sound.
                if (types == null) {
                    if (HardManager.FloorCount > 0) {
                        World.Phisics.CameraTransform.position = new Vector3(
                            World.Phisics.CameraTransform.position.x,
                            Convert.ToInt32((HardManager.FloorCount - 3) * World.Phisics.BallSize.y),
                            World.Phisics.CameraTransform.position.z
                        );
                        World.Instance.Cicle.AppendDestinationUpdate(
                            Camera.main.gameObject,
                            500,
                            World.Phisics.BallSize.y * 2,
                            null,
                            false
                        );
                        World.Audios.PlayNextFloor();                        
                    }
                }
                else {
                    World.Phisics.CameraTransform.position = new Vector3(
                        World.Phisics.CameraTransform.position.x,
                        Convert.ToInt32((HardManager.FloorCount - 2) * World.Phisics.BallSize.y),
                        World.Phisics.CameraTransform.position.z
                    );
                }

                // The new row sits half a ball below the floor transform.
                float floorsY = Convert.ToInt32(World.Phisics.FloorTransform.position.y - World.Phisics.BallSize.y / 2); //Различные состояние в чет и нечет
                // Odd rows start a full ball width in from the left edge and hold Size.x − 1
                // balls. Even rows start half a width in and hold Size.x balls. Example: Size.x 8,
                // width 10 and HalfWidth 40 give an odd row of 7 balls from −30 and an even row of
                // 8 from −35.
                float floorsX = Convert.ToInt32((HardManager.FloorCount % 2 == 1 ? World.Phisics.BallSize.x : World.Phisics.BallSize.x / 2) - World.Phisics.HalfWidth);
                float floorsXTo = HardManager.FloorCount % 2 == 1 ? World.Phisics.Size.x - 1 : World.Phisics.Size.x;
                // When types is given, it is indexed by column and needs an entry for each column.
                // A null entry leaves that position empty.
                for (var i = 0; i < floorsXTo; i++) {
                    Ball ball = null;
                    if (types == null) {
                        ball = Ball.CreateBall(HardManager.GetNextBall(false), null);
                    }
                    else {
                        if (!types[i].HasValue) continue;
                        ball = Ball.CreateBall(types[i].GetValueOrDefault(), null);
                    }
                    ball.CachedTransform.position = new Vector2(i * World.Phisics.BallSize.x + floorsX, floorsY);
                    ball.CachedRigidBody.isKinematic = false;
                    ball.CachedCollider2D.isTrigger = false;
                    ball.SetFloor();
                    newFloorBalls.Add(ball);
                }

                // Previous floor balls are released from floor duty and their chains are rebound
                // before Lines is replaced by the new row.
                lock (World.Instance.Cicle.BallContainer) {
                    if (Lines.Count > 0) {
                        foreach (var ball in Lines) {
                            ball.UnsetFloor();
                        }
                        Chains.ReboundFloor(Lines);
                        Lines.Clear();
                    }

                    Lines = newFloorBalls;
                }

                // Called last, after the row has been built from the old FloorCount.
                HardManager.AppendFloor();
            }
        }

        /// <summary>
        /// Добавляет комбо для удаленных объектов
        /// </summary>
        /// <param name="count">Количество</param>
        /// <param name="type">Тип объекта</param>
        /// <returns>Возвращает множитель очков за всю комбо очередь</returns>
        public int AppendCombo(int count, BallType type) {
            // Example: a first call with count 1 gives 0 and shows nothing. A second call within
            // 1.9 s gives 1, shows "COMBO x 1" and adds 50 × Multiplier.
            DateTime now = DateTime.Now;
            if ((now - _prevComboTime).TotalMilliseconds > 1900) {
                _comboCount = -1;
                _addedBomb = false;
                _appendExtra1 = false;
                _appendExtra2 = false;
                _appendExtra3 = false;
                World.Gui.ComboText.enabled = false;
            }
            _prevComboTime = now;

            _comboCount += count;
            if (_comboCount > 0) {
                World.Gui.ComboText.fontSize = 10;
                World.Gui.ComboText.text = "COMBO x " + _comboCount;
                World.Gui.ComboText.enabled = true;
                // PlayCombo receives a zero-based index, so a combo of 1 plays index 0.
                World.Audios.PlayCombo(_comboCount - 1);
            }

            if (_comboCount > 0) {
                // The bonus is fixed per call while in a combo, whatever the count. A Multiplier
                // of 1.5 adds 75.
                AppendScore(Convert.ToInt32(50f * HardManager.Multiplier));
            }

            // Rewards escalate by threshold, and each fires once per chain: above 2 a bomb, above
            // 4 one coin and an electro ball, above 6 two coins and the boom control, above 8
            // three coins and a bomb as the last queued ball.
            if (_comboCount > 2 && !_addedBomb) {
                AppendRandomBomb(BallType.Bomb);
                _addedBomb = true;
            }
            if (_comboCount > 4 && !_appendExtra1) {
                HardManager.AppendCoins(1);
                _appendExtra1 = true;
                World.Audios.PlayGetMoney();
                AppendRandomBomb(BallType.Electro);
            }
            if (_comboCount > 6 && !_appendExtra2) {
                HardManager.AppendCoins(2);
                _appendExtra2 = true;
                World.Audios.PlayGetMoney();
                World.Gui.SetBoomVisible(true);
            }

            if (_comboCount > 8 && !_appendExtra3) {
                HardManager.AppendCoins(3);
                _appendExtra3 = true;
                World.Audios.PlayGetMoney();
                World.StaticRenderer.SetBombeAsLast();
            }

            return _comboCount;
        }

        /// <summary>
        /// Starts at a random index and scans downward, then upward if needed, for a ball that is
        /// live, not already a bomb, not part of the floor and not Immortal. With no balls at all,
        /// indexing the empty array throws and the catch only logs it, so nothing is armed.
        /// </summary>
        public void AppendRandomBomb(BallType bombType) {
            try {
                var startIndex = World.StaticRenderer.Rand.Next(0, World.Balls.Count);
                Ball candidate = null;
                var balls = World.Balls.Values.ToArray();
                for (var i = startIndex; i >= 0; i--) {
                    candidate = balls[i];
                    if (candidate == null || candidate.IsDestroyed || candidate.IsBomb || candidate.IsFloor || candidate.BallType == BallType.Immortal) {
                        candidate = null;
                        continue;
                    }
                    break;
                }
                if (candidate == null) {
                    for (var i = startIndex; i < balls.Length; i++) {
                        candidate = balls[i];
                        if (candidate == null || candidate.IsDestroyed || candidate.IsBomb || candidate.IsFloor || candidate.BallType == BallType.Immortal) {
                            candidate = null;
                            continue;
                        }
                        break;
                    }
                }
                // The chosen ball is armed with the requested type and tracked so UpdateBombList
                // ticks it.
                if (candidate != null) {
                    candidate.SetAsBomb(bombType);
                    _bombList.Add(candidate);
                }
            }
            catch (Exception ex) {
                Debug.Log(ex.Message);
            }
        }

        /// <summary>
        /// True once a chain has at least one counted removal beyond the first.
        /// </summary>
        public bool InComboProcess() {
            return _comboCount > 0;
        }

        public bool IsBombFound() {
            return _bombList.Count > 0;
        }

        /// <summary>
        /// Passes each armed bomb to Chains.DestroyBomb with a fresh list and true. _bombList
        /// itself is not cleared here.
        /// </summary>
        public void DestroyBomb() {
            for (var i = 0; i < _bombList.Count; i++) {
                var bomb = _bombList[i];
                Chains.DestroyBomb(bomb, new List<int>(), true);
            }
        }

        /// <summary>
        /// Disarms every tracked ball and forgets them, so UpdateBombList has nothing left to tick.
        /// </summary>
        public void StopBombs() {
            for (var i = 0; i < _bombList.Count; i++) {
                _bombList[i].IsBomb = false;
            }

            _bombList.Clear();
        }

        /// <summary>
        /// Time of the last bomb tick. Ticks are at least 500 ms apart.
        /// </summary>
        private DateTime _prevBombTick;

        public void UpdateBombList(DateTime now) {
            if (_bombList.Count == 0) {
                return;
            }

            if ((now - _prevBombTick).TotalMilliseconds < 500) {
                return;
            }

            // Finished bombs are removed in place. Stepping i back keeps the loop on the element
            // that slid into the removed slot.
            for (var i = 0; i < _bombList.Count; i++) {
                if (!_bombList[i].UpdateBomb()) {
                    _bombList.RemoveAt(i);
                    i--;
                }
            }

            // каждый тик нужно запускать звук отсечки.
            if (_bombList.Count > 0) {
                World.Audios.PlayBombTick();
            }

            // Updated only when a tick actually ran, so skipped calls do not push the next tick
            // back.
            _prevBombTick = now;
        }

        /// <summary>
        /// Separate throttles: 800 ms between paid special shots and 150 ms between any two
        /// launches.
        /// </summary>
        private DateTime _prevSpecBall;
        private DateTime _prevForceBall;
        public void ForceBall(Vector2 destination) {
            // BeginGame and closing the ball change menu happen on every call that passes the
            // throttle, even when the tap is below the launcher and no ball is fired.
            if ((DateTime.Now - _prevForceBall).TotalMilliseconds < 150) {
                return;
            }
            _prevForceBall = DateTime.Now;

            HardManager.BeginGame();

            World.StaticRenderer.DisableBallChangeMenu();
            Vector2 launcherPosition = World.StaticRenderer.EmptyBallTransform.position;
            if (destination.y > launcherPosition.y) {
                var type = HardManager.ForceBall();
                // In roll mode, types at or above ColorMax cost coins: Multi 2, Bomb 10, Electro
                // 14. Other special types cost nothing. Without enough coins an error text shows,
                // the roll resets and nothing launches.
                if (World.StaticRenderer.IsRollType() && (byte)type >= World.StaticRenderer.ColorMax) {
                    if ((DateTime.Now - _prevSpecBall).TotalMilliseconds < 800) {
                        return;
                    }
                    // The 800 ms timer is restarted before payment is checked, so a refused
                    // purchase also delays the next attempt.
                    _prevSpecBall = DateTime.Now;

                    var cost = 0;
                    switch (type) {
                        case BallType.Multi:
                            cost = 2;
                            break;
                        case BallType.Bomb:
                            cost = 10;
                            break;
                        case BallType.Electro:
                            cost = 14;
                            break;
                    }

                    if (cost > 0) {
                        var price = World.Gui.CreateMoneyPrefab(new Vector2(0, -300)).GetComponent<Text>();
                        price.transform.gameObject.GetComponent<Rigidbody2D>().AddForce(new Vector2(0, 800), ForceMode2D.Force);
                        if (GameCenterHelper.GetCoins() >= cost) {
                            GameCenterHelper.AddCoins(-cost);
                            price.text = cost.ToString();
                        }
                        else {
                            price.text = TranslateHelper.GetTextValue("Errors_NoMoney");
                            World.StaticRenderer.RollToDefault();
                            return;
                        }
                    }
                }
                // A pending row is added before the launch, so the new ball flies into the updated
                // layout.
                if (HardManager.IsFloorAppend) {
                    AppendFloor();
                }
                // The direction is normalized, and the ball spawns one ball height from the
                // launcher along it.
                Vector2 force = (destination - launcherPosition).normalized;

                var ball = Ball.CreateBall(type, null);
                ball.CachedTransform.position = launcherPosition + force * World.Phisics.BallSize.y;
                ball.CachedRigidBody.isKinematic = false;
                ball.CachedCollider2D.isTrigger = false;

                // Impulse strength depends on the pack: 6500 for pack 3, 3800 for packs 0 and 1,
                // and 3400 otherwise. Example: a straight-up shot in pack 0 gets an impulse of (0,
                // 3800).
                if (PackManager.CurentPackId == 3) {
                    ball.CachedRigidBody.AddForce(force * 6500, ForceMode2D.Impulse);
                }
                else if (PackManager.CurentPackId == 0) {
                    ball.CachedRigidBody.AddForce(force * 3800, ForceMode2D.Impulse);
                }
                else if (PackManager.CurentPackId == 1) {
                    ball.CachedRigidBody.AddForce(force * 3800, ForceMode2D.Impulse);
                }

                else {
                    ball.CachedRigidBody.AddForce(force * 3400, ForceMode2D.Impulse);
                }

                ball.IsFloor = false;
                ball.SplashPlayCount = 0;
                ball.IsForce = true;
                // Electro and bomb balls get a particle child parented to the ball, so the effect
                // moves with it.
                if (ball.BallType == BallType.Electro) {
                    var child = (GameObject)UnityEngine.Object.Instantiate(World.Prefabs.Factory.ElectricityChildBallPrefab, ball.gameObject.transform.position, new Quaternion(90, 0, 0, 0));
                    ball.ApplyEffect(child);
                    child.transform.parent = ball.gameObject.transform;
                    child.GetComponent<ParticleSystem>().Play();
                }
                else if (ball.BallType == BallType.Bomb) {
                    var child = (GameObject)UnityEngine.Object.Instantiate(World.Prefabs.Factory.BombChildBallPrefab, ball.gameObject.transform.position, new Quaternion(90, 0, 0, 0));
                    ball.ApplyEffect(child);
                    child.transform.parent = ball.gameObject.transform;
                    child.GetComponent<ParticleSystem>().Play();
                }

                // The next launcher ball is prepared only after a successful launch.
                HardManager.SetNextSphere();
            }
        }

        /// <summary>
        /// Walks a ToList copy of World.Balls while destroying, then clears the dictionary and bomb
        /// list under the lock. Lines, Joints and Chains are cleared after the lock is released. A
        /// failure inside GC.Collect is logged and rethrown.
        /// </summary>
        public void Dispose() {
            lock (this) {
                foreach (var ball in World.Balls.Values.ToList()) {
                    if (ball != null) {
                        ball.DefaultDestroyBall(false);
                    }
                }
                World.Balls.Clear();
                _bombList.Clear();
            }
            Lines.Clear();
            Joints.Clear();
            Chains.Clear();
            try {
                GC.Collect();
            }
            catch (Exception ex) {

                Debug.Log(ex.Message);
                throw;
            }
        }
    }
}
