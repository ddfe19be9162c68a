// Stand-in for Unity's UnityEngine.PlayerPrefs: values kept in PlayerPrefs.json under Application.persistentDataPath,
// written on each change.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static Dictionary<string, object> values;
        static string loadedFrom;

        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
        static Dictionary<string, object> Values
        {
            get
            {
                if (values != null && loadedFrom == FilePath) return values;
                loadedFrom = FilePath;
                values = File.Exists(loadedFrom) ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(loadedFrom)) : new Dictionary<string, object>();
                return values;
            }
        }
        internal static void Forget() => values = null;
        static void Set(string key, object value)
        {
            Values[key] = value;
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            // Each change is written to disk at once here, whereas Unity keeps changes in memory
            // until PlayerPrefs.Save is called or the application quits.
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(values));
        }

        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out var v) && v is long l ? (int)l : defaultValue;
        public static void SetInt(string key, int value) => Set(key, (long)value);
        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        public static void SetString(string key, string value) => Set(key, value);
    }
}
