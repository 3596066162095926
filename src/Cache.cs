/*
 * Keeps app-wide state in one lazily created Cache: the client, the friends map, the sound setting
 * and player info. It queues friend bubbles (chat messages and invites) and shows one at a time.
 * Each bubble, when it closes by timer or button, clears `_isShowBubble` and calls `ShowBubble`
 * again to show the next. A second queue plays scrolling marquee texts one after another through
 * chained DOTween tweens.
 */
using FairyGUI;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using System;

public class Cache
{
    /// <summary>
    /// The getter creates the Cache on first read. Because `_instance` is public, it can also be
    /// replaced directly, which bypasses this property.
    /// </summary>
    public static Cache Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new Cache();
            }
            return _instance;
        }
        set { _instance = value; }
    }
    public KBEClient KBEClient { get; set; }

    public static Cache _instance;
    public GObject MainView;

    public int Version = 0;
    public AudioSource AudioSource;
    /// <summary>
    /// Keyed by each friend's No; `ProcessFrindApply` removes entries by `friend.No`.
    /// </summary>
    public Dictionary<ulong, Friend> Friends = new Dictionary<ulong, Friend>();
    public float lastSearchFriendsTime = -1;

    bool _soundEnabled;
    /// <summary>
    /// The getter returns only the field, which starts false; the saved "sound" preference is
    /// written here but never read. Each set also switches GRoot sound on or off.
    /// </summary>
    public bool SoundEnabled
    {
        get { return _soundEnabled; }
        set
        {
            _soundEnabled = value;
            PlayerPrefs.SetInt("sound", value ? 1 : 0);
            if (value)
            {
                GRoot.inst.EnableSound();
            }
            else {
                GRoot.inst.DisableSound();
            }
        }
    }

    /// <summary>
    /// FIFO queue of friends waiting for a bubble; index 0 is shown next.
    /// </summary>
    List<Friend> _bubbleList = new List<Friend>();
    public void ClearBubbleList()
    {
        _bubbleList.Clear();
    }

    /// <summary>
    /// True while a bubble is on screen; cleared by that bubble's close path so the next one can
    /// start.
    /// </summary>
    bool _isShowBubble;
    /// <summary>
    /// Invites are always enqueued, but chat friends only when they have at least one message, so
    /// null or empty `Msgs` are skipped. Calling with no argument just advances the queue.
    /// </summary>
    internal void ShowBubble(Friend friend = null)
    {
        if (friend != null)
        {
            if (friend.IsInvite)
            {
                _bubbleList.Add(friend);
            }
            else
            {
                if(friend.Msgs != null && friend.Msgs.Count > 0)
                {
                    _bubbleList.Add(friend);
                }
            }
        }
        // During a fight the queue is kept, and the flag stays while a bubble is still up, so a
        // later call resumes.
        if (Player.Mine.IsFighting) {
            return;
        }
        if (_bubbleList.Count == 0)
        {
            _isShowBubble = false;
            return;
        }
        if (!_isShowBubble)
        {
            _isShowBubble = true;
            if (_bubbleList.Count > 0)
            {
                // Dequeues the head and picks the bubble kind from `IsInvite`.
                friend = _bubbleList[0];
                _bubbleList.RemoveAt(0);
                if (friend.IsInvite)
                {
                    ShowAddFriendBubble(friend);
                }
                else
                {
                    ShowChatBubble(friend);
                }
            }
        }
    }

    /// <summary>
    /// If the "chatui" window is open, queued chat bubbles for the friend in it are dropped, and
    /// the window is refreshed if any were. Then a "talk_1" bubble shows that friend's last
    /// message. Clicking it opens a chat but does not close it; only the 3-second timer closes it
    /// and advances the queue.
    /// </summary>
    private void ShowChatBubble(Friend friend)
    {
        //判断下当前聊天框是否与这个气泡的聊天对象相关,如果相关,则去掉所有当前聊天对象的气泡
        var chatui = GRoot.inst.GetChild("chatui");
        if (chatui != null)
        {
            var chatFriend = chatui.data as Friend;
            bool changed = false;
            // Walks backwards so `RemoveAt` does not shift entries not yet checked.
            for (int i = _bubbleList.Count-1; i >=0; i--)
            {
                if ((!_bubbleList[i].IsInvite) && chatFriend.No == _bubbleList[i].No)
                {
                    _bubbleList.RemoveAt(i);
                    changed = true;
                }
            }
            if (changed)
            {
                FriendUIController.ShowChatWindow(chatFriend);
            }
        }
        GComponent chatBubble = UIPackage.CreateObject(Const.MainPackageName, "talk_1").asCom;
        Tools.SetComponentFullScreen(chatBubble);
        chatBubble.GetChild("word_name").text = friend.Name;
        // Shows the newest message; `ShowBubble` only enqueued chat friends whose list was
        // non-empty at that time.
        chatBubble.text = friend.Msgs[friend.Msgs.Count - 1].Msg;

        // Interval 3 with repeat 1 runs the callback once, after three seconds.
        Timers.inst.Add(3, 1, (o) =>
        {
            chatBubble.onClick.Clear();
            if (chatBubble.parent != null)
            {
                chatBubble.parent.RemoveChild(chatBubble, true);
            }
            _isShowBubble = false;
            ShowBubble();
        });

        chatBubble.onClick.Add(() => {
            FriendUIController.ShowChatWindow(friend);
        });

        GRoot.inst.AddChild(chatBubble);
    }

    /// <summary>
    /// A `HeadIcon` of "&amp;&amp;fight" marks a fight challenge rather than a friend request,
    /// which changes the title and what the buttons send. This bubble has no timer and stays until
    /// Yes or No is pressed.
    /// </summary>
    private void ShowAddFriendBubble(Friend friend)
    {
        GComponent requestUI = UIPackage.CreateObject(Const.MainPackageName, "talk_2").asCom;
        Tools.SetComponentFullScreen(requestUI);
        string title = string.Empty;
        bool isFight = false;
        if (friend.HeadIcon == "&&fight")
        {
            title = string.Format(I18NResource.GetText("Accept challenge from {0} ?"), friend.Name);
            isFight = true;
        }
        else
        {
            title = string.Format(I18NResource.GetText("Accept Add Friend Request from {0}"), friend.Name);
        }
        
        requestUI.text = title;
        // Shared by both buttons: it detaches handlers, removes the bubble, clears the flag and
        // shows the next queued bubble.
        Action remove = () =>
        {
            requestUI.GetChild("button_yes").onClick.Clear();
            requestUI.GetChild("button_no").onClick.Clear();
            if (requestUI.parent != null)
            {
                requestUI.parent.RemoveChild(requestUI, true);
            }
            _isShowBubble = false;
            ShowBubble();
        };
        requestUI.GetChild("button_yes").onClick.Add(() =>
        {
            if (isFight)
            {
                MainUIController.Instance.FightMode = FightMode.OneVsOne;
                Player.Mine.baseCall("reqFightWithFriend", friend.No, (int)(FightResult.Accepted));
            }
            else
            {
                ProcessFrindApply(friend, true);
            }
            remove();
        });
        requestUI.GetChild("button_no").onClick.Add(() =>
        {
            if (isFight)
            {
                Player.Mine.baseCall("reqFightWithFriend", friend.No, (int)(FightResult.Rejected));
            }
            else
            {
                ProcessFrindApply(friend, false);
            }
            remove();
        });

        GRoot.inst.AddChild(requestUI);
    }

    /// <summary>
    /// If the friend window is open, the reply is handed to its controller. Otherwise it is sent
    /// directly as 1 or 0. On accept the entry stays as a friend; on reject it is removed from
    /// `Friends`.
    /// </summary>
    void ProcessFrindApply(Friend friend,bool accept)
    {
        GComponent friendUI = GRoot.inst.GetChild("friendui") as GComponent;
        if (friendUI != null)
        {
            var com = friendUI.displayObject.gameObject.GetComponent<FriendUIController>();
            com.ProcessFriendApply(friend, accept);
        }
        else
        {
            Player.Mine.baseCall("reqFriendAddRespond", friend.No, accept? 1 : 0);
            if (accept)
            {
                friend.IsInvite = false;
            }
            else
            {
                Instance.Friends.Remove(friend.No);
            }
        }
    }

    public PlayerInfo PlayerInfo { get; set; }

    /// <summary>
    /// Marquee texts waiting while one is already showing.
    /// </summary>
    List<string> _zoumadengS = new List<string>();
    /// <summary>
    /// A root child named "zoumadeng" means a marquee is running, so the text is queued. Otherwise
    /// the background fades in over 1 s, the label scrolls left, the background fades out over 1 s,
    /// and the next queued text starts.
    /// </summary>
    public void ShowZouMaDeng(string content)
    {
        if(GRoot.inst.GetChild("zoumadeng") != null)
        {
            _zoumadengS.Add(content);
            return;
        }
        var com = UIPackage.CreateObject(Const.MainPackageName, "flow").asCom;
        com.name = "zoumadeng";
        Tools.SetComponentFullScreen(com);
        var bg = com.GetChild("n0").asGraph;
        bg.alpha = 0;
        GRoot.inst.AddChild(com);
        DOTween.To(()=> {
            return bg.alpha;
        }, (v) => {
            bg.alpha = v;
        }, 1, 1).OnComplete(()=> { 
            var label = com.GetChild("title").asTextField;
            label.text = content;
            // The label travels from x to -width, a distance of x + width, at 360 px per second.
            // For example, x 720 and width 360 give 1080 / 360 = 3 s.
            var duration = (label.x + label.width) / 360;
            DOTween.To(()=> {
                return label.x;
            }, (v) => {
                label.x = v;
            }, -label.width, duration).OnComplete(()=> {
                DOTween.To(()=> {
                    return bg.alpha;
                }, (v) => {
                    bg.alpha = v;
                }, 0, 1).OnComplete(() => {
                    // Removing the component first keeps the recursive call from finding
                    // "zoumadeng" and re-queuing its own text.
                    com.parent.RemoveChild(com, true);
                    if (_zoumadengS.Count > 0)
                    {
                        var s = _zoumadengS[0];
                        _zoumadengS.RemoveAt(0);
                        ShowZouMaDeng(s);
                    }
                });
            });
        });
    }
}
