// Stand-in for the Unity 5 engine: application, screen, input, saved preferences, log and IMGUI (UnityEngine).
// The host plays the editor: input is set by the host for one frame, preferences live in a file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public enum RuntimePlatform { IPhonePlayer = 8, Android = 11, WP8Player = 21 }

    /// <summary>Unity's full list of names (they are Enum.Parse'd from saved values and object names).</summary>
    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English,
        Estonian, Faroese, Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian,
        Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian,
        Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified,
        ChineseTraditional, Unknown
    }

    public enum ScreenOrientation { Portrait = 1, LandscapeLeft = 3 }

    public enum KeyCode { D = 100, Escape = 27 }

    public static class Application
    {
        public static int targetFrameRate { get; set; } = -1;
        /// <summary>
        /// Fixed here: isEditor is always true, isWebPlayer false and platform Android, whereas
        /// Unity reports the player actually running.
        /// </summary>
        public static bool isEditor => true;
        public static bool isWebPlayer => false;
        public static RuntimePlatform platform => RuntimePlatform.Android;
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;

        /// <summary>Set by Quit(); the host ends when it sees it.</summary>
        public static bool QuitRequested;

        /// <summary>The folder named by GAME_DATA, else ./data; created if missing.</summary>
        public static string persistentDataPath
        {
            get
            {
                var dir = Environment.GetEnvironmentVariable("GAME_DATA");
                dir = Path.GetFullPath(string.IsNullOrEmpty(dir) ? "data" : dir);
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        public static void Quit() { Console.WriteLine("Application.Quit"); QuitRequested = true; }
        /// <summary>
        /// Only prints the URL, whereas Unity hands it to the system to open.
        /// </summary>
        public static void OpenURL(string url) => Console.WriteLine("Application.OpenURL " + url);
    }

    public static class Screen
    {
        public static int width { get; set; } = 480;
        public static int height { get; set; } = 800;
        public static float dpi { get; set; } = 160f;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.Portrait;
        public static bool autorotateToPortrait { get; set; } = true;
        public static bool autorotateToPortraitUpsideDown { get; set; } = true;
        public static bool autorotateToLandscapeLeft { get; set; } = true;
        public static bool autorotateToLandscapeRight { get; set; } = true;
    }

    /// <summary>Key-up and touch state the host sets for the next frame (PressKey, Touch); cleared when that frame ends.</summary>
    public static class Input
    {
        private static readonly HashSet<KeyCode> KeysUp = new HashSet<KeyCode>();
        private static bool _mouseDown;

        public static Vector3 mousePosition { get; internal set; }

        public static bool GetKeyUp(KeyCode key) => KeysUp.Contains(key);
        /// <summary>
        /// Only button 0 can report a press here; Unity also tracks the right and middle buttons.
        /// </summary>
        public static bool GetMouseButtonDown(int button) => button == 0 && _mouseDown;

        public static void PressKey(KeyCode key) => KeysUp.Add(key);

        /// <summary>A touch at screenPixel (origin bottom-left) during the next frame.</summary>
        public static void Touch(Vector2 screenPixel) { _mouseDown = true; mousePosition = screenPixel; }

        internal static void EndFrame() { KeysUp.Clear(); _mouseDown = false; }
    }

    /// <summary>Kept in memory; loaded on first use from playerprefs.txt in the data folder, written by Save.</summary>
    public static class PlayerPrefs
    {
        private const string FileName = "playerprefs.txt";
        private static Dictionary<string, (char type, string value)> _data;

        private static Dictionary<string, (char type, string value)> Data => _data ??= Load();

        private static Dictionary<string, (char, string)> Load()
        {
            var data = new Dictionary<string, (char, string)>();
            var path = Path.Combine(Application.persistentDataPath, FileName);
            if (!File.Exists(path)) return data;
            foreach (var line in File.ReadAllLines(path))
            {
                var parts = line.Split('\t');
                if (parts.Length == 3 && parts[0].Length == 1) data[Decode(parts[1])] = (parts[0][0], Decode(parts[2]));
            }
            return data;
        }

        private static string Encode(string s) => Convert.ToBase64String(Encoding.UTF8.GetBytes(s));
        private static string Decode(string s) => Encoding.UTF8.GetString(Convert.FromBase64String(s));

        internal static void ClearCache() => _data = null;

        public static int GetInt(string key) => GetInt(key, 0);

        public static int GetInt(string key, int defaultValue) =>
            Data.TryGetValue(key, out var v) && v.type == 'i' ? int.Parse(v.value, CultureInfo.InvariantCulture) : defaultValue;

        public static void SetInt(string key, int value) => Data[key] = ('i', value.ToString(CultureInfo.InvariantCulture));

        public static string GetString(string key) => GetString(key, "");

        public static string GetString(string key, string defaultValue) =>
            Data.TryGetValue(key, out var v) && v.type == 's' ? v.value : defaultValue;

        public static void SetString(string key, string value) => Data[key] = ('s', value ?? "");

        public static bool HasKey(string key) => Data.ContainsKey(key);
        public static void DeleteKey(string key) => Data.Remove(key);

        /// <summary>
        /// Preferences reach the file only through Save, whereas Unity also writes them when the
        /// application quits.
        /// </summary>
        public static void Save()
        {
            var lines = new List<string>();
            foreach (var pair in Data) lines.Add(pair.Value.type + "\t" + Encode(pair.Key) + "\t" + Encode(pair.Value.value));
            File.WriteAllLines(Path.Combine(Application.persistentDataPath, FileName), lines);
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine("[log] " + (message?.ToString() ?? "Null"));
        /// <summary>
        /// Does nothing here; in Unity it pauses the editor.
        /// </summary>
        public static void Break() { }
    }

    public static class GUI
    {
        /// <summary>
        /// Always false here because nothing is drawn, whereas Unity returns true in the frame the
        /// button is clicked.
        /// </summary>
        public static bool Button(Rect position, string text) => false;
    }
}
