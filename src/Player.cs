/*
 * Client-side KBEngine entity for a snake in a multiplayer game, covering both the local player
 * and every other snake seen in the world. Server callbacks and set_<property> hooks do not touch
 * the UI directly: they fire KBEngine events, and handler methods named after those events react,
 * most of them ignoring any event whose source is not this entity. The static Mine and Players
 * members hold state shared by all instances. Each handler and request binding is made in
 * __init__. Death, state changes and fight end pass through the SnakeState setter, the
 * SnakeController render object and FairyGUI windows.
 */
#pragma warning disable 1591
using System;
using UnityEngine;
using System.Collections.Generic;
using FairyGUI;
using FairyGUI.Utils;

public class Player : KBEngine.Entity
{
    //离开世界的事件名字
    const string Event_LeaveWorld = "EventLeaveWorld";                           //离开世界
    const string Event_GODie = "EventGoDie";                                   //玩家死亡
    const string Event_StateChange = "EventStateChange";                           //状态改变
    const string Event_CreateSnake = "CreateSnake";                           //创建了一条蛇
    const string Event_Foods = "ProcessFoodsEvent";                            //创建或是被吃了食物
    const string Event_FightEnd = "ProcessFightEnd";                            //此场游戏结束    
    const string Event_ServerMsg = "OnServerMsg";

    /// <summary>
    /// Each name is used both as a KBEngine event and, where __init__ registers it, as the name of
    /// the method of this class that handles it; FriendsInfo, OnLineInvitations and ChargeSuccess
    /// are fired here but are not registered by this class.
    /// </summary>
    public const string Event_FriendsInfo = "OnFriendsInfo";
    public const string Event_OnLineInvitations = "OnLineInvitations";
    public const string Event_InvationResponse = "InvationResponse";
    public const string Event_OnMemberChange = "OnTeamMemberChange";
    public const string Event_PlayerInfoChanged = "OnPlayerInfoChange";
    public const string Event_InitPlayerInfo = "InitPlayerInfo";
    public const string Event_BeginFight = "OnBeginFight";
    public const string Event_ChargeSuccess = "OnChargeSuccess";
    /// <summary>
    /// Eight team colours. The Color getter indexes this array by TeamID minus one, or by Pid
    /// modulo 8 when there is no team.
    /// </summary>
    public static Color[] Colors = new Color[]{//f4e6ce #f4e6ce,ef2a35 #ef2a35, ffd640 #ffd640, 659ae6 #659ae6, 54edc0 #54edc0
    ToolSet.ConvertFromHtmlColor("#f4e6ce"),ToolSet.ConvertFromHtmlColor("#ef2a35"),ToolSet.ConvertFromHtmlColor("#ffd640"),
    ToolSet.ConvertFromHtmlColor("#659ae6"),ToolSet.ConvertFromHtmlColor("#54edc0"),ToolSet.ConvertFromHtmlColor("#f39595"),
    ToolSet.ConvertFromHtmlColor("#2ac254"),ToolSet.ConvertFromHtmlColor("#bd73ea") };

    /// <summary>
    /// Parallel to Colors for teams: ColorUrl returns entry TeamID minus one and returns an empty
    /// string for players without a team.
    /// </summary>
    public static string[] ColorUrls = new string[]
    {
    "ui://tmlreg1no3tyd4","ui://tmlreg1no3tyd5","ui://tmlreg1no3tyd6","ui://tmlreg1no3tyd7",
    "ui://tmlreg1no3tyd8","ui://tmlreg1no3tyd9","ui://tmlreg1no3tyda","ui://tmlreg1no3tydb"
    };

    public const string Event_WillEateFood = "WillEate";
    public const string Event_ReqUpdateAngle = "ReqUpdateAngle";
    public const string Event_ReqRelive = "ReqRelive";
    public const string Event_CollideWithOther = "CollideWithOther";
    public const string Event_ReqUpdateAccel = "ReqUpdateAccel";

