// Stand-in for the KBEngine game server: friends, chats, challenges and teams.
using System;
using System.Collections.Generic;
using System.Linq;

namespace SnakeServer
{
    public partial class GameServer
    {
        Dictionary<string, object> Entry(Account a, bool invite, List<string> chats)
        {
            return new Dictionary<string, object>
            {
                ["no"] = a.No, ["name"] = a.Nick, ["headIcon"] = a.HeadIcon, ["isInvite"] = (byte)(invite ? 1 : 0),
                ["isOnline"] = (byte)(Online(a.No) != null ? 1 : 0), ["chats"] = chats ?? new List<string>()
            };
        }

        void Friends(Session s, int kind)
        {
            var a = s.Acc;
            var list = new List<object>();
            if (kind == 2)
            {
                foreach (var o in _online.Values)
                {
                    if (o != s && o.PlayerId != 0 && !InFight(o) && list.Count < 20)
                        list.Add(new Dictionary<string, object> { ["id"] = o.PlayerId, ["name"] = o.Acc.Nick, ["headIcon"] = o.Acc.HeadIcon });
                }
                Me(s, "OnMatchFriends", list);
                return;
            }
            foreach (ulong no in a.Invites)
            {
                var f = ByNo(no);
                if (f != null)
                    list.Add(Entry(f, true, null));
            }
            foreach (ulong no in a.Friends)
            {
                var f = ByNo(no);
                List<string> chats;
                if (f == null)
                    continue;
                a.Chats.TryGetValue(no, out chats);
                a.Chats.Remove(no);
                list.Add(Entry(f, false, chats));
            }
            Save();
            Me(s, "OnFriends", list);
        }

        void FriendAdd(Session s, ulong no)
        {
            var t = ByNo(no);
            if (t == null)
            {
                Msg(s, 5, "Player No." + no + " not found");
                return;
            }
            var a = s.Acc;
            if (t == a || t.Friends.Contains(a.No) || t.Invites.Contains(a.No))
                return;
            t.Invites.Add(a.No);
            t.Flags |= 4;
            Save();
            var o = Online(no);
            if (o != null)
            {
                Set(o, o.PlayerId, new Dictionary<string, object> { ["switch"] = t.Flags });
                Me(o, "OnFriends", new List<object> { Entry(a, true, null) });
            }
        }

        void FriendRespond(Session s, ulong no, bool accept)
        {
            var a = s.Acc;
            var f = ByNo(no);
            if (!a.Invites.Remove(no) || f == null)
                return;
            if (accept && !a.Friends.Contains(no))
            {
                a.Friends.Add(no);
                f.Friends.Add(a.No);
                f.Invites.Remove(a.No);
                var o = Online(no);
                if (o != null)
                    Me(o, "OnFriends", new List<object> { Entry(a, false, null) });
            }
            Save();
        }

        void FriendDel(Session s, ulong no)
        {
            var a = s.Acc;
            var f = ByNo(no);
            a.Friends.Remove(no);
            a.Chats.Remove(no);
            if (f != null)
            {
                f.Friends.Remove(a.No);
                f.Chats.Remove(a.No);
            }
            Save();
        }

        void Chat(Session s, ulong no, string text)
        {
            var a = s.Acc;
            var f = ByNo(no);
            if (f == null || !a.Friends.Contains(no) || string.IsNullOrEmpty(text))
                return;
            f.Flags |= 2;
            var o = Online(no);
            if (o != null)
            {
                Set(o, o.PlayerId, new Dictionary<string, object> { ["switch"] = f.Flags });
                Me(o, "OnFriends", new List<object> { Entry(a, false, new List<string> { text }) });
            }
            else
            {
                List<string> q;
                if (!f.Chats.TryGetValue(a.No, out q))
                    f.Chats[a.No] = q = new List<string>();
                q.Add(text);
                if (q.Count > 100)
                    q.RemoveRange(0, q.Count - 100);
            }
            Save();
        }

        /// <summary>1 challenge, 2 withdraw, 3 accept, 4 reject.</summary>
        void Challenge(Session s, ulong no, int what)
        {
            var o = Online(no);
            switch (what)
            {
                case 1:
                    if (o == null || InFight(o))
                    {
                        Msg(s, 5, "Your friend can not fight now");
                        return;
                    }
                    s.Challenged = no;
                    Msg(o, 1, s.Acc.No + ":" + s.Acc.Nick);
                    break;
                case 2:
                    s.Challenged = 0;
                    break;
                case 3:
                    if (o == null || o.Challenged != s.Acc.No || InFight(o) || InFight(s))
                    {
                        Msg(s, 5, "The challenge is no longer open");
                        return;
                    }
                    o.Challenged = 0;
                    _waiting.RemoveAll(w => w.S == s || w.S == o);
                    StartFight(3, 0, new List<Session> { o, s });
                    break;
                case 4:
                    if (o != null && o.Challenged == s.Acc.No)
                    {
                        o.Challenged = 0;
                        Msg(o, 5, s.Acc.Nick + " rejected your challenge");
                    }
                    break;
            }
        }

        void InviteTeam(Session s, byte mode, byte level, byte type, int playerId)
        {
            var o = _online.Values.FirstOrDefault(x => x.PlayerId == playerId);
            if (o == null || o == s || InFight(o))
            {
                Msg(s, 5, "The player is not available");
                return;
            }
            o.Invite = new TeamInvite { From = s, Mode = mode, Level = level, Type = type };
            Me(o, "OnInviteIntoTeam", mode, level, type, s.Acc.Nick, s.Acc.HeadIcon);
        }

        static Dictionary<string, object> Member(Session m, bool gone)
        {
            return new Dictionary<string, object> { ["id"] = m.PlayerId, ["name"] = gone ? "" : m.Acc.Nick, ["headIcon"] = gone ? "" : m.Acc.HeadIcon };
        }

        void AcceptTeam(Session s)
        {
            var inv = s.Invite;
            s.Invite = null;
            if (inv == null || !Holds(inv.From) || InFight(inv.From))
            {
                Msg(s, 5, "The team is gone");
                return;
            }
            var leader = inv.From;
            if (leader.Team != null && leader.Team.Leader != leader)
                LeaveTeam(leader);
            var t = leader.Team;
            if (t == null)
            {
                t = leader.Team = new Team { Leader = leader };
                t.Members.Add(leader);
            }
            if (t.Members.Contains(s))
                return;
            if (t.Members.Count >= 4)
            {
                Msg(s, 5, "The team is full");
                return;
            }
            LeaveTeam(s);
            t.Mode = inv.Mode;
            t.Level = inv.Level;
            foreach (var m in t.Members)
                Me(m, "OnMemberChange", new List<object> { Member(s, false) });
            Me(s, "OnMemberChange", t.Members.Select(m => (object)Member(m, false)).ToList());
            t.Members.Add(s);
            t.InviteTypes[s] = inv.Type;
            s.Team = t;
        }

        void LeaveTeam(Session s)
        {
            var t = s.Team;
            if (t == null)
                return;
            s.Team = null;
            t.Members.Remove(s);
            foreach (var m in t.Members)
            {
                if (t.Leader == s)
                {
                    m.Team = null;
                    Me(m, "OnMemberChange", new List<object> { Member(m, true) });
                }
                else
                {
                    Me(m, "OnMemberChange", new List<object> { Member(s, true) });
                }
            }
        }
    }
}
