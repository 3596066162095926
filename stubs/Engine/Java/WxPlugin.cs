// Stand-in for the Android WeChat plug-in class com.prirovo.wxplugin.WxPlugin: login with a user
// kept in the data folder, sharing, and payment, which always answers unpaid.
using System;
using System.IO;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace com.prirovo.wxplugin
{
    public static class WxPlugin
    {
        /// <summary>
        /// Whether WeChat is on the phone; the host sets it for --wechat.
        /// </summary>
        public static bool Installed;

        // Result codes of the callback: 0 login, 1 share, 22 payment error.
        private const int CodeLogin = 0;
        private const int CodeShare = 1;
        private const int CodePayError = 22;

        private static AndroidJavaProxy _callBack;

        public static void init(object context, string appId, string secret)
        {
        }

        public static void setCallBack(AndroidJavaProxy callBack)
        {
            _callBack = callBack;
        }

        public static bool isInstalled()
        {
            return Installed;
        }

        /// <summary>
        /// Answers the user of this phone (data folder), made once with a new unionid.
        /// </summary>
        public static void login()
        {
            string path = Path.Combine(Engine.DataPath, "wechat_user.json");
            if (!File.Exists(path))
            {
                string hex = Guid.NewGuid().ToString("N");
                var user = new JObject
                {
                    ["openid"] = "op" + hex.Substring(16),
                    ["nickname"] = "WeChat" + hex.Substring(0, 4),
                    ["sex"] = 0,
                    ["province"] = "",
                    ["city"] = "",
                    ["country"] = "CN",
                    ["headimgurl"] = "",
                    ["privilege"] = "",
                    ["unionid"] = "wx" + hex.Substring(0, 16)
                };
                Directory.CreateDirectory(Engine.DataPath);
                File.WriteAllText(path, user.ToString(Newtonsoft.Json.Formatting.None));
            }
            string json = File.ReadAllText(path).Trim();
            Engine.Log("wechat: login " + (string)JObject.Parse(json)["unionid"]);
            Answer("onSucceed", CodeLogin, json);
        }

        public static void shareWeb(int type, string url, string title, string description, string imageBase64)
        {
            Engine.Log("wechat: share " + type + " " + url + " " + title);
            Answer("onSucceed", CodeShare, "");
        }

        /// <summary>
        /// No payment passes here: every order answers unpaid.
        /// </summary>
        public static void reqPay(string appId, string partnerId, string prepayId, string nonceStr, string timeStamp, string sign)
        {
            Engine.Log("wechat: pay " + prepayId);
            Answer("onFail", CodePayError, "unpaid");
        }

        private static void Answer(string method, int code, string text)
        {
            if (_callBack != null)
            {
                _callBack.Invoke(method, code, text);
            }
        }
    }
}