    /// <summary>
    /// Head positions queued by OnUpdatePos: x and y are server values divided by 1000, and z holds
    /// the byte sent as "z". The list is cleared when the snake enters the Dead state.
    /// </summary>
    public List<Vector3> HeadPaths = new List<Vector3>();
    /// <summary>
    /// Set by __init__ to the entity that isPlayer reports as the local player; several methods
    /// call through it, so it must be set before they run.
    /// </summary>
    public static Player Mine;
    /// <summary>
    /// At most one entry per Pid: AddPlayer drops any older entity with the same Pid before
    /// appending.
    /// </summary>
    public static List<Player> Players = new List<Player>();
    /// <summary>
    /// Set by OnHeart; ReqHeart clears it and checks it again after three seconds.
    /// </summary>
    bool _isHeartBack = false;        //心跳检测
    #region 方法
    /// <summary>
    /// Out events, which are fired for the UI side, reach the same-named methods here. The In
    /// events, which are requests from game code toward the server, are bound only for the local
    /// player, so there is a single receiver for each request.
    /// </summary>
    public override void __init__()
    {
        KBEngine.Event.registerOut(Event_LeaveWorld, this, Event_LeaveWorld);
        KBEngine.Event.registerOut(Event_GODie, this, Event_GODie);
        KBEngine.Event.registerOut(Event_StateChange, this, Event_StateChange);
        if (isPlayer())
        {
            Mine = this;
            Cache.Instance.KBEClient.NetState = NetState.PlayerIsOk;
            KBEngine.Event.registerOut(Event_CreateSnake, this, Event_CreateSnake);
            KBEngine.Event.registerOut(Event_FightEnd, this, Event_FightEnd);
            KBEngine.Event.registerOut(Event_OnMemberChange, this, Event_OnMemberChange);
            KBEngine.Event.registerOut(Event_ServerMsg, this, Event_ServerMsg);
            KBEngine.Event.registerOut(Event_InvationResponse, this, Event_InvationResponse);
            KBEngine.Event.registerOut(Event_PlayerInfoChanged, this, Event_PlayerInfoChanged);
            KBEngine.Event.registerOut(Event_InitPlayerInfo, this, Event_InitPlayerInfo);
            KBEngine.Event.registerIn(Event_WillEateFood, this, Event_WillEateFood);
            KBEngine.Event.registerIn(Event_ReqUpdateAngle, this, Event_ReqUpdateAngle);
            KBEngine.Event.registerIn(Event_ReqRelive, this, Event_ReqRelive);
            KBEngine.Event.registerIn(Event_CollideWithOther, this, Event_CollideWithOther);
            KBEngine.Event.registerIn(Event_ReqUpdateAccel, this, Event_ReqUpdateAccel);
        }
        // Bound for every player entity; ProcessFoodsEvent then drops events whose source is a
        // different entity.
        KBEngine.Event.registerOut(Event_Foods, this, Event_Foods);
    }
    public override void onUpdateVolatileData()
    {
        base.onUpdateVolatileData();
    }
    public override void set_position(object old)
    {
        base.set_position(old);
    }
    public override void set_direction(object old)
    {
        base.set_direction(old);
    }
    public virtual void UpdatePlayer(Vector3 currentPos)
    {
        position = currentPos;
    }
    public bool IsFighting { get; set; }
    public override void onEnterWorld()
    {
        base.onEnterWorld();
        AddPlayer(this);
    }
    private static void AddPlayer(Player player)
    {
        // Walks backwards so that RemoveAt does not shift entries that have not yet been checked.
        // An entity that enters again under the same Pid therefore replaces the stale one rather
        // than adding a duplicate.
        for (int i = Players.Count - 1; i >= 0; i--)
        {
            if (Players[i].Pid == player.Pid)
                Players.RemoveAt(i);
        }
        Players.Add(player);
    }
    static void RemovePlayer(Player player)
    {
        for (int i = Players.Count - 1; i >= 0; i--)
        {
            if (Players[i].Pid == player.Pid)
                Players.RemoveAt(i);
        }
    }
    public override void onLeaveWorld()
    {
        base.onLeaveWorld();
        // A player leaving mid-fight leaves the ranks; at fight end all stay for the final ranks.
        if (Player.Mine.IsFighting)
            RemovePlayer(this);
        // The event carries this entity so that only its own EventLeaveWorld handler acts on it.
        KBEngine.Event.fireOut(Event_LeaveWorld, this);
    }
    public void EventLeaveWorld(Player source)
    {
        if (source != this)
            return;
        // Leave(false) is the non-death exit, while EventGoDie calls Leave(true).
        if (renderObj != null)
            (renderObj as SnakeController).Leave(false);
    }
    long last = DateTime.Now.Ticks;
    public override void onEnterSpace()
    {
        // Marks the fight as running before the snake is added, so that onLeaveWorld removes
        // players who leave during the fight.
        IsFighting = true;
        AddPlayer(this);
        base.onEnterSpace();
    }
    public override void onLeaveSpace()
    {
        IsFighting = false;
        base.onLeaveSpace();
    }
    public byte ControledPid
    {
        get { return (byte)getDefinedProperty("controByPid"); }
    }
    public void OnHeart()
    {
        _isHeartBack = true;
    }
    /// <summary>
    /// 由客户端发起请求心跳检测,get 1 or 0
    /// </summary>
    /// <param name="focus"></param>
    public void ReqHeart(byte focus)
    {
        // With focus 1 the flag is cleared and a one-shot timer fires three seconds later. If
        // OnHeart has not set the flag by then, a dialog is shown whose button clears Players,
        // resets the position request flag and logs in again. Other focus values only forward the
        // request.
        if (focus == 1)
        {
            _isHeartBack = false;
            Timers.inst.Add(3, 1, (object para) =>
            {
                if (!_isHeartBack)
                {
                    Dialog.ShowOk(I18NResource.GetText("The Account Are Kicked By Server"), () =>
                    {
                        Players.Clear();
                        _reqpostion = false;
                        Tools.Relogin();
                    });
                }
            });
        }
        // Sent for every focus value, including the one that arms the timeout.
        baseCall("ReqHeart", focus);
    }
    public override void onDestroy()
    {
        // Drops every In and Out binding this entity made in __init__, so that destroyed entities
        // stop receiving events.
        KBEngine.Event.deregisterIn(this);
        KBEngine.Event.deregisterOut(this);
    }

