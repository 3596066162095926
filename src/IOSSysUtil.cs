/*
 * Static device helpers. `CopyText` does nothing, `GetIPV6` returns its argument unchanged, and
 * each other method returns an empty string. So `I18NResource` gets an empty language from
 * `SystemLanguage` and falls back to English.
 */
using UnityEngine;

public class IOSSysUtil
{


    public static void CopyText(string textList)
    {

    }

    public static string GetIDFA()
    {
        return string.Empty;
    }

    public static string GetUUID()
    {
        return string.Empty;
    }

    public static string GetAppShortVersion()
    {
        return string.Empty;
    }

    public static string GetDeviceVersion()
    {
        return string.Empty;
    }

    public static string ApplicationDocumentsDirectory()
    {
        return string.Empty;
    }

    public static string ApplicationCacheDirectory()
    {
        return string.Empty;
    }

    public static string ApplicationTmpDirectory()
    {
        return string.Empty;
    }

    public static string SystemLanguage()
    {
        return string.Empty;
    }

    public static string GetIPV6(string ip)
    {
        return ip;
    }
}
