/*
 * Runs the friends screen. Assigning the UI wires its buttons, a virtual list of friends drawn
 * from Cache.Instance.Friends, and server event handlers; friend, fight, chat and add requests go
 * out through Player.Mine.baseCall. OnFriendsInfo rebuilds the list by copying the cached friends
 * and sorting pending invitations first, then online friends, then offline ones, while keeping the
 * scroll position. A tap on a row is resolved by walking up from the touched object to find which
 * named button inside the row was hit. The chat window, its list and the current chat partner are
 * static, so a single chat window is reused across opens.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using FairyGUI;
using UnityEngine;
using KBEngine;

public class FriendUIController : MonoBehaviour
{
    /// <summary>
    /// 好友界面
    /// </summary>
    private GComponent _ui;

    /// <summary>
    /// 好友数据源
    /// </summary>
    List<Friend> _dataSource = new List<Friend>();

    /// <summary>
    /// 好友列表
    /// </summary>
    private GList _friendList;

    /// <summary>
    /// 等待好友答应挑战
    /// </summary>
    private GComponent _askFightDialog;

    /// <summary>
    /// 记录是否进入移动状态
    /// </summary>
    private bool _isRemove;

    #region 聊天
    /// <summary>
    /// Shared by the static chat methods; the window is built on first use and is disposed and
    /// cleared in OnDestroy.
    /// </summary>
    static GComponent _chatUI;
    static Friend _chatFriend;
    static GList _chatList;
    #endregion

    public GComponent UI
    {
        get { return _ui; }
        // Assigning UI is what builds the screen; _ui is stored first because Initialize reads it
        // through UI.
        set
        {
            _ui = value;
            Initialize();
        }
    }

    private void Start()
    {
    }

    void Initialize()
    {
        #region 接受好友开战的Action
        // When the server raises "OnBeginFight", the method of that name on this object is called;
        // both registrations are removed in OnDestroy.
        KBEngine.Event.registerOut("OnBeginFight", this, "OnBeginFight");
        #endregion

        UI.GetChild("buttom_home").onClick.Add(() =>
        {
            // Passing true also disposes the friends screen.
            UI.parent.RemoveChild(UI, true);
        });

        UI.GetChild("button_add").onClick.Add(() =>
          {
              OnClickAddFriend();
          });

        UI.GetChild("button_remove").onClick.Add(OnClickRemoveFriend);

        _friendList = UI.GetChild("friends_list").asList;
        _friendList.onClickItem.Add(FriendItemClick);
        // A virtual list creates only the visible rows and reuses them, so GlistRender must reset
        // every part of a row it may change.
        _friendList.SetVirtual();
        _friendList.itemRenderer = GlistRender;

        UI.GetChild("word_identifier").text = string.Format("No.{0}", Player.Mine.No);
        UI.name = "friendui";

        #region 注册接收服务器消息
        KBEngine.Event.registerOut("OnFriendsInfo", this, "OnFriendsInfo");
        #endregion


        // A value of -1 means friends were never requested: a modal wait is shown and the request
        // is sent with 1. After the 120-second window, the request is sent again with 0 and no
        // wait. Inside the window, the cached friends are drawn directly. Example: first open at
        // 10s sets 130s, a reopen at 60s uses the cache, and at 140s the list is refreshed.
        if (Cache.Instance.lastSearchFriendsTime == -1f)
        {
            GRoot.inst.ShowModalWait();
            Cache.Instance.lastSearchFriendsTime = Time.realtimeSinceStartup + 120f;
            Player.Mine.baseCall("reqFriends", 1);
        }
        else if (Time.realtimeSinceStartup > Cache.Instance.lastSearchFriendsTime)
        {
            Cache.Instance.lastSearchFriendsTime = Time.realtimeSinceStartup + 120f;
            Player.Mine.baseCall("reqFriends", 0);
        }
        else
        {
            OnFriendsInfo();
        }
    }

    /// <summary>
    /// Closes the friends screen and any pending challenge dialog once the fight starts.
    /// </summary>
    public void OnBeginFight()
    {
        UI.Dispose();
        if (_askFightDialog != null)
        {
            _askFightDialog.Dispose();
        }
    }

    /// <summary>
    /// Switching removal mode relabels the fight buttons on rows that currently exist; rows created
    /// later get the same look from SetFightButton in GlistRender. Invitation rows are skipped.
    /// </summary>
    bool IsRemove
    {
        get { return _isRemove; }
        set
        {
            _isRemove = value;
            for (int i = 0; i < _friendList.numChildren; i++)
            {
                GComponent gcom = _friendList.GetChildAt(i).asCom;
                Friend friend = gcom.data as Friend;
                if (friend.IsInvite)
                {
                    continue;
                }
                else
                {
                    SetFightButton(friend, gcom);
                }
            }
        }
    }

    void FriendItemClick(EventContext context)
    {
        // The clicked row's data is the Friend that GlistRender attached to it.
        GComponent clickedItem = context.data as GComponent;
        Friend friend = clickedItem.data as Friend;
        if (friend.IsInvite)
        {
            TouchOnInvite(clickedItem, friend);
        }
        else
        {
            TouchOnFriend(clickedItem, friend);
        }
    }

    void TouchOnFriend(GComponent clickedItem, Friend friend)
    {
        // Walks from the touched object up its parents until it reaches the fight button, the
        // clicked row, or the root; a tap anywhere else in the row opens chat.
        GObject touchTarget = GRoot.inst.touchTarget;
        bool onFightButton = false;
        while (touchTarget.parent != null)
        {
            if (touchTarget.name == "button_fight")
            {
                onFightButton = true;
                if (_isRemove)
                {
                    #region 弹出确认框
                    // After confirmation, the delete is sent, the friend is dropped from the
                    // cache, and the list is rebuilt.
                    Dialog.ShowOkCancle(string.Format(I18NResource.GetText("Are you sure you want to remove {0}"), friend.Name), () =>
                    {
                        Player.Mine.baseCall("reqFriendDel", friend.No);
                        Cache.Instance.Friends.Remove(friend.No);
                        OnFriendsInfo();
                    });
                    #endregion
                }
                else
                {
                    #region 发起挑战
                    // The dialog's button is labelled cancel; pressing it sends the fight request
                    // again with 2 and forgets the dialog. The first request, sent with 1, follows
                    // after the fight mode is set to one-versus-one.
                    _askFightDialog = Dialog.ShowOk(I18NResource.GetText("Waiting for accept."), () =>
                    {
                        _askFightDialog = null;
                        Player.Mine.baseCall("reqFightWithFriend", friend.No, 2);
                    }, I18NResource.GetText("cancle"));

                    MainUIController.Instance.FightMode = FightMode.OneVsOne;
                    Player.Mine.baseCall("reqFightWithFriend", friend.No, 1);
                    #endregion
                }
                break;
            }
            touchTarget = touchTarget.parent;
            if (touchTarget == clickedItem)
                break;
        }
        #region 聊天窗口
        // The new-message badge and flag are cleared before chat opens.
        if (!onFightButton)
        {
            if (friend.HaveNewMsg)
                clickedItem.GetChild("new").visible = false;
            friend.HaveNewMsg = false;
            ShowChatWindow(friend);
        }
        #endregion
    }

    #region 弹出聊天窗口
    /// <summary>
    /// The back button empties the list and detaches the window without disposing it, so later
    /// calls reuse it.
    /// </summary>
    public static void ShowChatWindow(Friend friend)
    {
        _chatFriend = friend;
        if (_chatUI == null)
        {
            _chatUI = UIPackage.CreateObject(Const.MainPackageName, "CHAT").asCom;
            _chatUI.data = friend;
            Tools.SetComponentFullScreen(_chatUI);
            _chatUI.GetChild("button_back").onClick.Add(() =>
            {
                _chatList.numItems = 0;
                _chatUI.parent.RemoveChild(_chatUI);
            });
            _chatUI.GetChild("button_send").onClick.Add(SendChat);
            _chatList = _chatUI.GetChild("list_talking").asList;
            _chatList.SetVirtual();
            _chatList.itemRenderer = new ListItemRenderer(ChatRender);
            _chatUI.name = "chatui";
        }
        var name = _chatUI.GetChild("word_state").asTextField;
        name.text = friend.Name;
        // The name is greyed out when the friend is offline.
        name.enabled = friend.IsOnline ? true : false;
        _chatUI.data = friend;
        GRoot.inst.AddChild(_chatUI);
        // Shows the friend's whole history, or nothing when the friend has no message list, and
        // jumps to the newest line.
        _chatList.numItems = _chatFriend.Msgs != null ? _chatFriend.Msgs.Count : 0;
        _chatList.scrollPane.ScrollBottom(true);
    }

    private static void ChatRender(int index, GObject item)
    {
        var content = _chatFriend.Msgs[index];

        var cell = item.asCom;
        var controller = cell.GetController("leftorright");

        // Messages whose sender number is the friend's are laid out on the left with the friend's
        // icon; all others go on the right with the player's icon.
        if (content.No == _chatFriend.No)
        {
            controller.SetSelectedIndex(0);
            cell.GetChild("title").text = content.Msg;
            cell.GetChild("icon").icon = _chatFriend.HeadIcon;
            cell.GetChild("icon").enabled = _chatFriend.IsOnline ? true : false;
        }
        else
        {
            controller.SetSelectedIndex(1);
            cell.GetChild("title_1").text = content.Msg;
            cell.GetChild("icon_1").icon = Player.Mine.HeadIcon;
            cell.GetChild("icon").enabled = true;
        }
    }

    private static
        void SendChat()
    {
        var input = _chatUI.GetChild("button_input").text.Trim();
        // Input that is empty after trimming is ignored and sends nothing.
        if (string.IsNullOrEmpty(input)) return;

        #region 屏蔽字过滤
        GRoot.inst.ShowModalWait();
        // The filter answers through a callback with the cleaned text. That text is stored,
        // trimmed to the newest 100 messages (103 stored drops the first 3), sent, and shown.
        WordsFilter.DoFiter(input, (filter) =>
        {
            _chatFriend.AddChatContent(Player.Mine.No, filter);
            if (_chatFriend.Msgs.Count > 100)
            {
                _chatFriend.Msgs.RemoveRange(0, _chatFriend.Msgs.Count - 100);
            }
            Player.Mine.baseCall("reqChatSend", _chatFriend.No, filter);
            // The position is read before numItems changes, so the list follows new lines only
            // when the reader was already at the bottom.
            var atBottom = _chatList.scrollPane.isBottomMost;
            _chatList.numItems = _chatFriend.Msgs.Count;
            if (atBottom)
            {
                _chatList.scrollPane.ScrollBottom();
            }
            _chatUI.GetChild("button_input").text = string.Empty;
            GRoot.inst.CloseModalWait();
        });
        #endregion
    }
    #endregion

    void TouchOnInvite(GComponent clickedItem, Friend friend)
    {
        GObject touchTarget = GRoot.inst.touchTarget;
        while (touchTarget.parent != null)
        {
            if (touchTarget.name == "button_yes")
            {
                // Yes accepts the invitation and no rejects it; a tap elsewhere in the row does
                // nothing.
                ProcessFriendApply(friend, true);
                break;
            }
            if (touchTarget.name == "button_no")
            {
                ProcessFriendApply(friend, false);
                break;
            }
            touchTarget = touchTarget.parent;
            if (touchTarget == clickedItem)
                break;
        }
    }

    /// <summary>
    /// 处理好友申请
    /// </summary>
    /// <param name="friend"></param>
    /// <param name="accept"></param>
    public void ProcessFriendApply(Friend friend, bool accept)
    {
        // The server gets 1 for accept and 0 for reject. Locally, an accepted invitation becomes a
        // normal friend and a rejected one is removed, then the list is rebuilt.
        Player.Mine.baseCall("reqFriendAddRespond", friend.No, accept ? 1 : 0);
        if (accept)
        {
            friend.IsInvite = false;
        }
        else
        {
            Cache.Instance.Friends.Remove(friend.No);
        }
        OnFriendsInfo();
    }

    void GlistRender(int index, GObject item)
    {
        Friend friend = _dataSource[index];
        GComponent cell = item.asCom;
        // Controller index 0 is the friend layout and 1 the invitation layout; cell.data is set so
        // the click handlers and IsRemove can find the friend.
        Controller controller = cell.GetController("friendbarkinds");
        cell.data = friend;

        if (!friend.IsInvite)

        {
            controller.selectedIndex = 0;
            cell.GetChild("icon").icon = friend.HeadIcon;
            cell.GetChild("title").text = friend.Name;
            if (friend.IsOnline)
            {
                #region 好友在线则高亮显示
                cell.GetChild("icon").enabled = true;
                cell.GetChild("title").enabled = true;
                #endregion
            }
            else
            {
                cell.GetChild("icon").enabled = false;
                cell.GetChild("title").enabled = false;
            }
            cell.GetChild("word_identifier").text = string.Format("No.{0}", friend.No);
            #region 有新消息则显示
            if (friend.HaveNewMsg)
                cell.GetChild("new").visible = true;
            else
                cell.GetChild("new").visible = false;
            #endregion
            SetFightButton(friend, cell);
        }
        else
        {
            controller.selectedIndex = 1;
            cell.GetChild("icon_1").asLoader.url = friend.HeadIcon;
            cell.GetChild("title_1").text = friend.Name;
            cell.GetChild("word_identifier_1").text = string.Format("No.{0}", friend.No);

        }
    }

    void SetFightButton(Friend friend, GComponent gcom)
    {
        GComponent btn = gcom.GetChild("button_fight").asCom;
        // In removal mode the button is always enabled; otherwise fighting is enabled only when
        // the friend is online.
        if (_isRemove)
        {
            btn.GetController("FIGHT_DEL").selectedIndex = 1;
            btn.enabled = true;
            btn.text = I18NResource.GetText("remove");
        }
        else
        {
            btn.GetController("FIGHT_DEL").selectedIndex = 0;
            btn.text = I18NResource.GetText("fight");
            btn.enabled = friend.IsOnline;
        }
    }

    /// <summary>
    /// 接收好友信息，排序后刷新好友列表
    /// </summary>
    public void OnFriendsInfo()
    {
        // The scroll percentage is kept across the rebuild. Setting numItems to 0 first makes
        // every row redraw, even when the count has not changed.
        var percY = _friendList.scrollPane.percY;
        _dataSource.Clear();
        _dataSource.AddRange(Cache.Instance.Friends.Values);
        _dataSource.Sort(CompareFriend);
        _friendList.numItems = 0;
        _friendList.numItems = _dataSource.Count;
        _friendList.scrollPane.percY = percY;
        GRoot.inst.CloseModalWait();
    }

    int CompareFriend(Friend t1, Friend t2)
    {
        // Invitations rank 2, online friends 1 and offline friends 0. The comparison is reversed
        // to sort descending: an invitation against an online friend gives 1.CompareTo(2) = -1, so
        // the invitation comes first.
        int rank1 = t1.IsInvite ? 2 : (t1.IsOnline ? 1 : 0);
        int rank2 = t2.IsInvite ? 2 : (t2.IsOnline ? 1 : 0);
        return rank2.CompareTo(rank1);
    }

    void OnDestroy()
    {
        // Disposing and clearing the static chat window makes the next ShowChatWindow build a new
        // one.
        KBEngine.Event.deregisterOut(this);
        if (_chatUI != null)
        {
            _chatUI.Dispose();
            _chatUI = null;
        }
    }

    void OnClickRemoveFriend(EventContext context)
    {
        IsRemove = !IsRemove;
    }

    void OnClickAddFriend(string inputNo = "")
    {
        var addUI = UIPackage.CreateObject(Const.MainPackageName, "window_friends_add").asCom;
        Tools.SetComponentFullScreen(addUI);

        if (!string.IsNullOrEmpty(inputNo))
        {
            addUI.GetChild("txtNo").text = inputNo;
        }

        // Clears both handlers, then removes and disposes the add window.
        System.Action removeMe = () =>
         {
             addUI.GetChild("button_confirm").onClick.Clear();
             addUI.GetChild("button_cancel").onClick.Clear();
             addUI.parent.RemoveChild(addUI, true);
         };
        addUI.GetChild("button_confirm").onClick.Add(() =>
          {
              #region 查找添加的对方玩家ID
              var no = addUI.GetChild("txtNo").text.Trim();

              if (string.IsNullOrEmpty(no))
              {
                  Dialog.ShowFlash(I18NResource.GetText("Please Input the Right No."), 2f);
                  return;
              }
              ulong targetID = 0;
              // Input that is not a valid unsigned number is rejected with the same message as
              // empty input.
              if (!ulong.TryParse(no, out targetID))
              {
                  Dialog.ShowFlash(I18NResource.GetText("Please Input the Right No."), 2f);
                  return;
              }
              //防止添加自己
              if (targetID != Player.Mine.No)
              {
                  Dialog.ShowFlash(I18NResource.GetText("The request has been sent."), 2f);
                  Player.Mine.baseCall("reqFriendAdd", targetID);
              }

              removeMe();
              #endregion
          });
        addUI.GetChild("button_cancel").onClick.Add(() =>
          {
              removeMe();
          });
        GRoot.inst.AddChild(addUI);
    }
}
