// Stand-in for Unity's PlayerPrefs (UnityEngine): typed int/float/string values kept in PlayerPrefs.json in persistentDataPath.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        sealed class Store
        {
            public Dictionary<string, int> ints = new Dictionary<string, int>();
            public Dictionary<string, float> floats = new Dictionary<string, float>();
            public Dictionary<string, string> strings = new Dictionary<string, string>();
        }

        static Store store;
        static string storeFile;

        /// <summary>Loaded again when persistentDataPath changes (tests use temporary folders).</summary>
        static Store Data
        {
            get
            {
                // Values live in this JSON file, unlike Unity, which keeps them in a platform
                // store such as the Windows registry.
                string file = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
                if (store == null || file != storeFile)
                {
                    storeFile = file;
                    store = File.Exists(file) ? JsonConvert.DeserializeObject<Store>(File.ReadAllText(file)) : new Store();
                }
                return store;
            }
        }

        static void Set<T>(string key, T value, Dictionary<string, T> target)
        {
            DeleteKey(key);
            target[key] = value;
            // Each set writes the whole file at once, unlike Unity, which holds changes in memory
            // until Save or quit.
            Save();
        }

        public static void SetInt(string key, int value) => Set(key, value, Data.ints);

        public static void SetFloat(string key, float value) => Set(key, value, Data.floats);

        public static void SetString(string key, string value) => Set(key, value, Data.strings);

        public static int GetInt(string key, int defaultValue = 0) => Data.ints.TryGetValue(key, out int v) ? v : defaultValue;

        public static float GetFloat(string key, float defaultValue = 0f) => Data.floats.TryGetValue(key, out float v) ? v : defaultValue;

        public static string GetString(string key, string defaultValue = "") => Data.strings.TryGetValue(key, out string v) ? v : defaultValue;

        public static bool HasKey(string key) => Data.ints.ContainsKey(key) || Data.floats.ContainsKey(key) || Data.strings.ContainsKey(key);

        public static void DeleteKey(string key)
        {
            Store s = Data;
            if (s.ints.Remove(key) | s.floats.Remove(key) | s.strings.Remove(key))
                Save();
        }

        public static void Save()
        {
            Store s = Data;
            File.WriteAllText(storeFile, JsonConvert.SerializeObject(s));
        }
    }
}
