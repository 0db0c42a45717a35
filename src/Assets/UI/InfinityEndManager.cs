/*
 * Fills the end-of-round summary from the current BallContainer: a praise line picked by score,
 * the last difficulty as title, the score, the coins added and the end time. It then plays the win
 * sound. OnClick routes the buttons to other game states. The thumbs-up buttons check a flag on
 * the experience button, which RefreshManager clears on every refresh.
 */
using System;
using System.Linq;
using Assets.Game;
using Assets.Helpers;
using Assets.UI.Base;
using Assets.UI.Controls;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace Assets.UI
{
    public class InfinityEndManager : MonoBehaviour, IManager
    {
        /// <summary>
        /// Localization keys for the praise line, ordered by rising score bands of 2000 points
        /// each.
        /// </summary>
        private static readonly string[] _titles = new[] { "C_GIVE_MORE", "C_NOT_BAD", "C_WELL_DONE", "C_KEEP_IT_UP", "C_EXCELLENT", "C_PERFECT", "C_BRILLIANT", "C_FANTASTIC", "C_MAGNIFICENT", "C_DOING_GREAT", "C_SUPERB" };

        private ExpirienceButton _expButton;

        public void RefreshManager()
        {
            try
            {
                UnityUiHelper.Subscribe(gameObject, OnClick);
                UnityUiHelper.SetColor(gameObject);
                gameObject.Translate();

                if (_expButton == null)
                {
                    _expButton = gameObject.transform.FindChild("Vacation").GetComponent<ExpirienceButton>();
                }
                // Cleared on every refresh so that a pseudo-click from an earlier round does not
                // redirect the thumbs-up buttons.
                _expButton.IsPseudoClicked = false;

                var wellDone = gameObject.transform.FindChild("WellDone").GetComponent<Text>();
                // Integer division picks the band. A score of 5300 gives 5300 / 2000 = 2, and any
                // score of 20000 or more stays at the last entry.
                var index = Math.Min(World.Instance.Cicle.BallContainer.Score / 2000, _titles.Length - 1);

                // A failed lookup is only logged and leaves the previous text, so the rest of the
                // screen still fills.
                try
                {
                    wellDone.text = _titles[index].GetTextValue();
                }
                catch (Exception exc)
                {
                    Debug.Log(exc.Message);
                }

                var title = gameObject.transform.FindChild("Title").GetComponent<Text>();
                title.text = (("Difficulty_" + GameCenterHelper.GetLastHardMode()).GetTextValue() ?? string.Empty);
                title.text = title.text.ToUpper();

                var scoreValue = gameObject.transform.FindChild("ScoreValue").GetComponent<Text>();
                scoreValue.text = '+' + World.Instance.Cicle.BallContainer.Score.ToString();

                var scoreCoins = gameObject.transform.FindChild("Coins").transform.FindChild("CoinsCount").GetComponent<Text>();
                scoreCoins.text = World.Instance.Cicle.BallContainer.HardManager.CoinsAdded.ToString();

                var timeValue = gameObject.transform.FindChild("Timer").transform.FindChild("TimerValue").GetComponent<Text>();
                // The seconds are added to DateTime's zero value and formatted as minutes and
                // seconds, so 125 seconds shows 02:05.
                timeValue.text = new DateTime().AddSeconds(World.Instance.Cicle.BallContainer.HardManager.SecondsEnd).ToString("mm:ss");
            }
            catch (Exception exc)
            {
                Debug.Log(exc.Message);
            }

            // Outside the try, so the win sound plays even when filling the screen fails partway.
            World.Audios.PlayWin();
        }

        public void OnClick(GameObject obj)
        {
            if (obj == null)
            {
                return;
            }

            switch (obj.name)
            {
                case "Vacation":
                    World.Instance.Cicle.StateChange(GameState.Aspen);
                    break;
                case "Back":
                    World.Instance.Cicle.StateChange(GameState.Splash);
                    break;
                case "RateUs":
                    GameCenterHelper.RateUs();
                    break;
                case "0_ThumbsUp":
                case "1_ThumbsUp":
                case "2_ThumbsUp":
                case "3_ThumbsUp":
                    // If the experience button was pseudo-clicked, the flag is consumed and the
                    // thumbs-up goes to the Aspen state. Otherwise it replays in the same mode,
                    // just like Replay.
                    if (_expButton.IsPseudoClicked)
                    {
                        _expButton.IsPseudoClicked = false;
                        World.Instance.Cicle.StateChange(GameState.Aspen);
                    }
                    else
                    {
                        World.Instance.Cicle.StateChange(GameState.GameStarted, World.Instance.Cicle.BallContainer.HardManager.Mode, true);
                    }
                    break;
                case "Replay":
                    World.Instance.Cicle.StateChange(GameState.GameStarted, World.Instance.Cicle.BallContainer.HardManager.Mode, true);
                    break;
            }
        }
    }
}
