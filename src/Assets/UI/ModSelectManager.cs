/*
 * Fills the realm selection screen and handles its clicks. RefreshManager wires clicks to OnClick,
 * applies colors and translation, then writes the completed-level count for each of the four
 * realms. OnClick takes the realm index from a clicked object's name, switches the pack,
 * force-loads, and returns to the splash state. The back button returns to splash without changing
 * the pack.
 */
using System;
using Assets.Game;
using Assets.Helpers;
using Assets.Packs;
using Assets.UI.Base;
using Assets.Game.Enums;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.UI
{
    public class ModSelectManager : MonoBehaviour, IManager
    {
        private Text[] _realmsCounts;
        public void RefreshManager()
        {
            UnityUiHelper.Subscribe(gameObject, OnClick);
            UnityUiHelper.SetColor(gameObject);
            TranslateHelper.Translate(gameObject, true);

            // The four labels are found once and cached, so the Realm_0 to Realm_3 children, each
            // with a Count child, must exist at the first refresh.
            if (_realmsCounts == null)
            {
                _realmsCounts = new Text[4]
                    {
                        gameObject.transform.FindChild("Realm_0")
                            .FindChild("Count")
                            .GetComponent<Text>(),
                            gameObject.transform.FindChild("Realm_1")
                            .FindChild("Count")
                            .GetComponent<Text>(),
                            gameObject.transform.FindChild("Realm_2")
                            .FindChild("Count")
                            .GetComponent<Text>(),
                            gameObject.transform.FindChild("Realm_3")
                            .FindChild("Count")
                            .GetComponent<Text>(),
                    };
            }
            for (int i = 0; i < _realmsCounts.Length; i++)
            {
                // The loop index is the realm index, so realm 2 with 150 completed levels shows
                // "150/768".
                _realmsCounts[i].text = GameCenterHelper.GetCompletedAllLevels(i) + "/768";
            }
        }

        public void OnClick(GameObject obj)
        {
            if (obj == null)
            {
                return;
            }
            if (obj.name.StartsWith("Realm_"))
            {
                // "Realm_3" becomes "3". A suffix that is not an integer makes Convert.ToInt32
                // throw a FormatException.
                int realmId = Convert.ToInt32(obj.name.Replace("Realm_", string.Empty));
                PackManager.ChangePack(realmId);
                Assets.Game.World.Instance.Cicle.ForceLoad(GameCenterHelper.NotLockedHardMode(-1));
                Assets.Game.World.Instance.Cicle.StateChange(GameState.Splash);
            }
            else
            {
                switch (obj.name)
                {
                    case "BackButton":
                        Assets.Game.World.Instance.Cicle.StateChange(GameState.Splash);
                        break;
                }
            }
        }
    }
}
