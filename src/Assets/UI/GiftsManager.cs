/*
 * Runs the gifts panel with four rewards: a timed video gift, a daily gift, a reach-level quest
 * and a collect-kittens quest. RefreshManager caches the four button labels in a fixed order
 * (video, day, level, kittens) and the two quest descriptions. It then fills every label and wires
 * clicks to OnClick. Update refreshes the two timed labels every 500 ms and blinks each label
 * whose claimable flag is set. OnClick pays out a reward only when its condition holds, advances
 * that quest, pushes the new coin total to the game display and redraws the label.
 */
using Assets.Game; using static Assets.Game.World;
using Assets.Helpers;
using static Assets.Helpers.SecurePrefs;
using Assets.UI.Base;
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
namespace Assets.UI
{
    public class GiftsManager : MonoBehaviour, IManager
    {
        #region Static

        /// <summary>
        /// Names of the label objects under each button; the two quest names are also used to pick
        /// labels out of _takeList by name.
        /// </summary>
        private const string TakeVideo = "TakeVideo";
        private const string TakeDay = "TakeDay";
        private const string TakeKitten = "TakeKitten";
        private const string TakeLevel = "TakeLevel";
        /// <summary>
        /// Object names of the quest description texts, searched among all children including
        /// inactive ones.
        /// </summary>
        private const string MenuTakeKitten = "CollectKittensDescription";
        private const string MenuTakeLevel = "ReachLevelDescription";

        /// <summary>
        /// Blink colours: the active one is red 1, green 195/255 and blue 0; the other is plain
        /// white.
        /// </summary>
        private static readonly Color _activeColor = new Color(255/255.0f, 195.0f/255.0f, 0, 1f);
        private static readonly Color _notActiveColor = new Color(1, 1, 1, 1f);
        #endregion
        #region Fields

        /// <summary>
        /// Indexes 0 to 3 are the video, day, level and kittens labels; the refresh methods and
        /// _textToUpdate rely on this order.
        /// </summary>
        private  Text[] _takeList;
        /// <summary>
        /// Per-label flag that is true when the reward can be claimed, which makes Update blink
        /// that label.
        /// </summary>
        private bool[] _textToUpdate = new bool[5];
        private List<Text> _menuList;
        private DateTime _prevDate;

        /// <summary>
        /// Sets where the back button goes: the running game when true, the splash screen
        /// otherwise.
        /// </summary>
        public bool IsBackToGame;
        #endregion

        #region MonoBehaviour

        /// <summary>
        /// Dot count for the video loading animation, grown by 0.3 on each refresh and rounded when
        /// drawn.
        /// </summary>
        float _pointCount = 0;

        public void Update()
        {
            // Runs at most every 500 ms; _prevDate starts at DateTime's minimum, so the first call
            // passes.
            if ((DateTime.Now - _prevDate).TotalMilliseconds < 500)
                return;
            _prevDate = DateTime.Now;
            // Nothing is drawn until RefreshManager has built the label list.
            if (_takeList == null)
                return;

            RefreshViewVideo();
            RefreshGiftOfTheDay();
            for (var i = 0; i < _takeList.Length; i++)
            {
                var text = _takeList[i];
                if (_textToUpdate[i])
                {
                    // Flips between the two colours on each pass, so a claimable label blinks at
                    // 500 ms per colour; labels that cannot be claimed are held white.
                    if (text.color == _activeColor)
                    {
                        text.color = _notActiveColor;
                    }
                    else
                    {
                        text.color = _activeColor;
                    }
                }
                else
                {
                    text.color = _notActiveColor;
                }
            }
        }

        #endregion

        #region Public

        public void RefreshManager()
        {
            if (_takeList == null)
            {
                _takeList = new Text[] {
                    gameObject.transform.FindChild("ShowVideoButton").FindChild(TakeVideo).GetComponent<Text>(),
                    gameObject.transform.FindChild("DayGiftButton").FindChild(TakeDay).GetComponent<Text>(),
                    gameObject.transform.FindChild("ReachLevelButton").FindChild(TakeLevel).GetComponent<Text>(),
                    gameObject.transform.FindChild("CollectKittensButton").FindChild(TakeKitten).GetComponent<Text>()
                };
            }

            if (_menuList == null)
            {
                var list = new List<Text>();
                // Passing true includes inactive children, so hidden descriptions are still found.
                var allTexts = gameObject.GetComponentsInChildren<Text>(true);
                foreach (var t in allTexts)
                {
                    if (t.gameObject.name == MenuTakeKitten || t.gameObject.name == MenuTakeLevel)
                    {
                        list.Add(t);
                    }
                }
                _menuList = list;
            }
            RefreshViewVideo();
            RefreshGiftOfTheDay();
            RefreshReachLevel();
            RefreshKittensCount();
            UnityUiHelper.Subscribe(gameObject, OnClick);
            UnityUiHelper.SetColor(gameObject);
            TranslateHelper.Translate(gameObject);
            QuestHelper.RecalculateCompletedCount();
        }

