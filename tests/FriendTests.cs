// Issue 8: friends, chat, bubbles, challenges and server messages, with a second phone on the wire.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class FriendTests
{
    /// <summary>
    /// Steps the game until the screen dump contains the text. After the timeout, five seconds by
    /// default, it returns false rather than failing, so the calling Assert reports the failure.
    /// </summary>
    static bool See(Game g, string text, float seconds = 5)
    {
        return Game.Until(() => g.Screen.Contains(text), seconds);
    }

    /// <summary>
    /// Counts server log lines that contain " base " followed by the request text. The lock guards
    /// the list while the server adds to it. Because this is a substring match, a prefix such as
    /// "reqFriendAdd " counts every add request whatever its arguments.
    /// </summary>
    static int Sent(Game g, string req)
    {
        lock (g.Server.Lines)
            return g.Server.Lines.Count(l => l.Contains(" base " + req));
    }

    /// <summary>
    /// Opens the friends screen and waits for the [waiting] marker to disappear, meaning the list
    /// answer has been drawn. Tests that click list rows need this first.
    /// </summary>
    static void Open(Game g)
    {
        g.Do("click btnFriends");
        Assert.True(Game.Until(() => !g.Screen.Contains("[waiting]")));
    }

    /// <summary>
    /// Passes req as the failure message, so a timeout names the request that never reached the
    /// server.
    /// </summary>
    static void WaitSent(Game g, string req)
    {
        Assert.True(Game.Until(() => Sent(g, req) > 0, 5), req);
    }

    /// <summary>
    /// Polls the wire client with WaitCall(method, 20) while Game.Until steps the game between
    /// tries. The assignment inside the lambda carries the first non-null argument list out to the
    /// caller.
    /// </summary>
    static List<object> Got(WireClient w, string method)
    {
        List<object> args = null;
        Assert.True(Game.Until(() => (args = w.WaitCall(method, 20)) != null, 5), method);
        return args;
    }

    /// <summary>
    /// Takes the first argument of the next OnFriends call as a list and returns its first entry as
    /// a dictionary. It therefore needs a non-empty list and reads only one friend.
    /// </summary>
    static Dictionary<string, object> Entry(WireClient w)
    {
        return (Dictionary<string, object>)((List<object>)Got(w, "OnFriends")[0])[0];
    }

    /// <summary>
    /// Makes a new guest a confirmed friend of the local player. The player sends reqFriendAdd, the
    /// guest waits for the OnFriends carrying the invite, then answers reqFriendAddRespond with 1.
    /// The helper returns once the local cache holds the guest's number, and the caller's using
    /// block owns the client.
    /// </summary>
    static WireClient Friend(Game g, string name)
    {
        var w = WireClient.Guest(g.Server.Port, name);
        Player.Mine.baseCall("reqFriendAdd", w.No);
        // Waiting for this call first means the respond is not sent before the guest has received
        // the invite.
        Got(w, "OnFriends");
        w.Base("reqFriendAddRespond", Player.Mine.No, 1);
        Assert.True(Game.Until(() => Cache.Instance.Friends.ContainsKey(w.No)));
        return w;
    }

    /// <summary>
    /// The dictionary indexer throws KeyNotFoundException if the guest is not in the cached
    /// friends.
    /// </summary>
    static Friend Cached(WireClient w)
    {
        return Cache.Instance.Friends[w.No];
    }

    /// <summary>
    /// Waits for the server to log "bye" with the name, so later steps see the friend as offline
    /// instead of racing the disconnect.
    /// </summary>
    static void Offline(Game g, WireClient w, string name)
    {
        w.Dispose();
        Assert.True(Game.Until(() => { lock (g.Server.Lines) return g.Server.Lines.Contains("bye " + name); }));
    }

    [Fact]
    public void FriendsScreenAsksTheServerOnceThenUsesTheCacheFor120Seconds()
    {
        using (var g = new Game())
        using (var w = Friend(g, "amy"))
        {
            // The friend is offline before the list is first asked for, so its row below is drawn
            // with [disabled].
            Offline(g, w, "amy");
            g.Do("click btnFriends");
            // The waiting marker and the player's own number show at once, before any answer
            // arrives.
            Assert.Contains("GRoot [waiting]", g.Screen);
            Assert.Contains("word_identifier \"No." + Player.Mine.No + "\"", g.Screen);
            // Flag & 6 is zero: neither the 2 bit nor the 4 bit of Flag is set at this point.
            Assert.Equal(0ul, Player.Mine.Flag & 6);
            // The doubled backslash in the expected text matches a literal backslash and n in the
            // server log, not a line break.
            WaitSent(g, "reqSetInfo 1,3\\n\\n0");
            Assert.True(See(g, "title \"amy\" [disabled]"));
            Assert.DoesNotContain("[waiting]", g.Screen);
            // Leaving and reopening inside the cache window redraws the row within 0.3 s with no
            // second request, so exactly one reqFriends line is logged.
            g.Do("click buttom_home");
            Assert.Null(g.Find("friendui"));
            g.Do("click btnFriends", "wait 0.3");
            Assert.Contains("title \"amy\"", g.Screen);
            Assert.Equal(1, Sent(g, "reqFriends "));
            // Zeroing lastSearchFriendsTime makes the cache look stale, so the next open sends
            // reqFriends again, this time with argument 0.
            Cache.Instance.lastSearchFriendsTime = 0;
            g.Do("click buttom_home", "click btnFriends");
            WaitSent(g, "reqFriends 0");
        }
    }

    [Fact]
    public void AddFriendInvitesTheOtherAndYesMakesBothFriends()
    {
        using (var g = new Game())
        using (var bob = WireClient.Guest(g.Server.Port, "bob"))
        using (var cat = WireClient.Guest(g.Server.Port, "cat"))
        {
            // The request goes out from the add window, and the screen then shows the localized
            // confirmation.
            g.Do("click btnFriends", "click button_add", "type txtNo " + bob.No, "click window_friends_add/button_confirm");
            Assert.Contains(I18NResource.GetText("The request has been sent."), g.Screen);
            // The invitee's next OnFriends entry describes the local player, with isInvite as the
            // byte 1.
            var invite = Entry(bob);
            Assert.Equal((byte)1, invite["isInvite"]);
            Assert.Equal(Player.Mine.Name, invite["name"]);
            // The other direction: a guest invites the local player, which brings up an accept
            // prompt and an invite row marked friendbarkinds=1.
            cat.Base("reqFriendAdd", Player.Mine.No);
            Assert.True(See(g, string.Format(I18NResource.GetText("Accept Add Friend Request from {0}"), "cat")));
            Assert.Contains("FriendItem friendbarkinds=1", g.Screen);
            // Pressing yes on row 0 turns it into a friend row (friendbarkinds=0). The inviter's
            // next entry then has isInvite 0 and the local player's number.
            g.Do("click friends_list/0/button_yes");
            Assert.Contains("FriendItem friendbarkinds=0", g.Screen);
            var friend = Entry(cat);
            Assert.Equal((byte)0, friend["isInvite"]);
            Assert.Equal(Player.Mine.No, friend["no"]);
        }
    }

    [Fact]
    public void RemoveAsksThenDropsTheFriendFromBothLists()
    {
        using (var g = new Game())
        using (var w = Friend(g, "dan"))
        {
            Open(g);
            // In delete mode each row's fight button carries FIGHT_DEL=1, so clicking it asks to
            // remove the friend instead of sending a challenge.
            g.Do("click button_remove");
            Assert.Contains("button_fight FIGHT_DEL=1", g.Screen);
            g.Do("click friends_list/0/button_fight");
            Assert.Contains(string.Format(I18NResource.GetText("Are you sure you want to remove {0}"), "dan"), g.Screen);
            // Confirming drops the row locally at once. The guest's own reqFriends then returns an
            // empty list, showing that both sides lost the link on the server.
            g.Do("click window_key_2/button_confirm");
            Assert.DoesNotContain("title \"dan\"", g.Screen);
            WaitSent(g, "reqFriendDel " + w.No);
            w.Base("reqFriends", 1);
            Assert.Empty((List<object>)Got(w, "OnFriends")[0]);
        }
    }

    [Fact]
    public void ChatSendsFilteredTextAndAnIncomingChatShowsABubbleAndTips()
    {
        using (var g = new Game())
        using (var w = Friend(g, "eve"))
        {
            Open(g);
            // Sends a text with a blocked word. Its four letters become four asterisks both in the
            // shown line and in what is sent.
            g.Do("click friends_list/0", "click button_send", "type button_input hi SHIT", "click button_send");
            Assert.Contains("title_1 \"hi ****\"", g.Screen);
            // The friend's entry carries only the filtered text in its chats field, and exactly
            // one reqChatSend left the phone.
            Assert.Equal(new List<object> { "hi ****" }, Entry(w)["chats"]);
            Assert.Equal(1, Sent(g, "reqChatSend"));
            // The friends screen is closed first, so the incoming chat appears as a bubble on the
            // main screen rather than in an open chat.
            g.Do("click button_back", "click buttom_home");
            w.Base("reqChatSend", Player.Mine.No, "yo");
            Assert.True(See(g, "title \"yo\""));
            Assert.Contains("word_name \"eve\"", g.Screen);
            // A child named new appears under btnFriends once a chat has arrived.
            Assert.NotNull(g.Find("btnFriends/new"));
            g.Do("click talk_1");
            // Opening the chat from the bubble lists two lines: the one sent earlier and the one
            // received.
            Assert.Equal(2, g.Find("chatui/list_talking").asCom.numChildren);
        }
    }

    [Fact]
    public void ChatToAnOfflineFriendComesWithItsNextListAndKeepsTheLast100()
    {
        using (var g = new Game())
        using (var w = Friend(g, "fay"))
        {
            Offline(g, w, "fay");
            // Fills the cached history with 100 lines, "0" to "99", straight through
            // AddChatContent.
            for (int i = 0; i < 100; i++)
                Cached(w).AddChatContent(w.No, i.ToString());
            Open(g);
            g.Do("click friends_list/0", "type button_input later", "click button_send");
            // One more message keeps the count at 100 and drops the oldest, so the first message
            // is now "1", not "0".
            Assert.Equal(100, Cached(w).Msgs.Count);
            Assert.Equal("1", Cached(w).Msgs[0].Msg);
            // The message is still sent to the server even though the friend is offline.
            WaitSent(g, "reqChatSend " + w.No + ",later");
            // A new connection under the same name gets the stored chat in its first friend list.
            using (var again = WireClient.Guest(g.Server.Port, "fay"))
            {
                again.Base("reqFriends", 1);
                Assert.Equal(new List<object> { "later" }, Entry(again)["chats"]);
            }
        }
    }

    [Fact]
    public void ChallengeWaitsIsRejectedOrWithdrawnAndAcceptedStartsA1v1()
    {
        using (var g = new Game())
        using (var w = Friend(g, "gil"))
        {
            Open(g);
            // Challenging row 0 sends the friend an OnMsg of kind 1 (a ushort) whose text is the
            // local player's number and name joined by a colon.
            g.Do("click friends_list/0/button_fight");
            Assert.Contains(I18NResource.GetText("Waiting for accept."), g.Screen);
            var msg = Got(w, "OnMsg");
            Assert.Equal((ushort)1, msg[0]);
            Assert.Equal(Player.Mine.No + ":" + Player.Mine.Name, msg[1]);
            // Answer 4 from the friend is shown as a rejection notice.
            w.Base("reqFightWithFriend", Player.Mine.No, 4);
            Assert.True(See(g, "gil rejected your challenge"));
            // After these two confirms on window_key_1, the phone has sent reqFightWithFriend for
            // this friend with argument 2.
            g.Do("click window_key_1/button_confirm", "click window_key_1/button_confirm");
            WaitSent(g, "reqFightWithFriend " + w.No + ",2");
            // Answer 1 is a challenge from the friend. Accepting it in the talk_2 bubble stores
            // OneVsOne as fightmode in PlayerPrefs and loads GameUI1v1.
            w.Base("reqFightWithFriend", Player.Mine.No, 1);
            Assert.True(See(g, string.Format(I18NResource.GetText("Accept challenge from {0} ?"), "gil")));
            g.Do("click talk_2/button_yes");
            Assert.Equal((int)FightMode.OneVsOne, PlayerPrefs.GetInt("fightmode"));
            Assert.True(Game.Until(() => g.Find("GameUI1v1") != null));
        }
    }

    [Fact]
    public void MarqueeShowsAWinnerAndASecondWaitsForTheFirst()
    {
        // FightSeconds = 1 makes each fight end after one second, so both guests' results come
        // quickly.
        using (var g = new Game(o => o.FightSeconds = 1))
        using (var a = WireClient.Guest(g.Server.Port, "hal"))
        using (var b = WireClient.Guest(g.Server.Port, "ida"))
        {
            // Both guests fight, but only one zoumadeng line is ever on screen. The second result
            // replaces the first object within six seconds instead of stacking beside it.
            a.Base("beginFight", (byte)1, (byte)1);
            b.Base("beginFight", (byte)1, (byte)1);
            Assert.True(See(g, "won the race!"));
            Assert.Single(g.Screen.Split('\n'), l => l.Trim() == "zoumadeng");
            var first = g.Find("zoumadeng");
            Assert.True(Game.Until(() => g.Find("zoumadeng") != first, 6));
            Assert.NotNull(g.Find("zoumadeng"));
        }
    }

    [Fact]
    public void NoOpponentClosesTheMatchAndMessage3DoesNothing()
    {
        using (var g = new Game())
        {
            // With the rig's MatchSeconds of 1, the search ends with no opponent. The math view
            // stays until the notice is confirmed.
            g.Do("click btnOneVsOne", "click startlv1");
            Assert.NotNull(g.Find("math"));
            Assert.True(See(g, "没有匹配到对手"));
            g.Do("click window_key_1/button_confirm");
            Assert.Null(g.Find("math"));
            // OnMsg with kind 3 is called directly. After 0.2 s of steps the whole screen dump
            // must be unchanged.
            var before = g.Screen;
            Player.Mine.OnMsg(3, "x");
            g.Do("wait 0.2");
            Assert.Equal(before, g.Screen);
        }
    }

    [Fact]
    public void AddFriendChecksTheNumber()
    {
        using (var g = new Game())
        using (var w = WireClient.Guest(g.Server.Port, "jon"))
        {
            var wrong = I18NResource.GetText("Please Input the Right No.");
            // An empty number and "12a" each add the wrong-number text, so it appears twice in the
            // dump.
            g.Do("click btnFriends", "click button_add", "click window_friends_add/button_confirm");
            g.Do("type txtNo 12a", "click window_friends_add/button_confirm");
            Assert.Equal(2, g.Screen.Split(wrong).Length - 1);
            // The player's own number closes the window without a request. 999 is sent and
            // answered with a window_key_1 notice. Across the test exactly two reqFriendAdd lines
            // reach the server, none of them for the own number.
            g.Do("type txtNo " + Player.Mine.No, "click window_friends_add/button_confirm");
            Assert.Null(g.Find("window_friends_add"));
            g.Do("click button_add", "type txtNo 999", "click window_friends_add/button_confirm");
            Assert.True(See(g, "window_key_1"));
            g.Do("click button_add", "type txtNo " + w.No, "click window_friends_add/button_confirm");
            WaitSent(g, "reqFriendAdd " + w.No);
            Assert.Equal(0, Sent(g, "reqFriendAdd " + Player.Mine.No));
            Assert.Equal(2, Sent(g, "reqFriendAdd "));
        }
    }

    [Fact]
    public void FriendListPutsInvitesThenOnlineThenOffline()
    {
        using (var g = new Game())
        using (var oz = Friend(g, "oz"))
        using (var pam = Friend(g, "pam"))
        using (var quin = WireClient.Guest(g.Server.Port, "quin"))
        {
            // The list holds one offline friend, one online friend and one pending invite from a
            // non-friend. The order is read back from the Friend in each row's data.
            Offline(g, oz, "oz");
            Open(g);
            Assert.False(Cached(oz).IsOnline);
            quin.Base("reqFriendAdd", Player.Mine.No);
            // The list object is fetched once and polled until the invite row arrives, making
            // three rows.
            var list = g.Find("friends_list").asList;
            Assert.True(Game.Until(() => list.numChildren == 3));
            var names = Enumerable.Range(0, 3).Select(i => ((Friend)list.GetChildAt(i).data).Name);
            Assert.Equal(new[] { "quin", "pam", "oz" }, names);
        }
    }

    [Fact]
    public void BubblesShowOneAtATimeForInvitesAndChatsOnly()
    {
        using (var g = new Game())
        using (var ray = Friend(g, "ray"))
        using (var sue = WireClient.Guest(g.Server.Port, "sue"))
        {
            // No bubble is shown while nothing is pending.
            g.Do("wait 0.2");
            Assert.DoesNotContain("talk_", g.Screen);
            // The invite shows talk_2. A chat arriving while it is up is cached but gets no talk_1
            // bubble.
            sue.Base("reqFriendAdd", Player.Mine.No);
            Assert.True(See(g, "talk_2"));
            ray.Base("reqChatSend", Player.Mine.No, "hey");
            Assert.True(Game.Until(() => Cached(ray).Msgs != null));
            g.Do("wait 0.2");
            Assert.Null(g.Find("talk_1"));
            // Refusing sends reqFriendAddRespond with 0 and keeps the inviter out of the cache.
            // Only then does the waiting chat bubble show.
            g.Do("click talk_2/button_no");
            Assert.True(See(g, "title \"hey\""));
            Assert.False(Cache.Instance.Friends.ContainsKey(sue.No));
            WaitSent(g, "reqFriendAddRespond " + sue.No + ",0");
        }
    }

    [Fact]
    public void BubblesWaitOutAFightAndAnOpenChatSwallowsItsFriendsBubbles()
    {
        using (var g = new Game())
        using (var tom = Friend(g, "tom"))
        using (var uma = WireClient.Guest(g.Server.Port, "uma"))
        {
            Open(g);
            // The chat with row 0 is open while IsFighting is set. Two chats and an invite arrive
            // and are cached, but neither bubble appears.
            g.Do("click friends_list/0");
            Player.Mine.IsFighting = true;
            tom.Base("reqChatSend", Player.Mine.No, "one");
            tom.Base("reqChatSend", Player.Mine.No, "two");
            Assert.True(Game.Until(() => Cached(tom).Msgs?.Count == 2));
            uma.Base("reqFriendAdd", Player.Mine.No);
            Assert.True(Game.Until(() => Cache.Instance.Friends.ContainsKey(uma.No)));
            g.Do("wait 0.2");
            Assert.Null(g.Find("talk_1"));
            Assert.Null(g.Find("talk_2"));
            // After Show(false) both chat lines are on screen. The talk_1 bubble for the friend
            // whose chat is open is gone within four seconds, while the invite's talk_2 stays.
            MainUIController.Instance.Show(false);
            Assert.True(See(g, "title \"two\""));
            Assert.Contains("title \"one\"", g.Screen);
            Assert.True(Game.Until(() => g.Find("talk_1") == null, 4));
            Assert.NotNull(g.Find("talk_2"));
        }
    }

    [Fact]
    public void WordFilterMasksEveryBlockedWordWhateverItsCase()
    {
        string result = null;
        // DoFiter hands its result to a callback. Each blocked word becomes one asterisk per
        // character whatever its case, and a word repeated with no space is masked in full: eight
        // letters give eight asterisks.
        WordsFilter.DoFiter("Shit,BITCH 傻逼 fuckfuck bad words", s => result = s);
        Assert.Equal("****,***** ** ******** bad words", result);
    }
}
