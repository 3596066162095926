/*
 * Drives the team window. `Init` wires the buttons, puts the local player in slot 1 and fills a
 * virtual online-friends list, from cache or via a server request. Invites send the selected
 * friend's id, and `OnTeamMemberChange` fills or clears slots 2 to 4. The "OnLineInvitations"
 * event registered in `Init` is released in `OnDestroy`.
 */
using UnityEngine;
using FairyGUI;
using System.Collections.Generic;

public class TeamUIController : MonoBehaviour
{
    public GComponent UI { get; set; }

    public const string TeamUIName = "team";
    public const string MathingUIName = "math";
    GComponent player1;
    GComponent player2;
    GComponent player3;
    GComponent player4;
    int lastInviteID;
    /// <summary>
    /// Time until which the cached online list counts as fresh, set to 60 s after the latest
    /// result. It is static, so it outlasts a closed window.
    /// </summary>
    public static float LastSearchTime = -1;

    FightLevel FightLevel { get; set; }

    void OnDestroy()
    {
        KBEngine.Event.deregisterOut(this);
    }

    internal void Init(GComponent teamWindow, FightLevel fightLevel)
    {
        KBEngine.Event.registerOut("OnLineInvitations", this, "OnLineInvitations");
        UI = teamWindow;
        UI.name = TeamUIName;
        this.FightLevel = fightLevel;
        UI.GetChild("btnClose").onClick.Add(OnBtnClose);
        // In DudeMode the start button is hidden and gets no handler.
        if (fightLevel == FightLevel.DudeMode)
        {
            UI.GetChild("btnStart").visible = false;
        }
        else
        {
            UI.GetChild("btnStart").onClick.Add(OnBtnStart);
        }
        UI.GetChild("btnAA").onClick.Add(OnBtnAA);
        UI.GetChild("btnPay").onClick.Add(OnBtnPay);
        player1 = UI.GetChild("player1").asCom;
        player2 = UI.GetChild("player2").asCom;
        player3 = UI.GetChild("player3").asCom;
        player4 = UI.GetChild("player4").asCom;

        player1.GetChild("figure").icon = Player.Mine.HeadIcon;
        player1.GetChild("name").text = Player.Mine.Name;
        // A slot's `data` holds the player id; null marks an empty slot for `SomeOneJoin` and
        // `SomeOneLeave`.
        player1.data = Player.Mine.id;
        GList friendsList = UI.GetChild("friendsList").asList;
        friendsList.SetVirtual();
        friendsList.itemRenderer = ItemRender;
        // Example: a result at t=100 sets the limit to 160. Opening the window at t=130 reuses the
        // list; at t=170 it requests again.
        if (_onlineFriends != null
            && Time.realtimeSinceStartup < LastSearchTime)
        {
            friendsList.numItems = _onlineFriends.Count;
        }
        else
        {
            Player.Mine.baseCall("reqFriends", 2);
        }
        friendsList.onClickItem.Add(OnListItemClick);
    }

    void OnBtnPay(EventContext context)
    {
        if (selectedItem == null)
        {
            Dialog.ShowOk("请选择好友");
            return;
        }
        // Holds the int id set by `ItemRender`. Invite type 2 is sent here and type 1 by
        // `OnBtnAA`.
        int id = (int)selectedItem.data;
        Inviate(id, 2);
    }

    void OnBtnAA(EventContext context)
    {
        if (selectedItem == null)
        {
            Dialog.ShowOk("请选择好友");
            return;
        }
        int id = (int)selectedItem.data;
        Inviate(id, 1);
    }

    void Inviate(int id, byte inviteType)
    {
        lastInviteID = id;
        // Mode, level and invite type are sent as bytes; the friend id is sent as an int.
        Player.Mine.baseCall("ReqInviteTeam", (byte)MainUIController.Instance.FightMode, (byte)FightLevel, inviteType, id);
    }