    /// <summary>
    /// 游戏币
    /// </summary>
    public uint Coins
    {
        get { return (uint)getDefinedProperty("coins"); }
        set { setDefinedProperty("coins", value); }
    }
    public void set_coins(object old)
    {
        // KBEngine calls set_coins after the "coins" property changes. The event reaches
        // OnPlayerInfoChange only on the local player, because only that entity registers it.
        KBEngine.Event.fireOut(Event_PlayerInfoChanged);
    }
    public void OnPlayerInfoChange()
    {
        if (MainUIController.Instance != null)
        {
            MainUIController.Instance.ShowMyPlayerInfo();
        }
    }
    /// <summary>
    /// 标记信息,用64位,每一位代表一个信息状态
    /// </summary>
    public ulong Flag
    {
        // Sixty-four one-bit flags kept in the "switch" property; SetFagValue changes one bit at a
        // time.
        get { return (ulong)getDefinedProperty("switch"); }
        set { setDefinedProperty("switch", value); }
    }
    /// <summary>
    /// 累计死亡次数
    /// </summary>
    public UInt16 DieCount
    {
        get { return (UInt16)getDefinedProperty("dieCount"); }
    }
    /// <summary>
    /// 本次游戏,获得的奖励
    /// </summary>
    public uint Reward
    {
        get { return (uint)getDefinedProperty("coinsCur"); }
    }
    /// <summary>
    /// 头像地址
    /// </summary>
    public string HeadIcon
    {
        get { return (string)getDefinedProperty("headIcon"); }
        set { setDefinedProperty("headIcon", value); }
    }
    /// <summary>
    /// 队伍ID
    /// </summary>
    public byte TeamID
    {
        get { return (byte)getDefinedProperty("teamID"); }
    }
    /// <summary>
    /// 用户ID
    /// </summary>
    public ulong No
    {
        get { return (ulong)getDefinedProperty("no"); }
        set { setDefinedProperty("no", value); }
    }
    /// <summary>
    /// 是否是Ai
    /// </summary>
    public byte IsAi
    {
        get { return (byte)getDefinedProperty("isAi"); }
    }

    /// <summary>
    /// 服务器业务返回提示消息,需要客户端弹出
    /// </summary>
    /// <param name="flag">提示类型</param>
    /// <param name="msg">提示的消息</param>
    public void OnMsg(UInt16 flag, string msg)
    {
        // Routed through an event so that only the local player, which registered OnServerMsg,
        // shows the message.
        KBEngine.Event.fireOut(Event_ServerMsg, flag, msg);
    }

