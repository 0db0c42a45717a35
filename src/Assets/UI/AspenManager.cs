/*
 * Drives an upgrade screen with four kinds of stuff to buy: Private, Hospital, Cafe and Hotel.
 * RefreshManager wires clicks and resolves child objects once through CheckLoad. It then calls
 * RefreshButtons, which reads prices, image indexes and coins from SecurePrefs to set each buy
 * button and show the matching design image. It also shows a pending money bonus and sets the
 * shared splash sprite. Update blinks the upgrade hammer while the last refresh found
 * SecurePrefs.MayBuyStaff() true and the purchase popup is closed. OnClick dispatches by the
 * clicked object's name, and CheckLoad must run before RefreshButtons, which uses the fields it
 * fills.
 */
using System;
using System.Collections.Generic;
using Assets.Game;
using Assets.Helpers;
using Assets.Helpers.Contracts;
using Assets.Packs;
using Assets.UI.Base;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.UI
{
    public class AspenManager : MonoBehaviour, IManager
    {
        /// <summary>
        /// Bonus popup; hidden when first found and shown by RefreshManager only when SecurePrefs
        /// holds a money bonus.
        /// </summary>
        private GameObject _bonusBooble;
        private Text _bonusText;

        /// <summary>
        /// Purchase popup holding the four buy buttons; while it is active Update stops blinking
        /// the hammer.
        /// </summary>
        private GameObject _booble;

        private Image _envButton;

        private Image _hammerImage;
        private Image _hospitalButton;
        private Image _cafeButton;
        private Image _hotelButton;
        /// <summary>
        /// Hammer tints toggled by Update; RefreshButtons and the Upgrade click reset the image to
        /// the empty (white) one.
        /// </summary>
        private Color _hammerEmptyColor = new Color(1f, 1f, 1f, 1f);
        private Color _hammerActiveColor = new Color(1f, 215/255f, 47/255f, 1f);
        private Text _envText;
        private Text _hospitalText;
        private Text _cafeText;
        private Text _hotelText;

        /// <summary>
        /// Design images per kind, in the child order found by CheckLoad; the index from
        /// SecurePrefs.GetImageIndex selects one child by that order.
        /// </summary>
        private List<GameObject> _envs;
        private List<GameObject> _hospitals;
        private List<GameObject> _cafes;
        private List<GameObject> _hotels;

        /// <summary>
        /// Time of the last Update pass that got past the 500 ms throttle; it starts at
        /// DateTime.MinValue, so the first frame passes.
        /// </summary>
        private DateTime _prevUpdate;
        /// <summary>
        /// Cached result of SecurePrefs.MayBuyStaff(), refreshed only in RefreshButtons, so coin
        /// changes elsewhere do not affect blinking until the next refresh.
        /// </summary>
        private bool _isMayBuyStuffs;

        public void RefreshManager()
        {
            // Subscribes OnClick on this object; CheckLoad subscribes the two popups separately
            // when it first finds them.
            UnityUiHelper.Subscribe(gameObject, OnClick);

            TranslateHelper.Translate(gameObject, false);

            // A failed lookup is only logged so the rest of the refresh still runs; fields already
            // found stay cached for the next call.
            try
            {
                CheckLoad();
            }
            catch (Exception e)
            {
                Debug.Log(e.Message);
            }

            RefreshButtons();

            var bonusCoins = 0;
            // TryGetMoney reports whether a bonus is pending; for 50 coins the label reads "+
            // $50".
            if (SecurePrefs.SecureItems.TryGetMoney(out bonusCoins))
            {
                _bonusText.text = "+ $" + bonusCoins;
                _bonusBooble.SetActive(true);
            }

            // Sets the shared splash renderer to the field sprite, untinted, at sorting order 100
            // on the Default layer.
            World.StaticRenderer.Splash.color = Color.white;
            World.StaticRenderer.Splash.sprite = PackManager.Factory.AspenField;
            World.StaticRenderer.Splash.sortingLayerName = "Default";
            World.StaticRenderer.Splash.sortingOrder = 100;
        }
        void Update()
        {
            // Runs the rest at most every 500 ms, so the hammer changes tint twice a second and a
            // full blink takes one second.
            if ((DateTime.Now - _prevUpdate).TotalMilliseconds < 500)
            {
                return;
            }
            _prevUpdate = DateTime.Now;

            if (!_isMayBuyStuffs)
            {
                return;
            }
            if (_booble.activeSelf)
            {
                return;
            }


            // Flips between the two tints; any color other than the empty one turns back to empty.
            if (_hammerImage.color == _hammerEmptyColor)
            {
                _hammerImage.color = _hammerActiveColor;
            }
            else
            {
                _hammerImage.color = _hammerEmptyColor;
            }

            World.Audios.PlayBombTick();
        }
        /// <summary>
        /// Rebuilds the purchase popup from SecurePrefs; each of the four kinds follows the same
        /// steps with its own button, label and image list.
        /// </summary>
        private void RefreshButtons()
        {
            _isMayBuyStuffs = SecurePrefs.MayBuyStaff();
            // Starts the blink from the empty tint.
            _hammerImage.color = _hammerEmptyColor;
            // Hides every design image first, so at most one per kind is shown after the blocks
            // below.
            foreach (var env in _envs)
            {
                env.SetActive(false);
            }
            foreach (var hospital in _hospitals)
            {
                hospital.SetActive(false);
            }
            foreach (var cafe in _cafes)
            {
                cafe.SetActive(false);
            }
            foreach (var hotel in _hotels)
            {
                hotel.SetActive(false);
            }

            var price = SecurePrefs.GetPrice(SecurePrefs.StuffType.Private, 0);
            var imageIndex = SecurePrefs.GetImageIndex(SecurePrefs.StuffType.Private);
            // Price -1 hides the button. Any other price goes to the label, and the sprite is
            // ButtonOn when coins cover it: 120 coins with price 100 gives ButtonOn, with price
            // 150 ButtonOff. Nothing in this method shows a hidden button again.
            if (price == -1)
            {
                _envButton.gameObject.SetActive(false);
            }
            else
            {
                _envText.text = price.ToString();
                if (SecurePrefs.SecureItems.Coins >= price)
                {
                    _envButton.sprite = PackManager.Factory.ButtonOn;
                }
                else
                {
                    _envButton.sprite = PackManager.Factory.ButtonOff;
                }
            }
            // A negative index leaves every image of this kind hidden; a non-negative one must be
            // below the number of children CheckLoad found.
            if (imageIndex >= 0)
            {
                _envs[imageIndex].SetActive(true);
            }

            price = SecurePrefs.GetPrice(SecurePrefs.StuffType.Hospital, 0);
            imageIndex = SecurePrefs.GetImageIndex(SecurePrefs.StuffType.Hospital);
            if (price == -1)
            {
                _hospitalButton.gameObject.SetActive(false);
            }
            else
            {
                _hospitalText.text = price.ToString();
                if (SecurePrefs.SecureItems.Coins >= price)
                {
                    _hospitalButton.sprite = PackManager.Factory.ButtonOn;
                }
                else
                {
                    _hospitalButton.sprite = PackManager.Factory.ButtonOff;
                }
            }
            if (imageIndex >= 0)
            {
                _hospitals[imageIndex].SetActive(true);
            }


            price = SecurePrefs.GetPrice(SecurePrefs.StuffType.Cafe, 0);
            imageIndex = SecurePrefs.GetImageIndex(SecurePrefs.StuffType.Cafe);
            if (price == -1)
            {
                _cafeButton.gameObject.SetActive(false);
            }
            else
            {
                _cafeText.text = price.ToString();
                if (SecurePrefs.SecureItems.Coins >= price)
                {
                    _cafeButton.sprite = PackManager.Factory.ButtonOn;
                }
                else
                {
                    _cafeButton.sprite = PackManager.Factory.ButtonOff;
                }
            }
            if (imageIndex >= 0)
            {
                _cafes[imageIndex].SetActive(true);
            }


            price = SecurePrefs.GetPrice(SecurePrefs.StuffType.Hotel, 0);
            imageIndex = SecurePrefs.GetImageIndex(SecurePrefs.StuffType.Hotel);
            if (price == -1)
            {
                _hotelButton.gameObject.SetActive(false);
            }
            else
            {
                _hotelText.text = price.ToString();
                if (SecurePrefs.SecureItems.Coins >= price)
                {
                    _hotelButton.sprite = PackManager.Factory.ButtonOn;
                }
                else
                {
                    _hotelButton.sprite = PackManager.Factory.ButtonOff;
                }
            }
            if (imageIndex >= 0)
            {
                _hotels[imageIndex].SetActive(true);
            }

        }
        /// <summary>
        /// Looks up each child once and caches it. A field is filled only while it is null, so
        /// later RefreshManager calls neither search again nor re-subscribe and re-hide the popups.
        /// Later lookups search under earlier results: the bonus text under the bonus popup,
        /// buttons under the purchase popup, labels under each button.
        /// </summary>
        private void CheckLoad()
        {
            if (_hammerImage == null)
            {
                _hammerImage = gameObject.transform.FindChild("Upgrade").FindChild("Image").GetComponent<Image>();
            }
            //Бонусный текст за случайному времени
            if (_bonusBooble == null)
            {
                _bonusBooble = gameObject.transform.FindChild("BoobleBonusHp").gameObject;
                UnityUiHelper.Subscribe(_bonusBooble, OnClick);
                // Hidden until RefreshManager finds a pending bonus.
                _bonusBooble.SetActive(false);
            }
            if (_bonusText == null)
            {
                _bonusText = _bonusBooble.transform.FindChild("BonusHpText").GetComponent<Text>();
            }


            //Окошко с покупкой улучшения
            if (_booble == null)
            {
                _booble = gameObject.transform.FindChild("Booble").gameObject;

                UnityUiHelper.Subscribe(_booble, OnClick);

                // Starts closed; the Upgrade click toggles it.
                _booble.SetActive(false);
            }
            if (_envButton == null)
            {
                _envButton = _booble.transform.FindChild("EnvUpgrade").GetComponent<Image>();
            }
            if (_hospitalButton == null)
            {
                _hospitalButton = _booble.transform.FindChild("HospitalUpgrade").GetComponent<Image>();
            }
            if (_cafeButton == null)
            {
                _cafeButton = _booble.transform.FindChild("CafeUpgrade").GetComponent<Image>();
            }
            if (_hotelButton == null)
            {
                _hotelButton = _booble.transform.FindChild("HotelUpgrade").GetComponent<Image>();
            }
            if (_envText == null)
            {
                _envText = _envButton.gameObject.transform.FindChild("Text").GetComponent<Text>();
            }
            if (_hospitalText == null)
            {
                _hospitalText = _hospitalButton.gameObject.transform.FindChild("Text").GetComponent<Text>();
            }
            if (_cafeText == null)
            {
                _cafeText = _cafeButton.gameObject.transform.FindChild("Text").GetComponent<Text>();
            }
            if (_hotelText == null)
            {
                _hotelText = _hotelButton.gameObject.transform.FindChild("Text").GetComponent<Text>();
            }

            //Окошко с дизайном улучшеий
            if (_envs == null
                || _hospitals == null
                || _cafes == null
                || _hotels == null)
            {
                // If any of the four lists is missing, all four are rebuilt from the children of
                // Items/Envs, Hospitals, Cafes and Hotels.
                var transItems = gameObject.transform.FindChild("Items").transform;

                _envs = new List<GameObject>();
                // Iterating a Transform yields its direct children in sibling order, inactive ones
                // included.
                foreach (Transform el in transItems.FindChild("Envs").transform)
                {
                    _envs.Add(el.gameObject);
                }

                _hospitals = new List<GameObject>();
                foreach (Transform el in transItems.FindChild("Hospitals").transform)
                {
                    _hospitals.Add(el.gameObject);
                }

                _cafes = new List<GameObject>();
                foreach (Transform el in transItems.FindChild("Cafes").transform)
                {
                    _cafes.Add(el.gameObject);
                }

                _hotels = new List<GameObject>();
                foreach (Transform el in transItems.FindChild("Hotels").transform)
                {
                    _hotels.Add(el.gameObject);
                }
            }
        }

        /// <summary>
        /// Dispatches by the clicked object's name; a null object and unknown names do nothing.
        /// </summary>
        public void OnClick(GameObject obj)
        {
            if (obj == null)
            {
                return;
            }

            switch (obj.name)
            {
                case "GetBonus":
                    // Hides the bonus popup and redraws coins with the current total from
                    // GameCenterHelper.
                    _bonusBooble.SetActive(false);

                    World.StaticRenderer.UpdateTimeScoreCoins(null, 0, GameCenterHelper.GetCoins(), true);
                    break;
                case "Exit":
                    // Closes both popups before switching to the splash state.
                    _bonusBooble.SetActive(false);
                    _booble.SetActive(false);
                    World.Instance.Cicle.StateChange(GameState.Splash, null, null);
                    break;
                case "Upgrade":
                    _bonusBooble.SetActive(false);
                    // Resets the hammer so blinking restarts from the empty tint once the popup
                    // closes; while it is open Update leaves the hammer alone.
                    _hammerImage.color = _hammerEmptyColor;
                    _booble.SetActive(!_booble.activeSelf);
                    break;
                case "EnvUpgrade":
                    // On success: money sound, rebuild the buttons so prices, sprites, images and
                    // the blink flag match the new state, close the popup and redraw coins; return
                    // skips the shared break. On failure the popup stays open and the no-money
                    // sound plays.
                    if (SecurePrefs.SecureItems.TryBuyStaff(SecurePrefs.StuffType.Private))
                    {
                        World.Audios.PlayGetMoney();
                        RefreshButtons();

                        _booble.SetActive(false);

                        World.StaticRenderer.UpdateTimeScoreCoins(null, 0, GameCenterHelper.GetCoins(), true);
                        return;
                    }
                    World.Audios.PlayNoMoney();
                    break;
                case "HospitalUpgrade":
                    // Same flow as EnvUpgrade, for hospitals.
                    if (SecurePrefs.SecureItems.TryBuyStaff(SecurePrefs.StuffType.Hospital))
                    {
                        World.Audios.PlayGetMoney();
                        RefreshButtons();

                        _booble.SetActive(false);

                        World.StaticRenderer.UpdateTimeScoreCoins(null, 0, GameCenterHelper.GetCoins(), true);
                        return;
                    }
                    World.Audios.PlayNoMoney();
                    break;
                case "CafeUpgrade":
                    // Same flow as EnvUpgrade, for cafes.
                    if (SecurePrefs.SecureItems.TryBuyStaff(SecurePrefs.StuffType.Cafe))
                    {
                        World.Audios.PlayGetMoney();
                        RefreshButtons();

                        _booble.SetActive(false);

                        World.StaticRenderer.UpdateTimeScoreCoins(null, 0, GameCenterHelper.GetCoins(), true);
                        return;
                    }
                    World.Audios.PlayNoMoney();
                    break;
                case "HotelUpgrade":
                    // Same flow as EnvUpgrade, for hotels.
                    if (SecurePrefs.SecureItems.TryBuyStaff(SecurePrefs.StuffType.Hotel))
                    {
                        World.Audios.PlayGetMoney();
                        RefreshButtons();

                        _booble.SetActive(false);

                        World.StaticRenderer.UpdateTimeScoreCoins(null, 0, GameCenterHelper.GetCoins(), true);
                        return;
                    }
                    World.Audios.PlayNoMoney();
                    break;
            }
        }
    }
}
