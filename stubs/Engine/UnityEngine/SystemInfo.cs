// Stand-in for UnityEngine.SystemInfo: the machine's description; the device id is kept per data folder (one phone).
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public static class SystemInfo
    {
        /// <summary>
        /// A random id kept in the data folder, else the machine name; Unity takes it from the
        /// device or OS.
        /// </summary>
        public static string deviceUniqueIdentifier
        {
            get
            {
                if (string.IsNullOrEmpty(Engine.DataPath))
                {
                    return Environment.MachineName;
                }
                string path = Path.Combine(Engine.DataPath, "device_id");
                if (!File.Exists(path))
                {
                    Directory.CreateDirectory(Engine.DataPath);
                    File.WriteAllText(path, Guid.NewGuid().ToString("N"));
                }
                return File.ReadAllText(path).Trim();
            }
        }

        public static string operatingSystem
        {
            get { return RuntimeInformation.OSDescription; }
        }

        public static string deviceModel
        {
            get { return "PC " + RuntimeInformation.OSArchitecture; }
        }

        public static string deviceName
        {
            get { return Environment.MachineName; }
        }
    }
}
