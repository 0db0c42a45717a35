/*
 * Manages a shared pool of TextDigitScript objects under the canvas child "Digits", and recolours
 * and wires up UI objects. InitDigits fills the pool. AppendDigit hands each text to a free digit
 * or reclaims the one whose BeginForce is earliest, then calls Force once per digit used.
 * CheckForced polls CheckForce until no digit reports true. Lock guards the pool, and _isForced
 * lets CheckForced skip polling until something has been forced. SetColor, Subscribe and
 * UnSubscribe walk a GameObject's children to tint sprites from the current pack and to attach or
 * remove button handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Game;
using Assets.Packs;
using Assets.Resources.Prefabs.Scripts;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


namespace Assets.Helpers
{
    public static class UnityUiHelper
    {
        /// <summary>
        /// AppendDigit sets this when it forces a digit, and CheckForced clears it once no digit's
        /// CheckForce returns true.
        /// </summary>
        private static bool _isForced = false;
        public static object Lock = new object();
        private static List<TextDigitScript> _digits = new List<TextDigitScript>();

        public static void SetDigitsScale(float ballSizeScale)
        {
            foreach (var digit in _digits)
            {
                // x and y are scaled by the same factor, and z stays at 1.
                digit.gameObject.transform.localScale = new Vector3(ballSizeScale, ballSizeScale, 1f);
            }
        }

        public static void InitDigits()
        {
            try
            {
                lock (Lock)
                {
                    // The pool is rebuilt from scratch, so calling this again leaves no duplicate
                    // entries.
                    _digits.Clear();
                    foreach (Transform transform in World.Gui.Canvas.transform.FindChild("Digits"))
                    {
                        // Each child of Digits becomes one pool entry; a child without the script
                        // adds null.
                        _digits.Add(transform.GetComponent<TextDigitScript>());
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.Log(ex.Message);
            }
        }

        public static void AppendSingleDigit(string text, Vector2 position, Color color)
        {
            // One value is wrapped in single-item lists so it goes through the same pool logic as
            // a batch.
            var texts = new List<string>();
            var positions = new List<Vector2>();
            var colors = new List<Color>();

            texts.Add(text);
            positions.Add(position);
            colors.Add(color);
            AppendDigit(texts, positions, colors);
        }

        public static void AppendDigit(List<string> texts, List<Vector2> positions, List<Color> colors)
        {
            try
            {
                lock (Lock)
                {
                    // The map is keyed by pool index, so a digit that receives several texts in
                    // one call is forced only once.
                    var result = new Dictionary<int, TextDigitScript>();
                    for (int i = 0; i < texts.Count; i++)
                    {
                        var earliest = DateTime.MaxValue;
                        TextDigitScript earlirestDigit = null;
                        int index = 0;
                        bool isNotBusy = false;
                        // The first not-busy digit is taken at once; otherwise the busy digit with
                        // the earliest BeginForce is kept for reuse. Example: with no digit free
                        // and busy digits at t=5 and t=3, the one at t=3 is cleared and reused.
                        for (int j = 0; j < _digits.Count; j++)
                        {
                            var digit = _digits[j];
                            if (digit.IsDigitsNotBusy)
                            {
                                index = j;
                                earlirestDigit = digit;
                                isNotBusy = true;
                                break;
                            }
                            else
                            {
                                if (digit.BeginForce < earliest)
                                {
                                    index = j;
                                    earlirestDigit = digit;
                                    earliest = digit.BeginForce;
                                }
                            }
                        }
                        // This is null only when the pool is empty, and then the text is dropped.
                        if (earlirestDigit != null)
                        {
                            if (!isNotBusy)
                            {
                                earlirestDigit.ClearDigits();
                            }
                            // positions and colors are indexed with i, so they must be at least as
                            // long as texts; a shorter list throws and the exception is only
                            // logged.
                            earlirestDigit.AppendDigit(texts[i], positions[i], colors[i]);
                            if (!result.ContainsKey(index))
                            {
                                result.Add(index, earlirestDigit);
                            }
                        }
                    }
                    foreach (var digit in result.Values)
                    {
                        // Each used digit is forced once, after all texts are placed.
                        digit.Force();
                        _isForced = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.Log(ex.Message);
            }
        }

        public static void CheckForced(DateTime now)
        {
            if (_isForced)
            {
                try
                {
                    lock (Lock)
                    {
                        // Polling stops at the first digit still reporting true and keeps
                        // _isForced set, so it resumes on the next call; only a full pass with no
                        // true clears the flag.
                        for (int i = 0; i < _digits.Count; i++)
                        {
                            if (_digits[i] != null && _digits[i].CheckForce(now))
                            {
                                return;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Debug.Log(ex.Message);
                }
                // This line is also reached after an exception, so a failing poll stops later
                // polling too.
                _isForced = false;
            }
        }

        public static void SetColor(this GameObject obj)
        {
            try
            {
                SetColor(obj, PackManager.CurrentPack.WindowColor, PackManager.CurrentPack.ButtonColor);
            }
            catch (Exception ex)
            {
                Debug.Log(ex.Message);
            }
        }

        private static void SetColor(GameObject obj, Color windowColor, Color buttonColor)
        {
            if (obj == null)
            {
                return;
            }

            try
            {
                var imageComponent = obj.GetComponent<Image>();
                if (imageComponent != null && imageComponent.sprite != null)
                {
                    // Only sprites with these names are recoloured; any other image keeps its
                    // colour.
                    if (imageComponent.sprite.name == "WindowDark")
                    {
                        imageComponent.color = windowColor;
                    }
                    else if (imageComponent.sprite.name == "ButtonGreen" || imageComponent.sprite.name == "ButtonSquareGreen")
                    {
                        imageComponent.color = buttonColor;
                    }
                }
                // The walk recurses into every child, and each call has its own try, so a failure
                // in one subtree is logged while its siblings are still processed.
                foreach (var tran in obj.transform.OfType<Transform>())
                {
                    SetColor(tran.gameObject, windowColor, buttonColor);
                }
            }
            catch (Exception ex)
            {
                Debug.Log(ex.Message);
            }
        }

        public static void UnSubscribe(this GameObject obj)
        {
            try
            {
                // Inactive buttons are included as well.
                foreach (var component in obj.GetComponentsInChildren<Button>(true))
                {
                    component.onClick.RemoveAllListeners();
                }
            }
            catch (Exception ex)
            {
                Debug.Log(ex.Message);
            }
        }

        public static void Subscribe(this GameObject obj, Action<GameObject> action)
        {
            try
            {
                var buttons = obj.GetComponentsInChildren<Button>(true);
                foreach (var component in buttons)
                {
                    // Clearing first keeps repeated Subscribe calls from stacking handlers, but
                    // any other listener on the button is lost too.
                    component.onClick.RemoveAllListeners();
                    component.onClick.AddListener(() => OnClick(action));
                }
            }
            catch (Exception ex)
            {
                Debug.Log(ex.Message);
            }
        }

        private static void OnClick(Action<GameObject> action)
        {
            try
            {
                if (EventSystem.current == null)
                {
                    return;
                }
                // The action gets the EventSystem's currently selected object, not the button the
                // listener was added to; with nothing selected, the click is ignored.
                var gameObject = EventSystem.current.currentSelectedGameObject;
                if (gameObject == null)
                {
                    return;
                }
                action(gameObject);
            }
            catch (Exception ex)
            {
                Debug.Log(ex.Message);
            }
        }
    }
}
