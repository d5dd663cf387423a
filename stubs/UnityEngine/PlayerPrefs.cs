// The engine stand-in (UnityEngine): not the engine; only what src calls.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    /// <summary>Small saved values, kept in the file PlayerPrefs.txt under persistentDataPath (written on each change).</summary>
    public static class PlayerPrefs
    {
        private static readonly Dictionary<string, object> values = new Dictionary<string, object>();

        private static string FilePath
        {
            get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); }
        }

        public static string GetString(string key, string defaultValue)
        {
            object value;
            return values.TryGetValue(key, out value) && value is string ? (string)value : defaultValue;
        }

        public static string GetString(string key)
        {
            return GetString(key, string.Empty);
        }

        public static void SetString(string key, string value)
        {
            Set(key, value ?? string.Empty);
        }

        public static int GetInt(string key, int defaultValue)
        {
            object value;
            return values.TryGetValue(key, out value) && value is int ? (int)value : defaultValue;
        }

        public static int GetInt(string key)
        {
            return GetInt(key, 0);
        }

        public static void SetInt(string key, int value)
        {
            Set(key, value);
        }

        public static float GetFloat(string key, float defaultValue)
        {
            object value;
            return values.TryGetValue(key, out value) && value is float ? (float)value : defaultValue;
        }

        public static float GetFloat(string key)
        {
            return GetFloat(key, 0f);
        }

        public static void SetFloat(string key, float value)
        {
            Set(key, value);
        }

        public static bool HasKey(string key)
        {
            return values.ContainsKey(key);
        }

        public static void DeleteKey(string key)
        {
            if (values.Remove(key))
                Save();
        }

        public static void DeleteAll()
        {
            values.Clear();
            Save();
        }

        private static void Set(string key, object value)
        {
            values[key] = value;
            Save();
        }

        /// <summary>One line a key: type letter (s, i, f), tab, key, tab, value; tabs, newlines and backslashes escaped.</summary>
        public static void Save()
        {
            if (string.IsNullOrEmpty(Application.persistentDataPath))
                return;
            StringBuilder text = new StringBuilder();
            foreach (KeyValuePair<string, object> pair in values)
            {
                string type = pair.Value is int ? "i" : pair.Value is float ? "f" : "s";
                string value = pair.Value is float ? ((float)pair.Value).ToString("R", CultureInfo.InvariantCulture) : pair.Value.ToString();
                text.Append(type).Append('\t').Append(Escape(pair.Key)).Append('\t').Append(Escape(value)).Append('\n');
            }
            File.WriteAllText(FilePath, text.ToString(), Encoding.UTF8);
        }

        /// <summary>Reads the file of the current save folder (none: empty).</summary>
        internal static void Load()
        {
            values.Clear();
            if (!File.Exists(FilePath))
                return;
            foreach (string line in File.ReadAllLines(FilePath, Encoding.UTF8))
            {
                string[] parts = line.Split('\t');
                if (parts.Length != 3)
                    continue;
                string key = Unescape(parts[1]), value = Unescape(parts[2]);
                if (parts[0] == "i")
                    values[key] = int.Parse(value, CultureInfo.InvariantCulture);
                else if (parts[0] == "f")
                    values[key] = float.Parse(value, CultureInfo.InvariantCulture);
                else
                    values[key] = value;
            }
        }

        private static string Escape(string s)
        {
            return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
        }

        private static string Unescape(string s)
        {
            StringBuilder result = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] != '\\' || i + 1 == s.Length)
                {
                    result.Append(s[i]);
                    continue;
                }
                char c = s[++i];
                result.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
            }
            return result.ToString();
        }
    }
}
