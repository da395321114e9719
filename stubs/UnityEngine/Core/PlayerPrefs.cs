// Stand-in for the Unity engine's PlayerPrefs: kept in a JSON file in Application.persistentDataPath.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private static Dictionary<string, JValue> _values;
        private static string _file;

        private static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        private static Dictionary<string, JValue> Values
        {
            get
            {
                var path = FilePath;
                if (_values != null && _file == path) return _values;
                _file = path;
                _values = new Dictionary<string, JValue>();
                if (File.Exists(path))
                {
                    var obj = JObject.Parse(File.ReadAllText(path));
                    foreach (var p in obj.Properties()) _values[p.Name] = (JValue)p.Value;
                }
                return _values;
            }
        }

        private static void Set(string key, JValue value)
        {
            Values[key] = value;
            // Every set rewrites the whole file at once, whereas Unity keeps changes in memory
            // until Save is called or the application quits.
            Save();
        }

        public static void SetInt(string key, int value) => Set(key, new JValue(value));
        public static void SetFloat(string key, float value) => Set(key, new JValue(value));
        public static void SetString(string key, string value) => Set(key, new JValue(value ?? ""));

        public static int GetInt(string key) => GetInt(key, 0);
        public static int GetInt(string key, int defaultValue) =>
            Values.TryGetValue(key, out var v) && v.Type == JTokenType.Integer ? System.Convert.ToInt32(v.Value) : defaultValue;

        public static float GetFloat(string key) => GetFloat(key, 0f);
        public static float GetFloat(string key, float defaultValue) =>
            Values.TryGetValue(key, out var v) && v.Type == JTokenType.Float ? System.Convert.ToSingle(v.Value) : defaultValue;

        public static string GetString(string key) => GetString(key, "");
        public static string GetString(string key, string defaultValue) =>
            Values.TryGetValue(key, out var v) && v.Type == JTokenType.String ? (string)v.Value : defaultValue;

        public static bool HasKey(string key) => Values.ContainsKey(key);

        public static void DeleteKey(string key)
        {
            if (Values.Remove(key)) Save();
        }

        public static void DeleteAll()
        {
            Values.Clear();
            Save();
        }

        public static void Save()
        {
            if (_values == null || _file != FilePath) return;
            var obj = new JObject();
            foreach (var kv in _values) obj[kv.Key] = kv.Value;
            try { File.WriteAllText(_file, obj.ToString(Formatting.Indented)); }
            catch (IOException e) { throw new PlayerPrefsException(e.Message); }
        }
    }

    /// <summary>Thrown when the preferences cannot be written.</summary>
    public sealed class PlayerPrefsException : System.Exception
    {
        public PlayerPrefsException(string error) : base(error) { }
    }
}
