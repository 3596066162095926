// Stand-in for the Unity project settings: bundle identifier and user layers from ProjectSettings.json next to the program.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    internal static class ProjectSettings
    {
        private static JObject _settings;

        private static JObject Settings
        {
            get
            {
                if (_settings == null)
                {
                    string path = Path.Combine(AppContext.BaseDirectory, "ProjectSettings.json");
                    _settings = File.Exists(path) ? JObject.Parse(File.ReadAllText(path)) : new JObject();
                }
                return _settings;
            }
        }

        public static string BundleIdentifier
        {
            get { return (string)Settings["bundleIdentifier"] ?? string.Empty; }
        }

        // Unity's built-in layers, then the user layers of the settings file; -1 if unknown.
        public static int Layer(string name)
        {
            switch (name)
            {
                case "Default":
                    return 0;
                case "TransparentFX":
                    return 1;
                case "Ignore Raycast":
                    return 2;
                case "Water":
                    return 4;
                case "UI":
                    return 5;
            }
            var layer = Settings["layers"]?[name];
            return layer != null ? (int)layer : -1;
        }
    }
}
