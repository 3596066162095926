// Stand-in for FairyGUI's UIConfig, ToolSet, BlendMode and UIObjectFactory.
using System;
using System.Globalization;
using UnityEngine;

namespace FairyGUI
{
    public static class UIConfig
    {
        public static AudioClip buttonSound;
        public static string defaultFont = string.Empty;
    }

    public enum BlendMode
    {
        Normal, None, Add, Multiply, Screen, Erase, Mask, Below, Off, Custom1, Custom2, Custom3
    }

    public static class ToolSet
    {
        // "#rrggbb" or "#aarrggbb".
        public static Color ConvertFromHtmlColor(string str)
        {
            // FairyGUI gives black for strings under seven characters or lacking #; here these are
            // parsed as hex or throw.
            uint v = uint.Parse(str.TrimStart('#'), NumberStyles.HexNumber);
            float a = str.Length > 7 ? ((v >> 24) & 0xff) / 255f : 1f;
            return new Color(((v >> 16) & 0xff) / 255f, ((v >> 8) & 0xff) / 255f, (v & 0xff) / 255f, a);
        }
    }

    public static class UIObjectFactory
    {
        internal static Type loaderType;

        public static void SetLoaderExtension(Type type)
        {
            loaderType = type;
        }

        internal static GLoader NewLoader()
        {
            return loaderType != null ? (GLoader)Activator.CreateInstance(loaderType) : new GLoader();
        }
    }
}
