// Stand-in for UnityEngine's PlayerPrefs (headless): string values kept in memory, read from and written to
// PlayerPrefs.json in Application.persistentDataPath (written by Save()).
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static partial class PlayerPrefs
    {
        static Dictionary<string, string> values;

        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        static Dictionary<string, string> Values
        {
            get
            {
                if (values == null)
                    values = File.Exists(FilePath)
                        ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(FilePath)) ?? new Dictionary<string, string>()
                        : new Dictionary<string, string>();
                return values;
            }
        }

        public static bool HasKey(string key) { lock (typeof(PlayerPrefs)) return Values.ContainsKey(key); }

        public static string GetString(string key)
        {
            lock (typeof(PlayerPrefs)) return Values.TryGetValue(key, out string v) ? v : "";
        }

        public static void SetString(string key, string value)
        {
            lock (typeof(PlayerPrefs)) Values[key] = value;
        }

        /// <summary>
        /// Nothing in this class writes the file but this call, whereas Unity also writes
        /// preferences to disk by itself when the application quits.
        /// </summary>
        public static void Save()
        {
            lock (typeof(PlayerPrefs))
            {
                string tmp = FilePath + ".tmp";
                File.WriteAllText(tmp, JsonConvert.SerializeObject(Values, Formatting.Indented));
                File.Move(tmp, FilePath, true);
            }
        }
    }
}