        #endregion

        #region Private

        private void RefreshGiftOfTheDay()
        {
            var dayText = _takeList[1];
            var remain = QuestHelper.GiftOfTheDay();
            // A remaining span of zero or more means the gift is still waiting, shown as
            // hours:minutes:seconds by adding it to the zero DateTime; for example, 1 h 5 min 3 s
            // shows as 1:05:03. A negative span means ready, so the label offers the reward and
            // blinks.
            if (remain.TotalMilliseconds >= 0)
            {
                dayText.text = new System.DateTime(0).Add(remain).ToString("H:mm:ss");
                _textToUpdate[1] = false;
            }
            else
            {
                TranslateHelper.SetText(dayText, "Menu_Take");
                dayText.text = dayText.text + " $" + GameCenterHelper.GetGiftOfTheDayReward().ToString();
                _textToUpdate[1] = true;
            }
        }
        private void RefreshViewVideo()
        {
            var videoText = _takeList[0];
            var remain = QuestHelper.GiftForVideo();
            if (remain.TotalMilliseconds >= 0)
            {
                videoText.text = new System.DateTime(0).Add(remain).ToString("H:mm:ss");
                _textToUpdate[0] = false;
            }
            else if (AdHelper.VideoAd.LoadingProgress)
            {
                // While the video ad is loading, the connecting text is framed by dots.
                // Convert.ToInt32 rounds to nearest, so 0.6 already gives one dot on each side,
                // and the count resets once it reaches 3.
                videoText.text = (new string('.', Convert.ToInt32(_pointCount)) + TranslateHelper.GetTextValue("Menu_Conn") + new string('.', Convert.ToInt32(_pointCount))).ToUpper();
                _textToUpdate[0] = false;
                _pointCount += 0.3f;
                if (_pointCount >= 3)
                {
                    _pointCount = 0;
                }
            }
            else
            {
                TranslateHelper.SetText(videoText, "Menu_Take");
                // The video reward shown is a fixed 70.
                videoText.text = videoText.text + " $" + "70";
                _textToUpdate[0] = true;
            }
        }

        private void RefreshReachLevel()
        {
            var menuLevel = default(Text);
            // The description and the button label are found by object name on every call.
            foreach (var t in _menuList)
            {
                if (t.name == MenuTakeLevel)
                {
                    menuLevel = t;
                    break;
                }
            }
            var buttonLevel = default(Text);
            foreach (var t in _takeList)
            {
                if (t.name == TakeLevel)
                {
                    buttonLevel = t;
                    break;
                }
            }
            var needLevel = GameCenterHelper.GetReachLevel();
            var currentLevel = SecureItems.PointLevel;
            // The translated template marks the value with "[0]", which becomes "{0}" for
            // String.Format after being uppercased. A template "Reach level [0]" with goal 12
            // gives "REACH LEVEL 12".
            menuLevel.text = String.Format(TranslateHelper.GetTextValue("Menu_ReachLevel").Replace("[0]", "{0}").ToUpper(), needLevel);
            // Reached: the label offers the reward and blinks; otherwise it shows the current
            // level after the Menu_EndLevel caption.
            if (currentLevel >= needLevel)
            {
                TranslateHelper.SetText(buttonLevel, "Menu_Take");
                buttonLevel.text = buttonLevel.text + " $" + QuestHelper.GetReachedLevelGain();
                _textToUpdate[2] = true;
            }
            else
            {
                _textToUpdate[2] = false;
                TranslateHelper.SetText(buttonLevel, "Menu_EndLevel");
                buttonLevel.text = buttonLevel.text + " " + currentLevel.ToString();
            }
        }
        private void RefreshKittensCount()
        {
            var menuKittens = default(Text);
            foreach (var t in _menuList)
            {
                if (t.name == MenuTakeKitten)
                {
                    menuKittens = t;
                    break;
                }
            }
            var buttonKittens = default(Text);
            foreach (var t in _takeList)
            {
                if (t.name == TakeKitten)
                {
                    buttonKittens = t;
                    break;
                }
            }

            var needKittens = GameCenterHelper.GetKittensCount();
            var currentKittens = SecureItems.KittensCount;
            // Above a goal of 16 kittens, both texts are blanked instead.
            if (needKittens > 16)
            {
                menuKittens.text = string.Empty;
                buttonKittens.text = string.Empty;
            }
            else
            {
                menuKittens.text = String.Format(TranslateHelper.GetTextValue("Menu_CollectKittens").Replace("[0]", "{0}").ToUpper(), needKittens);
                if (currentKittens >= needKittens)
                {
                    TranslateHelper.SetText(buttonKittens, "Menu_Take");
                    buttonKittens.text = buttonKittens.text + " $" + QuestHelper.GetKittensCoundGain();
                    _textToUpdate[3] = true;
                }
                else
                {
                    _textToUpdate[3] = false;
                    TranslateHelper.SetText(buttonKittens, "Menu_Kittens");
                    buttonKittens.text = buttonKittens.text + " " + currentKittens.ToString();
                }
            }
        }

