/*
 * Shows or hides the child object named "Selected", finding it on first use and reusing it
 * afterwards.
 */
using UnityEngine;

namespace Assets.UI.Controls
{
    public class SelectedControl : MonoBehaviour
    {
        #region Fields

        private GameObject _selected;

        #endregion
        #region Public

        public void ChangeSelected(bool isSelected)
        {
            if (_selected == null)
            {
                _selected = gameObject.transform.FindChild("Selected").gameObject;
            }
            _selected.SetActive(isSelected);
        }

        #endregion
    }
}
