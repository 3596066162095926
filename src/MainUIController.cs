/*
 * Runs the main menu screen. Assigning UI sets up the joystick, then restores the saved fight mode
 * and best score from PlayerPrefs, fills in the player panel, wires every button and finally
 * publishes Instance. Most buttons build a window from the main package and add it to GRoot. Fight
 * starts go from OnFightStartButtonClick to a level window and then to OnFightStartForLevel. That
 * either calls beginFight and shows a matching overlay, which the OnBeginFight event removes, or
 * opens the team invite window. Show brings the screen back, for example after a fight, and
 * refreshes the player data.
 */
using UnityEngine;
using System;
using FairyGUI;

/// <summary>
/// 主界面逻辑控制器
/// </summary>
public class MainUIController : MonoBehaviour 
{
    /// <summary>
    /// Root component of the menu. It is filled only through the UI setter, and every method here
    /// reads it, so none of them work before a UI is assigned.
    /// </summary>
    private GComponent _ui;
    /// <summary>
    /// Matching overlay for 1v1 starts. It stays null until the first 1v1 start and is disposed by
    /// OnBeginFight.
    /// </summary>
    private GComponent _mathingUI;
    private FightMode _fightMode;

    /// <summary>
    /// Set only at the end of the UI setter. That happens after Init, so it stays null (or the
    /// previous controller) while Init runs.
    /// </summary>
    public static MainUIController Instance = null;

    /// <summary>
    /// 主界面组件
    /// </summary>
    public GComponent UI 
    {
        get { return _ui; }
        set 
        {
            JoyStickController.Create();
            _ui = value;
            // Init reads the component through the UI property, so _ui must be stored before it is
            // called.
            Init();
            Instance = this;
        }
    }

    /// <summary>
    /// 最佳记录
    /// </summary>
    public int Record { get; set; }

    /// <summary>
    /// 玩家进入游戏后变成主玩家，初始化主界面相关组件
    /// </summary>
    private void Init() 
    {
        // Goes through the FightMode setter, so the loaded value is written straight back to the
        // same key. With no saved key the cast gives the mode whose value is 0.
        FightMode = (FightMode)PlayerPrefs.GetInt("fightmode", 0);
        // Best score is persisted under "bestScore" and only raised by ShowBestScore.
        Record = PlayerPrefs.GetInt("bestScore", 0);

        ShowMyPlayerInfo();

        // Each lambda captures a fixed mode. EndLess starts a fight at once, and the other three
        // open the level window.
        UI.GetChild("btnEndLess").onClick.Add(()=>OnFightStartButtonClick(FightMode.EndLess));
        UI.GetChild("btnRace").onClick.Add(()=>OnFightStartButtonClick(FightMode.Nomal));
        UI.GetChild("btnTeamRace").onClick.Add(()=>OnFightStartButtonClick(FightMode.FourVsFour));
        UI.GetChild("btnOneVsOne").onClick.Add(()=>OnFightStartButtonClick(FightMode.OneVsOne));

        UI.GetChild("txtRecord").text = Record.ToString();
        // Controller c1 index 0 means sound on and index 1 means off, the same mapping
        // OnSoundClick uses.
        UI.GetChild("btnSound").asCom.GetController("c1").SetSelectedIndex(Cache.Instance.SoundEnabled ? 0 : 1);
        UI.GetChild("btnSound").onClick.Add(OnSoundClick);
        UI.GetChild("btnHelp").onClick.Add(OnHelp);
        UI.GetChild("btnShop").onClick.Add(OnShop);
        UI.GetChild("btnFriends").onClick.Add(OnFriend);
        UI.GetChild("btnNotice").onClick.Add(OnNotice);
        UI.GetChild("btnTask").onClick.Add(OnTask);
        UI.GetChild("headIcon").onClick.Add(OnSetting);
        Admanager.Instance.ShowBannerAd(AdAlginType.Buttom);
    }

