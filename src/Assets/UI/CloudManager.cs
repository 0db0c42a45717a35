/*
 * Cloud backup screen that keeps progress in two Google Play saved-game snapshots. Slot "0" holds
 * a 12-byte header (DateTime ticks as Int64, coins as Int32) followed by one star byte per level.
 * Slot "1" holds the signature bytes. RefreshManager starts loading both; the load callback turns
 * the snapshot name into a slot, records success in _connected, keeps the bytes and shows date and
 * coins. RestoreButton writes those bytes back into local prefs, SaveButton builds the same layout
 * from local progress and uploads both snapshots, and both refuse while _connected is false.
 */
using System;
using System.Collections.Generic;
using Assets.Game;
using Assets.Game.Tools;
using Assets.Helpers;
using Assets.Helpers.Contracts;
using Assets.UI.Base;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.UI
{
    public class CloudManager : MonoBehaviour, IManager
    {
        private Text _cloudText;
        /// <summary>
        /// Raw slot-0 bytes from the last load or save; null when the cloud slot was empty.
        /// </summary>
        private byte[] _loadBytes;
        /// <summary>
        /// Raw slot-1 bytes; restored as a Base64 string and taken on save from the Base64 string
        /// under the "Signature" key.
        /// </summary>
        private byte[] _signature;
        private DateTime _date;
        private int _coins;
        /// <summary>
        /// Set by each load callback, true on success and false on failure, so the last callback to
        /// arrive decides whether Save and Restore proceed.
        /// </summary>
        private bool _connected;

        public void RefreshManager()
        {
            UnityUiHelper.Subscribe(gameObject, OnClick);

            UnityUiHelper.SetColor(gameObject);

            TranslateHelper.Translate(gameObject, true);

            _cloudText = gameObject.transform.FindChild("CloudText").GetComponent<Text>();
            // Placeholder until a load callback replaces it.
            _cloudText.text = "Connecting ...";
            LoadData();
        }
        void LoadData()
        {
            try
            {
                // Removing before adding keeps a single handler when RefreshManager runs again;
                // both slot loads report through it, and an exception while starting either shows
                // the load error.
                GooglePlaySavedGamesManager.ActionGameSaveLoaded -= OnSnapshotLoaded;
                GooglePlaySavedGamesManager.ActionGameSaveLoaded += OnSnapshotLoaded;
                GooglePlaySavedGamesManager.Instance.LoadSpanshotByName("0");
                GooglePlaySavedGamesManager.Instance.LoadSpanshotByName("1");
            }
            catch
            {
                ErrorData();
            }
        }
        /// <summary>
        /// Snapshots are named after their slot.
        /// </summary>
        void OnSnapshotLoaded(GP_SpanshotLoadResult result)
        {
            // A snapshot name that is not an integer makes int.Parse throw here.
            OnStateLoaded(result.IsSucceeded, int.Parse(result.Snapshot.Name), result.Snapshot.bytes);
        }

        void OnSnapshotSaved(GP_SpanshotLoadResult result)
        {
            OnStateSaved(result.IsSucceeded, int.Parse(result.Snapshot.Name));
        }

        /// <summary>
        /// Each upload reports here, so after a save the text reflects whichever of the two
        /// snapshots reported last.
        /// </summary>
        public void OnStateSaved(bool success, int slot)
        {
            if (success)
            {
                _cloudText.text = "Data saved";
            }
            else
            {
                _cloudText.text = "Save error\r\nTry again late";
            }
        }

        /// <summary>
        /// Slot 0 with empty data clears _loadBytes so Restore reports Data not found; otherwise
        /// the bytes are kept and the header parsed. Slot 1 stores the bytes as the signature, even
        /// when empty; other slots change only _connected.
        /// </summary>
        public void OnStateLoaded(bool success, int slot, byte[] data)
        {
            if (success)
            {
                _connected = true;
                if (slot == 0)
                {
                    if (data == null || data.Length == 0)
                    {
                        _cloudText.text = "Cloud empty";
                        _loadBytes = null;
                    }
                    else
                    {
                        try
						{
                            // Assigned before parsing, so _loadBytes keeps the data even if a
                            // header read below throws.
                            _loadBytes = data;
                            // BitConverter reads in the machine's byte order; with 10 bytes the
                            // ticks read works, but the coin read at offset 8 throws and Data
                            // corrupt is shown.
                            _date = new DateTime(BitConverter.ToInt64(_loadBytes, 0));
                            _coins = BitConverter.ToInt32(_loadBytes, 8);

                            _cloudText.text = _date.ToShortDateString() + "\r\nCoins\r\n" + _coins;


                        }
                        catch
						{
                            _cloudText.text = "Data corrupt";
						}
                    }
                }
                else if (slot == 1)
                {
                    _signature = data;
                }
            }
            else
            {
                // A failed load of either slot clears _connected even if the other slot loaded.
                _connected = false;
                ErrorData();
            }
        }
        void ErrorData()
        {
            _cloudText.text = "Load error\r\nTry again late";
        }

        public void OnClick(GameObject obj)
        {

            if (obj == null)
            {
                return;
            }
            switch (obj.name)
            {
                case "RestoreButton":
                    try
                    {
                        if (!_connected)
                        {
                            _cloudText.text = "Restore error\r\nMissing connection";
                            break;
                        }
                        if (_loadBytes == null)
                        {
                            _cloudText.text = "Restore error\r\nData not found";
                            break;
                        }
                        // Offset 12 skips the header; each call's returned offset feeds the next,
                        // so the loops must follow the save order: worlds 0 to 3 within each mode,
                        // modes Easy, Medium, Hard, NightMare.
                        var offset = 12;
                        // Length picks the layout: under 400 bytes, four Easy blocks of 96 levels
                        // (12 + 4 × 96 = 396 bytes); under 800, four Easy blocks of LevelCount;
                        // otherwise all sixteen blocks SaveButton writes.
                        if (_loadBytes.Length < 400)
                        {
                            for (byte i = 0; i < 4; i++)
                            {
                                offset = GameCenterHelper.SaveNextStarsFromBytes(i, HardMode.Easy, 96, offset, _loadBytes);
                            }
                        }
                        else if (_loadBytes.Length < 800)
                        {
                            for (byte i = 0; i < 4; i++)
                            {
                                offset = GameCenterHelper.SaveNextStarsFromBytes(i, HardMode.Easy, LevelSelectorManager.LevelCount, offset, _loadBytes);
                            }
                        }
                        else
                        {
                            for (byte i = 0; i < 4; i++)
                            {
                                offset = GameCenterHelper.SaveNextStarsFromBytes(i, HardMode.Easy, LevelSelectorManager.LevelCount, offset, _loadBytes);
                            }
                            for (byte i = 0; i < 4; i++)
                            {
                                offset = GameCenterHelper.SaveNextStarsFromBytes(i, HardMode.Medium, LevelSelectorManager.LevelCount, offset, _loadBytes);
                            }
                            for (byte i = 0; i < 4; i++)
                            {
                                offset = GameCenterHelper.SaveNextStarsFromBytes(i, HardMode.Hard, LevelSelectorManager.LevelCount, offset, _loadBytes);
                            }
                            for (byte i = 0; i < 4; i++)
                            {
                                offset = GameCenterHelper.SaveNextStarsFromBytes(i, HardMode.NightMare, LevelSelectorManager.LevelCount, offset, _loadBytes);
                            }
                        }
                        
                        // A signature failure is only logged, so the level data restored above is
                        // still saved.
                        if (_signature != null)
                        {
                            try
							{
                                SecurePrefs.SecureItems.LoadSignature(Convert.ToBase64String(_signature), true);
                            }
                            catch (Exception e)
                            {
                                Debug.Log(e.Message);
                            }
                        }

                        // Current levels are reset, both pref stores flushed and purchases
                        // reconnected; any exception before this point shows Data corrupt.
                        GameCenterHelper.RestoreDefaultCurrentLevels();

                        PlayerPrefs.Save();
                        ObscuredPrefs.Save();

                        PurchaseHelper.Connect();
                        
                        _cloudText.text = "Data restored";
                    }
                    catch 
                    {
                        _cloudText.text = "Restore error\r\nData corrupt";
                    }
                    break;
                case "SaveButton":
                    {
                        try
                        {
                            if (!_connected)
                            {
                                _cloudText.text = "Save error\r\nMissing connection";
                                break;
                            }

                            // Layout: 8 bytes of local DateTime.Now ticks, then the coin bytes
                            // read back as an Int32 at offset 8, then one star byte per level.
                            var saveBytes = new List<byte>();
                            saveBytes.AddRange(BitConverter.GetBytes(DateTime.Now.Ticks));
                            saveBytes.AddRange(BitConverter.GetBytes(GameCenterHelper.GetCoins()));

                            // Sixteen blocks of LevelCount levels in mode-then-world order,
                            // matching the Restore loops; the total 12 + 16 × LevelCount selects
                            // the full layout there only when it reaches 800.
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
                                // Each star count is truncated to a single byte.
                                saveBytes.Add((byte)levels[i].Stars);
                            }

                            // Replaces the cached load so a later Restore on this screen uses the
                            // data just saved.
                            _loadBytes = saveBytes.ToArray();

                            // Without the key, _signature keeps whatever slot 1 loaded, or null.
                            if (ObscuredPrefs.HasKey("Signature"))
                            {
                                _signature = Convert.FromBase64String(ObscuredPrefs.GetString("Signature"));
                            }

                            // Handler swapped as in LoadData; each of the two uploads reports
                            // through OnSnapshotSaved.
                            GooglePlaySavedGamesManager.ActionGameSaveResult -= OnSnapshotSaved;
                            GooglePlaySavedGamesManager.ActionGameSaveResult += OnSnapshotSaved;
                            GooglePlaySavedGamesManager.Instance.CreateNewSnapshot("0", "Levels", null, _loadBytes, 0);
                            GooglePlaySavedGamesManager.Instance.CreateNewSnapshot("1", "Signature", null, _signature, 0);
                        }
                        catch
                        {
                            _cloudText.text = "Save error\r\nTry again late";
                        }
                        break;
                    }
                    
                case "BackButton":
                    World.Instance.Cicle.StateChange(GameState.Splash, null, null);
                    break;
            }
        }
        /// <summary>
        /// Returns null for every slot and data pair.
        /// </summary>
        public byte[] OnStateConflict(int slot, byte[] localData, byte[] serverData)
        {
            return null;
        }
    }
}
