/*
 * Switches an image between an on sprite and an off sprite and resizes it to match. When no image
 * is assigned, the first call falls back to the Image on this same object.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.UI.Controls
{
    public class StatesControl : MonoBehaviour
    {
        #region Fields
        
        public Sprite StateOn;
        public Sprite StateOff;
        public Image StateImage;

        #endregion
        #region Public

        public void StateChange(bool state)
        {
            if (StateImage == null)
            {
                StateImage = gameObject.GetComponent<Image>();
            }
            if (state)
            {
                StateImage.sprite = StateOn;
                StateImage.SetNativeSize();
            }
            else
            {
                StateImage.sprite = StateOff;
                StateImage.SetNativeSize();
            }
        }

        #endregion
    }
}