    /// <summary>
    /// Copies name, number, coins and head icon from Player.Mine and sets the three red-dot tips
    /// from FlagHelper. It runs from Init and again from every Show, so the daily reward window is
    /// built again on each call while NewRewardTip is still true.
    /// </summary>
    public void ShowMyPlayerInfo()
    {
        UI.GetChild("name").text = Player.Mine.Name;
        UI.GetChild("ID").text = "ID " + Player.Mine.No;
        UI.GetChild("money").text = Player.Mine.Coins.ToString();
        UI.GetChild("headIcon").asCom.GetChild("icon").asLoader.url = Player.Mine.HeadIcon;

        if (FlagHelper.ShowChatTip)
        {
            ShowChatTip(true);
        }
        else
        {
            ShowChatTip(false);
        }
        if (FlagHelper.NewNoticeTip)
        {
            ShowNoticeTip(true);
        }
        else
        {
            ShowNoticeTip(false);
        }
        if (FlagHelper.NewTaskTip)
        {
            ShowTaskTip(true);
        }
        else
        {
            ShowTaskTip(false);
        }
        if (FlagHelper.NewRewardTip)
        {
            // The reward window is added as a child of the main menu component, not of GRoot.
            GComponent dailyRewardWindow = UIPackage.CreateObject(Const.MainPackageName, "window_welfare").asCom;
            Tools.SetComponentFullScreen(dailyRewardWindow);
            dailyRewardWindow.GetChild("title").text = Cache.Instance.PlayerInfo.CoinsDaily.ToString();
            dailyRewardWindow.GetChild("award").text = Cache.Instance.PlayerInfo.CoinsDaily.ToString();
            // Confirming asks the server for the daily coins, closes the window and sets flag 6 to
            // 0.
            dailyRewardWindow.GetChild("button_confirm").onClick.Add(() =>
            {
                Player.Mine.ReqSetInfo(SetInfoHead.GetDailyCoins, string.Empty);
                dailyRewardWindow.Dispose();
                Player.Mine.SetFagValue(6, 0);
            });
            UI.AddChild(dailyRewardWindow);
        }
    }

