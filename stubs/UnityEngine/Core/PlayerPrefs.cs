// Stand-in for the Unity engine: PlayerPrefs, ints, floats and strings kept in a JSON file in Application.persistentDataPath.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private const string FileName = "PlayerPrefs.json";

        private class Store
        {
            public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, float> floats { get; set; } = new Dictionary<string, float>();
            public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();
        }

        private static Store s_Store;
        private static string s_LoadedFrom;

        private static string FilePath { get { return Path.Combine(Application.persistentDataPath, FileName); } }

        // The values of the current persistentDataPath (read again when the path changes).
        private static Store Current
        {
            get
            {
                string path = FilePath;
                if (s_Store != null && s_LoadedFrom == path) return s_Store;
                s_LoadedFrom = path;
                s_Store = null;
                if (File.Exists(path))
                {
                    try
                    {
                        s_Store = JsonSerializer.Deserialize<Store>(File.ReadAllText(path));
                    }
                    catch (Exception e)
                    {
                        Debug.LogWarning("PlayerPrefs: cannot read " + path + ": " + e.Message);
                    }
                }
                if (s_Store == null) s_Store = new Store();
                if (s_Store.ints == null) s_Store.ints = new Dictionary<string, int>();
                if (s_Store.floats == null) s_Store.floats = new Dictionary<string, float>();
                if (s_Store.strings == null) s_Store.strings = new Dictionary<string, string>();
                return s_Store;
            }
        }

        private static void Write()
        {
            Store store = Current;
            string path = FilePath;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, JsonSerializer.Serialize(store, new JsonSerializerOptions { WriteIndented = true }));
        }

        private static void Forget(Store store, string key)
        {
            store.ints.Remove(key);
            store.floats.Remove(key);
            store.strings.Remove(key);
        }

        public static int GetInt(string key, int defaultValue)
        {
            int v;
            return Current.ints.TryGetValue(key, out v) ? v : defaultValue;
        }

        public static int GetInt(string key) { return GetInt(key, 0); }

        public static void SetInt(string key, int value)
        {
            Store store = Current;
            Forget(store, key);
            store.ints[key] = value;
            Write();
        }

        public static float GetFloat(string key, float defaultValue)
        {
            float v;
            return Current.floats.TryGetValue(key, out v) ? v : defaultValue;
        }

        public static float GetFloat(string key) { return GetFloat(key, 0f); }

        public static void SetFloat(string key, float value)
        {
            Store store = Current;
            Forget(store, key);
            store.floats[key] = value;
            Write();
        }

        public static string GetString(string key, string defaultValue)
        {
            string v;
            return Current.strings.TryGetValue(key, out v) ? v : defaultValue;
        }

        public static string GetString(string key) { return GetString(key, ""); }

        public static void SetString(string key, string value)
        {
            Store store = Current;
            Forget(store, key);
            store.strings[key] = value ?? "";
            Write();
        }

        public static bool HasKey(string key)
        {
            Store store = Current;
            return store.ints.ContainsKey(key) || store.floats.ContainsKey(key) || store.strings.ContainsKey(key);
        }

        public static void DeleteKey(string key)
        {
            Forget(Current, key);
            Write();
        }

        public static void DeleteAll()
        {
            Store store = Current;
            store.ints.Clear();
            store.floats.Clear();
            store.strings.Clear();
            Write();
        }

        /// <summary>Every change is written at once; this writes again.</summary>
        public static void Save() { Write(); }
    }
}
