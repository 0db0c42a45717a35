/*
 * Shows a grid of level buttons for the current pack and mode. SetMode loads all level records,
 * works out the current and first-not-played levels and shows the page that holds the selection.
 * OnClick changes the selection or the page and starts play. The selection is capped at the first
 * not-played level, so later levels cannot be chosen. SetMode builds _levelButtons and _levels, so
 * page and level clicks need it to run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Assets.Packs;
using Assets.Helpers;
using Assets.Game;
using Assets.Helpers.Contracts;
using Assets.UI.Controls;
using Assets.UI.Base;

namespace Assets.UI
{
    public class LevelSelectorManager : MonoBehaviour, IManager
    {
        /// <summary>
        /// 192 levels at 12 per page make 16 pages, indexes 0..15, which matches the NextButton
        /// limit.
        /// </summary>
        public const int LevelOnPage = 12;
        public const int LevelCount = 192;

        private List<LevelInfo> _levels = null;
        /// <summary>
        /// -1 until SetMode runs; OnClick treats -1 as no cap on the selection.
        /// </summary>
        private int _firstNotPlayedLevel = -1;
        private int _currentLevel = 0;
        private int _currentPage = 0;
        private LevelButton[] _levelButtons = null;
        private int _selectedLevel = 0;
        private GameObject _playButton = null;
        private HardMode _mode = HardMode.Easy;


        public void SetMode(HardMode mode)
        {
            if (_levelButtons == null)
            {
                var buttons = new LevelButton[LevelOnPage];
                foreach (var b in this.gameObject.transform.GetComponentsInChildren<LevelButton>())
                {
                    // Button names are "Level" plus a one-based number. Remove(0, 5) strips
                    // "Level", so "Level7" goes to slot 6, and a non-number name throws.
                    int indx = Convert.ToInt32(b.gameObject.name.Remove(0, 5)) - 1;
                    buttons[indx] = b;
                }
                _levelButtons = buttons;
            }
            _mode = mode;
            _levels = GameCenterHelper.GetLevels(PackManager.CurentPackId, mode, LevelCount);
            _firstNotPlayedLevel = GameCenterHelper.GetFirstNotPlayed(PackManager.CurentPackId, mode);
            _currentLevel = GameCenterHelper.GetCurrentLevel(PackManager.CurentPackId, _mode);
            // A stored level ahead of progress, or one already at three stars, is replaced by the
            // first not-played level.
            if (_currentLevel > _firstNotPlayedLevel || GameCenterHelper.GetStarsCount(PackManager.CurentPackId, _mode, _currentLevel) == 3)                
                _currentLevel = _firstNotPlayedLevel;
            // -1 is what ArcadeButton stores. It is replaced by the first not-played level, which
            // is saved, and the mode is reloaded.
            if (_currentLevel == -1)
            {
                _currentLevel = _firstNotPlayedLevel;
                GameCenterHelper.SaveCurrentLevel(PackManager.CurentPackId, mode, _currentLevel);
                World.Instance.Cicle.ForceLoad(_mode);
            }
            _selectedLevel = _currentLevel;
            // Integer division: level 30 opens page 2, which shows levels 24..35.
            _currentPage = _currentLevel / LevelOnPage;
            FillCurrentPage();
        }

        public void RefreshManager()
        {
            try
            {
                this.gameObject.Subscribe(this.OnClick);
                this.gameObject.SetColor();
                // Children named "Level..." are skipped, so translation does not overwrite the
                // level buttons.
                foreach (Transform child in this.gameObject.transform.OfType<Transform>())
                {
                    if (child.gameObject.name.StartsWith("Level"))
                        continue;
                    child.gameObject.Translate();
                }
                if (_playButton == null)
                {
                    _playButton = gameObject.transform.FindChild("PlayButton").gameObject;
                }
            }
            catch(Exception ex)
            {
                UnityEngine.Debug.Log(ex.Message);
            }
        }

        private void ClearSelection()
        {
            foreach (LevelButton lb in _levelButtons)
            {
                lb.ChangeSelected(false);
            }
        }

        /// <summary>
        /// Page p shows _levels[p*12 .. p*12+11], each labelled with its number plus one. The
        /// selected level's button is highlighted, and Play is hidden when that level has three
        /// stars. If the selection is not on this page, Play keeps its old state.
        /// </summary>
        private void FillCurrentPage()
        {
            ClearSelection();
            int sIndex = _currentPage * LevelOnPage;
            for (int i = 0; i < _levelButtons.Length; ++i)
            {
                LevelInfo level = _levels[sIndex + i];                
                _levelButtons[i].SetLevel(level.Number + 1, level.Stars);
                if (_selectedLevel == level.Number)
                {
                    _levelButtons[i].ChangeSelected(true);
                    if (level.Stars == 3)
                    {
                        _playButton.SetActive(false);
                    }
                    else
                    {
                        _playButton.SetActive(true);
                    }
                }
            }
        }

        public void OnClick(GameObject obj)
        {
            try
            {
                if (obj == null || string.IsNullOrEmpty(obj.name))
                    return;

                if (obj.name.StartsWith("Level"))
                {
                    // On page 1, "Level3" gives 3-1+12 = 14. The result is capped at the first
                    // not-played level, and the page is worked out again from the selection, so a
                    // capped click can jump to another page.
                    int level = Convert.ToInt32(obj.name.Replace("Level", string.Empty)) - 1 + _currentPage * LevelOnPage;
                    if (level > _firstNotPlayedLevel && _firstNotPlayedLevel != -1)
                        _selectedLevel = _firstNotPlayedLevel;
                    else
                        _selectedLevel = level;
                    _currentPage = _selectedLevel / LevelOnPage;
                    FillCurrentPage();
                    return;
                }

                switch (obj.name)
                {
                    case "Replay":
                        GameCenterHelper.SaveCurrentLevel(PackManager.CurentPackId, _mode, _selectedLevel);
                        Assets.Game.World.Instance.Cicle.StateChange(Assets.Game.GameState.GameStarted, _mode, true);
                        break;
                    case "0_Point":
                    case "1_Point":
                    case "2_Point":
                    case "3_Point":
                    case "PlayButton":

                        // The stored current level is already selected: a restart is forced only
                        // when the loaded container is in a different mode. Any other selection is
                        // saved first and then started with a forced restart.
                        if (_selectedLevel == GameCenterHelper.GetCurrentLevel(PackManager.CurentPackId, _mode))
                        {                          
                            if (World.Instance.Cicle.BallContainer != null && World.Instance.Cicle.BallContainer.HardManager.Mode != _mode)
                            {
                                Assets.Game.World.Instance.Cicle.StateChange(Assets.Game.GameState.GameStarted, _mode, true);
                            }
                            else
                            {
                                Assets.Game.World.Instance.Cicle.StateChange(Assets.Game.GameState.GameStarted, _mode);
                            }
                        }
                        else
                        {
                            GameCenterHelper.SaveCurrentLevel(PackManager.CurentPackId, _mode, _selectedLevel);
                            Assets.Game.World.Instance.Cicle.StateChange(Assets.Game.GameState.GameStarted, _mode, true);
                        }
                        break;
                    case "ArcadeButton":
                        // Stores -1 as the current level before starting in arcade mode.
                        GameCenterHelper.SaveCurrentLevel(PackManager.CurentPackId, _mode, -1);
                        Assets.Game.World.Instance.Cicle.StateChange(Assets.Game.GameState.GameStarted, _mode, true);                                               
                        break;
                    case "BackButton":
                        Assets.Game.World.Instance.Cicle.StateChange(Assets.Game.GameState.HardMode);
                        break;
                    case "PrevButton":
                        if (_currentPage > 0)
                        {
                            _currentPage--;
                            FillCurrentPage();
                        }
                        break;
                    case "NextButton":
                        if (_currentPage < 15)
                        {
                            _currentPage++;
                            FillCurrentPage();
                        }
                        break;
                }
            }
            catch(Exception ex)
            {
                // Any exception in click handling is logged and the click is dropped.
                UnityEngine.Debug.Log(ex.Message);
            }
        }
    }
}