    public void OnServerMsg(UInt16 flag, string msg)
    {
        // Flag 1 carries "number:name", for example "42:Amy" gives friend 42 named Amy. With no
        // colon the name is empty. The bubble is marked as an invitation.
        if (flag == 1)
        {
            string[] ary = msg.Split(new string[] { ":" }, StringSplitOptions.RemoveEmptyEntries);
            var friend = new Friend();
            friend.No = ulong.Parse(ary[0]);
            friend.Name = ary.Length > 1 ? ary[1] : string.Empty;
            friend.HeadIcon = "&&fight";
            friend.IsInvite = true;
            Cache.Instance.ShowBubble(friend);
        }
        else if (flag == 2)
        {
            KBEngine.Event.fireOut(Event_ChargeSuccess);
            if (!string.IsNullOrEmpty(msg))
            {
                var now = DateTime.Now;
                // Serial id is the local time to the second followed by a random number from 0 to
                // 999 with no padding, for example "20240101120000" plus "7".
                string serialId = now.ToString("yyyyMMddHHmmss") + UnityEngine.Random.Range(0, 1000);
                // Reports the charge only for the first product whose Id equals the message; an
                // empty message skips reporting, but the success event has already fired.
                foreach (var product in PayManager.Instance.Products)
                {
                    if (product.Id == msg)
                    {
                        Admanager.OnChargeRequest(serialId, product);
                        Admanager.OnChargeSuccess(serialId);
                        break;
                    }
                }
            }
            // The stored payment key is cleared after every flag 2 message, whether or not a
            // product matched.
            PlayerPrefs.SetString(PayManager.Key, string.Empty);
        }
        else if (flag == 3)
        {
        }
        else if (flag == 4)    //恭喜  的跑马灯
        {
            Cache.Instance.ShowZouMaDeng(msg);
        }
        else if (flag == 5)  //普通错误提示
        {
            Dialog.ShowOk(msg, null);
        }
        else if (flag == 6)   //获胜时的提示
        {
            MainUIController.Instance.ShowNotice(msg);
        }
        else if (flag == 7) //每日任务完成回调事件
        {
            var reward = JsonUtility.FromJson<TaskReward>(msg);
            GComponent rewardInfo = UIPackage.CreateObject(Const.MainPackageName, "window_task").asCom;
            Tools.SetComponentFullScreen(rewardInfo);
            rewardInfo.GetChild("rate").text = reward.Desc;
            rewardInfo.GetChild("award").text = reward.Reward.ToString();
            // The confirm button claims the task reward through ReqSetInfo only when Accept is 1;
            // otherwise it is shown disabled and only the close button dismisses the window.
            if (reward.Accept == 1)
            {
                rewardInfo.GetChild("button_confirm").onClick.Add(() =>
                {
                    ReqSetInfo(SetInfoHead.GetTaskReward);
                    rewardInfo.Dispose();
                });
            }else
            {
                rewardInfo.GetChild("button_confirm").enabled = false;
            }
            rewardInfo.GetChild("btnclose").onClick.Add(() =>
            {
                rewardInfo.Dispose();
            });
            GRoot.inst.AddChild(rewardInfo);
        }else if(8 == flag)
        {
            Dialog.ShowOk("没有匹配到对手", () =>
            {
                // The matching view is looked for under the "team" component or, if that is
                // absent, under the root. When it is found it is disposed and MainUIController
                // stops receiving Out events.
                var parent = GRoot.inst.GetChild("team");
                if (parent == null)
                    parent = GRoot.inst;
                var match = parent.asCom.GetChild("math");
                if (match != null)
                {
                    match.Dispose();
                    KBEngine.Event.deregisterOut(MainUIController.Instance);
                }
            });
        }else if(flag == 9)
        { 
            var param = JsonUtility.FromJson<WxpParam>(msg);
            KDWeChatUtil.WXP(param);
        }
    }

    /// <summary>
    /// 返回玩家的好友列表,任何缺省的好友信息都可以通过这个接口得到
    /// </summary>
    /// <param name="friendsObjs"></param>
    public void OnFriends(List<object> friendsObjs)
    {
        // Resets the search timestamp even when the list is null; a null list still fires
        // FriendsInfo so that listeners refresh.
        TeamUIController.LastSearchTime = -1f;
        if (friendsObjs == null)
        {
            KBEngine.Event.fireOut(Event_FriendsInfo);
            return;
        }
        for (int i = 0; i < friendsObjs.Count; i++)
        {
            var friendDics = friendsObjs[i] as Dictionary<string, object>;
            var friendNo = (ulong)friendDics["no"];
            var friends = Cache.Instance.Friends;
            // Known friends are refreshed in place, and new ones are stored in the cache
            // dictionary keyed by "no" before Create fills them. A list with one entry also shows
            // that friend's bubble on the next timer tick.
            if (friends.ContainsKey(friendNo))
            {
                friends[friendNo].Refresh(friendDics);
                if (friendsObjs.Count == 1)
                {
                    Timers.inst.Add(0, 1, o =>
                    {
                        Cache.Instance.ShowBubble(friends[friendNo]);
                    });
                }
            }
            else
            {
                Friend friend = new Friend();
                friends[friendNo] = friend;
                friend.No = friendNo;
                friend.Create(friendDics);
                if (friendsObjs.Count == 1)
                {
                    Timers.inst.Add(0, 1, o =>
                    {
                        Cache.Instance.ShowBubble(friend);
                    });
                }
            }
        }
        KBEngine.Event.fireOut(Event_FriendsInfo);
    }
    /// <summary>
    /// 匹配到在线的用户
    /// </summary>
    /// <param name="onlineFriends">在线用户中随机取出你</param>
    public void OnMatchFriends(List<object> onlineFriends)
    {
        if (onlineFriends != null)
        {
            KBEngine.Event.fireOut(Event_OnLineInvitations, onlineFriends);
        }
    }

    /// <summary>
    /// 收到了团战邀请
    /// </summary>
    /// <param name="fightMode">竞赛/战队模式</param>
    /// <param name="fightLevel">战队模式等级</param>
    /// <param name="inviteType">邀请类型</param>
    /// <param name="name">邀请你的好友姓名</param>
    /// <param name="headIcon">邀请你的好友头像地址</param>
    public void OnInviteIntoTeam(byte fightMode, byte fightLevel, byte inviteType, string name, string headIcon)
    {
        KBEngine.Event.fireOut(Event_InvationResponse, fightMode, fightLevel, inviteType, name, headIcon);
    }