    /// <summary>
    /// 设置界面
    /// </summary>
    private void OnSetting(EventContext context)
    {
        // A new settings window is built on every head icon click and added to GRoot above the
        // menu.
        GComponent settingUI = UIPackage.CreateObject(Const.MainPackageName, "set").asCom;
        Tools.SetComponentFullScreen(settingUI);
        settingUI.GetChild("figure").icon = Player.Mine.HeadIcon;
        settingUI.GetChild("button_input").asCom.GetChild("title").text = Player.Mine.Name;
        settingUI.GetChild("ID").text = "ID." + Player.Mine.No;
        // Logging out deletes every PlayerPrefs key, including fightmode, bestScore and
        // wechaticon, before Relogin.
        settingUI.GetChild("btnExit").onClick.Add(() =>
        {
            Dialog.ShowOkCancle("确定登出该账号吗?", () =>
            {
                PlayerPrefs.DeleteAll();
                Tools.Relogin();
            }, null);
        });
        // Closing the window also commits the nickname from the input field. It updates the label,
        // Player.Mine and the server in that order, and the request is sent even when the text is
        // unchanged.
        settingUI.GetChild("btnClose").onClick.Add(() =>
        {
            var name = settingUI.GetChild("button_input").asCom.GetChild("title").text;
            if (name != Player.Mine.Name && string.IsNullOrEmpty(name))
            {
                Dialog.ShowOk("昵称不能为空");
                return;
            }
            UI.GetChild("name").text = name;
            Player.Mine.Name = name;
            Player.Mine.ReqSetInfo(SetInfoHead.NickName, name);
            settingUI.Dispose();
        });

        // Opens the avatar picker on top of the settings window. It holds one WeChat button and
        // eight built-in avatars.
        settingUI.GetChild("figure").onClick.Add(() => 
        {
            GComponent figureUI = UIPackage.CreateObject(Const.MainPackageName, "figure").asCom;

            // Seeds the cached WeChat icon the first time. If the current icon starts with "http"
            // and nothing is cached, the current icon is stored as the WeChat one.
            string weixinHeadIcon = PlayerPrefs.GetString("wechaticon", string.Empty);
            string selectedIcion = Player.Mine.HeadIcon;
            if (selectedIcion.StartsWith("http") && string.IsNullOrEmpty(weixinHeadIcon))
            {
                weixinHeadIcon = selectedIcion;
                PlayerPrefs.SetString("wechaticon", weixinHeadIcon);
            }
            GComponent weixinButton = figureUI.GetChild("weixin").asCom;
            weixinButton.GetChild("weixin").icon = weixinHeadIcon;
            // Tracks the button whose n0 marker is visible. It stays null if the current icon
            // matches no button.
            GComponent selectedButton = null;

            // n0 is the selection marker. Each button either hides it or becomes the selected
            // button, and if several match, the last one checked wins.
            if (weixinHeadIcon != selectedIcion)
            {
                //使用默认头像显示
                weixinButton.asCom.GetChild("n0").visible = false;
            }
            else
            {
                //使用微信头像显示
                selectedButton = weixinButton;
            } 

            GComponent eye1 = figureUI.GetChild("eye1").asCom;
            // Built-in avatars are compared by package item URL, which is also the value stored
            // when one is picked.
            if (UIPackage.GetItemURL(Const.MainPackageName, "eye1") != selectedIcion)
            {
                eye1.GetChild("n0").visible = false;
            }
            else
            {
                selectedButton = eye1;
            }

            GComponent eye2 = figureUI.GetChild("eye2").asCom;
            if (UIPackage.GetItemURL(Const.MainPackageName, "eye2") != selectedIcion)
            {
                eye2.GetChild("n0").visible = false;
            }
            else
            {
                selectedButton = eye2;
            }

            GComponent eye3 = figureUI.GetChild("eye3").asCom;
            if (UIPackage.GetItemURL(Const.MainPackageName, "eye3") != selectedIcion)
            {
                eye3.GetChild("n0").visible = false;
            }
            else
            {
                selectedButton = eye3;
            }

            GComponent eye4 = figureUI.GetChild("eye4").asCom;
            if (UIPackage.GetItemURL(Const.MainPackageName, "eye4") != selectedIcion)
            {
                eye4.GetChild("n0").visible = false;
            }
            else
            {
                selectedButton = eye4;
            }

            GComponent eye5 = figureUI.GetChild("eye5").asCom;
            if (UIPackage.GetItemURL(Const.MainPackageName, "eye5") != selectedIcion)
            {
                eye5.GetChild("n0").visible = false;
            }
            else
            {
                selectedButton = eye5;
            }

            GComponent eye6 = figureUI.GetChild("eye6").asCom;
            if (UIPackage.GetItemURL(Const.MainPackageName, "eye6") != selectedIcion)
            {
                eye6.GetChild("n0").visible = false;
            }
            else
            {
                selectedButton = eye6;
            }

            GComponent eye7 = figureUI.GetChild("eye7").asCom;
            if (UIPackage.GetItemURL(Const.MainPackageName, "eye7") != selectedIcion)
            {
                eye7.GetChild("n0").visible = false;
            }
            else
            {
                selectedButton = eye7;
            }
            GComponent eye8 = figureUI.GetChild("eye8").asCom;
            if (UIPackage.GetItemURL(Const.MainPackageName, "eye8") != selectedIcion)
            {
                eye8.GetChild("n0").visible = false;
            }
            else
            {
                selectedButton = eye8;
            }
            // One shared handler for all nine buttons. It hides the old marker, shows the new one
            // and updates selectedIcion. Built-in buttons resolve their URL from their own name,
            // so each button name must match its package item name.
            EventCallback1 clickFigureButton = (ctx)=>
            {
                if (selectedButton != null)
                {
                    selectedButton.GetChild("n0").visible = false;
                }
                selectedButton = ctx.sender as GComponent;
                string buttonName = selectedButton.name;
                selectedButton.GetChild("n0").visible = true;
                //由不同的按钮名得到头像图片链接
                if (buttonName == "weixin")
                {
                    selectedIcion = weixinHeadIcon;
                }
                else
                {
                    selectedIcion = UIPackage.GetItemURL(Const.MainPackageName, buttonName);
                }
            };
            // Rejects an empty choice, for example the WeChat button with nothing cached. A
            // changed icon updates the menu, the server, Player.Mine and the settings preview.
            // Only the picker closes; the settings window stays open.
            EventCallback0 clickSendButton = ()=> 
            {
                if (string.IsNullOrEmpty(selectedIcion)) 
                {
                    Dialog.ShowOk("头像不能为空");
                    return;
                }
                if (selectedIcion != Player.Mine.HeadIcon)
                {
                    UI.GetChild("headIcon").icon = selectedIcion;
                    Player.Mine.ReqSetInfo(SetInfoHead.HeadIcon, selectedIcion);
                    Player.Mine.HeadIcon = selectedIcion;
                    settingUI.GetChild("figure").icon = Player.Mine.HeadIcon;
                }
                figureUI.Dispose();
            };

            weixinButton.onClick.Add(clickFigureButton);
            eye1.onClick.Add(clickFigureButton);
            eye2.onClick.Add(clickFigureButton);
            eye3.onClick.Add(clickFigureButton);
            eye4.onClick.Add(clickFigureButton);
            eye5.onClick.Add(clickFigureButton);
            eye6.onClick.Add(clickFigureButton);
            eye7.onClick.Add(clickFigureButton);
            eye8.onClick.Add(clickFigureButton);
            figureUI.GetChild("button_send").onClick.Add(clickSendButton);
            GRoot.inst.AddChild(figureUI);
        });

        GRoot.inst.AddChild(settingUI);
    }

