using UnityEngine;
using System.Collections.Generic;

public class I18NResource
{
    private const string BUNDLE_NAME = "localizetext";
    private static Dictionary<string, string> _textsForOneLanguage = new Dictionary<string, string>();
    private static string _localizePost = string.Empty;

    public static void InitTextsForOneLanguage()
    {
        _textsForOneLanguage.Clear();
        string postFix = GetLocalizePost();
        string textStr = UnityEngine.Resources.Load<TextAsset>("LocalText/txt" + postFix).text;
        string[] lines = Tools.SplitTextWithLines(textStr);

        foreach (string line in lines)
        {
            int seperatorIndex = line.IndexOf(":");
            if (seperatorIndex > 0)
            {
                string key = line.Substring(0, seperatorIndex).Replace("\\n", "\n");
                string value = line.Substring(seperatorIndex + 1).Replace("\\n", "\n");
                if (_textsForOneLanguage.ContainsKey(key))
                {
                    Debug.LogError(key);
                }
                else
                {
                    _textsForOneLanguage.Add(key, value);
                }
            }
        }

    }

    public static string GetText(string key)
    {
        if (_textsForOneLanguage.ContainsKey(key))
        {
            return _textsForOneLanguage[key];
        }
        else
        {
            Debug.LogError("不存在key " + key);
            return string.Empty;
        }
    }

    public static string GetLocalizePost()
    {
        if (!string.IsNullOrEmpty(_localizePost))
        {
            return _localizePost;
        }
        _localizePost = PlayerPrefs.GetString("lang");
        if (!string.IsNullOrEmpty(_localizePost))
        {
            return _localizePost;
        }
        switch (Application.systemLanguage)
        {
            case SystemLanguage.ChineseSimplified:
                _localizePost = "_zh";
                break;
            case SystemLanguage.ChineseTraditional:
                _localizePost = "_tr";
                break;
            case SystemLanguage.Korean:
                _localizePost = "_ko";
                break;
            case SystemLanguage.Japanese:
                _localizePost = "_ja";
                break;
            case SystemLanguage.English:
                _localizePost = "_en";
                break;
            case SystemLanguage.Unknown:
            case SystemLanguage.Chinese:

#if UNITY_IPHONE && !UNITY_EDITOR
            string getSystemLanguageNative = IOSSysUtil.SystemLanguage();
#else
                string getSystemLanguageNative = GetSystemLanguageNative();
#endif
                getSystemLanguageNative = getSystemLanguageNative.ToLower().Trim();
                if (getSystemLanguageNative.StartsWith("zh"))
                {
                    if (getSystemLanguageNative.StartsWith("zh-hans"))
                    {
                        _localizePost = "_zh";
                    }
                    else if (getSystemLanguageNative.StartsWith("zh-chs"))
                    {
                        _localizePost = "_zh";
                    }
                    else if (getSystemLanguageNative.StartsWith("zh-cn"))
                    {
                        _localizePost = "_zh";
                    }
                    else if (getSystemLanguageNative.StartsWith("zh-sg"))
                    {
                        _localizePost = "_zh";
                    }
                    else
                    {
                        _localizePost = "_tr";
                    }
                }
                else if (getSystemLanguageNative.StartsWith("ko"))
                {
                    _localizePost = "_ko";
                }
                else if (getSystemLanguageNative.StartsWith("ja"))
                {
                    _localizePost = "_ja";
                }
                else
                {
                    _localizePost = "_en";
                }
                break;
            default:
                _localizePost = "_en";
                break;
        }
        if (_localizePost != "_zh" && _localizePost != "_tr")
        {
            _localizePost = "_en";
        }
        PlayerPrefs.SetString("lang", _localizePost);
        return _localizePost;
    }

    public void ResetLocalizePost(string post)
    {
        _localizePost = post;
        PlayerPrefs.SetString("lang", post);
        InitTextsForOneLanguage();
    }

    public static void SavePost(string post)
    {
        _localizePost = post;
        PlayerPrefs.SetString("lang", post);
    }

    private static string GetSystemLanguageNative()
    {
        string lag = "zh-hans";
#if UNITY_ANDROID && !UNITY_EDITOR
        var local = new AndroidJavaClass("java/util/Locale")
            .CallStatic<AndroidJavaObject>("getDefault");
        lag = local.Call<string>("getLanguage");
        lag = lag.ToLower();
        if (lag.Equals("zh"))
        {
            string country = local.Call<string>("getCountry").ToLower();
            if (country.Equals("cn"))
            {
                lag = "zh-hans";
            }
            else if (country.Equals("tw"))
            {
                lag = "zh-hant";
            }
            else if (country.Equals("hk"))
            {
                lag = "zh-hant";
            }
            else if (country.Equals("mo"))
            {
                lag = "zh-hant";
            }
        }
#endif
        return lag;
    }
}