    public void InvationResponse(byte fightMode, byte fightLevel, byte inviteType, string name, string headIcon)
    {//显示邀请界面
        // Invitations are ignored while the main UI is not on stage.
        if (MainUIController.Instance.UI.parent == null)
            return;
        GComponent window = UIPackage.CreateObject(Const.MainPackageName, "window_invite").asCom;
        Tools.SetComponentFullScreen(window);
        // Mode name plus level name also serves as the package item name for the "competion"
        // loader. A level outside 1 to 3 adds no suffix and leaves the score at 0.
        string modeName = fightMode == 1 ? "竞赛" : "团战";
        int curScore = 0;
        switch (fightLevel)
        {
            case 1:
                modeName += "青铜";
                curScore = Cache.Instance.PlayerInfo.Bronze;
                break;
            case 2:
                modeName += "白银";
                curScore = Cache.Instance.PlayerInfo.Silver;
                break;
            case 3:
                modeName += "黄金";
                curScore = Cache.Instance.PlayerInfo.Gold;
                break;
        }
        // inviteType 1 shows the player's score for that level on controller page 0; any other
        // type uses page 1 without the score.
        if (inviteType == 1)
        {
            window.GetChild("num").text = curScore.ToString();
            window.GetController("c1").selectedIndex = 0;
        }else
            window.GetController("c1").selectedIndex = 1;

        window.GetChild("icon").icon = headIcon;
        window.GetChild("name").text = name;
        window.GetChild("competion").asLoader.url = UIPackage.GetItemURL(Const.MainPackageName,modeName);

        window.GetChild("button_confirm").onClick.Add(() =>
        {
            // Accepting closes any open team window first, then records the invited mode so the
            // main UI uses it, and then tells the server.
            var parent = GRoot.inst.GetChild("team");
            if (parent != null)
            {
                parent.Dispose();
            }
            MainUIController.Instance.FightMode = (FightMode)fightMode;
            baseCall("ReqAcceptTeam");//同意了邀请
            window.Dispose();
        });
        window.GetChild("button_cancel").onClick.Add(() =>
        {
            window.Dispose();
        });
        GRoot.inst.AddChild(window);
    }

    /// <summary>
    /// 队伍中成员变化,它只可能是车长调用,收到邀请之后的玩家都会收到这个信息
    /// </summary>
    /// <param name="teamInfos">队伍成员信息[ID..]</param>
    public void OnMemberChange(List<object> teamInfos)
    {
        KBEngine.Event.fireOut(Event_OnMemberChange, teamInfos);
    }

    public void OnTeamMemberChange(List<object> teamInfos)
    {
        // Reuses the TeamUIController on the existing "team" window, or creates a team UI with no
        // level when none is open.
        var teamParent = GRoot.inst.GetChild("team");
        if (teamParent == null)
        {
            var teamUI = MainUIController.Instance.CreateTeamInviateUI(FightLevel.None);
            teamUI.OnTeamMemberChange(teamInfos);
        }
        else
        {
            var teamUI = teamParent.displayObject.gameObject.GetComponent<TeamUIController>();
            teamUI.OnTeamMemberChange(teamInfos);
        }
    }

    public void SetFagValue(int flagPosition, int value, bool notifyServer = true)
    {
        // Positions are one-based: position 3 with value 1 sets bit 2, so Flag gains 4. Any value
        // other than 1 clears the bit.
        if (value == 1)
            Flag |= (1UL << (flagPosition - 1));
        else
            Flag &= ~(1UL << (flagPosition - 1));

        // The server receives position and value separated by two newlines, for example "3\n\n1".
        if (notifyServer)
            baseCall("reqSetInfo", (int)SetInfoHead.Flag, flagPosition + "\n\n" + value);
    }

    /// <summary>
    /// 请求设置玩家信息
    /// </summary>
    /// <param name="setInfo">业务头部</param>
    public void ReqSetInfo(SetInfoHead setInfo, string content = "")
    {
        baseCall("reqSetInfo", (byte)setInfo, content);
    }

    #endregion


    #region 属性
    public bool IsDead
    {
        get { return _isDead; }
        // Setting true writes DisplayLength, which always stores 0, so a dead snake shows no
        // weight.
        set { _isDead = value; if (value) DisplayLength = 0; }
    }
    /// <summary>
    /// 蛇当前的状态 运动0-不动1-死2 仅用于状态改变,有改变才通知
    /// </summary>
    private SnakeState _snakeState;

