// Stand-in for UnityEngine.PlayerPrefs (Unity engine): key/value store kept in memory, saved as JSON under Application.persistentDataPath.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static Dictionary<string, JToken> values;
        static readonly object gate = new object();
        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        static Dictionary<string, JToken> Values
        {
            get
            {
                if (values != null) return values;
                values = new Dictionary<string, JToken>();
                try
                {
                    if (File.Exists(FilePath))
                        values = JsonConvert.DeserializeObject<Dictionary<string, JToken>>(File.ReadAllText(FilePath)) ?? values;
                }
                catch (Exception e) { Debug.LogWarning("PlayerPrefs: cannot read " + FilePath + ": " + e.Message); }
                return values;
            }
        }

        // Drops the in-memory copy; the next use reads the file again.
        internal static void Forget() { lock (gate) values = null; }

        /// <summary>
        /// Every Set writes the whole file at once here, while Unity keeps changes in memory until
        /// Save is called or the application quits.
        /// </summary>
        static void Set(string key, JToken v) { lock (gate) { Values[key] = v; Save(); } }
        static T Get<T>(string key, T defaultValue)
        {
            lock (gate)
            {
                if (!Values.TryGetValue(key, out var v)) return defaultValue;
                try { return v.ToObject<T>(); } catch { return defaultValue; }
            }
        }

        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetFloat(string key, float value) => Set(key, value);
        public static void SetString(string key, string value) => Set(key, value ?? "");
        public static int GetInt(string key, int defaultValue = 0) => Get(key, defaultValue);
        public static string GetString(string key, string defaultValue = "") => Get(key, defaultValue);
        public static bool HasKey(string key) { lock (gate) return Values.ContainsKey(key); }

        public static void Save()
        {
            lock (gate)
            {
                if (values == null) return;
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                    File.WriteAllText(FilePath, JsonConvert.SerializeObject(values, Formatting.Indented));
                }
                catch (Exception e) { Debug.LogWarning("PlayerPrefs: cannot write " + FilePath + ": " + e.Message); }
            }
        }
    }
}
