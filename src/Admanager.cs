/*
 * A MonoBehaviour singleton that Initialize attaches to the "Stage Camera" object. On Start it
 * derives a channel name from the bundle identifier, initializes the Android ad plugin through
 * KDADUtil, starts a TalkingData session and registers a per-device account. Focus changes end the
 * session and start it again. Ad methods forward to KDADUtil, while static helpers send charge and
 * level events straight to TalkingData, so they can be called without the instance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 自己做的广告管理
/// </summary>
public class Admanager : MonoBehaviour
{
    /// <summary>
    /// Set only by Initialize and cleared in OnDestroy; calling Initialize again while it is set
    /// does nothing.
    /// </summary>
    public static Admanager Instance;

    TDGAAccount _account;

    System.Action<bool> _viewOkCallBack;

    string _talkingDataID = "YOUR_TALKINGDATA_APP_ID";

    string _channelID = string.Empty;

    // 广告初始化函数
    public static void Initialize()
    {
        if (Instance != null)
        {
            return;
        }
        // GameObject.Find returns null when no object has that name, and AddComponent would then
        // throw; the component lives and dies with that camera object.
        GameObject AD = GameObject.Find("Stage Camera");
        Instance = AD.AddComponent<Admanager>();
    }

    void Start()
    {
        // GetChannelID has to run before StartSession, because StartSession sends _channelID.
        GetChannelID();
        KDADUtil.KDAdInit();
        StartSession();
        SetAccount();
    }

    void GetChannelID()
    {
        // Example: for "com.a.b.google" the text after the last dot is "google", which
        // IsGooglePlay matches; an identifier with no dot gives index -1, so the whole identifier
        // becomes the channel.
        int index = Application.bundleIdentifier.LastIndexOf(".");
        _channelID = Application.bundleIdentifier.Substring(index + 1);
    }


    /// <summary>
    /// Losing focus ends the TalkingData session and regaining focus starts a new one, so each
    /// foreground stretch is reported as its own session.
    /// </summary>
    void OnApplicationFocus(bool focus)
    {
        if (!focus)
        {
            StopSession();
        }
        else
        {
            StartSession();
        }
    }


    /// <summary>
    /// 初始化广告  曝光率提升使用
    /// </summary>
    void InitAdmob()
    {

    }

    public bool IsOfficial()
    {
        return _channelID == "official";
    }

    public bool IsGooglePlay()
    {
        return _channelID == "google";
    }

    public bool IsAppStore()
    {
        return _channelID == "ios";
    }

    // 销毁单例
    void OnDestroy()
    {
        Instance = null;
    }

    /// <summary>
    /// 激励式视频广告
    /// </summary>
    public void ShowVideoAd(System.Action<bool> callBack)
    {
    }

    /// <summary>
    /// 显示指定id的横幅广告
    /// 暂缓执行
    /// </summary>
    /// <param name="id"></param>
    public void ShowBannerAd(AdAlginType id)
    {
    }

    /// <summary>
    /// 全屏广告
    /// </summary>
    public void ShowFullScreenAd(System.Action<bool> callBack = null)
    {
        // Always requests the half-screen interstitial; if that ad object is not created yet, the
        // callback gets false at once.
        KDADUtil.ShowInterstitial(KDInterstitialADType.HalfScreen, callBack);
    }

    /// <summary>
    /// 隐藏横幅广告，横幅广告是否直接show在界面
    /// </summary>
    public void HideBannerAD()
    {
        KDADUtil.RemoveBanner();
    }

    /// <summary>
    /// 统计函数启动
    /// </summary>
    public void StartSession()
    {
        TalkingDataGA.OnStart(_talkingDataID, _channelID);
    }

    public static void StopSession()
    {
        TalkingDataGA.OnEnd();
    }

    public static void LogEvent(string eventID, Dictionary<string, object> content)
    {
        TalkingDataGA.OnEvent(eventID, content);
    }

    /// <summary>
    /// 初始化TalkingData统计账户，每个玩家一个单例
    /// </summary>
    public void SetAccount()
    {
        Dictionary<string, string> kv = new Dictionary<string, string>();

        // The key is a GUID created once and kept in PlayerPrefs, so later launches reuse the same
        // TalkingData account; it also becomes the account name.
        string key = PlayerPrefs.GetString("accountkey");
        if (string.IsNullOrEmpty(key))
        {
            key = Guid.NewGuid().ToString();
            PlayerPrefs.SetString("accountkey", key);
        }

        _account = TDGAAccount.SetAccount(key);
        _account.SetAccountType(AccountType.REGISTERED);
        _account.SetAccountName(key);
        // Age, server, gender and level are fixed values, not taken from the player.
        _account.SetAge(25);
        _account.SetGameServer("1");
        _account.SetGender(Gender.UNKNOW);
        _account.SetLevel(1);

    }

    /// <summary>
    /// 充值提交时提交
    /// </summary>
    /// <param name="orderID"></param>
    /// <param name="product"></param>
    public static void OnChargeRequest(string orderID, ProductInfo product)
    {
        // Reports the price in "CNY" with payment type "PT", using the product's id, price and
        // coin amount; OnChargeSuccess takes only the orderID, so the same ID passed here is what
        // ties the two reports together.
        TDGAVirtualCurrency.OnChargeRequest(orderID, product.Id, product.Price, "CNY", product.Coins, "PT");
    }

    /// <summary>
    /// 成功回调
    /// </summary>
    /// <param name="orderID"></param>
    public static void OnChargeSuccess(string orderID)
    {
        TDGAVirtualCurrency.OnChargeSuccess(orderID);
    }

    /// <summary>
    /// 假设有关卡
    /// </summary>
    public static void StartLevel(string levelName)
    {
        TDGAMission.OnBegin(levelName);
    }

    /// <summary>
    ///完成关卡
    /// </summary>
    public static void FinishLevel(string levelName)
    {
        TDGAMission.OnCompleted(levelName);
    }

    /// <summary>
    /// 关卡失败
    /// </summary>
    public static void FailLevel(string levelName, string reason)
    {
        TDGAMission.OnFailed(levelName, reason);
    }
}