    public SnakeState SnakeState
    {
        get { return _snakeState; }
        set
        {
            // Runs only when the state actually changes. _snakeState is written after the events
            // are fired.
            if (value != _snakeState)
            {
                if (value == SnakeState.Dead)
                {
                    // Death forgets the position request and the queued head path, so the next
                    // live state asks the server for positions again.
                    _reqpostion = false;
                    HeadPaths.Clear();
                    KBEngine.Event.fireOut(Event_GODie, this);
                }
                else
                {
                    IsDead = false;
                    // The first live state after a reset asks the server, through the local
                    // player, for this snake's positions, and the reply builds the snake in
                    // OnSetPositions. Later changes notify the render object only when it exists.
                    if (!_reqpostion)
                    {
                        _reqpostion = true;
                        Mine.cellCall("ReqPositions", id);
                    }
                    else if (renderObj != null)
                    {
                        KBEngine.Event.fireOut(Event_StateChange, StateChangeType.SnakeState, this);
                    }
                }
                _snakeState = value;
            }

        }
    }
    /// <summary>
    /// True once positions have been requested for this snake; reset on death, fight end and
    /// relogin.
    /// </summary>
    bool _reqpostion = false;
    #endregion
    public void EventGoDie(Player source)
    {
        if (this != source)
            return;
        // The killed sound plays only for the local player.
        if (isPlayer())
            Tools.PlaySound("bekilled");
        //播放死亡动画
        if (renderObj != null)
        {
            (renderObj as SnakeController).Leave(true); //当自己是运动状态时
        }
        else
        {
            ProcessMeDie();
        }
        // Set after the death handling, which zeroes the weight.
        IsDead = true;
    }
    public void EventStateChange(StateChangeType stateChangeType, Player source)
    {
        if (this != source)
            return;
        switch (stateChangeType)
        {
            case StateChangeType.SnakeState:
                if (renderObj != null)
                    (renderObj as SnakeController).StateChange();
                break;
            case StateChangeType.LengthChange:
                // Length and scale changes are ignored for a dead snake.
                if (IsDead) return;
                if (renderObj != null)
                    (renderObj as SnakeController).ChangLength();
                break;
            case StateChangeType.KillNumChange:
                if (GameUIController.Instance != null)
                {
                    GameUIController.Instance.DisplayKillNum(KillNum);
                }
                break;
            case StateChangeType.WeightChange:
                // WeightChange is fired only by set_weight, which checks GameUIController.Instance
                // first.
                GameUIController.Instance.DisplayLength(DisplayLength);
                break;
            case StateChangeType.ScaleChange:
                if (IsDead) return;
                if (renderObj != null)
                    (renderObj as SnakeController).ScaleChanged();
                break;
            default:
                break;
        }
    }

    public void ProcessMeDie()
    {
        if (isPlayer())
        {
            // Endless mode ends the fight at once; other modes hide the main UI and show a death
            // window.
            if (MainUIController.Instance.FightMode == FightMode.EndLess)
            {
                OnFightEnd();
            }
            else
            {
                if (MainUIController.Instance != null && MainUIController.Instance.UI.parent != null)
                {
                    MainUIController.Instance.UI.RemoveFromParent();
                }
                GComponent deathUI = UIPackage.CreateObject(Const.MainPackageName, "GameDie").asCom;
                // The name lets ProcessFightEnd find and close this window.
                deathUI.name = "deathUI";
                Tools.SetComponentFullScreen(deathUI);
                deathUI.GetChild("length_txt").text = DisplayLength.ToString();
                deathUI.GetChild("RestartBtn").onClick.Add(() =>
                {
                    // Respawn goes through the In event to ReqRelive, which makes the cell call;
                    // returning ends the fight as forced, which skips the victory sound.
                    KBEngine.Event.fireIn(Event_ReqRelive);
                    deathUI.Dispose();
                });
                deathUI.GetChild("ReturnBtn").onClick.Add(() =>
                {
                    KBEngine.Event.fireOut(Event_FightEnd, this, true);
                });
                GRoot.inst.AddChild(deathUI);
            }
        }
    }

    public void ReqRelive()
    {
        cellCall(Event_ReqRelive);
    }

    #region 属性
    private string _name;
    public string Name
    {
        get { return _name; }
        set { _name = value; }
    }
    public void set_name(object old)
    {
        _name = (string)getDefinedProperty("name");
    }
    /// <summary>
    /// 当前身长
    /// </summary>
    public uint BodyLength
    {
        get { return (uint)getDefinedProperty("bodyNum"); }
    }
    public void set_bodyNum(object old)
    {
        // Fires a length change only for a live snake whose length changed and that has a render
        // object.
        uint oldValue = (uint)old;
        uint length = BodyLength;
        if (IsDead)
            return;
        if (oldValue != length && renderObj != null)
        {

            KBEngine.Event.fireOut(Event_StateChange, StateChangeType.LengthChange, this);
        }
    }

    public void set_killNum(object old)
    {
        if (isPlayer())
            KBEngine.Event.fireOut(Event_StateChange, StateChangeType.KillNumChange, this);
    }
    /// <summary>
    /// 击杀数
    /// </summary>
    public ushort KillNum
    {
        get { return (ushort)getDefinedProperty("killNum"); }
    }