    private void OnTask(EventContext context)
    {
        // Asks the server for task info, then hides the task red dot and sets flag 5 to 0.
        Player.Mine.ReqSetInfo(SetInfoHead.ReqRewardITaskInfo, string.Empty);
        ShowTaskTip(false);
        Player.Mine.SetFagValue(5, 0);
    }

    private void OnNotice(EventContext context)
    {
        // Sets flag 4 to 0 and asks for notice info, then hides the notice red dot.
        Player.Mine.SetFagValue(4, 0);
        Player.Mine.ReqSetInfo(SetInfoHead.ReqNoticeInfo, string.Empty);
        ShowNoticeTip(false);
    }

    /// <summary>
    /// 好友界面
    /// </summary>
    private void OnFriend(EventContext context) 
    {
        // Flags 2 and 3 are set to 0 and the chat red dot is hidden before the friends window
        // opens.
        Player.Mine.SetFagValue(2, 0);
        Player.Mine.SetFagValue(3, 0);
        ShowChatTip(false);
        GComponent friendUI = UIPackage.CreateObject(Const.MainPackageName, "FRIENDS").asCom;
        // The controller is attached to the window's own GameObject, and assigning UI is what
        // triggers its setup.
        FriendUIController controller = friendUI.displayObject.gameObject.AddComponent<FriendUIController>();
        controller.UI = friendUI;
        Tools.SetComponentFullScreen(friendUI);
        GRoot.inst.AddChild(friendUI);
    }

    private void OnShop(EventContext context)
    {
        // The shop is skipped when PayManager.Instance is null, because ShopUIController.Init
        // reads its product list.
        if (PayManager.Instance == null) return;
        GComponent shopUI = UIPackage.CreateObject(Const.MainPackageName, "Shop").asCom;
        GameObject go = shopUI.displayObject.gameObject;
        ShopUIController controller = go.AddComponent<ShopUIController>();
        controller.UI = shopUI;
        Tools.SetComponentFullScreen(shopUI);
        GRoot.inst.AddChild(shopUI);
    }

    /// <summary>
    /// 帮助界面
    /// </summary>
    private void OnHelp()
    {
        GComponent helpUI = UIPackage.CreateObject(Const.MainPackageName, "help").asCom;
        Tools.SetComponentFullScreen(helpUI);
        GRoot.inst.AddChild(helpUI);

        // n20 is a paged list. After each scroll, the c1 controller is set to the current page
        // index so the page indicator follows it.
        GList list = helpUI.GetChild("n20").asList;

        helpUI.GetChild("n30").onClick.Add(() => 
        {
            helpUI.Dispose();
        });

        list.scrollPane.onScrollEnd.Add(() =>
        {
            helpUI.GetController("c1").SetSelectedIndex(list.scrollPane.currentPageX);
        });
    }

