/*
 * Re-translates the button's texts every time its object is enabled.
 */
using Assets.Helpers;
using UnityEngine;
namespace Assets.UI.Controls
{
    public class DetonateButton:MonoBehaviour
    {

        public void OnEnable()
        {
            TranslateHelper.Translate(gameObject, true);
        }

    }
}