    /// <summary>
    /// 当前重量 子类重载此属性后要调用一次setDefinedProperty!!!!
    /// </summary>
    public uint DisplayLength
    {
        get { return (uint)getDefinedProperty("weight"); }
        // Any assignment stores 0 under "weight", whatever value is passed; IsDead depends on this
        // to zero the weight.
        set { setDefinedProperty("weight", (uint)0); }
    }
    public void set_weight(object old)
    {
        if (GameUIController.Instance != null)
        {
            // Only the local player's weight updates the weight display, but any weight change
            // marks the ranking for refresh.
            if (isPlayer())
                KBEngine.Event.fireOut(Event_StateChange, StateChangeType.WeightChange, this);
            if (GameUIController.Instance)
                GameUIController.Instance.NeedRefreshRank = true;
        }
    }
    /// <summary>
    /// 蛇身的缩放比例
    /// </summary>
    public float Scale
    {
        get { return (float)getDefinedProperty("scale"); }
    }
    public void set_scale(object old)
    {
        if (renderObj != null)
        {
            KBEngine.Event.fireOut(Event_StateChange, StateChangeType.ScaleChange, this);
        }
    }
    public float Speed
    {
        get
        {
            return (float)getDefinedProperty("speedBase");
        }
    }
    #endregion
    public void set_state(object old)
    {
        // Converts the byte "state" property and passes it through the SnakeState setter, which
        // runs the death and revive logic.
        SnakeState = (SnakeState)(byte)getDefinedProperty("state");
    }
    public byte Pid
    {
        get
        {
            return (byte)getDefinedProperty("pid");
        }
    }
    public void OnSetPositions(int id, List<object> positions)
    {
        Player player = null;
        // The id names the snake the positions belong to, which is not necessarily this entity;
        // unknown ids are ignored.
        if (KBEngine.KBEngineApp.app.entities.ContainsKey(id))
            player = KBEngine.KBEngineApp.app.entities[id] as Player;
        if (player != null)
        {
            List<Vector2> poses = new List<Vector2>();
            for (int i = 0; i < positions.Count; i++)
            {
                // Values arrive as a flat list of x, y pairs in thousandths, for example [1500,
                // -250] gives (1.5, -0.25).
                if (i % 2 == 0)
                {
                    float x = (Int16)positions[i] / 1000.0f;
                    float y = (Int16)positions[i + 1] / 1000.0f;
                    poses.Add(new Vector2(x, y));
                }
            }
            // Passes this entity as the source so that only its own CreateSnake handler builds the
            // snake.
            KBEngine.Event.fireOut(Event_CreateSnake, player, poses, this);
        }
    }

    public void CreateSnake(Player player, List<Vector2> poses, Player source)
    {
        if (this != source)
            return;
        // The snake is built inside a coroutine started through the FairyGUI timer, so creation
        // can spread across frames.
        Timers.inst.StartCoroutine(SnakeController.CreateSnake(player, poses));
    }
    public void OnPlayerInfo(string info)
    {
        KBEngine.Event.fireOut(Event_InitPlayerInfo, info);
    }

    public void InitPlayerInfo(string info)
    {
        var playerInfo = JsonUtility.FromJson<PlayerInfo>(info);
        Name = playerInfo.Name;
        HeadIcon = playerInfo.HeadIcon;
        No = playerInfo.No;
        // The whole parsed info is kept in the cache; the name, head icon and number are also
        // copied onto the entity.
        Cache.Instance.PlayerInfo = playerInfo;
        if(!string.IsNullOrEmpty( playerInfo.NewVerAddr))
        {
            // A non-empty new-version address shows a dialog that opens the address and quits the
            // application.
            Dialog.ShowOk("发现新的版本，点击确定前往下载", ()=> {
                Application.OpenURL(playerInfo.NewVerAddr);
                Application.Quit();
            });
        }
        if(!string.IsNullOrEmpty(playerInfo.ProductInfo))
        {
            PayManager.Init(playerInfo.ProductInfo);
        }
    }

    bool _isDead = false;
    public void OnCreateFoods(List<object> foods)//创建食物
    {
        // All three food callbacks fire the same event with this entity as the source, and the
        // food type selects the branch in ProcessFoodsEvent.
        KBEngine.Event.fireOut(Event_Foods, FoodEventType.Create, foods, 0, this);
    }
    public void OnVanishFoods(List<object> foods)//消失食物
    {
        KBEngine.Event.fireOut(Event_Foods, FoodEventType.Vanish, foods, 0, this);
    }
    public void OnEatFoods(int foodID)//吃食物
    {
        KBEngine.Event.fireOut(Event_Foods, FoodEventType.Eate, null, foodID, this);
    }
    public void WillEate(Player player, int foodID)
    {
        // Bound as an In event on the local player; the eat request is sent on the cell of the
        // player passed in.
        player.cellCall("ReqEatFood", foodID);
    }
    public void ProcessFoodsEvent(FoodEventType foodEventType, List<object> foods, int foodID, Player source)
    {
        if (this != source)
            return;
        switch (foodEventType)
        {
            case FoodEventType.Create:
                Timers.inst.StartCoroutine(FoodController.CreateFoods(this, foods));
                break;
            case FoodEventType.Eate:
                FoodController.EateFood(foodID, this);
                break;
            case FoodEventType.Vanish:
                FoodController.VanishFoods(foods);
                break;
            default:
                break;
        }
    }

