/*
 * Runs the end-of-level screen. RefreshManager caches the child widgets, hides every reward, reads
 * the earned star count from the level's hard manager and stamps a start time. Update then lights
 * one star every 350 ms until all earned stars are shown. Three stars roll a random bonus (coins,
 * experience or a kitten item), while fewer stars list why no bonus was given. Clicks are ignored
 * until that reveal ends. After it ends, OnClick routes buttons to game states, and most buttons
 * first call SaveNextLevel, which stores the next unplayed level and moves to harder modes when
 * the current one is used up.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Assets.Packs;
using Assets.UI.Base;
using Assets.UI.Controls;
using Assets.Game;
using Assets.Helpers.Contracts;
using Assets.Helpers;
using static Assets.Helpers.SecurePrefs;

namespace Assets.UI
{
    public class LevelEndManager : MonoBehaviour, IManager
    {
        /// <summary>
        /// Zero-based level index from the hard manager; the title shows it plus one.
        /// </summary>
        private int _level = 0;

        private GameObject _expObject = null;
        private GameObject _coinsObject = null;
        private Text _coinsText = null;
        private Text _expText = null;

        private Text _bonusTitleText = null;
        private Text _noBonusText = null;
        /// <summary>
        /// Dark grey tint for unearned stars; the white tint below leaves the star sprite's own
        /// colours, since an Image colour multiplies the sprite.
        /// </summary>
        private static readonly Color _disableStarColor = new Color(0.23137255f, 0.23137255f, 0.23137255f, 1f);
        private static readonly Color _enableStarColor = new Color(1, 1, 1, 1);
        /// <summary>
        /// Parallel to _stars: burst i plays when star i lights up.
        /// </summary>
        private ParticleSystem[] _starsParticles = null;
        private ParticleSystem _kittenParticle = null;
        private GameObject _kittenPlace = null;
        private Text _kittenPoints = null;
        private Image _kittenItem = null;

        private ExpirienceButton _expButton = null;

        /// <summary>
        /// Sixteen images, one per kitten type index; all are hidden until a rolled kitten enables
        /// the one at (int)type.
        /// </summary>
        private Image[] _kittens = null;
        private Image[] _stars = null;

        //Controls visible states
        private DateTime? _prevStarDateTime = null;
        /// <summary>
        /// Target number of stars. _currentStarsCount counts how many are already lit, and Update
        /// moves it up to this target.
        /// </summary>
        private int _starsCount = 0;
        private int _currentStarsCount = 0;

        /// <summary>
        /// Gate for OnClick: false from RefreshManager until Update has finished the star reveal
        /// and shown the outcome.
        /// </summary>
        private bool _isBonusRolled = false;


        private GameObject _replayButton = null;
        private GameObject _backButton = null;

        /// <summary>
        /// Mode of the finished level, reset on each refresh; SaveNextLevel can raise it to a
        /// harder mode, and later navigation uses the raised value.
        /// </summary>
        HardMode _mode = HardMode.Easy;

        private void Update()
        {
            // A null timestamp means no reveal is running, either before RefreshManager or after
            // the outcome was shown.
            if (!_prevStarDateTime.HasValue) return;
            // Paces the reveal. With two stars, star 0 lights about 350 ms after the refresh, star
            // 1 at about 700 ms, and the outcome shows at about 1050 ms.
            if ((DateTime.Now - _prevStarDateTime.Value).TotalMilliseconds < 350) return;

            _prevStarDateTime = DateTime.Now;
            // The completion check runs before any star is lit, so the outcome appears one
            // interval after the last star; with zero stars it appears after the first interval.
            if (_currentStarsCount == _starsCount)
            {
                _prevStarDateTime = null;
                // Only a full three stars earns a bonus; Back is offered and Replay hidden.
                if (_starsCount == 3)
                {
                    RollBonus();
                    World.Audios.PlayWin();
                    _backButton.SetActive(true);
                    _replayButton.SetActive(false);
                    _bonusTitleText.text = TranslateHelper.GetTextValue("BonusTitle");
                    _bonusTitleText.gameObject.SetActive(true);
                }
                else
                {
                    // Fewer than three stars: Replay replaces Back, and the no-bonus text collects
                    // the reasons, one per line.
                    _backButton.SetActive(false);
                    _replayButton.SetActive(true);
                    string result = string.Empty;
                    try
                    {
                        // Time reason: added when the level's end time went past its allowed
                        // maximum.
                        if (World.Instance.Cicle.BallContainer.HardManager.MaxSeconds < World.Instance.Cicle.BallContainer.HardManager.SecondsEnd)
                        {
                            result += TranslateHelper.GetTextValue("Menu_TimeExpired"); //"Time Expired";
                        }

                        // Coins reason: added when fewer coins were collected than required.
                        if ((int)World.Instance.Cicle.BallContainer.HardManager.CoinsAdded < World.Instance.Cicle.BallContainer.HardManager.CoinsCount)
                        {
                            if (!string.IsNullOrEmpty(result))
                                result += Environment.NewLine;
                            // Square brackets in the translated text become braces, so a text such
                            // as "[0] of [1]" becomes "{0} of {1}" and is filled with CoinsAdded
                            // and CoinsCount.
                            string coinsFormat = TranslateHelper.GetTextValue("Menu_Coins").Replace("[", "{").Replace("]", "}");

                            result += string.Format(coinsFormat, World.Instance.Cicle.BallContainer.HardManager.CoinsAdded, World.Instance.Cicle.BallContainer.HardManager.CoinsCount);
                        }

                    }
                    catch(Exception ex)
                    {
                        // Any failure while reading the hard manager or formatting is logged, and
                        // a "-" is appended so the label still shows a marker.
                        UnityEngine.Debug.Log(ex.Message);
                        result += "-";
                    }
                    _noBonusText.text = result;
                    _noBonusText.gameObject.SetActive(true);
                    _bonusTitleText.text = TranslateHelper.GetTextValue("NoBonusTitle");
                    _bonusTitleText.gameObject.SetActive(true);
                    World.Audios.PlayLoss();
                }
                // Opens the click gate after either outcome. _prevStarDateTime is already null, so
                // later Update calls return at once.
                _isBonusRolled = true;
                return;
            }

            if (_currentStarsCount < _starsCount)
            {
                // Lights the next star, plays its burst and a sound chosen by its position.
                _stars[_currentStarsCount].color = _enableStarColor;
                _starsParticles[_currentStarsCount].Play();
                switch (_currentStarsCount)
                {
                    case 0:
                        World.Audios.PlayStar1();
                        break;
                    case 1:
                        World.Audios.PlayStar2();
                        break;
                    case 2:
                        World.Audios.PlayStar3();
                        break;
                }
                ++_currentStarsCount;
            }

        }




        /// <summary>
        /// Runs each time the screen is shown. Child lookups happen only while a cached field is
        /// still null, so later refreshes reuse them. Reward widgets are hidden every time, and the
        /// reveal clock starts last.
        /// </summary>
        public void RefreshManager()
        {
            // Stops any reveal left over from the last visit and closes the click gate until the
            // new reveal ends.
            _prevStarDateTime = null;
            _isBonusRolled = false;

            this.gameObject.Subscribe(this.OnClick);
            this.gameObject.SetColor();
            this.gameObject.Translate();

            if (_replayButton == null)
            {
                _replayButton = gameObject.transform.FindChild("ReplayButton").gameObject;
            }
            if (_backButton == null)
            {
                _backButton = gameObject.transform.FindChild("BackButton").gameObject;
            }
            _level = World.Instance.Cicle.BallContainer.HardManager.Level;
            // A missing title or translation is logged and does not stop the rest of the refresh.
            try
            {
                Text title = this.gameObject.transform.FindChild("Title").GetComponent<Text>();
                title.text = TranslateHelper.GetTextValue("Menu_EndLevel") + " " + (_level + 1);
            }
            catch (Exception ex)
            {
                Debug.Log(ex.Message);
            }

            if (_noBonusText == null)
                _noBonusText = this.gameObject.transform.FindChild("NoBonus").GetComponent<Text>();

            if (_bonusTitleText == null)
                _bonusTitleText = this.gameObject.transform.FindChild("BonusTitleObject").GetComponent<Text>();

            // Built once from the children Star_0..Star_2 and BurstEffect_0..BurstEffect_2 under
            // "Stars".
            if (_stars == null)
            {
                _stars = new Image[3];
                _starsParticles = new ParticleSystem[3];
                Transform starParent = this.gameObject.transform.FindChild("Stars");
                for (int i = 0; i < _stars.Length; ++i)
                {
                    _stars[i] = (starParent.FindChild("Star_" + i)).GetComponent<Image>();
                    _starsParticles[i] = (starParent.FindChild("BurstEffect_" + i)).GetComponent<ParticleSystem>();
                }
            }


            if (_expButton == null)
            {
                _expButton = this.gameObject.transform.FindChild("VacationButton").GetComponent<ExpirienceButton>();
            }
            // Cleared on every refresh; the thumbs-up buttons in OnClick check this flag.
            _expButton.IsPseudoClicked = false;

            if (_expObject == null)
            {
                _expObject = gameObject.transform.FindChild("ExpText").gameObject;
            }
            if (_expText == null)
            {
                _expText = _expObject.GetComponent<Text>();
            }


            if (_coinsObject == null)
            {
                _coinsObject = gameObject.transform.FindChild("CoinsText").gameObject;
            }
            if (_coinsText == null)
            {
                _coinsText = _coinsObject.GetComponent<Text>();
            }


            if (_kittenPlace == null)
            {
                _kittenPlace = gameObject.transform.FindChild("KittenImage").gameObject;
            }
            // Each Kitten_i child gets sprite Kittens[i] at native size. The array is created
            // before the loop, so after a logged exception it is not built again on later
            // refreshes.
            if (_kittens == null)
            {
                try
                {
                    _kittens = new Image[16];
                    Transform kittensParent = _kittenPlace.transform.FindChild("Kittens");
                    for (int i = 0; i < _kittens.Length; ++i)
                    {
                        _kittens[i] = (kittensParent.FindChild("Kitten_" + i)).GetComponent<Image>();
                        _kittens[i].sprite = PackManager.Factory.Kittens[i];
                        _kittens[i].SetNativeSize();
                    }
                }
                catch(Exception ex)
                {
                    Debug.Log(ex.Message);
                }
            }
            if (_kittenParticle == null)
            {
                _kittenParticle = _kittenPlace.transform.FindChild("WinPart").GetComponent<ParticleSystem>();
            }
            if (_kittenPoints == null)
            {
                _kittenPoints = _kittenPlace.transform.FindChild("Text").GetComponent<Text>();
            }
            if (_kittenItem == null)
            {
                _kittenItem = this.gameObject.transform.FindChild("ItemImage").GetComponent<Image>();
            }
            // Taken from the hard manager again, which drops any harder mode that SaveNextLevel
            // chose on the last visit.
            _mode = World.Instance.Cicle.BallContainer.HardManager.Mode;

            // Default layout before the reveal: all rewards and texts hidden, Back shown, Replay
            // hidden. Update swaps the buttons for the outcome.
            _kittenPlace.SetActive(false);
            _expObject.SetActive(false);
            _coinsObject.SetActive(false);
            _noBonusText.gameObject.SetActive(false);
            _bonusTitleText.gameObject.SetActive(false);
            _replayButton.SetActive(false);
            _backButton.SetActive(true);
            _kittenItem.enabled = false;
            for (int i = 0; i < _kittens.Length; ++i)
                _kittens[i].enabled = false;

            _currentStarsCount = 0;
            // Every star starts dark, whatever the last visit showed.
            _starsCount = World.Instance.Cicle.BallContainer.HardManager.GetStarsCount();
            for (int i = 0; i < _stars.Length; ++i)
            {
                _stars[i].color = _disableStarColor;
            }

            // Started last, so the first star lights 350 ms after the widgets are reset.
            _prevStarDateTime = DateTime.Now;
        }

        /// <summary>
        /// Next(0, 11) returns 0..10. Values 0-4 give coins (5 in 11), 5-8 give experience (4 in
        /// 11) and 9-10 give an item (2 in 11).
        /// </summary>
        private void RollBonus()
        {
            //0 - coins, 1 - exp, 2 - purr
            int id = World.StaticRenderer.Rand.Next(0, 11);
            if (id < 5)
                id = 0;
            else if (id < 9)
                id = 1;
            else
                id = 2;
            switch (id)
            {
                case 0:  // 0 - coins
                    {
                        // The coin reward is the number of coins collected during the level, added
                        // through GameCenterHelper and shown as "+n".
                        GameCenterHelper.AddCoins((int)World.Instance.Cicle.BallContainer.HardManager.CoinsAdded);
                        _coinsText.text = "+" + World.Instance.Cicle.BallContainer.HardManager.CoinsAdded;
                        _coinsObject.SetActive(true);
                        World.Audios.PlayGetMoney();
                    }
                    break;
                case 1:  // 1 - exp
                    {
                        GainExpirience();
                    }
                    break;
                case 2:  // 2 - purr
                    {
                        KittenType type;
                        ItemFlag flag;
                        // When GetRandomItem returns false, experience is given instead.
                        if (!SecureItems.GetRandomItem(out type, out flag))
                        {
                            GainExpirience();
                            break;
                        }
                        // itemIndex picks the variant within a kitten's item sprites. Two..Five map to
                        // 1..4, and any other flag to 0.
                        int itemIndex = 0;
                        switch (flag)
                        {
                            case ItemFlag.Two: itemIndex = 1; break;
                            case ItemFlag.Three: itemIndex = 2; break;
                            case ItemFlag.Four: itemIndex = 3; break;
                            case ItemFlag.Five: itemIndex = 4; break;
                        }
                        // When SetKittenItem returns true, the kitten image for the type is shown
                        // with its bonus points; otherwise the item sprite is shown.
                        bool isKitten = SecureItems.SetKittenItem(type, flag);
                        if (isKitten)
                        {
                            _kittens[(int)type].enabled = true;
                            _kittenPoints.text = "+" + type.GetBonusPoints().ToString();
                            _kittenPlace.SetActive(true);
                            _kittenParticle.Play();
                            World.Audios.PlayLevelUp();
                        }
                        else
                        {
                            // Item sprites are laid out five per kitten type. For type 2 with flag
                            // Three the index is 2*5+2 = 12.
                            _kittenItem.sprite = PackManager.Factory.KittenItems[((int)type) * 5 + itemIndex];
                            _kittenItem.SetNativeSize();
                            _kittenItem.enabled = true;
                        }
                    }
                    break;
            }
        }


        /// <summary>
        /// Adds the level score to the stored points and shows it as "+score". It serves both as
        /// the experience roll and as the fallback when no item is available.
        /// </summary>
        private void GainExpirience()
        {
            SecureItems.AppendPoints(World.Instance.Cicle.BallContainer.Score);
            _expText.text = "+" + World.Instance.Cicle.BallContainer.Score;
            _expObject.SetActive(true);
        }


        /// <summary>
        /// Easy goes to Medium, Medium to Hard, Hard to NightMare, and any other mode, NightMare
        /// included, to itself, which ends the loop in SaveNextLevel.
        /// </summary>
        private HardMode GetNextHardMode(HardMode mode)
        {
            switch (mode)
            {
                case HardMode.Easy:
                    return HardMode.Medium;
                case HardMode.Medium:
                    return HardMode.Hard;
                case HardMode.Hard:
                    return HardMode.NightMare;
                default:
                    return mode;
            }
        }
        /// <summary>
        /// Set by SaveNextLevel: true when an unplayed level was found and saved. NextButton and
        /// the thumbs-up buttons read it.
        /// </summary>
        bool isLevelExists = false;
        private void SaveNextLevel()
        {
            
            // Looks for the level flagged IsFirstNotPlayed among the LevelCount levels of the
            // current pack and mode, and stores it as the current level.
            LevelInfo levInfo = GameCenterHelper.GetLevels(PackManager.CurentPackId, _mode, LevelSelectorManager.LevelCount).FirstOrDefault(p => p.IsFirstNotPlayed);
            if (levInfo != null)
            {
                GameCenterHelper.SaveCurrentLevel(PackManager.CurentPackId, _mode, levInfo.Number);
                isLevelExists = true;
            }
            else
            {
                isLevelExists = false;
                HardMode firstMode = _mode;
                // Climbs through harder modes. Each step calls PayForMode(nextMode, true), records
                // the mode as last used and searches it for an unplayed level. Finishing Easy with
                // nothing unplayed anywhere checks Medium, Hard and NightMare, then stops with
                // isLevelExists false and _mode NightMare.
                for (HardMode nextMode = GetNextHardMode(firstMode); nextMode != firstMode; firstMode = nextMode, nextMode = GetNextHardMode(firstMode))
                {

                    SecureItems.PayForMode(nextMode, true);
                    _mode = nextMode;
                    GameCenterHelper.SaveLastHardMode(_mode);
                    levInfo = GameCenterHelper.GetLevels(PackManager.CurentPackId, _mode, LevelSelectorManager.LevelCount).FirstOrDefault(p => p.IsFirstNotPlayed);
                    if (levInfo != null)
                    {
                        GameCenterHelper.SaveCurrentLevel(PackManager.CurentPackId, _mode, levInfo.Number);
                        isLevelExists = true;
                        return;
                    }
                }
            }
        }

        public void OnClick(GameObject obj)
        {
            // Ignores every click until the reveal has finished.
            if (obj == null || !_isBonusRolled)
                return;

            // Kitten_ names never match a case below, so this is their only action.
            if (obj.name.StartsWith("Kitten_"))
            {
                World.Instance.Cicle.StateChange(GameState.Kittens);
            }

            switch (obj.name)
            {
                case "ReplayButton":
                    // Replay restarts in the current mode without calling SaveNextLevel.
                    Assets.Game.World.Instance.Cicle.StateChange(Assets.Game.GameState.GameReplay, _mode);
                    break;
                case "VacationButton":
                    SaveNextLevel();
                    Assets.Game.World.Instance.Cicle.StateChange(GameState.Aspen);
                    break;
                case "ItemImage":
                    SaveNextLevel();
                    Assets.Game.World.Instance.Cicle.StateChange(GameState.Kittens);
                    break;
                case "BackButton":
                    SaveNextLevel();
                    // Forces the mode to reload before opening level selection.
                    Assets.Game.World.Instance.Cicle.ForceLoad(_mode);
                    Assets.Game.World.Instance.Cicle.StateChange(Game.GameState.SelectLevel, _mode, false);
                    break;
                case "NextButton":
                    SaveNextLevel();
                    // When no mode had an unplayed level left, the game begins again and level
                    // selection opens; otherwise the saved next level starts at once.
                    if (!this.isLevelExists)
                    {
                        Assets.Game.World.Instance.Cicle.GameBegin(_mode);
                        Assets.Game.World.Instance.Cicle.StateChange(Game.GameState.SelectLevel, _mode);
                    }
                    else
                    {
                        Assets.Game.World.Instance.Cicle.StateChange(Game.GameState.GameStarted, _mode, true);
                    }
                    break;
                case "0_ThumbsUp":
                case "1_ThumbsUp":
                case "2_ThumbsUp":
                case "3_ThumbsUp":
                    {
                        SaveNextLevel();
                        // A pseudo-clicked experience button sends these buttons to the Aspen
                        // state and clears the flag; otherwise they act like NextButton.
                        if (_expButton.IsPseudoClicked)
                        {
                            _expButton.IsPseudoClicked = false;
                            Assets.Game.World.Instance.Cicle.StateChange(GameState.Aspen);
                        }
                        else
                        {
                            if (!this.isLevelExists)
                            {
                                Assets.Game.World.Instance.Cicle.GameBegin(_mode);
                                Assets.Game.World.Instance.Cicle.StateChange(Game.GameState.SelectLevel, _mode);
                            }
                            else
                            {
                                Assets.Game.World.Instance.Cicle.StateChange(Game.GameState.GameStarted, _mode, true);
                            }
                        }
                    }
                    break;
            }
        }
    }
}
