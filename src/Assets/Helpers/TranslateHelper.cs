/*
 * Keeps the chosen language and its font in static state and applies them to UI Text components.
 * The first Translate call runs CheckLanguage, which restores a language description saved through
 * GameCenterHelper or falls back to the system language. ChangeLanguage then switches
 * LanguageManager, stores the language and font, and saves the choice. After that, RefreshLabels
 * looks up every Text under a GameObject by its object name and, when that name is a known key,
 * replaces the text with the localized value.
 */
using Assets.Packs;
using SmartLocalization;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Helpers
{
    public static class TranslateHelper
    {
        /// <summary>
        /// This stays null until ChangeLanguage runs; CheckLanguage uses null to decide whether to
        /// load the saved choice.
        /// </summary>
        private static SystemLanguage? _currentLanguage = null;
        private static Font _currentFont;

        public static SystemLanguage ConvertFromDescription(this string description)
        {
            if (string.IsNullOrEmpty(description))
            {
                return Application.systemLanguage;
            }
            // The five-character prefix that ConvertToDescription adds is dropped, so
            // "Lang_German" parses back to SystemLanguage.German; an unknown name makes Enum.Parse
            // throw.
            var languageName = description.Remove(0, 5);
            return (SystemLanguage)Enum.Parse(typeof(SystemLanguage), languageName);
        }

        public static string ConvertToDescription(SystemLanguage lang)
        {
            return "Lang_" + lang.ToString();
        }

        public static void ChangeLanguage(SystemLanguage lang)
        {
            // Only the listed languages get their own code; English and every other value load
            // "en", yet the value passed in is still what gets stored and saved.
            switch (lang)
            {
                //polish
                case SystemLanguage.Polish:
                    LanguageManager.Instance.ChangeLanguage("pl");
                    break;

                //russian
                case SystemLanguage.Russian:
                    LanguageManager.Instance.ChangeLanguage("ru");
                    break;

                //japanese
                case SystemLanguage.Japanese:
                    LanguageManager.Instance.ChangeLanguage("ja");
                    break;

                //german
                case SystemLanguage.German:
                    LanguageManager.Instance.ChangeLanguage("de");
                    break;

                //french
                case SystemLanguage.French:
                    LanguageManager.Instance.ChangeLanguage("fr");
                    break;

                //italian
                case SystemLanguage.Italian:
                    LanguageManager.Instance.ChangeLanguage("it");
                    break;

                //spanish
                case SystemLanguage.Spanish:
                    LanguageManager.Instance.ChangeLanguage("es");
                    break;

                //korean
                case SystemLanguage.Korean:
                    LanguageManager.Instance.ChangeLanguage("ko");
                    break;

                //english
                default:
                    LanguageManager.Instance.ChangeLanguage("en");
                    break;
            }
            _currentLanguage = lang;
            GameCenterHelper.SaveLanguage(ConvertToDescription(lang));
            // Korean text uses its own font; every other language uses the main one.
            switch (lang)
            {
                case SystemLanguage.Korean:
                    _currentFont = PackManager.Factory.KorFont;
                    break;

                default:
                    _currentFont = PackManager.Factory.MainFont;
                    break;
            }
        }

        private static void CheckLanguage()
        {
            // The loading runs only until a language is set: after any successful ChangeLanguage,
            // the stored language short-circuits it.
            if (_currentLanguage != null)
            {
                return;
            }
            string language;
            try
            {
                language = GameCenterHelper.GetLanguage();
                if (string.IsNullOrEmpty(language))
                {
                    ChangeLanguage(Application.systemLanguage);
                }
                else
                {
                    try
                    {
                        ChangeLanguage(ConvertFromDescription(language));
                    }
                    catch (Exception ex)
                    {
                        Debug.Log(ex.Message);
                        // A saved description that no longer parses falls back to the system
                        // language instead of leaving the language unset.
                        ChangeLanguage(Application.systemLanguage);
                    }
                }
            }
            catch (Exception ex)
            {
                // If reading the saved value fails, nothing is set, so the next Translate tries
                // again.
                Debug.Log(ex.Message);
            }
        }

        public static void Translate(this GameObject gameObject, bool isButtons = true)
        {
            try
            {
                CheckLanguage();
                RefreshLabels(gameObject, isButtons);
            }
            catch (Exception ex)
            {
                Debug.Log(ex.Message);
            }
        }

        public static string GetTextValue(this string name)
        {
            var result = LanguageManager.Instance.GetTextValue(name);
            if (!string.IsNullOrEmpty(result))
            {
                // Literal backslash-n sequences in the stored strings become real line breaks.
                result = result.Replace("\\n", "\n");
                if (_currentLanguage == SystemLanguage.Polish)
                {
                    // Polish values are always upper-cased here, whatever isButtons says.
                    result = result.ToUpper();
                }
            }
            return result;
        }

        public static void SetText(this Text text, string name, bool isButtons = true)
        {
            // The font changes even when the name is not a key; an object named LevelText keeps
            // its own font.
            if (text.name != "LevelText")
            {
                text.font = _currentFont;
            }
            if (LanguageManager.Instance.HasKey(name))
            {
                name = GetTextValue(name);
                if (isButtons)
                {
                    // This upper-casing comes on top of the Polish upper-casing in GetTextValue.
                    name = name.ToUpper();
                }
                text.text = name;
            }
        }

        private static void RefreshLabels(GameObject gameObject, bool isButtons)
        {
            try
            {
                // Passing true includes inactive children, so hidden panels are translated before
                // they are shown.
                var texts = gameObject.GetComponentsInChildren<Text>(true);
                foreach (var text in texts)
                {
                    if (text != null)
                    {
                        SetText(text, text.name, isButtons);
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.Log(ex.Message);
            }
        }
    }
}
