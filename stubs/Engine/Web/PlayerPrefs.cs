// Stand-in for UnityEngine.PlayerPrefs (Unity): typed values kept in playerprefs.json in Application.persistentDataPath.
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private const string FileName = "playerprefs.json";

        private static JObject _values;
        private static string _loadedFrom;

        static PlayerPrefs()
        {
            Engine.Resetting += () => _values = null;
        }

        public static string GetString(string key) => GetString(key, "");

        public static string GetString(string key, string defaultValue)
        {
            return Values.TryGetValue(key, out JToken value) && value.Type == JTokenType.String ? (string)value : defaultValue;
        }

        public static void SetString(string key, string value) => Set(key, new JValue(value ?? ""));

        public static float GetFloat(string key, float defaultValue)
        {
            return Values.TryGetValue(key, out JToken value) && value.Type == JTokenType.Float ? (float)value : defaultValue;
        }

        public static void SetFloat(string key, float value) => Set(key, new JValue((double)value));

        /// <summary>Read when first used, after Engine.Reset and when persistentDataPath changes.</summary>
        private static JObject Values
        {
            get
            {
                string path = Path.Combine(Application.persistentDataPath, FileName);
                if (_values == null || _loadedFrom != path)
                {
                    _loadedFrom = path;
                    _values = File.Exists(path) ? JObject.Parse(File.ReadAllText(path)) : new JObject();
                }

                return _values;
            }
        }

        private static void Set(string key, JValue value)
        {
            Values[key] = value;
            // The file is written on every Set; Unity's PlayerPrefs write to disk only on Save or
            // when the application quits.
            File.WriteAllText(_loadedFrom, _values.ToString(Formatting.Indented));
        }
    }
}
