using System.Collections.Generic;
using UnityEngine;

namespace Galbetro.Components.Managers
{
    /// <summary>
    /// Reads PlayerPrefs once per key and keeps what is set in memory until Flush writes it out,
    /// so the game touches storage only when it saves.
    /// </summary>
    public static class CachedPlayerPrefs
    {
        private static readonly Dictionary<string, int> Ints = new Dictionary<string, int>();
        private static readonly Dictionary<string, string> Strings = new Dictionary<string, string>();
        private static readonly HashSet<string> Dirty = new HashSet<string>();

        /// <summary>
        /// The cache belongs to the prefs of one data folder; another folder starts it afresh.
        /// </summary>
        private static string _dataPath;

        private static void Check()
        {
            if (_dataPath != Application.persistentDataPath)
            {
                _dataPath = Application.persistentDataPath;
                Ints.Clear();
                Strings.Clear();
                Dirty.Clear();
            }
        }

        public static int GetInt(string key, int defaultValue)
        {
            Check();
            int value;
            if (!Ints.TryGetValue(key, out value))
            {
                value = PlayerPrefs.GetInt(key, defaultValue);
                Ints[key] = value;
            }
            return value;
        }

        public static void SetInt(string key, int value)
        {
            Check();
            Ints[key] = value;
            Dirty.Add(key);
        }

        public static string GetString(string key, string defaultValue)
        {
            Check();
            string value;
            if (!Strings.TryGetValue(key, out value))
            {
                value = PlayerPrefs.GetString(key, defaultValue);
                Strings[key] = value;
            }
            return value;
        }

        public static void SetString(string key, string value)
        {
            Check();
            Strings[key] = value;
            Dirty.Add(key);
        }

        /// <summary>
        /// Writes every value set since the last flush and saves PlayerPrefs.
        /// </summary>
        public static void Flush()
        {
            Check();
            foreach (var key in Dirty)
            {
                if (Ints.ContainsKey(key)) PlayerPrefs.SetInt(key, Ints[key]);
                else PlayerPrefs.SetString(key, Strings[key]);
            }
            Dirty.Clear();
            PlayerPrefs.Save();
        }
    }
}