    public void CollideWithOther(Player player, int id, int wall)
    {
        player.cellCall(Event_CollideWithOther, id, wall);
    }

    public void ReqUpdateAccel(byte flag)
    {
        cellCall(Event_ReqUpdateAccel, flag);
    }

    public void OnUpdatePos(List<object> infos)
    {
        // Each entry names a snake by its byte Pid. x and y are in thousandths and z is a byte, so
        // x 2000, y -500, z 1 queues (2, -0.5, 1). Pids not in Players are skipped.
        for (int i = 0; i < infos.Count; i++)
        {
            var entity = infos[i] as Dictionary<string, object>;
            int pid = (Byte)entity["id"];
            Player player = null;
            for (int j = 0; j < Player.Players.Count; j++)
            {
                if (Player.Players[j].Pid == pid)
                {
                    player = Player.Players[j];
                    break;
                }
            }
            if (player != null)
            {
                float posX = (Int16)entity["x"] / 1000f;
                float posY = (Int16)entity["y"] / 1000f;
                int left = (byte)entity["z"];
                player.HeadPaths.Add(new Vector3(posX, posY, left));
            }
        }
    }

    public void ReqUpdateAngle(Player player, Int16 angle)
    {
        player.cellCall(Event_ReqUpdateAngle, angle);
    }

    public void OnFightEnd()
    {
        // Passes false for forceOver, so a fight that ends normally can play the victory sound.
        Player.Mine.IsFighting = false;
        _reqpostion = false;
        KBEngine.Event.fireOut(Event_FightEnd, this, false);
    }
    public void ProcessFightEnd(Player source, bool forceOver)
    {
        if (this != source)
            return;
        // Clears the local player's fight flag, so later leavers are no longer removed from
        // Players.
        Player.Mine.IsFighting = false;
        if (!forceOver)
        {
            if (MainUIController.Instance.FightMode != FightMode.EndLess)
                Tools.PlaySound("mu_victory");
        }

        //关闭死亡界面
        var deathUI = GRoot.inst.GetChild("deathUI");
        if (deathUI != null)
        {
            deathUI.Dispose();
        }

        // Without a game UI the game returns to the main screen; otherwise the game UI handles the
        // fight end.
        if (GameUIController.Instance == null)
        {//返回主界面
            MainUIController.Instance.Show(true);
            return;
        }
        GameUIController.Instance.ProcessFightEnd(forceOver);
    }

    public void OnAngry(byte state)
    {
        if (renderObj != null)
        {
            // The angry effect is applied on the next timer tick, and Angry skips it if the snake
            // has died in between.
            Timers.inst.Add(0, 1, Angry, state);
        }
    }
    void Angry(object state)
    {
        if (IsDead)
            return;
        (renderObj as SnakeController).OnAngry((byte)state);
    }
    int _leftTime = 0;
    long _receiveTimes = 0;
    /// <summary>
    /// Stores the remaining seconds together with the local time of receipt so that LeftTime can
    /// count down between updates.
    /// </summary>
    public void OnLeftTime(UInt16 leftTime)
    {
        _leftTime = leftTime;
        _receiveTimes = System.DateTime.Now.Ticks;
    }
    public int LeftTime()
    {
        // Subtracts whole seconds elapsed since the last update: 60 received 12.7 seconds ago
        // gives 48. Without a newer update the result keeps falling below zero.
        return _leftTime - (int)((System.DateTime.Now.Ticks - _receiveTimes) / TimeSpan.TicksPerSecond);
    }

    public Color Color { get {
            // Team players use team colours 1 to 8; others use Pid modulo 8, so Pid 13 uses index
            // 5.
            if (TeamID > 0)
                return Colors[TeamID - 1];
            return Colors[Pid % 8];
        }
    }

    public string ColorUrl
    {
        get
        {
            if (TeamID > 0)
                return ColorUrls[TeamID - 1];
            else
                return string.Empty;
        }
    }

    /// <summary>
    /// 贴图素材编号
    /// </summary>
    public int SubIndex
    {
        get
        {
            // Texture index from 0 to 9: TeamID modulo 10 for team players, otherwise Pid modulo
            // 10, so Pid 23 gives 3.
            if (TeamID > 0)
                return TeamID % 10;
            return Pid % 10;
        }
    }
}
