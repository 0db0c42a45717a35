/*
 * Drives a purchase button's look: the label text for its purchase type, a buy or sold sprite, and
 * a normal or dimmed colour for both label and image. CacheElements looks up the "Price" and
 * "Image" children. It must run before the other methods, which use those fields without checking
 * them.
 */
using static Assets.Game.World;
using Assets.Helpers;
using Assets.UI.Enums;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.UI.Controls
{
    public class SellButton : MonoBehaviour
    {
        #region Fields

        public PurchaseType Type;
        public Sprite BuySprite;
        public Sprite SoldSprite;

        private Text _price;
        private Image _image;
        private int _connectionCount = 0;

        #endregion
        #region Public

        public void SetEnabledState(bool isEnabled)
        {
            if (isEnabled)
            {
                _image.color = Gui.DefaultColor;
                _price.color = Gui.DefaultColor;
            }
            else
            {
                _image.color = Gui.DisabledColor;
                _price.color = Gui.DisabledColor;
            }
        }
        /// <summary>
        /// Labels come from translated strings, uppercased and then with the "[0]" placeholder
        /// replaced by the coin amount, so "Buy [0]" for mbbuy1500 reads "BUY 1 500". Purchase
        /// types not listed here leave the label unchanged.
        /// </summary>
        public void TranslateButton()
        {
            switch (Type)
            {
                case PurchaseType.mbdisableads:
                    _price.text = string.Concat( TranslateHelper.GetTextValue("Menu_DisableAds") ).ToUpper();
                    break;
                case PurchaseType.mbbuy1500:
                    _price.text = string.Concat( TranslateHelper.GetTextValue("Buy_Buy") ).ToUpper().Replace("[0]", "1 500");
                    break;
                case PurchaseType.mbbuy5000:
                    _price.text = string.Concat(TranslateHelper.GetTextValue("Buy_Buy")).ToUpper().Replace("[0]", "5 000");
                    break;
                case PurchaseType.mbbuy25000:
                    _price.text = string.Concat(TranslateHelper.GetTextValue("Buy_Buy")).ToUpper().Replace("[0]", "25 000");
                    break;
                case PurchaseType.mbbuy50000:
                    _price.text = string.Concat(TranslateHelper.GetTextValue("Buy_Buy")).ToUpper().Replace("[0]", "50 000");
                    break;
            }
        }

        public void UpdateSoldState(bool isSold)
        {
            if (isSold)
            {
                _image.sprite = SoldSprite;
            }
            else
            {
                _image.sprite = BuySprite;
            }

            // Resizes the image to the new sprite's own pixel size.
            _image.SetNativeSize();
        }

        /// <summary>
        /// Each lookup runs only while its field is still null, so repeat calls do no searching.
        /// </summary>
        public void CacheElements()
        {
            if (_price == null)
            {
                _price = gameObject.transform.FindChild("Price").GetComponent<Text>();
            }
            if (_image == null)
            {
                _image = gameObject.transform.FindChild("Image").GetComponent<Image>();
            }
        }

        #endregion
    }
}
