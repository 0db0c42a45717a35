/*
 * Opens Google Play leaderboards and the saved-games screen, and moves level stars and a signature
 * between the device and a cloud snapshot. Each public entry point works directly when the Google
 * Play connection is already up; otherwise it subscribes a one-shot handler, starts a connection
 * and continues from that handler on success. Leaderboards submit the locally stored score before
 * showing the board, choosing between two board ids per category by a score threshold. Saving
 * packs a tick stamp, coins and one star byte per level into a CloudInfo. Loading reads the stars
 * back in the same difficulty and group order, then restores the signature.
 */
namespace Assets.Helpers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Assets.Game.DataContracts;
    using Assets.Game.Enums;
    using Assets.Game.Serialization;
    using Assets.Game.Tools;
    using Assets.Helpers.Contracts;

    using Assets.UI;
    using CodeStage.AntiCheat.ObscuredTypes;

    using UnityEngine;

    public static class GooglePlayServicesHelper
    {
        /// <summary>
        /// Holds the requested category across the asynchronous connect, because the connection
        /// callback carries no leaderboard type; a later call overwrites an earlier pending one.
        /// </summary>
        private static LeaderBoardType _typeToShow;

        private static ObscuredString ArchivedStarsReportId = "CggIiNmQyGgQAhAi";

        private static ObscuredString ArchivedStarsReportIdNew = "CggIiNmQyGgQAhAl";

        private static ObscuredString RichestPlayerId = "CggIiNmQyGgQAhAJ";

        private static ObscuredString RichestPlayerIdNew = "CggIiNmQyGgQAhAk";

        private static ObscuredString PointsPlayerId = "CggIiNmQyGgQAhAP";

        private static ObscuredString PointsPlayerIdNew = "CggIiNmQyGgQAhAm";

        /// <summary>
        /// Picks a score and board id for the category, submits the score only when positive, then
        /// shows that board. Unknown types return without showing anything.
        /// </summary>
        private static void ShowLeaderboardsWindow(LeaderBoardType type)
        {
            ObscuredString leaderboardId;
            ObscuredLong score;

            switch (type)
            {
                case LeaderBoardType.Coins:
                    // The coin value is cast to int before being widened into the obscured long
                    // that is submitted.
                    score = (int) SecurePrefs.SecureItems.Coins;
                    leaderboardId = RichestPlayerId;
                    // For example, 150000 coins goes to the second board id and 250000 stays on
                    // the first.
                    if (score < 200000)
                    {
                        leaderboardId = RichestPlayerIdNew;
                    }

                    break;
                case LeaderBoardType.Points:
                    score = SecurePrefs.SecureItems.MaxPoints;
                    leaderboardId = PointsPlayerId;
                    // The board is chosen by MaxPointLevel below 150, while the submitted score is
                    // MaxPoints.
                    if (SecurePrefs.SecureItems.MaxPointLevel < 150)
                    {
                        leaderboardId = PointsPlayerIdNew;
                    }

                    break;
                case LeaderBoardType.Stars:
                    score = GameCenterHelper.GetAchivedStars();
                    leaderboardId = ArchivedStarsReportId;
                    if (score < 4000)
                    {
                        leaderboardId = ArchivedStarsReportIdNew;
                    }

                    break;
                default:
                    return;
            }

            if (score > 0)
            {
                GooglePlayManager.Instance.SubmitScoreById(leaderboardId, score);
            }

            GooglePlayManager.Instance.ShowLeaderBoardById(leaderboardId);
        }

        /// <summary>
        /// Removes itself first so it runs once per connection attempt; a failed connection ends
        /// silently with nothing shown.
        /// </summary>
        private static void OnLeaderBoardConnected(GooglePlayConnectionResult result)
        {
            GooglePlayConnection.ActionConnectionResultReceived -= OnLeaderBoardConnected;
            if (!result.IsSuccess)
            {
                return;
            }

            ShowLeaderboardsWindow(_typeToShow);
        }

        public static void ShowLeaderboards(LeaderBoardType type)
        {
            _typeToShow = type;

            if (GooglePlayConnection.State == GPConnectionState.STATE_CONNECTED)
            {
                ShowLeaderboardsWindow(_typeToShow);
                return;
            }

            // Removing before adding keeps a single subscription when this is called repeatedly
            // before the connection result arrives.
            GooglePlayConnection.ActionConnectionResultReceived -= OnLeaderBoardConnected;
            GooglePlayConnection.ActionConnectionResultReceived += OnLeaderBoardConnected;
            GooglePlayConnection.Instance.Connect();
        }

        public static void ShowSavedGames()
        {
            if (GooglePlayConnection.State == GPConnectionState.STATE_CONNECTED)
            {
                ShowSavedGamesWindow();
                return;
            }

            GooglePlayConnection.ActionConnectionResultReceived -= OnSavedGamesConnected;
            GooglePlayConnection.ActionConnectionResultReceived += OnSavedGamesConnected;
            GooglePlayConnection.Instance.Connect();
        }

        private static void OnSavedGamesConnected(GooglePlayConnectionResult result)
        {
            GooglePlayConnection.ActionConnectionResultReceived -= OnSavedGamesConnected;
            if (!result.IsSuccess)
            {
                return;
            }

            ShowSavedGamesWindow();
        }

        /// <summary>
        /// Re-attaches the three snapshot handlers without duplicates on each call, then opens the
        /// saved-games UI, whose load and new-save choices arrive through those handlers.
        /// </summary>
        private static void ShowSavedGamesWindow()
        {
            GooglePlaySavedGamesManager.ActionConflict -= GooglePlaySavedGamesManager_ActionConflict;
            GooglePlaySavedGamesManager.ActionConflict += GooglePlaySavedGamesManager_ActionConflict;
            GooglePlaySavedGamesManager.ActionGameSaveLoaded -= ActionGameSaveLoaded;
            GooglePlaySavedGamesManager.ActionGameSaveLoaded += ActionGameSaveLoaded;
            GooglePlaySavedGamesManager.ActionNewGameSaveRequest -= ActionNewGameSaveRequest;
            GooglePlaySavedGamesManager.ActionNewGameSaveRequest += ActionNewGameSaveRequest;
            GooglePlaySavedGamesManager.Instance.ShowSavedGamesUI("See My Saves", 5, true, true);
        }

        private static void GooglePlaySavedGamesManager_ActionConflict(GP_SnapshotConflict obj)
        {
        }

        /// <summary>
        /// Restores progress from a chosen snapshot. Any exception during parsing is logged and
        /// aborts before prefs are saved, so a partial restore is never persisted.
        /// </summary>
        private static void ActionGameSaveLoaded(GP_SpanshotLoadResult result)
        {
            if (result.IsSucceeded)
            {
                try
                {
                    var snapshotBytes = result.Snapshot.bytes;
                    // An empty snapshot is reported as unavailable rather than parsed.
                    if (snapshotBytes.Length == 0)
                    {
                        AndroidMessage.Create("Google Play Services", "Service Unavailable");
                        return;
                    }

                    CloudInfo data = snapshotBytes.DeSerializeOne<CloudInfo>();

                    byte[] bytes = data.LoadBytes.ToArray();
                    // Offset 12 steps past the header GetSavedData writes before the star bytes (8
                    // bytes of DateTime ticks, then the coin bytes), so coins are not restored
                    // from the snapshot. Each call returns the offset after the group it consumed.
                    int offset = 12;

                    // Difficulty and group order (Easy, Medium, Hard, NightMare; groups 0 to 3)
                    // must match the order GetSavedData appends levels, or stars land on the wrong
                    // levels.
                    for (int i = 0; i < 4; i++)
                    {
                        offset = GameCenterHelper.SaveNextStarsFromBytes(i, HardMode.Easy, LevelSelectorManager.LevelCount, offset, bytes);
                    }

                    for (int i = 0; i < 4; i++)
                    {
                        offset = GameCenterHelper.SaveNextStarsFromBytes(i, HardMode.Medium, LevelSelectorManager.LevelCount, offset, bytes);
                    }

                    for (int i = 0; i < 4; i++)
                    {
                        offset = GameCenterHelper.SaveNextStarsFromBytes(i, HardMode.Hard, LevelSelectorManager.LevelCount, offset, bytes);
                    }

                    for (int i = 0; i < 4; i++)
                    {
                        offset = GameCenterHelper.SaveNextStarsFromBytes(i, HardMode.NightMare, LevelSelectorManager.LevelCount, offset, bytes);
                    }

                    if (data.Signature != null)
                    {
                        SecurePrefs.SecureItems.LoadSignature(Convert.ToBase64String(data.Signature.ToArray()), true);
                    }
                }
                catch (Exception ex)
                {
                    Debug.Log(ex.Message);
                    return;
                }

                // Runs only after a successful parse. It resets current levels, flushes both pref
                // stores to disk, then connects purchases.
                GameCenterHelper.RestoreDefaultCurrentLevels();
                PlayerPrefs.Save();
                ObscuredPrefs.Save();

                PurchaseHelper.Connect();

                return;
            }

            AndroidMessage.Create("Google Play Services", "Service Temporarily Unavailable");
        }

        /// <summary>
        /// Builds and uploads a new snapshot when the user asks for a new save. Any failure while
        /// collecting data is logged and shown as a service message.
        /// </summary>
        private static void ActionNewGameSaveRequest()
        {
            try
            {
                // Range with int arguments excludes the upper bound, so the suffix is 1 to 280.
                var name = "snapshotTemp-" + UnityEngine.Random.Range(1, 281);

                string time = "Modified data at: " + DateTime.Now.ToString("MM/dd/yyyy H:mm:ss");

                // Played time is the milliseconds elapsed since the recorded first game start.
                long playedTime = Convert.ToInt64((DateTime.Now - GameCenterHelper.GetFirstGameStart()).TotalMilliseconds);
                var screenshot = GetScreenshot();

                GooglePlaySavedGamesManager.ActionGameSaveResult -= ActionGameSaveResult;
                GooglePlaySavedGamesManager.ActionGameSaveResult += ActionGameSaveResult;
                GooglePlaySavedGamesManager.Instance.CreateNewSnapshot(name, time, screenshot, GetSavedData(), playedTime);
            }
            catch (Exception ex)
            {
                Debug.Log(ex.Message);
                AndroidMessage.Create("Google Play Services", "Service Temporarily Unavailable");
                return;
            }
        }

        private static void ActionGameSaveResult(GP_SpanshotLoadResult result)
        {
        }

        /// <summary>
        /// Layout: 8 bytes of DateTime ticks, the bytes of the coin value, then one byte per level
        /// star for groups 0 to 3 of Easy, Medium, Hard and NightMare in that order. This is the
        /// order ActionGameSaveLoaded reads back.
        /// </summary>
        private static byte[] GetSavedData()
        {
            List<byte> bytes = new List<byte>();
            bytes.AddRange(BitConverter.GetBytes(DateTime.Now.Ticks));
            bytes.AddRange(BitConverter.GetBytes(GameCenterHelper.GetCoins()));

            var levels = GameCenterHelper.GetLevels(0, HardMode.Easy, LevelSelectorManager.LevelCount);
            levels.AddRange(GameCenterHelper.GetLevels(1, HardMode.Easy, LevelSelectorManager.LevelCount));
            levels.AddRange(GameCenterHelper.GetLevels(2, HardMode.Easy, LevelSelectorManager.LevelCount));
            levels.AddRange(GameCenterHelper.GetLevels(3, HardMode.Easy, LevelSelectorManager.LevelCount));
            levels.AddRange(GameCenterHelper.GetLevels(0, HardMode.Medium, LevelSelectorManager.LevelCount));
            levels.AddRange(GameCenterHelper.GetLevels(1, HardMode.Medium, LevelSelectorManager.LevelCount));
            levels.AddRange(GameCenterHelper.GetLevels(2, HardMode.Medium, LevelSelectorManager.LevelCount));
            levels.AddRange(GameCenterHelper.GetLevels(3, HardMode.Medium, LevelSelectorManager.LevelCount));
            levels.AddRange(GameCenterHelper.GetLevels(0, HardMode.Hard, LevelSelectorManager.LevelCount));
            levels.AddRange(GameCenterHelper.GetLevels(1, HardMode.Hard, LevelSelectorManager.LevelCount));
            levels.AddRange(GameCenterHelper.GetLevels(2, HardMode.Hard, LevelSelectorManager.LevelCount));
            levels.AddRange(GameCenterHelper.GetLevels(3, HardMode.Hard, LevelSelectorManager.LevelCount));
            levels.AddRange(GameCenterHelper.GetLevels(0, HardMode.NightMare, LevelSelectorManager.LevelCount));
            levels.AddRange(GameCenterHelper.GetLevels(1, HardMode.NightMare, LevelSelectorManager.LevelCount));
            levels.AddRange(GameCenterHelper.GetLevels(2, HardMode.NightMare, LevelSelectorManager.LevelCount));
            levels.AddRange(GameCenterHelper.GetLevels(3, HardMode.NightMare, LevelSelectorManager.LevelCount));

            for (int i = 0; i < levels.Count; i++)
            {
                // Each star count is truncated to one byte.
                bytes.Add((byte)levels[i].Stars);
            }

            // The stored base64 signature is kept as raw bytes beside the payload; loading
            // re-encodes it to base64 before handing it to LoadSignature.
            CloudInfo info = new CloudInfo
            {
                LoadBytes = bytes,
                Signature = new List<byte>(Convert.FromBase64String(ObscuredPrefs.GetString("Signature", null)))
            };

            return info.Serialize();
        }

        /// <summary>
        /// Returns a new 8 by 8 RGBA32 texture without mipmaps instead of capturing the screen.
        /// </summary>
        private static Texture2D GetScreenshot()
        {
            return new Texture2D(8, 8, TextureFormat.RGBA32, false);
        }
    }
}
