/*
 * Draws one level-select button: the level number plus up to three star images, and forwards
 * selection to a SelectedControl on the same object. The star images and label are found on the
 * first SetLevel call and cached.
 */
using Assets.Helpers.Contracts;
using UnityEngine;
using UnityEngine.UI;
using Convert = System.Convert;

namespace Assets.UI.Controls
{
    public class LevelButton : MonoBehaviour
    {
        /// <summary>
        /// Dim color for unearned stars and for the label of partly finished levels.
        /// </summary>
        private static readonly Color NotActiveColor = new Color(75/255f, 98/255f, 103/255f, 1);
        private static readonly Color ActiveColor = new Color(1, 1, 1, 1);

        private SelectedControl _selected;
        private Image[] _stars;

        private Text _levelText;

        /// <summary>
        /// Looks up SelectedControl once, on the first call.
        /// </summary>
        public void ChangeSelected(bool isSelected)
        {
            if (_selected == null)
            {
                _selected = gameObject.GetComponent<SelectedControl>();
            }
            _selected.ChangeSelected(isSelected);
        }

        public void SetLevel(int level, int starCount)
        {
            if (_stars == null)
            {
                var imgs = new Image[3];
                // Inactive children are included; Star1 goes to index 0 and Star3 to index 2, so
                // the name after its first four characters must parse to 1–3.
                foreach (var imgObj in gameObject.GetComponentsInChildren<Image>(true))
                {
                    if (imgObj.name.StartsWith("Star"))
                    {
                        var index = Convert.ToInt32(imgObj.name.Remove(0, 4)) - 1;
                        imgs[index] = imgObj;
                    }
                }
                _stars = imgs;
            }
            if (_levelText == null)
            {
                _levelText = gameObject.transform.FindChild("Level").GetComponent<Text>();
            }
            _levelText.text = level.ToString();

            // Label is dim for one or two stars and white for none or three.
            if (starCount > 0 && starCount < 3)
            {
                _levelText.color = NotActiveColor;
            }
            else
            {
                _levelText.color = ActiveColor;
            }

            // Zero stars hides all three images; otherwise all three show, the first starCount
            // white and the rest dim, so 2 gives white, white, dim.
            if (starCount == 0)
            {
                foreach (var starImg in _stars)
                {
                    starImg.enabled = false;
                }
            }
            else
            {
                for (var i = 0; i < 3; i++)
                {
                    _stars[i].enabled = true;
                    if (i < starCount)
                    {
                        _stars[i].color = ActiveColor;
                    }
                    else
                    {
                        _stars[i].color = NotActiveColor;
                    }
                }
            }
        }
    }
}
