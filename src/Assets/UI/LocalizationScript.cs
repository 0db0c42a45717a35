/*
 * Sets the UI language once per run and labels the Text children of its object. The first Start in
 * any instance calls SetLock behind a static double-checked flag, and every Start then refreshes
 * its own labels. SetLock uses the saved language or picks one from the system language, saves it
 * and maps it to a SmartLocalization code.
 */
using Assets.Helpers;
using Assets.Packs;
using SmartLocalization;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.UI
{
    public class LocalizationScript : MonoBehaviour
    {
        /// <summary>
        /// Static, so every instance shares the flag and the language is set only once per run.
        /// </summary>
        private static object _lock = new object();
        private static bool _isLockInit = false;
        private void Start()
        {
            try
            {
                if (!_isLockInit)
                {
                    lock (_lock)
                    {
                        if (!_isLockInit)
                        {
                            SetLock();
                            _isLockInit = true;
                        }
                    }
                }
                RefreshLabels();
            }
            catch (Exception ex)
            {
                Debug.Log(ex.Message);
            }
        }

        public void SetLock()
        {
            try
            {
                string language = GameCenterHelper.GetLanguage();
                if (string.IsNullOrEmpty(language))
                {                                       
                    // Only Polish and Russian system languages get their own language; all others
                    // fall back to English.
                    if (Application.systemLanguage == SystemLanguage.Polish)
                        language = "Lang_Polish";
                    else if (Application.systemLanguage == SystemLanguage.Russian)
                        language = "Lang_Russian";
                    else
                        language = "Lang_English";
                    GameCenterHelper.SaveLanguage(language);
                }
                // A saved value that matches no case leaves the LanguageManager language as it is.
                switch (language)
                {
                    case "Lang_English":
                        LanguageManager.Instance.ChangeLanguage("en");
                        break;
                    case "Lang_Russian":
                        LanguageManager.Instance.ChangeLanguage("ru");
                        break;
                    case "Lang_Polish":
                        LanguageManager.Instance.ChangeLanguage("pl");
                        break;
                }
                RefreshLabels();
            }
            catch(Exception ex)
            {
                UnityEngine.Debug.Log(ex.Message);
            }
        }

        /// <summary>
        /// Includes inactive children. Every label gets the main font, and its GameObject name is
        /// used as the translation key. When LanguageManager has that key, the label text is
        /// replaced and "[ENTER]" becomes a line break; labels without a key keep their text.
        /// </summary>
        public void RefreshLabels()
        {
            // English, Russian and Polish all use the main font.
            Font font = PackManager.Factory.MainFont;
            try
            {
                foreach (Text lbl in this.gameObject.GetComponentsInChildren<Text>(true))
                {                    
                    if (lbl != null)
                    {                        
                        lbl.font = font;
                        string key = lbl.name;
                        if (LanguageManager.Instance.HasKey(key))
                        {
                            key = TranslateHelper.GetTextValue(key);
                            if (!string.IsNullOrEmpty(key))
                            {                                
                                key = key.Replace("[ENTER]", "\r\n");                               
                            }
                            // A null or empty translation is still assigned and clears the label.
                            lbl.text = key;
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                UnityEngine.Debug.Log(ex.Message);
            }
        }
    }
}