        #endregion

        #region Implementation of IManager

        public void OnClick(GameObject obj)
        {
            if (obj == null)
                return;
            switch (obj.name)
            {
                case "InstallButton":
                    // Pays 100 coins and sets the next install date only when the rating call
                    // returns true; the video label is then redrawn.
                    if (GameCenterHelper.RateJuicyBlast())
                    {
                        QuestHelper.SetNextInstallDate();
                        GameCenterHelper.AddCoins(100);
                        World.StaticRenderer.UpdateTimeScoreCoins(null, 0, GameCenterHelper.GetCoins());
                        RefreshViewVideo();
                    }
                    break;
                case "CollectKittensButton":
                    // The claim repeats the check the label used, so clicking a quest that is not
                    // ready only plays the refusal sound. Coins are added before the goal
                    // advances, and the display takes the new total from GetCoins.
                    if (SecureItems.KittensCount >= GameCenterHelper.GetKittensCount())
                    {
                        GameCenterHelper.AddCoins(QuestHelper.GetKittensCoundGain());
                        GameCenterHelper.NextKittensCount();
                        World.StaticRenderer.UpdateTimeScoreCoins(null, 0, GameCenterHelper.GetCoins());
                        RefreshKittensCount();
                    }
                    else
                    {
                        Audios.PlayNoMoney();
                    }
                    break;
                case "ReachLevelButton":
                    if (SecureItems.PointLevel >= GameCenterHelper.GetReachLevel())
                    {
                        GameCenterHelper.AddCoins(QuestHelper.GetReachedLevelGain());
                        GameCenterHelper.NextReachLevel();
                        World.StaticRenderer.UpdateTimeScoreCoins(null, 0, GameCenterHelper.GetCoins());
                        RefreshReachLevel();
                    }
                    else
                    {
                        Audios.PlayNoMoney();
                    }
                    break;
                case "DayGiftButton":
                    // Claimable once the remaining time is zero or negative. The label is not
                    // redrawn here; Update picks up the new wait within 500 ms.
                    if (QuestHelper.GiftOfTheDay().TotalMilliseconds <= 0)
                    {
                        GameCenterHelper.SaveDayGift(GameCenterHelper.GetGiftOfTheDayReward());
                        GameCenterHelper.NextGiftOfTheDayReward();
                        World.StaticRenderer.UpdateTimeScoreCoins(null, 0, GameCenterHelper.GetCoins());
                    }
                    else
                    {
                        Audios.PlayNoMoney();
                    }
                    break;
                case "ShowVideoButton":
                    if (QuestHelper.GiftForVideo().TotalMilliseconds <= 0)
                    {
                        // Only starts the video; no coins are added here.
                        AdHelper.ShowChartboostVideo();
                    }
                    else
                    {
                        Audios.PlayNoMoney();
                    }
                    break;
                case "BackButton":
                    // Clears the loading flag so the video label stops showing the connecting
                    // dots.
                    AdHelper.VideoAd.LoadingProgress = false;
                    QuestHelper.RecalculateCompletedCount();
                    if (IsBackToGame)
                    {
                        // Returning to the game uses the last saved difficulty; otherwise the
                        // panel goes back to the splash screen.
                        World.Instance.Cicle.StateChange(Game.GameState.GameStarted, GameCenterHelper.GetLastHardMode());
                    }
                    else
                    {
                        World.Instance.Cicle.StateChange(Game.GameState.Splash);
                    }
                    break;
            }
        }

        #endregion
    }
}
