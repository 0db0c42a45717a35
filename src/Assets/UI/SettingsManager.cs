/*
 * Shows the settings form and keeps its three toggles in step with what GameCenterHelper has
 * stored. A refresh wires clicks, colours and texts, then reads each toggle's state from storage.
 * A toggle click saves the opposite of the stored value and redraws all three from storage.
 * Navigation buttons change the game state and return before that redraw.
 */
using Assets.Game;
using Assets.Helpers;
using Assets.UI.Base;
using Assets.UI.Controls;
using UnityEngine;

namespace Assets.UI
{
    /// <summary>
    /// Settings screen: sound, music and digit-ball toggles, and the way to the language and
    /// cloud screens.
    /// </summary>
    public class SettingsManager : MonoBehaviour, IManager
    {
        public void RefreshManager()
        {
            UnityUiHelper.Subscribe(gameObject, OnClick);
            UnityUiHelper.SetColor(gameObject);
            TranslateHelper.Translate(gameObject, true);

            // States are read from storage, not from the controls, so reopening the form shows the
            // saved settings.
            RefreshStates();
        }

        private void RefreshStates()
        {
            SetState("SoundButton", GameCenterHelper.IsSoundOn());
            SetState("MusicButton", GameCenterHelper.IsMusicOn());
            SetState("DigitsBallsButton", GameCenterHelper.IsDigitsBalls());
        }

        private void SetState(string name, bool state)
        {
            // Each named child must exist and carry a StatesControl, or this line throws a null
            // reference.
            gameObject.transform.FindChild(name).GetComponent<StatesControl>().StateChange(state);
        }

        public void OnClick(GameObject obj)
        {
            if (obj == null)
            {
                return;
            }
            // Any other name, such as the mascot, falls through to RefreshStates, which only
            // redraws.
            switch (obj.name)
            {
                case "SoundButton":
                    GameCenterHelper.SaveSound(!GameCenterHelper.IsSoundOn());
                    break;
                case "MusicButton":
                    GameCenterHelper.SaveMusic(!GameCenterHelper.IsMusicOn());
                    break;
                case "DigitsBallsButton":
                    GameCenterHelper.SetDigitsBalls(!GameCenterHelper.IsDigitsBalls());
                    break;
                // These cases return rather than break, so a form that is being left is not
                // redrawn.
                case "LanguageButton":
                    World.Instance.Cicle.StateChange(GameState.Language);
                    return;
                case "CloudButton":
                    World.Instance.Cicle.StateChange(GameState.Cloud);
                    return;
                case "BackButton":
                    World.Instance.Cicle.StateChange(GameState.Splash);
                    return;
            }
            RefreshStates();
        }
    }
}
