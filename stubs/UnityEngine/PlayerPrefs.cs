// Stand-in for UnityEngine.PlayerPrefs (Unity engine): the values are kept in PlayerPrefs.json under
// Application.persistentDataPath, read when first needed and written on each change, so a second start finds them.
using System.IO;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static readonly object gate = new object();
        static JObject values;
        static string loadedFrom;

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

        // the values of the current data folder (read again if the folder changed)
        static JObject Values()
        {
            string file = FilePath;
            if (values == null || loadedFrom != file)
            {
                values = null;
                if (File.Exists(file))
                {
                    try { values = JObject.Parse(File.ReadAllText(file)); }
                    catch (Newtonsoft.Json.JsonException e) { Debug.LogError("PlayerPrefs: unreadable " + file + ": " + e.Message); }
                }
                values = values ?? new JObject();
                loadedFrom = file;
            }
            return values;
        }

        static void Set(string key, JToken value)
        {
            lock (gate)
            {
                Values()[key] = value;
                Write();
            }
        }

        static void Write() { File.WriteAllText(loadedFrom, values.ToString()); }

        static JToken Get(string key, JTokenType type)
        {
            lock (gate)
            {
                var token = Values()[key];
                return token != null && token.Type == type ? token : null;
            }
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            var token = Get(key, JTokenType.Integer);
            return token != null ? (int)token : defaultValue;
        }

        public static void SetInt(string key, int value) { Set(key, value); }

        public static string GetString(string key, string defaultValue = "")
        {
            var token = Get(key, JTokenType.String);
            return token != null ? (string)token : defaultValue;
        }

        public static void SetString(string key, string value) { Set(key, value ?? ""); }

        public static bool HasKey(string key)
        {
            lock (gate) return Values()[key] != null;
        }

        public static void DeleteKey(string key)
        {
            lock (gate)
                if (Values().Remove(key)) Write();
        }

        public static void DeleteAll()
        {
            lock (gate)
            {
                Values().RemoveAll();
                Write();
            }
        }

        /// <summary>
        /// In Unity, Save is what writes pending changes to disk; in this stub every Set, DeleteKey
        /// and DeleteAll has already written the file, so Save only writes it again, as an empty
        /// JSON object when nothing is stored.
        /// </summary>
        public static void Save()
        {
            lock (gate)
            {
                Values();
                Write();
            }
        }
    }
}
