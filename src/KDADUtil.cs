/*
 * A static wrapper over an Android ad plugin, reached through Unity's Java bridge. KDAdInit must
 * run first: it creates the plugin class, passes the current activity and credentials, registers
 * one listener proxy and preloads the half-screen interstitial. Each ad object is created lazily
 * and cached in a static field, and a show request on an ad not yet created starts loading it and
 * reports false right away. One pending result callback is kept in _callBack, which the listener
 * calls when the plugin reports an ad event.
 */
using UnityEngine;
using System;

// Android使用
public class KDADUtil
{
    // 广告类别
    private static KDInterstitialADType _interstitialAdType;

    // 每个广告的回调
    private static Action<bool> _callBack;

    // Android
    private static AndroidJavaClass _kdADUnityPlugin;
    private static AndroidJavaObject _adBanner;
    /// <summary>
    /// Kept so the listener can place a banner at the requested edge when it finishes loading
    /// (event code 2).
    /// </summary>
    private static bool _isBottom;
    private static AndroidJavaObject _halfScreenAd;
    private static AndroidJavaObject _fullScreenAd;
    private static AndroidJavaObject _videoAd;
    private static AndroidJavaObject _openAd;

    private static string _appID = "YOUR_AD_APP_ID";
    private static string _key = "YOUR_AD_APP_KEY";
    /// <summary>
    /// The width the current banner was built with; a different width in ShowBanner rebuilds it.
    /// </summary>
    private static int _lastWidth = 0;

    /// <summary>
    /// Created together with the class; Init_Android registers this same instance with the plugin.
    /// </summary>
    private static KDADListenerProxy _listener = new KDADListenerProxy();

    #region 外部方法

    public static void KDAdInit()
    {
        Init_Android();
    }

    public static void ShowBanner(float width, bool isBottom = true)
    {
        // The float width is truncated toward zero, so 320.9 becomes 320.
        ShowBanner_Android((int)width, isBottom);
    }

    public static void RemoveBanner()
    {
        HideBanner_Android();
    }

    /// <summary>
    /// 显示插播广告
    /// </summary>
    /// <param name="interstitialadType"></param>
    /// <param name="callBack"></param>
    public static void ShowInterstitial(KDInterstitialADType interstitialadType, Action<bool> callBack)
    {
        _interstitialAdType = interstitialadType;
        // Only FullScreen selects the full-screen ad; any other type uses the half-screen one.
        ShowInterstitial_Android(_interstitialAdType == KDInterstitialADType.FullScreen, callBack);
    }

    public static void RemoveInterstitial(KDInterstitialADType adType)
    {
        // 不需要释放
    }

    public static void ShowSplash(Action<bool> callBack)
    {

    }

    /// <summary>
    /// 移除开屏广告
    /// </summary>
    public static void RemoveSplash()
    {

    }
    #endregion

    #region Android Methode
    private static void Init_Android()
    {
        _kdADUnityPlugin = new AndroidJavaClass("com.prirovo.kdadsdk.Adkd");
        AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
        _kdADUnityPlugin.CallStatic("init", jo, _appID, _key);
        _kdADUnityPlugin.CallStatic("setGlobalListener", _listener);
        // Preloads the half-screen ad, which is the one Admanager.ShowFullScreenAd requests, so a
        // later show can display it.
        InitInterstitial_Android(false);
    }

    // 横幅广告
    private static void ShowBanner_Android(int width, bool isBottom = true)
    {
        _isBottom = isBottom;
        // A new or resized banner is only created here and is shown later by the listener once the
        // plugin reports it loaded, while a cached banner of the same width is shown at once; for
        // example, ShowBanner(320) followed by ShowBanner(480) rebuilds the banner at 480.
        if (_adBanner == null || _lastWidth != width)
        {
            InitBanner_Android(width);
        }
        else
        {
            if (_adBanner != null)
            {
                _adBanner.Call("show", isBottom ? (int)BannerPosition.Bottom : (int)BannerPosition.Top);
                _adBanner.Call("start");
            }
        }
    }

    public static void HideBanner_Android()
    {
        if (_adBanner != null)
        {
            _adBanner.Call("hide");
        }
    }

