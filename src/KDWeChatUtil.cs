/*
 * A static bridge to an Android WeChat plugin for login, web sharing and payment. Init must run
 * before the other calls, because each one uses the wxPlugin class that Init creates, and Init
 * also registers one callback proxy. Login and Share store the caller's callback in a single
 * static slot; the proxy calls it with the plugin's result code and text and then clears it.
 * Payment success is shown as a flash message instead.
 */
using System;

using UnityEngine;

public class KDWeChatUtil
{
    /// <summary>
    /// 操作结果
    /// </summary>
    private enum Result
    {
        NoInit = -1,
        Error = 0,
        Success = 1
    }

    // android
    static AndroidJavaClass wxPlugin;
    /// <summary>
    /// The current Unity activity, handed to the plugin in init.
    /// </summary>
    static AndroidJavaObject context;

    /// <summary>
    /// Holds one pending callback; starting a login or share while another is waiting replaces the
    /// earlier callback, which then never fires.
    /// </summary>
    private static Action<bool, string> _callBack;

    private static string _appID = "YOUR_WECHAT_APP_ID";
    private static string _secret = "YOUR_WECHAT_APP_SECRET";
    private static string _partnerID = string.Empty;

    private static WxKDCallBackProxy callBack = new WxKDCallBackProxy();

    /// <summary>
    /// android初始化
    /// </summary>
    private static void InitWx_Android()
    {
        wxPlugin = new AndroidJavaClass("com.prirovo.wxplugin.WxPlugin");
        AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        context = jc.GetStatic<AndroidJavaObject>("currentActivity");
        wxPlugin.CallStatic("init", context, _appID, _secret);
        SetCallBack_Android();
    }

    // 设置返回code
    private static void SetCallBack_Android()
    {
        wxPlugin.CallStatic("setCallBack", callBack);
    }

    /// <summary>
    /// android是否已安装微信
    /// </summary>
    /// <returns>true 已安装</returns>
    private static bool IsInstalled_Android()
    {
        return wxPlugin.CallStatic<bool>("isInstalled");
    }

    /// <summary>
    /// android登陆
    /// </summary>
    private static void WxLogin_Android()
    {
        wxPlugin.CallStatic("login");
    }

    // android图片分享
    private static void Share_Android(int type, string url, string title, string description, string imageBase64)
    {
        // Sent as a web page share; the type, link, title, description and Base64 image string are
        // passed on unchanged.
        wxPlugin.CallStatic("shareWeb", type, url, title, description, imageBase64);
    }


    // android充值
    private static void WXP_Android(string appId, string partnerId, string prepayId, string nonceStr, string timeStamp, string sign)
    {
        wxPlugin.CallStatic("reqPay", appId, partnerId, prepayId, nonceStr, timeStamp, sign);

    }

    public class WxKDCallBackProxy : AndroidJavaProxy
    {
        public WxKDCallBackProxy() : base("com.prirovo.wxplugin.WxCallBack")
        {
        }

        /// <summary>
        /// Codes 0 (login) and 1 (share) pass true and the plugin's JSON text to the pending
        /// callback; code 21 (payment) only shows a message, because WXP stores no callback. The
        /// slot is cleared after every code, including unknown ones.
        /// </summary>
        public void onSucceed(int code, string json)
        {
            switch (code)
            {
                // 授权成功
                case 0:
                    {
                        if (_callBack != null)
                        {
                            _callBack(true, json);
                        }
                    }
                    break;
                // 分享成功
                case 1:
                    {
                        if (_callBack != null)
                        {
                            _callBack(true, json);
                        }
                    }
                    break;

                // 支付成功
                case 21:
                    {
                        // The message stays for 2 seconds.
                        Dialog.ShowFlash("充值成功，请等待服务端处理订单信息", 2f);
                    }
                    break;

                default:
                    break;
            }

            _callBack = null;
        }

        /// <summary>
        /// Mirrors onSucceed: codes 0 and 1 pass false and the description, while payment codes 22,
        /// 23 and any others are ignored, but the pending callback is still cleared.
        /// </summary>
        public void onFail(int code, string desc)
        {
            switch (code)
            {
                // 授权失败
                case 0:
                    {
                        if (_callBack != null)
                        {
                            _callBack(false, desc);
                        }
                    }
                    break;
                // 分享失败
                case 1:
                    {
                        if (_callBack != null)
                        {
                            _callBack(false, desc);
                        }
                    }
                    break;
                // 微信自定义支付错误码码
                case 22:
                    break;

                case 23:
                    break;
                default:
                    break;
            }

            _callBack = null;
        }
    }


    /// <summary>
    /// 初始化
    /// </summary>
    public static void Init()
    {
        InitWx_Android();
    }

    /// <summary>
    /// 是否已安装微信
    /// </summary>
    public static bool IsInstalled()
    {
        return IsInstalled_Android();
    }

    /// <summary>
    /// 微信授权登陆
    /// </summary>
    public static void Login(Action<bool, string> callBack)
    {
        // The callback is stored before the plugin call, so a result that arrives during the login
        // call still finds it.
        _callBack = callBack;
        WxLogin_Android();
    }

    /// <summary>
    /// 图片分享
    /// </summary>
    public static void Share(ShareType shareType, string title, string description, string imageDataBase64, string openUrl, Action<bool, string> callBack)
    {
        _callBack = callBack;
        // The plugin receives ShareType's numeric value as the share type.
        int type = (int)shareType;
        Share_Android(type, openUrl, title, description, imageDataBase64);
    }

    /// <summary>
    /// 充值
    /// </summary>
    public static void WXP(WxpParam param)
    {
        // Passes the prepared order fields in the plugin's argument order; no callback is kept, so
        // success only shows through the onSucceed code 21 message.
        WXP_Android(param.AppId, param.PartnerId, param.PrepayId, param.NonceStr, param.TimeStamp, param.Sign);
    }
}