    /// <summary>
    /// Builds a one-off notice window showing msg, which closes only through its own button.
    /// </summary>
    internal void ShowNotice(string msg)
    {
        GComponent noticeUI = UIPackage.CreateObject(Const.MainPackageName, "Notice").asCom;
        noticeUI.GetChild("text").asCom.GetChild("title").text = msg;
        noticeUI.GetChild("btnClose").onClick.Add(() =>
        {
            noticeUI.Dispose();
        });
        Tools.SetComponentFullScreen(noticeUI);
        GRoot.inst.AddChild(noticeUI);
    }

    /// <summary>
    /// 设置开关音效
    /// </summary>
    private void OnSoundClick(EventContext context)
    {
        Cache.Instance.SoundEnabled = !Cache.Instance.SoundEnabled;
        (context.sender as GComponent).GetController("c1").SetSelectedIndex(Cache.Instance.SoundEnabled ? 0 : 1);
    }

    /// <summary>
    /// Only a higher score is kept. With Record 120, a score of 150 is saved and shown, while 100
    /// is ignored.
    /// </summary>
    public void ShowBestScore(uint score) 
    {
        if (score > Record) 
        {
            // The score is narrowed from uint to int before storing.
            Record = (int)score;

            PlayerPrefs.SetInt("bestScore", Record);

            UI.GetChild("txtRecord").text = Record.ToString();
        }
    }

    /// <summary>
    /// 选择战斗模式
    /// </summary>
    private void OnFightStartButtonClick(FightMode fightMode)
    {
        //玩家战斗锁
        if (Player.Mine.IsFighting) return;
        // The mode is saved before the fee check, so the failing branch sets it back to None.
        FightMode = fightMode;
        //判断玩家选择的模式
        if (fightMode == FightMode.EndLess)
        {
            //无尽模式直接进入
            Player.Players.Clear();
            // Endless mode clears the player list and calls beginFight with level 0, without
            // showing a level window.
            Player.Mine.baseCall("beginFight", (byte)fightMode, 0);
        }
        else
        {
            //判断积分是否满足最低场
            if (Player.Mine.Coins < Cache.Instance.PlayerInfo.Bronze)
            {
                // The fee check uses the Bronze fee; below it the mode is reset and the level
                // window never opens.
                FightMode = FightMode.None;
                Dialog.ShowOk("参赛费用不足");
                return;
            }

            GComponent levelWindow = UIPackage.CreateObject(Const.MainPackageName, "GameLevel").asCom;
            // Sets a title image per mode. EndLess never reaches this switch.
            switch (fightMode)
            {
                case FightMode.FourVsFour:
                    levelWindow.GetChild("gameover_title").asLoader.url = UIPackage.GetItemURL(Const.MainPackageName, "模式团战");
                    break;
                case FightMode.Nomal:
                    levelWindow.GetChild("gameover_title").asLoader.url = UIPackage.GetItemURL(Const.MainPackageName, "模式竞赛");
                    break;
                case FightMode.OneVsOne:
                    levelWindow.GetChild("gameover_title").asLoader.url = UIPackage.GetItemURL(Const.MainPackageName, "模式1v1");
                    break;
            }
            levelWindow.GetChild("btnClose").onClick.Add(() =>
            {
                levelWindow.Dispose();
            });
            // The three start buttons map to Bronze, Silver and Gold. Close only disposes the
            // window and leaves FightMode at the chosen mode.
            levelWindow.GetChild("startlv1").onClick.Add(() =>
            {
                OnFightStartForLevel(FightLevel.Bronze, levelWindow);
            });
            levelWindow.GetChild("startlv2").onClick.Add(() =>
            {
                OnFightStartForLevel(FightLevel.Silver, levelWindow);
            });
            levelWindow.GetChild("startlv3").onClick.Add(() =>
            {
                OnFightStartForLevel(FightLevel.Gold, levelWindow);
            });
            Tools.SetComponentFullScreen(levelWindow);
            GRoot.inst.AddChild(levelWindow);
        }
    }

