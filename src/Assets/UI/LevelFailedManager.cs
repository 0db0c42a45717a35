/*
 * Fills the level-failed screen with the one-based level number and the required score from the
 * current hard manager. OnClick sends Back, Vacation and the replay buttons to game states, each
 * in the hard manager's mode.
 */
using Assets.Game;
using Assets.Helpers;
using Assets.UI.Base;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.UI
{
    public class LevelFailedManager : MonoBehaviour, IManager
    {
        public void RefreshManager()
        {
            this.gameObject.Subscribe(this.OnClick);
            this.gameObject.SetColor();
            this.gameObject.Translate();
            var label = this.gameObject.transform.FindChild("Title").GetComponent<Text>();
            try
            {
                // The translation is used as a format string with the one-based level number; if
                // the lookup or the formatting throws, a fixed English title is used.
                label.text = string.Format(TranslateHelper.GetTextValue("LEVELFAILED"),
                    (World.Instance.Cicle.BallContainer.HardManager.Level + 1));
            }
            catch (System.Exception)
            {
                label.text = "LEVEL FAILED";
            }
            
            var scoreRequirementsLabel = this.gameObject.transform.FindChild("ScoreRequeredValue").GetComponent<Text>();
            scoreRequirementsLabel.text = World.Instance.Cicle.BallContainer.HardManager.ScoreCount.ToString();
        }

        public void OnClick(GameObject obj)
        {
            if (obj == null)
                return;

            switch (obj.name)
            {
                case "Back":
                    // Forces the mode to reload before level selection opens.
                    World.Instance.Cicle.ForceLoad(World.Instance.Cicle.BallContainer.HardManager.Mode);
                    World.Instance.Cicle.StateChange(GameState.SelectLevel, World.Instance.Cicle.BallContainer.HardManager.Mode); 
                    break;
                case "Vacation":
                    World.Instance.Cicle.StateChange(GameState.Aspen);
                    break;
                // The four Sad faces act the same as Replay.
                case "0_Sad":
                case "1_Sad":
                case "2_Sad":
                case "3_Sad":
                case "Replay":
                    World.Instance.Cicle.StateChange(GameState.GameStarted, World.Instance.Cicle.BallContainer.HardManager.Mode, true);
                    break;
            }
        }
    }
}
