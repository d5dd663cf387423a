// The engine stand-in (UnityEngine): not the engine; only what src calls.
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    /// <summary>Small saved values, kept in the file PlayerPrefs.txt under persistentDataPath (written on each change).</summary>
    public static class PlayerPrefs
    {
        /// <summary>
        /// Only strings are kept; Unity's PlayerPrefs also has int and float values.
        /// </summary>
        private static readonly Dictionary<string, string> values = new Dictionary<string, string>();

        private static string FilePath
        {
            get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); }
        }

        public static string GetString(string key, string defaultValue)
        {
            string value;
            return values.TryGetValue(key, out value) ? value : defaultValue;
        }

        public static string GetString(string key)
        {
            return GetString(key, string.Empty);
        }

        public static void SetString(string key, string value)
        {
            values[key] = value ?? string.Empty;
            // Unity keeps changes in memory until Save or quit; this stub rewrites the whole file
            // on every SetString.
            Save();
        }

        /// <summary>One line a key: key, tab, value; tabs, newlines and backslashes escaped.</summary>
        public static void Save()
        {
            if (string.IsNullOrEmpty(Application.persistentDataPath))
                return;
            StringBuilder text = new StringBuilder();
            foreach (KeyValuePair<string, string> pair in values)
                text.Append(Escape(pair.Key)).Append('\t').Append(Escape(pair.Value)).Append('\n');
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
                if (parts.Length == 2)
                    values[Unescape(parts[0])] = Unescape(parts[1]);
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
