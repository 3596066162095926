// Stand-in for UnityEngine.Resources: loads text, WAV, PNG and prefab JSON files from the Resources folder (and --resources first).
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        private static readonly Dictionary<string, Object> _cache = new Dictionary<string, Object>();
        private static readonly Dictionary<string, Type> _types = new Dictionary<string, Type>();

        public static T Load<T>(string path) where T : Object
        {
            return Load(path, typeof(T)) as T;
        }

        // The asset at path (no extension) of that type, loaded once; null if missing.
        public static Object Load(string path, Type type)
        {
            string key = type.Name + ":" + path;
            Object asset;
            if (_cache.TryGetValue(key, out asset))
            {
                return asset;
            }
            string file;
            string name = Path.GetFileName(path);
            // Only these exact types are matched, so a base type such as Object gives null here,
            // while Unity's Load returns whatever asset lies at the path.
            if (type == typeof(TextAsset) && (file = Find(path, ".txt", ".json", ".xml")) != null)
            {
                asset = new TextAsset(File.ReadAllText(file)) { name = name };
            }
            else if (type == typeof(AudioClip) && (file = Find(path, ".wav")) != null)
            {
                asset = new AudioClip { name = name, length = AudioClip.WavLength(File.ReadAllBytes(file)) };
            }
            else if (type == typeof(Texture2D) && (file = Find(path, ".png")) != null)
            {
                asset = Texture2D.FromPng(File.ReadAllBytes(file));
                if (asset != null)
                {
                    asset.name = name;
                }
            }
            else if (type == typeof(GameObject) && (file = Find(path, ".json")) != null)
            {
                asset = ReadPrefab(JObject.Parse(File.ReadAllText(file)), null);
            }
            if (asset != null)
            {
                _cache[key] = asset;
            }
            return asset;
        }

        /// <summary>
        /// Does nothing here; Unity frees the asset's loaded data from memory.
        /// </summary>
        public static void UnloadAsset(Object asset)
        {
        }

        /// <summary>
        /// Returns an operation that is already done and frees nothing; in Unity it finishes later,
        /// once unused assets are unloaded.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets()
        {
            return new AsyncOperation { isDone = true };
        }

        internal static void Clear()
        {
            _cache.Clear();
        }

        private static string Find(string path, params string[] extensions)
        {
            var dirs = new[] { Engine.ResourcesOverride, Path.Combine(AppContext.BaseDirectory, "Resources") };
            foreach (var dir in dirs)
            {
                if (string.IsNullOrEmpty(dir))
                {
                    continue;
                }
                foreach (var ext in extensions)
                {
                    string file = Path.Combine(dir, path + ext);
                    if (File.Exists(file))
                    {
                        return file;
                    }
                }
            }
            return null;
        }

        // A prefab: {"name", "components": [{"type": class name, field or property values...}],
        // "children": [...]}.
        private static GameObject ReadPrefab(JObject node, Transform parent)
        {
            var go = new GameObject((string)node["name"] ?? "GameObject", true);
            go.transform.SetParent(parent, false);
            foreach (JObject spec in (JArray)node["components"] ?? new JArray())
            {
                var type = ComponentType((string)spec["type"]);
                if (type == null)
                {
                    Debug.LogError("The referenced script " + spec["type"] + " on " + go.name + " is missing!");
                    continue;
                }
                var c = go.GetComponent(type) ?? go.AddComponentRaw(type);
                foreach (var p in spec.Properties())
                {
                    if (p.Name != "type")
                    {
                        SetMember(c, p.Name, p.Value);
                    }
                }
            }
            foreach (JObject child in (JArray)node["children"] ?? new JArray())
            {
                ReadPrefab(child, go.transform);
            }
            return go;
        }

        // A component class by name, searched in all loaded assemblies (game scripts included).
        private static Type ComponentType(string name)
        {
            Type found;
            if (!_types.TryGetValue(name, out found))
            {
                foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    Type[] types;
                    try
                    {
                        types = assembly.GetTypes();
                    }
                    catch (ReflectionTypeLoadException e)
                    {
                        types = e.Types;
                    }
                    foreach (var t in types)
                    {
                        if (t != null && (t.Name == name || t.FullName == name) && typeof(Component).IsAssignableFrom(t))
                        {
                            found = t;
                        }
                    }
                }
                _types[name] = found;
            }
            return found;
        }

        private static void SetMember(object target, string name, JToken value)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var t = target.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(name, flags);
                if (f != null)
                {
                    f.SetValue(target, Convert(value, f.FieldType));
                    return;
                }
                var p = t.GetProperty(name, flags);
                if (p != null && p.CanWrite)
                {
                    p.SetValue(target, Convert(value, p.PropertyType));
                    return;
                }
            }
            Debug.LogError(target.GetType().Name + " has no field " + name);
        }

        private static object Convert(JToken value, Type type)
        {
            if (type == typeof(Sprite))
            {
                return value.Type == JTokenType.Null ? null : new Sprite((string)value);
            }
            return value.ToObject(type);
        }
    }
}
