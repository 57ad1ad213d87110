// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// Small key/value store kept in PlayerPrefs.txt under Application.persistentDataPath
    /// (one "type key value" line each, escaped); written on every change and on Save.
    /// </summary>
    public static class PlayerPrefs
    {
        /// <summary>
        /// Values live in this one text file under persistentDataPath, unlike Unity, which keeps
        /// them in a platform store such as the Windows registry.
        /// </summary>
        private static Dictionary<string, object> s_Values;

        private static string FilePath
        {
            get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); }
        }

        private static Dictionary<string, object> Values
        {
            get
            {
                if (s_Values == null)
                {
                    s_Values = new Dictionary<string, object>();
                    if (File.Exists(FilePath))
                    {
                        foreach (string line in File.ReadAllLines(FilePath))
                        {
                            string[] parts = line.Split(' ');
                            if (parts.Length != 3)
                            {
                                continue;
                            }
                            string key = Uri.UnescapeDataString(parts[1]);
                            string value = Uri.UnescapeDataString(parts[2]);
                            switch (parts[0])
                            {
                                case "i":
                                    s_Values[key] = int.Parse(value, CultureInfo.InvariantCulture);
                                    break;
                                case "f":
                                    s_Values[key] = float.Parse(value, CultureInfo.InvariantCulture);
                                    break;
                                default:
                                    s_Values[key] = value;
                                    break;
                            }
                        }
                    }
                }
                return s_Values;
            }
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            object value;
            return Values.TryGetValue(key, out value) && value is int i ? i : defaultValue;
        }

        public static string GetString(string key, string defaultValue = "")
        {
            object value;
            return Values.TryGetValue(key, out value) && value is string s ? s : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            Set(key, value);
        }

        public static void SetString(string key, string value)
        {
            Set(key, value ?? string.Empty);
        }

        public static void Save()
        {
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, object> pair in Values)
            {
                string type = pair.Value is int ? "i" : pair.Value is float ? "f" : "s";
                string text = pair.Value is float f ? f.ToString("R", CultureInfo.InvariantCulture)
                    : Convert.ToString(pair.Value, CultureInfo.InvariantCulture);
                sb.Append(type).Append(' ').Append(Uri.EscapeDataString(pair.Key)).Append(' ')
                    .Append(Uri.EscapeDataString(text)).Append('\n');
            }
            File.WriteAllText(FilePath, sb.ToString());
        }

        private static void Set(string key, object value)
        {
            Values[key] = value;
            // Each Set rewrites the whole file at once in this stub, whereas Unity keeps changes
            // in memory until Save is called or the application quits.
            Save();
        }
    }
}
