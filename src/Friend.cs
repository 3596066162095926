/*
 * Holds one friend's state and chat messages, filled from server dictionaries. Create sets
 * identity plus online and chat fields, while Refresh updates only online status and chats.
 * Incoming chats are appended to Msgs and raise HaveNewMsg, whose setter drives the main UI chat
 * tip across all cached friends.
 */
using System.Collections.Generic;

public class Friend
{

    private bool _haveNewMsg;
    public bool IsInvite { set; get; }
    public ulong No { set; get; }
    public string Name { get; set; }
    public string HeadIcon { get; set; }
    public bool IsOnline { set; get; }

    public List<ChatMsgItem> Msgs { get; set; }
    public bool HaveNewMsg
    {
        get { return _haveNewMsg; }
        set
        {
            _haveNewMsg = value;
            if (value)
            {
                MainUIController.Instance.ShowChatTip(true);
            }
            else
            {
                // Clearing this friend's flag hides the tip. The loop then shows it again on the
                // first friend in Cache.Instance.Friends that still has unread messages.
                MainUIController.Instance.ShowChatTip(false);
                foreach (var item in Cache.Instance.Friends)
                {
                    if (item.Value.HaveNewMsg)
                    {
                        MainUIController.Instance.ShowChatTip(true);
                        break;
                    }
                }
            }
        }
    }

    public Friend()
    {
    }

    public void AddChatContent(ulong no, string content)
    {
        // Msgs starts null and is created on the first message.
        if (Msgs == null)
        {
            Msgs = new List<ChatMsgItem>();
        }
        Msgs.Add(new ChatMsgItem { No = no, Msg = content });
    }

    public void Refresh(Dictionary<string, object> dic)
    {
        SetOnlineAndChats(dic);
    }

    public void Create(Dictionary<string, object> dic)
    {
        SetOnlineAndChats(dic);
        Name = (string)dic["name"];
        // dic values are unboxed as byte, so a boxed value of any other numeric type throws
        // InvalidCastException.
        IsInvite = ((byte)dic["isInvite"]) == 1;
        HeadIcon = (string)dic["headIcon"];
    }

    private void SetOnlineAndChats(Dictionary<string, object> dic)
    {
        IsOnline = ((byte)dic["isOnline"]) == 1;
        List<object> chats = dic["chats"] as List<object>;
        if (chats != null && chats.Count > 0)
        {
            foreach (var item in chats)
            {
                // Each message is tagged with this friend's No as read now, so No should be set
                // before Create or Refresh.
                AddChatContent(No, (string)item);
            }
            HaveNewMsg = true;
        }
    }
}
