/*
 * Refreshes a score screen and handles its clicks. RefreshManager registers OnClick with
 * UnityUiHelper on this object, applies the helper colouring and translation, then fills the
 * LastScore, BestDayScore and BestScore Text children. The last score is read from PlayerPrefs,
 * and the other two come from GameCenterHelper. OnClick branches on the clicked object's name, and
 * "Back" moves the world cycle to the Splash state.
 */
using System;
using System.Collections.Generic;
using Assets.Game;
using Assets.Helpers;
using Assets.UI.Base;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.UI
{
    public class InfinityManager : MonoBehaviour, IManager
    {
        public InfinityManager()
        {
        }

        static Dictionary<string, int> tp;

        public void RefreshManager()
        {
            UnityUiHelper.Subscribe(this.gameObject, this.OnClick);
            UnityUiHelper.SetColor(this.gameObject);
            TranslateHelper.Translate(this.gameObject, true);

            // GetInt falls back to 0 when the key was never stored, so a first run shows "0"
            // instead of failing.
            this.gameObject.transform.FindChild("LastScore").GetComponent<Text>().text =
                PlayerPrefs.GetInt(GameCenterHelper.LastScoreKey, 0).ToString();
            this.gameObject.transform.FindChild("BestDayScore").GetComponent<Text>().text =
                GameCenterHelper.GetBestDayScore().ToString();
            this.gameObject.transform.FindChild("BestScore").GetComponent<Text>().text =
                GameCenterHelper.GetBestScore().ToString();

        }

        public void OnClick(GameObject obj)
        {
            // A null sender is ignored before its name is read.
            if (obj == null)
                return;
            switch (obj.name)
            {
                case "Back":
                    World.Instance.Cicle.StateChange(GameState.Splash, null, null);
                    break;
                case "0_Point":
                case "1_Point":
                case "2_Point":
                case "3_Point":
                case "Play":
                break;
                case "Replay":
                    break;
            }
        }
    }
}
