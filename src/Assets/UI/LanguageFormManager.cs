/*
 * Shows the language picker and marks as selected the one control whose name matches the current
 * language. Clicking a language control switches the language and refreshes the marks.
 */
using System;
using System.Collections.Generic;
using Assets.Game;
using Assets.Helpers;
using Assets.UI.Base;
using Assets.UI.Controls;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace Assets.UI
{
    public class LanguageFormManager : MonoBehaviour, IManager
    {
        private List<SelectedControl> _radioButtonList;
        private GameObject _backButton;

        public void RefreshManager()
        {
            if (_backButton == null)
            {
                _backButton = gameObject.transform.FindChild("BackButton").gameObject;
            }

            UnityUiHelper.Subscribe(gameObject, OnClick);
            UnityUiHelper.SetColor(gameObject);
            _backButton.Translate();

            RefreshSelected();     
        }

        private void RefreshSelected()
        {
            // Controls are collected once, inactive children included, and reused on later
            // refreshes.
            if (_radioButtonList == null)
            {
                var list = new List<SelectedControl>();

                foreach (var radioButton in gameObject.transform.GetComponentsInChildren<SelectedControl>(true))
                {
                    list.Add(radioButton);
                }

                _radioButtonList = list;
            }

            // A control is marked only when its name equals the language's enum name, such as
            // English.
            var language = GameCenterHelper.GetLanguage().ConvertFromDescription().ToString();
            foreach (var selectedControl in _radioButtonList)
            {
                selectedControl.ChangeSelected(selectedControl.name == language);
            }
        }

        public void OnClick(GameObject obj)
        {
            if (obj == null)
            {
                return;
            }

            switch (obj.name)
            {
                case "BackButton":
                    World.Instance.Cicle.StateChange(GameState.Splash);
                    break;
                default:
                    // Any other clicked name is parsed as a SystemLanguage member. Afterwards only
                    // the back button is re-translated.
                    var lang = (SystemLanguage)Enum.Parse(typeof(SystemLanguage), obj.name);
                    TranslateHelper.ChangeLanguage(lang);
                    RefreshSelected();
                    _backButton.Translate();
                    break;
            }
        }
    }
}
