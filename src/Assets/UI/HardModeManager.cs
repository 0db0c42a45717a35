/*
 * Drives the difficulty-selection screen. For the current pack, each mode shows its completed
 * levels out of the total with a fill bar, or a price and a blocked image while the mode is
 * locked. RefreshManager caches the child controls on first use and then calls
 * RefreshCountsAndImages, which OnClick calls again after a successful purchase. Clicking an
 * unlocked mode saves it and moves to level selection. Clicking a locked mode remembers it in
 * _buyMode and opens the purchase popup (_blob), whose Buy button then pays for that remembered
 * mode.
 */
using System;
using System.Linq;
using Assets.Game;
using Assets.Helpers;
using Assets.Helpers.Contracts;
using Assets.Packs;
using Assets.UI.Base;
using Assets.UI.Controls;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;
using Random = UnityEngine.Random;
using SmartLocalization;

namespace Assets.UI
{
    public class HardModeManager : MonoBehaviour, IManager
    {
        public Sprite MediumSprite;
        public Sprite HardSprite;
        public Sprite NightMareSprite;
        public Sprite BlockedSprite;

        /// <summary>
        /// Set by the most recent mode click, whether that mode was locked or not. The Buy button
        /// pays for this value, so it is only meaningful after a mode has been clicked.
        /// </summary>
        private HardMode _buyMode;

        private GameObject _blob;
        private Image _modeImage;
        private Text _difficulty;
        private Text _price;
        private Text _buyDescription;

        /// <summary>
        /// The three arrays share one order: Easy, Medium, Hard and NightMare at indexes 0 to 3.
        /// RefreshCountsAndImages relies on that order.
        /// </summary>
        private Text[] _modeCounts;
        private Image[] _modeImages;
        private Image[] _fillImages;

        /// <summary>
        /// Subscription, colouring and translation run on every call. Each child lookup runs only
        /// while its cached field is still null, so later calls reuse the controls found the first
        /// time.
        /// </summary>
        public void RefreshManager()
        {
            UnityUiHelper.Subscribe(gameObject, OnClick);
            UnityUiHelper.SetColor(gameObject);
            gameObject.Translate();

            if (_blob == null)
            {
                _blob = gameObject.transform.FindChild("Blob").gameObject;
            }
            if (_modeImage == null)
            {
                _modeImage = _blob.transform.FindChild("Mode").FindChild("Image").GetComponent<Image>();
            }
            if (_difficulty == null)
            {
                _difficulty = _blob.transform.FindChild("Description").FindChild("Difficulty").GetComponent<Text>();
            }
            if (_price == null)
            {
                _price = _blob.transform.FindChild("Description").FindChild("Price").GetComponent<Text>();
            }
            if (_buyDescription == null)
            {
                _buyDescription = _blob.transform.FindChild("Buy").FindChild("BuyDescription").GetComponent<Text>();
            }
            if (_modeCounts == null)
            {
                _modeCounts = new[]
                {
                    gameObject.transform.FindChild("Easy").FindChild("Count").GetComponent<Text>(),
                    gameObject.transform.FindChild("Medium").FindChild("Count").GetComponent<Text>(),
                    gameObject.transform.FindChild("Hard").FindChild("Count").GetComponent<Text>(),
                    gameObject.transform.FindChild("NightMare").FindChild("Count").GetComponent<Text>(),
                };
            }
            if (_modeImages == null)
            {
                _modeImages = new[]
                {
                    gameObject.transform.FindChild("Easy").FindChild("Image").GetComponent<Image>(),
                    gameObject.transform.FindChild("Medium").FindChild("Image").GetComponent<Image>(),
                    gameObject.transform.FindChild("Hard").FindChild("Image").GetComponent<Image>(),
                    gameObject.transform.FindChild("NightMare").FindChild("Image").GetComponent<Image>()
                };
            }
            if (_fillImages == null)
            {
                _fillImages = new[]
                {
                    gameObject.transform.FindChild("Easy").FindChild("Fill").GetComponent<Image>(),
                    gameObject.transform.FindChild("Medium").FindChild("Fill").GetComponent<Image>(),
                    gameObject.transform.FindChild("Hard").FindChild("Fill").GetComponent<Image>(),
                    gameObject.transform.FindChild("NightMare").FindChild("Fill").GetComponent<Image>()
                };
            }

            RefreshCountsAndImages();
        }