    /// <summary>
    /// Clears known players, asks the server to start, and overlays a "Match" panel that follows
    /// the team window's size.
    /// </summary>
    void OnBtnStart(EventContext context)
    {
        Player.Players.Clear();
        Player.Mine.baseCall("beginFight", (byte)MainUIController.Instance.FightMode, (byte)FightLevel);
        var matchUI= UIPackage.CreateObject(Const.MainPackageName, "Match").asCom;
        matchUI.name = MathingUIName;
        matchUI.SetSize(UI.width, UI.height);
        matchUI.AddRelation(UI, RelationType.Size);
        UI.AddChild(matchUI);
    }

    GComponent selectedItem;
    /// <summary>
    /// Hides the previous item's marker so only one item looks selected.
    /// </summary>
    void OnListItemClick(EventContext context)
    {
        var item = context.data as GComponent;
        if (selectedItem != null)
        {
            selectedItem.GetChild("select").visible = false;
        }
        item.GetChild("select").visible = true;
        selectedItem = item;
    }

    /// <summary>
    /// Static server list of dictionaries with "id", "name" and "headIcon", shared by every window
    /// instance.
    /// </summary>
    static List<object> _onlineFriends;
    void ItemRender(int index, GObject item)
    {
        var dict = (Dictionary<string, object>)_onlineFriends[index];
        var id = (int)dict["id"];
        var name = (string)dict["name"];
        var icon = (string)dict["headIcon"];
        var com = item.asCom;
        com.GetChild("icon").icon = icon;
        com.GetChild("name").text = name;
        com.data = id;
        com.GetChild("select").visible = false;
    }

    void OnBtnClose()
    {
        Player.Mine.baseCall("ReqLeaveTeam");
        UI.Dispose();
    }

    public void OnLineInvitations(List<object> onlineFrindes)
    {
        LastSearchTime = Time.realtimeSinceStartup + 60;
        _onlineFriends = onlineFrindes;
        GList friendsList = UI.GetChild("friendsList").asList;
        friendsList.numItems = 0;
        // Resetting to 0 first forces every row to re-render even if the count is unchanged.
        friendsList.numItems = onlineFrindes.Count;
    }

    public void OnTeamMemberChange(List<object> teamInfos)
    {
        for(int i=0;i<teamInfos.Count;i++)
        {
            var dict = teamInfos[i] as Dictionary<string, object>;
            var id = (int)dict["id"];
            var name = (string)dict["name"];
            var icon = (string)dict["headIcon"];
            // An entry with both name and icon empty means that member left. If it is the local
            // player, the team is gone and the window closes after the dialog.
            if (string.IsNullOrEmpty(name) && string.IsNullOrEmpty(icon))
            {
                if (id == Player.Mine.id)
                {
                    //我被踢了,或者队伍被解散了
                    Dialog.ShowOk("队伍被解散", ()=>{
                        UI.Dispose();
                    });
                }
                else
                {
                    SomeOneLeave(id);
                }
            }
            else
            {
                SomeOneJoin(id, name, icon);
            }
        }
    }

    /// <summary>
    /// Uses the first empty slot of 2 to 4. If all are taken, the join is not shown.
    /// </summary>
    void SomeOneJoin(int id, string name, string headIcon)
    {
        GComponent place = null;
        if(player2.data == null)
        {
            place = player2;
        }else if(player3.data == null)
        {
            place = player3;
        }else if(player4.data == null)
        {
            place = player4;
        }
        if(place != null)
        {
            place.GetChild("figure").icon = headIcon;
            place.GetChild("name").text = name;
            place.data = id;
        }
    }

    void SomeOneLeave(int id)
    {
        GComponent place = null;
        // The `is int` check skips empty slots, whose `data` is null.
        if (player2.data is int && (int)player2.data == id)
        {
            place = player2;
        }
        else if (player3.data is int && (int)player3.data == id)
        {
            place = player3;
        }
        else if (player4.data is int && (int)player4.data == id)
        {
            place = player4;
        }
        if (place != null)
        {
            place.GetChild("figure").icon = string.Empty;
            place.GetChild("name").text = string.Empty;
            place.data = null;
        }
    }
}
