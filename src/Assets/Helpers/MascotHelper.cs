/*
 * Shows one mascot at a time from child objects of the canvas's "Mascots" node and routes clicks
 * on it to the current GUI manager. On first use for a pack, the children whose names start with
 * the pack id and an underscore are collected into a per-pack cache, keyed by the MascotType
 * parsed from the rest of the name. Setting a mascot hides and unsubscribes the previous one
 * before activating the new one, and errors are logged rather than thrown.
 */
namespace Assets.Helpers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Assets.Game.Enums;
    using static Assets.Game.World;
    using Assets.Packs;

    using UnityEngine;

    public static class MascotHelper
    {
        private static GameObject _prevMascot;
        private static Transform _mascotsTransform;

        /// <summary>
        /// Looked up lazily and again whenever the cached reference compares equal to null, which
        /// includes Unity objects that have been destroyed.
        /// </summary>
        private static Transform MascotsTransform
        {
            get
            {
                if (_mascotsTransform == null)
                {
                    _mascotsTransform = Gui.Canvas.transform.FindChild("Mascots");
                }

                return _mascotsTransform;
            }
        }

        private static object _lock = new object();

        /// <summary>
        /// Maps pack id to that pack's mascots. A pack is added only after all its children parse,
        /// so a failed scan is retried on the next call.
        /// </summary>
        private static Dictionary<int, Dictionary<MascotType, GameObject>> _mascots =
            new Dictionary<int, Dictionary<MascotType, GameObject>>();

        /// <summary>
        /// Passing None only hides the current mascot. The previous mascot reference is cleared in
        /// finally, so a failure while hiding it does not leave it tracked.
        /// </summary>
        public static void Set(MascotType mascotType)
        {
            if (_prevMascot != null)
            {
                try
                {
                    try
                    {
                        _prevMascot.UnSubscribe();
                    }
                    catch (Exception ex)
                    {
                        Debug.Log(ex.Message);
                    }

                    _prevMascot.SetActive(false);
                }
                catch (Exception ex)
                {
                    Debug.Log(ex.Message);
                }
                finally
                {
                    _prevMascot = null;
                }
            }

            if (mascotType == MascotType.None)
            {
                return;
            }

            try
            {
                Dictionary<MascotType, GameObject> items;
                if (!_mascots.TryGetValue(PackManager.CurentPackId, out items))
                {
                    items = new Dictionary<MascotType, GameObject>();

                    string namePrefix = PackManager.CurentPackId + "_";

                    foreach (Transform trans in MascotsTransform.OfType<Transform>())
                    {
                        if (trans.name.StartsWith(namePrefix))
                        {
                            // For pack 3, a child named "3_" followed by a MascotType member name
                            // maps to that member; a suffix that is not a member makes Parse
                            // throw, and the outer catch logs it.
                            var curType = (MascotType)Enum.Parse(typeof(MascotType), trans.name.Replace(namePrefix, string.Empty));
                            items.Add(curType, trans.gameObject);
                        }
                    }

                    _mascots.Add(PackManager.CurentPackId, items);
                }

                GameObject mascot;
                if (!items.TryGetValue(mascotType, out mascot))
                {
                    Debug.Log("Mascot not found X_X");
                    return;
                }

                _prevMascot = mascot;
                mascot.SetActive(true);
                mascot.Subscribe(OnClick);
            }
            catch (Exception ex)
            {
                Debug.Log(ex.Message);
            }
        }

        /// <summary>
        /// Forwards the clicked object to whichever manager is current, doing nothing when there is
        /// none.
        /// </summary>
        private static void OnClick(GameObject obj)
        {
            try
            {
                if (Gui.CurrentManager != null)
                {
                    Gui.CurrentManager.OnClick(obj);
                }
            }
            catch (Exception ex)
            {
                Debug.Log(ex.Message);
            }
        }
    }
}
