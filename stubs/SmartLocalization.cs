// Replacement of the SmartLocalization plug-in's LanguageManager (namespace SmartLocalization): texts read
// from plain "key=value" files Languages/<code>.txt next to the running program.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SmartLocalization
{
    /// <summary>
    /// Holds the texts of one language. The first use loads "en"; ChangeLanguage swaps in another
    /// file, and a code with no file keeps the current texts.
    /// </summary>
    public class LanguageManager
    {
        private static LanguageManager _instance;

        private Dictionary<string, string> _texts = new Dictionary<string, string>(StringComparer.Ordinal);

        private LanguageManager()
        {
        }

        public static LanguageManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new LanguageManager();
                    _instance.ChangeLanguage("en");
                }
                return _instance;
            }
        }

        /// <summary>
        /// Loads Languages/&lt;code&gt;.txt from the program's folder. Lines starting with # and lines
        /// without '=' are skipped; the two characters \n in a value become a line break.
        /// </summary>
        public void ChangeLanguage(string code)
        {
            if (string.IsNullOrEmpty(code))
            {
                return;
            }
            var path = Path.Combine(AppContext.BaseDirectory, "Languages", code + ".txt");
            if (!File.Exists(path))
            {
                return;
            }
            var texts = new Dictionary<string, string>(StringComparer.Ordinal);
            foreach (var rawLine in File.ReadAllLines(path, Encoding.UTF8))
            {
                var line = rawLine.TrimEnd('\r');
                if (line.Length == 0 || line.StartsWith("#", StringComparison.Ordinal))
                {
                    continue;
                }
                var separator = line.IndexOf('=');
                if (separator <= 0)
                {
                    continue;
                }
                var key = line.Substring(0, separator).Trim();
                var value = line.Substring(separator + 1).Replace("\\n", "\n");
                texts[key] = value;
            }
            _texts = texts;
        }

        public bool HasKey(string key) => key != null && _texts.ContainsKey(key);

        /// <summary>The text of the key in the current language, or null when the key is unknown.</summary>
        public string GetTextValue(string key)
        {
            string value;
            return key != null && _texts.TryGetValue(key, out value) ? value : null;
        }
    }
}
