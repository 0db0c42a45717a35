// Replacement of the Anti-Cheat Toolkit's obscured types and encrypted prefs (CodeStage.AntiCheat.ObscuredTypes):
// plain values, prefs kept through PlayerPrefs (long as text, byte arrays as Base64, under the same key).
using System;
using UnityEngine;

namespace CodeStage.AntiCheat.Common
{
    // The game imports this namespace without using anything from it.
    internal static class CommonPlaceholder
    {
    }
}

namespace CodeStage.AntiCheat.ObscuredTypes
{
    /// <summary>An int kept as a plain value; all arithmetic goes through the conversions.</summary>
    public struct ObscuredInt
    {
        private readonly int _value;

        private ObscuredInt(int value)
        {
            _value = value;
        }

        public static implicit operator ObscuredInt(int value) => new ObscuredInt(value);

        public static implicit operator int(ObscuredInt value) => value._value;

        public override string ToString() => _value.ToString();
    }

    /// <summary>A long kept as a plain value.</summary>
    public struct ObscuredLong
    {
        private readonly long _value;

        private ObscuredLong(long value)
        {
            _value = value;
        }

        public static implicit operator ObscuredLong(long value) => new ObscuredLong(value);

        public static implicit operator long(ObscuredLong value) => value._value;

        public override string ToString() => _value.ToString();
    }

    /// <summary>A byte kept as a plain value (used as a flag set with |=).</summary>
    public struct ObscuredByte
    {
        private readonly byte _value;

        private ObscuredByte(byte value)
        {
            _value = value;
        }

        public static implicit operator ObscuredByte(byte value) => new ObscuredByte(value);

        public static implicit operator byte(ObscuredByte value) => value._value;

        public override string ToString() => _value.ToString();
    }

    /// <summary>A string kept as a plain value; a null string converts to a null ObscuredString and back.</summary>
    public sealed class ObscuredString
    {
        private readonly string _value;

        private ObscuredString(string value)
        {
            _value = value;
        }

        public static implicit operator ObscuredString(string value) => value == null ? null : new ObscuredString(value);

        public static implicit operator string(ObscuredString value) => value?._value;

        public override string ToString() => _value;
    }

    /// <summary>
    /// Prefs the game calls "encrypted": here every value is written as is through PlayerPrefs under
    /// the same key. Longs are written as text and byte arrays as Base64 strings.
    /// </summary>
    public static class ObscuredPrefs
    {
        public static int GetInt(string key) => GetInt(key, 0);

        public static int GetInt(string key, int defaultValue) => PlayerPrefs.GetInt(key, defaultValue);

        public static void SetInt(string key, int value) => PlayerPrefs.SetInt(key, value);

        public static long GetLong(string key, long defaultValue)
        {
            var text = PlayerPrefs.GetString(key, null);
            long value;
            return text != null && long.TryParse(text, System.Globalization.NumberStyles.Integer,
                System.Globalization.CultureInfo.InvariantCulture, out value) ? value : defaultValue;
        }

        public static void SetLong(string key, long value) =>
            PlayerPrefs.SetString(key, value.ToString(System.Globalization.CultureInfo.InvariantCulture));

        public static string GetString(string key) => GetString(key, string.Empty);

        public static string GetString(string key, string defaultValue) => PlayerPrefs.GetString(key, defaultValue);

        public static void SetString(string key, string value) => PlayerPrefs.SetString(key, value);

        /// <summary>
        /// The stored bytes, or (missing key or unreadable text) a new array of defaultLength bytes
        /// all set to defaultValue.
        /// </summary>
        public static byte[] GetByteArray(string key, byte defaultValue, int defaultLength)
        {
            var text = PlayerPrefs.GetString(key, null);
            if (text != null)
            {
                try
                {
                    return Convert.FromBase64String(text);
                }
                catch (FormatException)
                {
                }
            }
            var result = new byte[defaultLength];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = defaultValue;
            }
            return result;
        }

        public static void SetByteArray(string key, byte[] value) =>
            PlayerPrefs.SetString(key, Convert.ToBase64String(value ?? new byte[0]));

        public static bool HasKey(string key) => PlayerPrefs.HasKey(key);

        public static void DeleteKey(string key) => PlayerPrefs.DeleteKey(key);

        public static void Save() => PlayerPrefs.Save();
    }
}
