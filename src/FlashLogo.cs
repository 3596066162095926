/*
 * Drives app startup as one coroutine: it sets screen, tween, audio and UI defaults, fades in a
 * logo, copies the server address and version from a JSON resource into the cached network client,
 * runs the login flow, and then swaps the logo for the main panel. Login reads a stored account
 * name and password from PlayerPrefs. When both are empty it creates an account first, either
 * through WeChat authorization with the Unionid as the account name, or as a guest with GUID-based
 * credentials, and saves them after success. Each step waits by polling the shared
 * Cache.Instance.KBEClient.NetState once per frame until the state it expects appears.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using FairyGUI;
using UnityEngine;
using DG.Tweening;
using KBEngine;

/// <summary>
/// 该脚本主要用来登录流程,
///     并且下载各种资源数据
/// 说明：
///    通过`KDWeChatUtil`类的`IsInstalled`来判断是否安装了微信
///     1.如果没有安装微信，则生成随机的账户和密码进行登录。
///     2.如果已经安装了微信则显示如下界面：
///         1）如果玩家点击跳过则生成随机的账户和密码进行登录。
///         2）如果点击了微信并且完成了授权，则使用微信Unionid来创建账户进行登录(保证微信全局的唯一性)。
///     3.该登录过程主要包括2个方面:
///         1）创建账户--需要加载单独的UI包。
///         2）登录--主包加载完毕，由于微信验证耗时较长，所以进入后会等待微信验证通过后再处理各种连接玩家相关的业务逻辑
/// </summary>
public class FlashLogo : MonoBehaviour
{
    /// <summary>
    /// 保存账户ID到本地的Key值
    /// </summary>
    private string _accountNameKey = "account";

    /// <summary>
    /// 保保密码到本地的Key值
    /// </summary>
    private string _passwordKey = "password";

    /// <summary>
    /// 通过流程进行登录
    /// </summary>
    /// <returns></returns>
    private IEnumerator Start()
    {
        #region 初始化界面
        // Keeps the device screen from dimming or locking while the game runs.
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        Application.targetFrameRate = 90;
        Admanager.Initialize();

        KDWeChatUtil.Init();


        var go = GameObject.Find("Stage Camera");
        Cache.Instance.AudioSource = go.GetComponent<AudioSource>();
        // Sound is on when no "sound" key has been saved yet; otherwise it is on only when the
        // stored value is 1.
        Cache.Instance.SoundEnabled = PlayerPrefs.HasKey("sound") ? (PlayerPrefs.GetInt("sound") == 1 ? true : false) : true;

        //动作库
        DOTween.Init();
        DOTween.defaultEaseType = Ease.Linear;
        I18NResource.InitTextsForOneLanguage();
        UIConfig.buttonSound = Resources.Load<AudioClip>("Sound/btn");
        UIConfig.defaultFont = "方正粗圆简体,黑体,方正粗圆_GBK,Gill Sans Ultra Bold,";
        // Registered before any package object is created, so loaders built from packages use
        // MyLoader.
        UIObjectFactory.SetLoaderExtension(typeof(MyLoader));

        // Layout is designed for 1920x1080, and FairyGUI scales content from that size to the real
        // screen.
        GRoot.inst.SetContentScaleFactor(1920, 1080);
        UIPackage.AddPackage("UI/Snake");

        //显示Logo
        var window = UIPackage.CreateObject(Const.MainPackageName, "Logo").asCom;
        GRoot.inst.AddChild(window);
        Tools.SetComponentFullScreen(window);

        // The logo starts transparent and fades to opaque over one second; the coroutine waits the
        // same second, so network setup starts only after the fade.
        window.alpha = 0;
        window.TweenFade(1, 1f);
        yield return new WaitForSeconds(1f);
        #endregion

        #region 初始化KBEngine
        var configFile = Resources.Load<TextAsset>("config");
        SimpleConfig config = null;
        // The config is parsed only when the resource exists, and the asset is unloaded once its
        // text has been parsed.
        if (configFile != null)
        {
            var strJson = configFile.text;
            config = JsonUtility.FromJson<SimpleConfig>(strJson);
            Resources.UnloadAsset(configFile);
        }

        // With no KBEngineApp yet, a new client component is added to this object; otherwise the
        // existing client is taken from the Stage Camera object found above.
        if (KBEngineApp.app == null)
        {
            Cache.Instance.KBEClient = gameObject.AddComponent<KBEClient>();
        }
        else
        {
            Cache.Instance.KBEClient = go.GetComponent<KBEClient>();
        }
        // Address, port and version must be set here, before processLogin calls login or
        // createAccount on the client.
        Cache.Instance.KBEClient.ip = config.Ip;
        Cache.Instance.KBEClient.port = config.Port;
        Cache.Instance.Version = config.Version;
        #endregion

        #region 创建账户或者游客登录
        // Yielding an IEnumerator runs it as a nested coroutine, so Start resumes only when
        // processLogin finishes.
        yield return processLogin();
        #endregion

        #region 主UI界面显示

        //1.尝试登录，成功则下载玩家数据
        if (Cache.Instance.KBEClient == null || Cache.Instance.KBEClient.NetState != NetState.Login)
        {
            // Without a client in the Login state, startup ends here and the main panel is never
            // shown.
            yield break;
        }
        (KBEngineApp.app.player() as Account).LogDeviceInfo();
        //2.由于微信登录可能会比较耗时，所以等微信登录成功以后再处理玩家数据
        while (Cache.Instance.KBEClient.NetState != NetState.PlayerIsOk )
        {
            // Yielding a plain value waits one frame; the player data may arrive late, especially
            // after WeChat login.
            yield return 1;
        }
        while (Cache.Instance.PlayerInfo == null)//流程走完，玩家信息没获取到则继续等待
        {
            yield return 1;
        }

        // Runs only once the client reports PlayerIsOk and PlayerInfo has been filled.
        ShowMainUI(window);

        #endregion

    }

    /// <summary>
    /// 显示主界面
    /// </summary>
    /// <param name="flashWindow"></param>
    private void ShowMainUI(GComponent flashWindow)
    {
        // The main panel is inserted at index 0, below the logo, so the logo's fade-out reveals
        // it; the logo is disposed when the fade completes.
        var ui = UIPackage.CreateObject(Const.MainPackageName, "GameStartPanel").asCom;
        var controller = ui.displayObject.gameObject.AddComponent<MainUIController>();
        controller.UI = ui;
        Tools.SetComponentFullScreen(ui);
        GRoot.inst.AddChildAt(ui, 0);
        flashWindow.TweenFade(0, 1f).OnComplete(() =>
        {
            flashWindow.Dispose();
        });
    }

    /// <summary>
    /// 创建账户或者游客登录
    /// </summary>
    /// <returns></returns>
    private IEnumerator processLogin()
    {
        //1.先判断是否之前创建过用户，如果已经存在则获取微信登录信息；判断是否是微信登录(因为微信登录的机制，每次需要刷新token)
        var accountName = PlayerPrefs.GetString(_accountNameKey);
        // GetString returns an empty string when a key was never saved, which the check below
        // relies on.
        var password = PlayerPrefs.GetString(_passwordKey);
        var isWechat = PlayerPrefs.GetInt("wechat") == 1;

        // Only when both values are empty is a new account created; if just one is present, login
        // is attempted with what is stored.
        if (string.IsNullOrEmpty(accountName) && string.IsNullOrEmpty(password))
        {
            //2.无游戏帐户,则先创建账户后登录
            yield return StartCoroutine(CreateAccountAndLoginWithWeChat());
            yield break;
        }
        //3.已经存在账户,则进入登录流程
        #region 登录流程
        yield return 1;//先等待UI界面都显示完毕
        // Waits two frames in total before logging in.
        yield return 1;
        // The third argument is "wechat" for accounts created through WeChat and "needcheck" for
        // guest accounts.
        Cache.Instance.KBEClient.login(accountName, password, isWechat ? "wechat" : "needcheck");
        while (Cache.Instance.KBEClient != null && Cache.Instance.KBEClient.NetState != NetState.Login)
        {
            // State is reset to None first, so one failure shows one dialog instead of a new
            // dialog every frame; login is retried only after the player confirms.
            if (Cache.Instance.KBEClient.NetState == NetState.ConnectFailed || Cache.Instance.KBEClient.NetState == NetState.LoginFailed)
            {
                //登录失败则提示，确定后重新登录
                Cache.Instance.KBEClient.NetState = NetState.None;
                Dialog.ShowOk(I18NResource.GetText("Login failed, please try again"), () => Cache.Instance.KBEClient.login(accountName, password, isWechat ? "wechat" : "needcheck"));
            }
            yield return 1;
        }
        #endregion
    }

    /// <summary>
    /// 创建账户并登录
    /// </summary>
    /// <returns></returns>
    private IEnumerator CreateAccountAndLoginWithWeChat()
    {
        // These locals are captured by the button handlers and read by the polling loop. clicked
        // blocks repeated taps and marks an attempt in progress, isWechat picks the loop branch,
        // and close disposes the choice panel.
        string accountName = string.Empty, passWord = string.Empty;
        bool clicked = false;
        bool isWechat = true;
        System.Action close = null;

        // With WeChat installed, a choice panel waits for the player; otherwise a guest account is
        // created at once.
        if (KDWeChatUtil.IsInstalled())
        {
            #region 加载创建用户的界面

            var newPlayerUI = UIPackage.CreateObject(Const.MainPackageName, "weixinlogin").asCom;
            newPlayerUI.name = "newplayer";
            close = () =>
            {
                newPlayerUI.Dispose();
            };

            var buttonWeChat = newPlayerUI.GetChild("button_wechat");
            buttonWeChat.onClick.Add(() =>
            {
                if (clicked) return;
                //先从SDK查询 微信是否安装(已安装微信就显示登录微信界面)
                if (KDWeChatUtil.IsInstalled() == false)
                {
                    Dialog.ShowOk("没有安装微信，请使用跳过按钮");
                    return;
                }
                clicked = true;

                // On success, the Unionid becomes the account name with an empty password, and the
                // full JSON goes to the server as "wechat:" data. On failure, clicked is cleared
                // so either button can be pressed again.
                KDWeChatUtil.Login(( bool success,  string jsonInfo) => {
                    if (success)
                    {
                        WeChatUserInfo data = JsonUtility.FromJson<WeChatUserInfo>(jsonInfo);//取出用户信息

                        accountName = data.Unionid;
                        // The WeChat head image URL is kept under the "wechaticon" key.
                        PlayerPrefs.SetString("wechaticon", data.Headimgurl);
                        Cache.Instance.KBEClient.login(data.Unionid, string.Empty, "wechat:" + jsonInfo);
                    }
                    else
                    {
                        clicked = false;
                    }
                });
            });

            var buttonSkip = newPlayerUI.GetChild("btnSkip");
            buttonSkip.onClick.Add(() =>
            {
                if (clicked) return;
                clicked = true;
                isWechat = false;
                // Example: GUID "3f2504e0-4f89-11d3-9a0c-0305e82c3301" loses its first two
                // characters and its dashes, giving "2504e04f8911d39a0c0305e82c3301", and becomes
                // "hh2504e04f8911d39a0c0305e82c3301", 32 characters that always start with
                // letters.
                accountName = Guid.NewGuid().ToString();
                //3.后接英文字母
                accountName = "hh" + accountName.Substring(2).Replace("-", string.Empty);
                // The password is a full GUID string, dashes included.
                passWord = Guid.NewGuid().ToString();
                Cache.Instance.KBEClient.createAccount(accountName, passWord, "needcheck");
             
            });

            Tools.SetComponentFullScreen(newPlayerUI);
            GRoot.inst.AddChild(newPlayerUI);
            #endregion
        }
        else
        {
            // No panel is shown here, so the attempt counts as started and the loop below takes
            // the guest branch.
            clicked = true;
            isWechat = false;//以后都算作游客登录
            yield return new WaitForSeconds(0.3f);
            #region 生成短ID
            accountName = Guid.NewGuid().ToString();
            //去掉首2个字母
            accountName = "hh" + accountName.Substring(2).Replace("-", string.Empty);
            passWord = Guid.NewGuid().ToString();
            #endregion
            Cache.Instance.KBEClient.createAccount(accountName, passWord, "needcheck");
        }

        while (true)
        {
            // When no attempt is in progress it waits a frame, but still runs the checks below in
            // the same pass.
            if (clicked == false)
            {
                yield return 1;//等待用户点击有效界面区域
            }

            if (isWechat == false)//如果已经安装的微信,但是没有点击微信登录或者微信登录失败则都走该流程创建账户
            {
                Debug.LogError(Cache.Instance.KBEClient.NetState);
                // After the account is created, login starts with the same credentials, they are
                // saved right away, and the panel is closed. Login completion is awaited after the
                // loop.
                if (Cache.Instance.KBEClient.NetState == NetState.CreateAccountOK)
                {
                    #region 创建账户成功，则登录
                    Cache.Instance.KBEClient.login(accountName, passWord, "needcheck");//登录
                    //记录登录状态
                    PlayerPrefs.SetInt("wechat", isWechat ? 1 : 0);
                    PlayerPrefs.SetString(_accountNameKey, accountName);
                    PlayerPrefs.SetString(_passwordKey, passWord);

                    if (close != null) close();
                    break;
                    #endregion
                }
                else if (Cache.Instance.KBEClient.NetState == NetState.CreateAccountFail_NeedRightName ||
                         Cache.Instance.KBEClient.NetState == NetState.CreateAccountFail_SameName)
                {
                    #region 创建账户失败则提示原因，并等待重新输入
                    // The reason is flashed for two seconds, the state is reset, and clicked is
                    // cleared so the skip button can be pressed again; that press generates a
                    // fresh GUID name.
                    Dialog.ShowFlash(Cache.Instance.KBEClient.NetState == NetState.CreateAccountFail_NeedRightName ? I18NResource.GetText("The account and password can only use English and digital") : I18NResource.GetText("This account already exists"), 2f);
                    Cache.Instance.KBEClient.NetState = NetState.None;
                    clicked = false;
                    #endregion
                }
                else if (Cache.Instance.KBEClient.NetState == NetState.ConnectFailed)
                {
                    //连接失败则提示，确定后重新创建账户
                    Cache.Instance.KBEClient.NetState = NetState.None;
                    // On confirm, account creation is retried with the same name and password.
                    Dialog.ShowOk(I18NResource.GetText("Login failed, please try again"), () => Cache.Instance.KBEClient.createAccount(accountName, passWord, "needcheck"));
                }
                else
                {
                    yield return 1;
                }
            }
            else
            {
                #region 微信则等待微信授权操作完毕后再登录
                // A failed WeChat connection or login clears clicked, so the player can try WeChat
                // again or switch to skip.
                if (Cache.Instance.KBEClient != null)
                {
                    if (Cache.Instance.KBEClient.NetState == NetState.ConnectFailed ||
                        Cache.Instance.KBEClient.NetState == NetState.LoginFailed)
                    {
                        clicked = false;//让玩家重新点击按钮
                    }
                }

                if (Cache.Instance.KBEClient != null && Cache.Instance.KBEClient.NetState == NetState.Login)
                {//登录成功则退出
                    if (close != null) close();
                    break;
                }
                else
                {
                    yield return 1;
                }
                #endregion
            }
        }

        #region 创建账户完指向后等待直到账户登录完毕
        // After the guest path breaks out, this waits until the login started there finishes, or
        // until the client goes away.
        while (Cache.Instance.KBEClient != null && Cache.Instance.KBEClient.NetState != NetState.Login)
        {
            yield return 1;
        }
        #endregion
        
        //记录登录信息
        if (Cache.Instance.KBEClient != null && Cache.Instance.KBEClient.NetState == NetState.Login)
        {
            //记录登录状态
            PlayerPrefs.SetInt("wechat", isWechat ? 1 : 0);
            // On the WeChat path passWord is still empty, so the next launch finds an account name
            // with no password and logs in through processLogin with "wechat".
            PlayerPrefs.SetString(_accountNameKey, accountName);
            PlayerPrefs.SetString(_passwordKey, passWord);
        }
    }
}
