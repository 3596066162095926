// Stand-in for UnityEngine.PlayerPrefs: a JSON file in Engine.DataPath, saved on each Set and DeleteAll.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private static Dictionary<string, object> _values;
        private static string _file;

        private static string FilePath
        {
            get { return string.IsNullOrEmpty(Engine.DataPath) ? null : Path.Combine(Engine.DataPath, "PlayerPrefs.json"); }
        }

        // The values of the current data folder, read again when the folder changed.
        private static Dictionary<string, object> Values
        {
            get
            {
                if (_values == null || _file != FilePath)
                {
                    _file = FilePath;
                    _values = new Dictionary<string, object>();
                    if (_file != null && File.Exists(_file))
                    {
                        foreach (var p in JObject.Parse(File.ReadAllText(_file)).Properties())
                        {
                            _values[p.Name] = p.Value.Type == JTokenType.Integer ? (object)(int)p.Value : p.Value.Type == JTokenType.Float ? (object)(float)p.Value : (string)p.Value;
                        }
                    }
                }
                return _values;
            }
        }

        internal static void Reload()
        {
            _values = null;
        }

        public static bool HasKey(string key)
        {
            return Values.ContainsKey(key);
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            object v;
            return Values.TryGetValue(key, out v) && v is int ? (int)v : defaultValue;
        }

        public static string GetString(string key, string defaultValue = "")
        {
            object v;
            return Values.TryGetValue(key, out v) && v is string ? (string)v : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            Values[key] = value;
            // Unity keeps changes in memory until PlayerPrefs.Save or quit. Here the file is
            // rewritten at once.
            Save();
        }

        public static void SetString(string key, string value)
        {
            Values[key] = value;
            Save();
        }

        public static void DeleteAll()
        {
            Values.Clear();
            Save();
        }

        private static void Save()
        {
            var values = Values;
            if (_file == null)
            {
                return;
            }
            var json = new JObject();
            foreach (var pair in values)
            {
                json[pair.Key] = JToken.FromObject(pair.Value);
            }
            Directory.CreateDirectory(Path.GetDirectoryName(_file));
            File.WriteAllText(_file, json.ToString());
        }
    }
}