    /// <summary>
    /// Checks the fee for the chosen level, then starts a 1v1 match or opens team invites. A level
    /// outside the three cases leaves the fee at 0, so the check passes.
    /// </summary>
    private void OnFightStartForLevel(FightLevel fightLevel, GComponent levelWindow)
    {
        int coins = 0;
        switch (fightLevel)
        {
            case FightLevel.Bronze:
                coins = Cache.Instance.PlayerInfo.Bronze;
                break;
            case FightLevel.Silver:
                coins = Cache.Instance.PlayerInfo.Silver;
                break;
            case FightLevel.Gold:
                coins = Cache.Instance.PlayerInfo.Gold;
                break;
        }
        //积分判断，不能参与玩家点击弹出面板的操作
        if (Player.Mine.Coins < coins)
        {
            Dialog.ShowOk("参赛费用不足");
            FightMode = FightMode.None;
        }
        else if (FightMode == FightMode.OneVsOne)
        {
            //以下操作为一对一操作
            Player.Players.Clear();
            // Sends the stored FightMode property together with the level, so it relies on
            // OnFightStartButtonClick having set it.
            Player.Mine.baseCall("beginFight", (byte)FightMode, (byte)fightLevel);
            _mathingUI = UIPackage.CreateObject(Const.MainPackageName, "Match").asCom;
            _mathingUI.name = "math";
            Tools.SetComponentFullScreen(_mathingUI);
            GRoot.inst.AddChild(_mathingUI);
            // The handler is found by the name "OnBeginFight", so that method must stay public and
            // keep its name. The registration is repeated on every 1v1 start.
            KBEngine.Event.registerOut("OnBeginFight", this, "OnBeginFight");
        }
        else
        {
            //以下操作为创建团队邀请面板
            CreateTeamInviateUI(fightLevel);
        }
        // The level window closes in all three branches, including a failed fee check.
        levelWindow.Dispose();
    }

    /// <summary>
    /// Called through the event registered in OnFightStartForLevel. _mathingUI keeps its reference
    /// after Dispose.
    /// </summary>
    public void OnBeginFight()
    {
        if (_mathingUI != null) { _mathingUI.Dispose(); }
    }

    /// <summary>
    /// Builds the invite window and returns its controller, initialised with the chosen level.
    /// </summary>
    public TeamUIController CreateTeamInviateUI(FightLevel fightLevel)
    {
        GComponent inviteFriendsUI = UIPackage.CreateObject(Const.MainPackageName, "inviteFriends").asCom;
        TeamUIController teamUIController = inviteFriendsUI.displayObject.gameObject.AddComponent<TeamUIController>();
        teamUIController.Init(inviteFriendsUI, fightLevel);
        Tools.SetComponentFullScreen(inviteFriendsUI);
        GRoot.inst.AddChild(inviteFriendsUI);
        return teamUIController;
    }

    /// <summary>
    /// 保存选择的最后一次战斗类型
    /// </summary>
    public FightMode FightMode 
    {
        get { return _fightMode; }
        set 
        {
            // Every assignment is written to PlayerPrefs, so the next Init restores the last value
            // set, including None after a failed fee check.
            _fightMode = value;

            PlayerPrefs.SetInt("fightmode", (int)_fightMode);
        }
    }

    /// <summary>
    /// 显示主界面
    /// </summary>
    public void Show(bool showAD = true)
    {
        // Clears the fighting lock that OnFightStartButtonClick checks, then re-adds the menu to
        // GRoot and refreshes the player panel.
        Player.Mine.IsFighting = false;
        GRoot.inst.AddChild(UI);
        if (showAD)
        {
            Admanager.Instance.ShowBannerAd(AdAlginType.Buttom);
            Admanager.Instance.ShowFullScreenAd();
        }
        // Disables the AudioSource on Cache.Instance whenever the menu is shown.
        Cache.Instance.AudioSource.enabled = false;
        ShowMyPlayerInfo();
        Cache.Instance.ShowBubble();
    }

    public void ShowChatTip(bool show)
    {
        // Each red-dot tip is the "new" child of its button.
        UI.GetChild("btnFriends").asCom.GetChild("new").visible = show;
    }

    public void ShowNoticeTip(bool show)
    {
        UI.GetChild("btnNotice").asCom.GetChild("new").visible = show;
    }

    public void ShowTaskTip(bool show)
    {
        UI.GetChild("btnTask").asCom.GetChild("new").visible = show;
    }
}