        /// <summary>
        /// Easy is always drawn as unlocked. Each other mode checks its own lock state, so a slot
        /// can switch between the price view and the progress view from one refresh to the next.
        /// </summary>
        private void RefreshCountsAndImages()
        {
            //Easy
            var completed = GameCenterHelper.GetCompleted(PackManager.CurentPackId, HardMode.Easy);
            _modeCounts[0].text = completed + "/" + LevelSelectorManager.LevelCount;
            // The fill covers what is left, not what is done: 48 of 192 levels done gives 1 - 0.25 =
            // 0.75.
            _fillImages[0].fillAmount = 1 - (completed / (float)LevelSelectorManager.LevelCount);

            //Medium
            if (SecurePrefs.SecureItems.IsModeLocked(HardMode.Medium))
            {
                // While locked, the count text shows the price instead of progress, the image
                // becomes the blocked sprite and the fill bar is hidden.
                _modeCounts[1].text = GameCenterHelper.GetModePriceDescription(HardMode.Medium);
                _modeImages[1].sprite = BlockedSprite;
                // SetNativeSize gives the image the size of whichever sprite was just assigned.
                _modeImages[1].SetNativeSize();
                _fillImages[1].enabled = false;
            }
            else
            {
                completed = GameCenterHelper.GetCompleted(PackManager.CurentPackId, HardMode.Medium);
                _modeCounts[1].text = completed + "/" + LevelSelectorManager.LevelCount;
                _modeImages[1].sprite = MediumSprite;
                _modeImages[1].SetNativeSize();
                // The fill is re-enabled here because an earlier refresh may have hidden it while
                // the mode was locked, for example before a purchase.
                _fillImages[1].enabled = true;
                _fillImages[1].fillAmount = 1 - (completed / (float)LevelSelectorManager.LevelCount);
            }

            //Hard
            if (SecurePrefs.SecureItems.IsModeLocked(HardMode.Hard))
            {
                _modeCounts[2].text = GameCenterHelper.GetModePriceDescription(HardMode.Hard);
                _modeImages[2].sprite = BlockedSprite;
                _modeImages[2].SetNativeSize();
                _fillImages[2].enabled = false;
            }
            else
            {
                completed = GameCenterHelper.GetCompleted(PackManager.CurentPackId, HardMode.Hard);
                _modeCounts[2].text = completed + "/" + LevelSelectorManager.LevelCount;
                _modeImages[2].sprite = HardSprite;
                _modeImages[2].SetNativeSize();
                _fillImages[2].enabled = true;
                _fillImages[2].fillAmount = 1 - (completed / (float)LevelSelectorManager.LevelCount);
            }

            //NightMare
            if (SecurePrefs.SecureItems.IsModeLocked(HardMode.NightMare))
            {
                _modeCounts[3].text = GameCenterHelper.GetModePriceDescription(HardMode.NightMare);
                _modeImages[3].sprite = BlockedSprite;
                _modeImages[3].SetNativeSize();
                _fillImages[3].enabled = false;
            }
            else
            {
                completed = GameCenterHelper.GetCompleted(PackManager.CurentPackId, HardMode.NightMare);
                _modeCounts[3].text = completed + "/" + LevelSelectorManager.LevelCount;
                _modeImages[3].sprite = NightMareSprite;
                _modeImages[3].SetNativeSize();
                _fillImages[3].enabled = true;
                _fillImages[3].fillAmount = 1 - (completed / (float)LevelSelectorManager.LevelCount);
            }
        }

        public void OnClick(GameObject obj)
        {
            if (obj == null)
            {
                return;
            }

            // Hidden before any branch, so any click closes the popup. Only the locked-mode branch
            // below shows it again.
            _blob.SetActive(false);

            if (obj.name == "BackButton")//BackButton
            {
                World.Instance.Cicle.StateChange(GameState.Splash);
            }
            else if (obj.name == "RealmsButton" || obj.name.Contains("Settings"))
            {
                // Reached by RealmsButton or by any object whose name merely contains Settings.
                World.Instance.Cicle.StateChange(GameState.SelectGame, false);
            }
            else if (obj.name == "Buy")
            {
                // PayForMode decides whether the purchase goes through. On success the mode slots
                // and the coin display are redrawn. The popup stays hidden either way.
                if (SecurePrefs.SecureItems.PayForMode(_buyMode))
                {
                    RefreshCountsAndImages();

                    World.StaticRenderer.UpdateTimeScoreCoins(null, 0, GameCenterHelper.GetCoins(), true);
                }
            }
            else
            {
                // Every other clicked name is read as a HardMode member name, such as Medium. A
                // name that matches no member makes Enum.Parse throw.
                var hardMode = (HardMode)Enum.Parse(typeof(HardMode), obj.name);

                // Stored even when the mode is unlocked, so Buy always refers to the last mode
                // clicked.
                _buyMode = hardMode;

                if (!SecurePrefs.SecureItems.IsModeLocked(hardMode))
                {
                    // The chosen mode is saved before the state change, then the level selector
                    // opens for that mode.
                    GameCenterHelper.SaveLastHardMode(hardMode);

                    PackManager.SplashChanged();

                    World.Instance.Cicle.StateChange(GameState.SelectLevel, hardMode, false);
                }
                else
                {
                    // Fills the popup for the locked mode. Easy falls to default and keeps the
                    // image and difficulty text left from the previous popup.
                    switch (hardMode)
                    {
                        case HardMode.Medium:
                            _modeImage.sprite = MediumSprite;
                            _difficulty.SetText("Difficulty_Medium");
                            break;
                        case HardMode.Hard:
                            _modeImage.sprite = HardSprite;
                            _difficulty.SetText("Difficulty_Hard");
                            break;
                        case HardMode.NightMare:
                            _modeImage.sprite = NightMareSprite;
                            _difficulty.SetText("Difficulty_NightMare");
                            break;
                        default:
                            break;
                    }

                    _modeImage.SetNativeSize();
                    _price.text = GameCenterHelper.GetModePriceDescription(hardMode);

                    var price = GameCenterHelper.GetModePrice(hardMode);

                    // Only the caption changes when coins fall short: 80 coins against a price of
                    // 100 shows the no-money text. The popup still opens, and PayForMode makes the
                    // final call on Buy.
                    if (GameCenterHelper.GetCoins() < price)
                    {
                        _buyDescription.SetText("Errors_NoMoney");
                    }
                    else
                    {
                        _buyDescription.SetText("Menu_Buy");
                    }                    
                   
                    _blob.SetActive(true);
                }
            }
        }
    }
}
