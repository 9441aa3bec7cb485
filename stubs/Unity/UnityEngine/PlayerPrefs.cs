// Stand-in for UnityEngine.PlayerPrefs (engine core): real; values are kept in memory and in the file PlayerPrefs.json under Application.persistentDataPath, read on first use and written by Save (and by each change).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private static Dictionary<string, JsonElement> s_Values;

        private static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        private static Dictionary<string, JsonElement> Values
        {
            get
            {
                if (s_Values == null)
                    s_Values = File.Exists(FilePath)
                        ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath)) ?? new Dictionary<string, JsonElement>()
                        : new Dictionary<string, JsonElement>();
                return s_Values;
            }
        }

        /// <summary>
        /// Every set and every delete rewrites the whole file at once, whereas Unity writes changes
        /// to disk only on Save or when the application quits.
        /// </summary>
        private static void Set<T>(string key, T value)
        {
            lock (typeof(PlayerPrefs))
            {
                Values[key] = JsonSerializer.SerializeToElement(value);
                Save();
            }
        }

        public static bool HasKey(string key) => Values.ContainsKey(key);

        public static void SetInt(string key, int value) => Set(key, value);

        public static void SetFloat(string key, float value) => Set(key, value);

        public static void SetString(string key, string value) => Set(key, value);

        public static void DeleteKey(string key)
        {
            lock (typeof(PlayerPrefs))
            {
                Values.Remove(key);
                Save();
            }
        }

        public static int GetInt(string key, int defaultValue = 0) =>
            Values.TryGetValue(key, out JsonElement v) && v.ValueKind == JsonValueKind.Number && v.TryGetInt32(out int i) ? i : defaultValue;

        public static float GetFloat(string key, float defaultValue = 0f) =>
            Values.TryGetValue(key, out JsonElement v) && v.ValueKind == JsonValueKind.Number ? v.GetSingle() : defaultValue;

        public static string GetString(string key, string defaultValue = "") =>
            Values.TryGetValue(key, out JsonElement v) && v.ValueKind == JsonValueKind.String ? v.GetString() : defaultValue;

        public static void Save()
        {
            lock (typeof(PlayerPrefs))
                File.WriteAllText(FilePath, JsonSerializer.Serialize(Values));
        }
    }
}
