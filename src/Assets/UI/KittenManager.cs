/*
 * Shows a 16-slot kitten collection. A kitten is visible once it has any item flag, and is shown
 * complete with a lit star when it has all of them. Clicking a kitten opens a popup (_blob)
 * listing its five items, with owned ones in full colour, plus a sell button with the kitten's
 * price when the set is complete. Update closes the popup on touches, and SellKitten sells a
 * complete kitten and reruns RefreshManager. _selectedKittenIndex ties the click, the popup and
 * the sale together.
 */
using System;
using System.Linq;
using Assets.Game;
using Assets.Helpers;
using Assets.Packs;
using Assets.UI.Controls;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;
using Assets.UI.Base;

namespace Assets.UI
{
    public class KittenManager : MonoBehaviour, IManager
    {
        private GameObject _blob;
        private Image[] _kittens;
        private Image[] _blobItems;
        private Text[] _points;
        private Image[] _pointsStars;

        private GameObject _sellKittensButton;
        private Text _sellKittensButtonText;

        /// <summary>
        /// -1 means no kitten is selected. RefreshManager resets it, which also happens after a
        /// sale.
        /// </summary>
        private int _selectedKittenIndex = -1;

        /// <summary>
        /// Items not yet owned are tinted black at about 16% opacity. Owned ones get plain white,
        /// which leaves the sprite untinted.
        /// </summary>
        private static readonly Color _disableItemColor = new Color(0f, 0f, 0f, 0.156862751f);
        private static readonly Color _enableItemColor = new Color(1f, 1f, 1f, 1f);

        public void RefreshManager()
        {
            _selectedKittenIndex = -1;

            UnityUiHelper.Subscribe(gameObject, OnClick);
            UnityUiHelper.SetColor(gameObject);

            // Sprites and points are assigned only on the first call. The per-kitten visibility
            // loop below runs on every call.
            if (_kittens == null)
            {
                try
                {
                    _kittens = new Image[16];
                    var kittens = gameObject.transform.FindChild("Kittens");
                    for (var index = 0; index < _kittens.Length; index++)
                    {
                        _kittens[index] = kittens.FindChild("Kitten_" + index).GetComponent<Image>();
                        
                        _kittens[index].sprite = PackManager.Factory.Kittens[index];
                        _kittens[index].SetNativeSize(); 
                    }
                }
                catch (Exception exc)
                {
                    Debug.Log(exc.Message);
                }
            }

            if (_points == null)
            {
                _points = new Text[16];
                _pointsStars = new Image[16];
                var points = gameObject.transform.FindChild("Points");
                for (var index = 0; index < _points.Length; index++)
                {
                    _points[index] = points.FindChild("Point_" + index).GetComponent<Text>();
                    // The byte cast turns the slot index into the matching KittenType, so the slot
                    // order follows that enum's values.
                    _points[index].text = SecurePrefs.GetBonusPoints((SecurePrefs.KittenType)(byte)index).ToString();
                    _pointsStars[index] = _points[index].gameObject.transform.FindChild("Image").GetComponent<Image>();
                    _pointsStars[index].sprite = PackManager.Factory.StarOff;
                }
            }

            for (int index = 0; index < _kittens.Length; index++)
            {
                // A kitten with no flags is hidden. With all flags it loses its material and its
                // star turns on. Stars are set to off only when the arrays are first built.
                if (SecurePrefs.HasAnyFlag(SecurePrefs.SecureItems.Kittens[index]))
                {
                    _kittens[index].enabled = true;
                    if (SecurePrefs.HasAllFlag(SecurePrefs.SecureItems.Kittens[index]))
                    {
                        _kittens[index].material = null;
                        _pointsStars[index].sprite = PackManager.Factory.StarOn;
                    }
                }
                else
                {
                    _kittens[index].enabled = false;
                }
            }

            if (_blob == null)
            {
                try
                {
                    _blob = gameObject.transform.FindChild("Booble").gameObject;
                    _sellKittensButton = _blob.transform.FindChild("SellKittensButton").gameObject;
                    _sellKittensButtonText = _sellKittensButton.transform.FindChild("Text").GetComponent<Text>();
                    _blobItems = new Image[5];
                    var images = _blob.transform.FindChild("Images");
                    for (int index = 0; index < 5; index++)
                    {
                        _blobItems[index] = images.FindChild("Image_" + index).GetComponent<Image>();
                    }

                    // The popup's own buttons, such as SellKittensButton and BoobleClose, are also
                    // routed to OnClick.
                    UnityUiHelper.Subscribe(_blob, OnClick);
                }
                catch (Exception exc)
                {
                    Debug.Log(exc.Message);
                }
            }
        }

