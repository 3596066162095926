// Stand-in for the Android ad SDK class com.prirovo.kdadsdk.Adkd: makes ad objects and reports
// their events to the global listener (onAdEvent(adType, eventCode, errorCode)).
using UnityEngine;

namespace com.prirovo.kdadsdk
{
    public static class Adkd
    {
        // Ad type codes (the game's KDADType.Banner mirrors BANNER).
        public const int BANNER = 1;
        public const int HALF_INTERSTITIAL = 2;
        public const int FULL_INTERSTITIAL = 3;
        public const int VIDEO = 4;
        public const int OPEN = 5;

        // Event codes: -1 failed, 0 closed, 2 loaded.
        public const int EVENT_CLOSED = 0;
        public const int EVENT_LOADED = 2;

        private static AndroidJavaProxy _listener;

        public static void init(object activity, string appId, string key)
        {
        }

        public static void setGlobalListener(AndroidJavaProxy listener)
        {
            _listener = listener;
        }

        public static AdkdBanner initBanner(int width)
        {
            var banner = new AdkdBanner();
            Report(BANNER, EVENT_LOADED);
            return banner;
        }

        public static AdkdScreenAd initHalfInterstitial()
        {
            return new AdkdScreenAd(HALF_INTERSTITIAL, "half interstitial");
        }

        public static AdkdScreenAd initFullInterstitial()
        {
            return new AdkdScreenAd(FULL_INTERSTITIAL, "full interstitial");
        }

        public static AdkdScreenAd initVideo(int orientation)
        {
            return new AdkdScreenAd(VIDEO, "video");
        }

        public static AdkdScreenAd initOpen()
        {
            return new AdkdScreenAd(OPEN, "open");
        }

        /// <summary>
        /// Sends an event to the listener; it runs on the main thread next frame.
        /// </summary>
        internal static void Report(int adType, int eventCode)
        {
            if (_listener != null)
            {
                _listener.Invoke("onAdEvent", adType, eventCode, 0);
            }
        }
    }
}