    private static void InitBanner_Android(int width)
    {
        if (_adBanner == null)
        {
            _adBanner = _kdADUnityPlugin.CallStatic<AndroidJavaObject>("initBanner", width);
            _lastWidth = width;
        }
        else if (_lastWidth != width)
        {
            // The old native banner is released before a banner of the new width replaces the
            // reference.
            _adBanner.Call("destory");
            _lastWidth = width;
            _adBanner = _kdADUnityPlugin.CallStatic<AndroidJavaObject>("initBanner", width);
        }
    }

    // 显示插屏
    private static void ShowInterstitial_Android(bool isFull, Action<bool> callBack)
    {
        // The callback is stored only when the ad object already exists; on the first request the
        // ad is created and callBack(false) fires synchronously, so a later request can show it.
        if (isFull)
        {
            if (_fullScreenAd == null)
            {
                InitInterstitial_Android(true);
                if (callBack != null)
                {
                    callBack(false);
                }
            }
            else
            {
                _callBack = callBack;
                _fullScreenAd.Call("show");
            }
        }
        else
        {
            if (_halfScreenAd == null)
            {
                InitInterstitial_Android(false);
                if (callBack != null)
                {
                    callBack(false);
                }
            }
            else
            {
                _callBack = callBack;
                _halfScreenAd.Call("show");
            }
        }
    }

    // 初始化插屏
    private static void InitInterstitial_Android(bool isFull)
    {
        if (isFull)
        {
            if (_fullScreenAd == null)
            {
                _fullScreenAd = _kdADUnityPlugin.CallStatic<AndroidJavaObject>("initFullInterstitial");
            }
        }
        else
        {
            if (_halfScreenAd == null)
            {
                _halfScreenAd = _kdADUnityPlugin.CallStatic<AndroidJavaObject>("initHalfInterstitial");
            }
        }
    }

    // 显示视频
    private static void ShowVideo_Android(Action<bool> callBack)
    {
        if (_videoAd == null)
        {
            InitVideo_Android();
            if (callBack != null)
            {
                callBack(false);
            }
        }
        else
        {
            _callBack = callBack;
            _videoAd.Call("show");
        }
    }

    private static void InitVideo_Android()
    {
        if (_videoAd == null)
        {
            // Orientation argument: 0 when the screen is wider than tall, 1 otherwise, so a square
            // screen also gets 1.
            _videoAd = _kdADUnityPlugin.CallStatic<AndroidJavaObject>("initVideo", Screen.width > Screen.height ? 0 : 1);
        }
    }

    // 开屏
    private static void InitOpen_Android()
    {
        if (_openAd == null)
        {
            _openAd = _kdADUnityPlugin.CallStatic<AndroidJavaObject>("initOpen");
        }
    }

    private static void ShowOpen_Android()
    {
        // As with the other ads, the first call only creates the open ad and a later call shows
        // it.
        if (_openAd == null)
        {
            InitOpen_Android();
        }
        else
        {
            _openAd.Call("show");
        }
    }

    #endregion

    public class KDADListenerProxy : AndroidJavaProxy
    {
        public KDADListenerProxy() : base("com.prirovo.kdadsdk.listener.IAdListener")
        {

        }

        /// <summary>
        /// Event -1 passes false and event 0 passes true to the pending callback, which is then
        /// cleared so one show gives at most one result; event 1 is ignored, and event 2 shows a
        /// loaded banner, the only case that checks adType.
        /// </summary>
        public void onAdEvent(int adType, int eventCode, int errorCode)
        {
            switch (eventCode)
            {
                case -1:
                    {
                        if (_callBack != null)
                        {
                            _callBack(false);
                            _callBack = null;
                        }
                    }
                    break;
                case 0:
                    {
                        if (_callBack != null)
                        {
                            _callBack(true);
                            _callBack = null;
                        }
                    }
                    break;
                case 1:
                    break;
                case 2:
                    {
                        if (adType == KDADType.Banner)
                        {
                            // Uses the edge saved by the last ShowBanner call.
                            _adBanner.Call("show", _isBottom ? (int)BannerPosition.Bottom : (int)BannerPosition.Top);
                            _adBanner.Call("start");
                        }
                    }
                    break;
                default:
                    break;
            }
        }

        private string toString()
        {
            return "KDADListenerProxy";
        }
    }
}