        /// <summary>
        /// Runs each frame that GamePad.HitTest reports a touch while the popup is open. For an
        /// incomplete kitten any touch closes the popup. For a complete kitten, or when none is
        /// selected, the touch is converted from world to screen to popup-local coordinates, and
        /// the popup closes only when the touch falls outside the rect. This lets the sell button
        /// inside still be pressed.
        /// </summary>
        private void Update()
        {
            Vector2 touchPoint;
            if (GamePad.HitTest(out touchPoint))
            {
                if (_blob.activeSelf)
                {
                    if (_selectedKittenIndex != -1 && !SecurePrefs.HasAllFlag(SecurePrefs.SecureItems.Kittens[_selectedKittenIndex]))
                    {
                        _blob.SetActive(false);
                    }
                    else
                    {
                        RectTransform rt = _blob.GetComponent<RectTransform>();

                        touchPoint = RectTransformUtility.WorldToScreenPoint(Camera.main, touchPoint);
                        Vector2 point;

                        RectTransformUtility.ScreenPointToLocalPointInRectangle(rt, touchPoint, Camera.main, out point);

                        if (!rt.rect.Contains(point))
                        {
                            _blob.SetActive(false);
                        }
                    }
                }

            }
        }

        private void RefreshAndShowBlob(int kittenIndex)
        {
            _blob.SetActive(true);

            for (int index = 0; index < 5; index++)
            {
                // Each kitten owns five consecutive item sprites, so kitten 3 uses items 15 to 19.
                var itemIndex = kittenIndex * 5 + index;
                _blobItems[index].sprite = PackManager.Factory.KittenItems[itemIndex];
                _blobItems[index].SetNativeSize();

                // Slot 0 keeps One and slots 1 to 4 map to Two through Five. Each slot is tinted
                // by its own flag.
                var itemFlag = SecurePrefs.ItemFlag.One;

                switch (index)
                {
                    case 1:
                        itemFlag = SecurePrefs.ItemFlag.Two;
                        break;
                    case 2:
                        itemFlag = SecurePrefs.ItemFlag.Three;
                        break;
                    case 3:
                        itemFlag = SecurePrefs.ItemFlag.Four;
                        break;
                    case 4:
                        itemFlag = SecurePrefs.ItemFlag.Five;
                        break;
                }

                if (!SecurePrefs.HasFlag(SecurePrefs.SecureItems.Kittens[kittenIndex], itemFlag))
                {
                    _blobItems[index].color = _disableItemColor;
                }
                else
                {
                    _blobItems[index].color = _enableItemColor;
                }
            }

            // Complete kittens get a taller popup, 460 instead of 400, with the images moved up
            // from -50 to 0. This makes room for the sell button and its price text.
            if (SecurePrefs.HasAllFlag(SecurePrefs.SecureItems.Kittens[kittenIndex]))
            {
                var images = _blob.transform.FindChild("Images");
                images.localPosition = new Vector2(images.localPosition.x, 0f);
                var rt = _blob.GetComponent<RectTransform>();
                rt.sizeDelta = new Vector2(500f, 460f);

                _sellKittensButton.SetActive(true);
                _sellKittensButtonText.text = "Menu_Take".GetTextValue() + " $" + SecurePrefs.SecureItems.GetKittenCost(kittenIndex);
            }
            else
            {         
                var images = _blob.transform.FindChild("Images");
                images.localPosition = new Vector2(images.localPosition.x, -50);
                var rt = _blob.GetComponent<RectTransform>();
                rt.sizeDelta = new Vector2(500, 400);

                _sellKittensButton.SetActive(false);
            }

            
        
        }

        private void SellKitten()
        {
            // Without a selection nothing happens.
            if (_selectedKittenIndex == -1)
            {
                return;
            }

            if (SecurePrefs.HasAllFlag(SecurePrefs.SecureItems.Kittens[_selectedKittenIndex]))
            {
                SecurePrefs.SecureItems.SellKitten(_selectedKittenIndex);

                World.StaticRenderer.UpdateTimeScoreCoins(null, 0, GameCenterHelper.GetCoins(), true);

                _blob.SetActive(false);
                // RefreshManager redraws the visibility after the sale and resets the selection to
                // -1.
                RefreshManager();
            }
            else
            {
                // If the kitten is not complete, the popup is only redrawn.
                RefreshAndShowBlob(_selectedKittenIndex);
            }
        }

        public void OnClick(GameObject obj)
        {
            if (obj == null)
            {
                return;
            }

            if (obj.name.StartsWith("Kitten_"))
            {
                // The index is the number after Kitten_, so Kitten_7 gives 7. A non-numeric suffix
                // makes Convert.ToInt32 throw.
                _selectedKittenIndex = Convert.ToInt32(obj.name.Replace("Kitten_", string.Empty));
                RefreshAndShowBlob(_selectedKittenIndex);
            }
            else
            {
                switch (obj.name)
                {
                    case "SellKittensButton":
                        SellKitten();
                        break;
                    case "BoobleClose":
                        _blob.SetActive(false);
                        break;
                    case "Back":
                        World.Instance.Cicle.StateChange(GameState.Splash);
                        break;
                }
            }

        }
    }
}
