// Stand-in for the KBEngine game server: sessions, log-in, player info and flags.
// One JSON line a message (KBEngine.Wire); one lock around all state; a 10 Hz tick for fights and timers.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using KBEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SnakeServer
{
    public partial class GameServer
    {
        public const int Bronze = 100, Silver = 300, Gold = 500, WinWeight4 = 600, WinWeight1 = 120, CoinsDaily = 200;
        public const int TaskFights = 3, TaskReward = 300;
        // eye1's URL in the UI package src/Resources/UI/Snake.xml: a new account's head icon.
        const string Eye1 = "ui://tmlreg1ne1";
        static readonly object[][] Products =
        {
            new object[] { "coins600", 6, 600 }, new object[] { "coins3300", 30, 3300 }, new object[] { "coins12000", 98, 12000 }
        };

        readonly ServerOptions _opt;
        readonly object _lock = new object();
        readonly Db _db;
        readonly Stopwatch _clock = Stopwatch.StartNew();
        readonly Random _rnd = new Random();
        readonly List<Session> _sessions = new List<Session>();
        readonly Dictionary<ulong, Session> _online = new Dictionary<ulong, Session>(); // account no -> session holding it
        TcpListener _listener;
        Thread _tick;
        volatile bool _running;
        int _nextId = 1;
        int _nextOrder = 1;

        /// <summary>Lines printed so far (also written to the console).</summary>
        public readonly List<string> Lines = new List<string>();
        public int Port { get; private set; }

        public GameServer(ServerOptions options)
        {
            _opt = options;
            _db = Db.Load(options.Db);
        }

        public void Start()
        {
            _listener = new TcpListener(IPAddress.Loopback, _opt.Port);
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            _running = true;
            new Thread(AcceptLoop) { IsBackground = true }.Start();
            _tick = new Thread(TickLoop) { IsBackground = true };
            _tick.Start();
            Print("server listening on 127.0.0.1:" + Port);
        }

        public void Stop()
        {
            _running = false;
            _listener.Stop();
            _tick.Join();
            lock (_lock)
            {
                foreach (var s in _sessions.ToList())
                    s.Client.Close();
                _db.Save(_opt.Db);
            }
            Print("server stopped");
        }

        void Print(string line)
        {
            lock (Lines)
                Lines.Add(line);
            Console.WriteLine(line);
        }

        double Now { get { return _clock.Elapsed.TotalSeconds; } }
        static string Today { get { return DateTime.Now.ToString("yyyy-MM-dd"); } }

        void Save()
        {
            if (_running)
                _db.Save(_opt.Db);
        }

        // ---- network ----

        void AcceptLoop()
        {
            while (_running)
            {
                TcpClient c;
                try
                {
                    c = _listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                var s = new Session { Client = c, Out = new StreamWriter(c.GetStream(), new UTF8Encoding(false)) };
                lock (_lock)
                    _sessions.Add(s);
                new Thread(() => Serve(s)) { IsBackground = true }.Start();
            }
        }

        void Serve(Session s)
        {
            try
            {
                var reader = new StreamReader(s.Client.GetStream(), Encoding.UTF8);
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (line.Trim().Length == 0)
                        continue;
                    lock (_lock)
                    {
                        try
                        {
                            Handle(s, line);
                        }
                        catch (Exception e)
                        {
                            Print("error " + s.Who + " " + e.Message + " in " + line);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            lock (_lock)
            {
                s.Closed = true;
                _sessions.Remove(s);
                if (Holds(s))
                {
                    Print("bye " + s.Who);
                    _online.Remove(s.Acc.No);
                    try
                    {
                        Release(s);
                        Save();
                    }
                    catch (Exception e)
                    {
                        Print("error " + s.Who + " " + e.Message);
                    }
                }
            }
            s.Client.Close();
        }

        void TickLoop()
        {
            while (_running)
            {
                Thread.Sleep(100);
                lock (_lock)
                {
                    try
                    {
                        Tick();
                    }
                    catch (Exception e)
                    {
                        Print("error tick " + e);
                    }
                }
            }
        }

        void Send(Session s, string type, Dictionary<string, object> fields)
        {
            s.Write(Wire.Encode(type, fields));
        }

        void SendId(Session s, string type, int id)
        {
            Send(s, type, new Dictionary<string, object> { ["id"] = id });
        }

        void Call(Session s, int id, string method, params object[] args)
        {
            Send(s, "call", new Dictionary<string, object> { ["id"] = id, ["method"] = method, ["args"] = args });
        }

        void Me(Session s, string method, params object[] args)
        {
            Call(s, s.PlayerId, method, args);
        }

        void Msg(Session s, int flag, string text)
        {
            Me(s, "OnMsg", (ushort)flag, text);
        }

        void Set(Session s, int id, Dictionary<string, object> props)
        {
            Send(s, "set", new Dictionary<string, object> { ["id"] = id, ["props"] = props });
        }

        bool Holds(Session s)
        {
            Session h;
            return s.Acc != null && _online.TryGetValue(s.Acc.No, out h) && h == s;
        }

        /// <summary>The session holding this account with a Player entity, or null.</summary>
        Session Online(ulong no)
        {
            Session h;
            return _online.TryGetValue(no, out h) && h.PlayerId != 0 ? h : null;
        }

        Account ByNo(ulong no)
        {
            return _db.Accounts.Find(a => a.No == no);
        }

        static long Int(object v)
        {
            return Convert.ToInt64(v);
        }

        // ---- requests ----

        void Handle(Session s, string line)
        {
            var m = Wire.Decode(line);
            string type = (string)m["type"];
            if (type == "createAccount" || type == "login")
            {
                Print("req " + m["name"] + " " + type + " " + m["datas"]);
                if (type == "createAccount")
                    CreateAccount(s, (string)m["name"], (string)m["password"]);
                else
                    Login(s, (string)m["name"], (string)m["password"], (string)m["datas"] ?? "");
                return;
            }
            string method = m.ContainsKey("method") ? (string)m["method"] : "";
            var args = m.ContainsKey("args") ? (List<object>)m["args"] : new List<object>();
            int id = m.ContainsKey("id") ? (int)Int(m["id"]) : 0;
            Print(("req " + s.Who + " " + type + " " + method + " " + string.Join(",", args)).Replace("\n", "\\n"));
            if (!Holds(s))
                return;
            if (type == "cell")
            {
                Cell(s, id, method, args);
                return;
            }
            if (type != "base")
                return;
            if (method == "logDeviceInfo")
            {
                MakePlayer(s, args.Count > 0 ? (string)args[0] : "{}");
                return;
            }
            if (s.PlayerId == 0)
                return;
            switch (method)
            {
                case "reqSetInfo": SetInfo(s, (int)Int(args[0]), args.Count > 1 ? (string)args[1] : ""); break;
                case "ReqHeart": Me(s, "OnHeart"); break;
                case "reqPay": Pay(s, (string)args[0]); break;
                case "reqFriends": Friends(s, (int)Int(args[0])); break;
                case "reqFriendAdd": FriendAdd(s, (ulong)Int(args[0])); break;
                case "reqFriendAddRespond": FriendRespond(s, (ulong)Int(args[0]), Int(args[1]) == 1); break;
                case "reqFriendDel": FriendDel(s, (ulong)Int(args[0])); break;
                case "reqChatSend": Chat(s, (ulong)Int(args[0]), (string)args[1]); break;
                case "reqFightWithFriend": Challenge(s, (ulong)Int(args[0]), (int)Int(args[1])); break;
                case "ReqInviteTeam": InviteTeam(s, (byte)Int(args[0]), (byte)Int(args[1]), (byte)Int(args[2]), (int)Int(args[3])); break;
                case "ReqAcceptTeam": AcceptTeam(s); break;
                case "ReqLeaveTeam": LeaveTeam(s); break;
                case "beginFight": BeginFight(s, (int)Int(args[0]), (int)Int(args[1])); break;
                default: Print("ignored " + method); break;
            }
        }

        void CreateAccount(Session s, string name, string password)
        {
            int code = 0;
            if (string.IsNullOrEmpty(name) || !name.All(char.IsAsciiLetterOrDigit))
                code = 2;
            else if (_db.Accounts.Exists(a => a.Name == name))
                code = 1;
            else
                NewAccount(name, password ?? "", false, name, Eye1);
            Send(s, "createAccountResult", new Dictionary<string, object> { ["code"] = code });
        }

        Account NewAccount(string name, string password, bool wechat, string nick, string icon)
        {
            var a = new Account { Name = name, Password = password, Wechat = wechat, Nick = nick, HeadIcon = icon, No = _db.NextNo++, Coins = 1000 };
            _db.Accounts.Add(a);
            Save();
            return a;
        }

        void Login(Session s, string name, string password, string datas)
        {
            var acc = _db.Accounts.Find(a => a.Name == name);
            if (datas.StartsWith("wechat:"))
            {
                var info = JObject.Parse(datas.Substring(7));
                string union = (string)info["unionid"];
                acc = string.IsNullOrEmpty(union) ? null : _db.Accounts.Find(a => a.Name == union);
                if (acc == null && !string.IsNullOrEmpty(union))
                {
                    string icon = (string)info["headimgurl"];
                    acc = NewAccount(union, "", true, (string)info["nickname"] ?? union, string.IsNullOrEmpty(icon) ? Eye1 : icon);
                }
            }
            else if (datas == "wechat")
            {
                if (acc != null && !acc.Wechat)
                    acc = null;
            }
            else if (datas != "needcheck" || acc == null || acc.Password != (password ?? ""))
            {
                acc = null;
            }
            if (acc == null)
            {
                Send(s, "loginFailed", new Dictionary<string, object> { ["code"] = 1 });
                return;
            }
            Session old;
            if (_online.TryGetValue(acc.No, out old) && old != s)
            {
                Print("takeover " + acc.Name);
                Release(old);
            }
            s.Acc = acc;
            s.PlayerId = 0;
            _online[acc.No] = s;
            Send(s, "create", new Dictionary<string, object> { ["id"] = _nextId++, ["class"] = "Account", ["player"] = true, ["props"] = new Dictionary<string, object>() });
        }

        /// <summary>The session lets the account go: out of its fight, team and queues.</summary>
        void Release(Session s)
        {
            LeaveSpace(s, false);
            LeaveTeam(s);
            _waiting.RemoveAll(w => w.S == s);
            s.Invite = null;
        }

        void MakePlayer(Session s, string deviceJson)
        {
            var dev = JObject.Parse(deviceJson);
            s.Version = (int?)dev["Version"] ?? 0;
            var a = s.Acc;
            if (a.LoginDay != Today)
                a.Flags |= 32 | 16;
            a.LoginDay = Today;
            if (_opt.Notice != null && _opt.Notice != a.NoticeRead)
                a.Flags |= 8;
            Save();
            s.PlayerId = _nextId++;
            var props = new Dictionary<string, object>
            {
                ["name"] = a.Nick, ["coins"] = a.Coins, ["switch"] = a.Flags, ["dieCount"] = (ushort)0, ["coinsCur"] = 0u,
                ["headIcon"] = a.HeadIcon, ["teamID"] = (byte)0, ["no"] = a.No, ["isAi"] = (byte)0, ["bodyNum"] = 0u,
                ["killNum"] = (ushort)0, ["weight"] = 0u, ["scale"] = 1f, ["speedBase"] = Speed, ["state"] = (byte)0,
                ["pid"] = (byte)0, ["controByPid"] = (byte)0
            };
            Send(s, "create", new Dictionary<string, object> { ["id"] = s.PlayerId, ["class"] = "Player", ["player"] = true, ["props"] = props });
            var products = new JArray(Products.Select(p => new JObject { ["id"] = (string)p[0], ["price"] = (int)p[1], ["coins"] = (int)p[2], ["localPrice"] = "" }));
            var info = new JObject
            {
                ["name"] = a.Nick, ["bronze"] = Bronze, ["silver"] = Silver, ["gold"] = Gold, ["winWeight4"] = WinWeight4,
                ["winWeight1"] = WinWeight1, ["coinsDaily"] = CoinsDaily, ["productInfo"] = new JObject { ["target"] = products }.ToString(Formatting.None),
                ["headIcon"] = a.HeadIcon, ["no"] = a.No, ["wcp"] = 1,
                ["newVerAddr"] = s.Version < _opt.LatestVersion ? _opt.Download : ""
            };
            Me(s, "OnPlayerInfo", info.ToString(Formatting.None));
        }

        void SetInfo(Session s, int head, string content)
        {
            var a = s.Acc;
            switch (head)
            {
                case 1:
                    var parts = content.Split('\n', StringSplitOptions.RemoveEmptyEntries);
                    int pos = int.Parse(parts[0]);
                    if (parts[1].Trim() == "1")
                        a.Flags |= 1UL << (pos - 1);
                    else
                        a.Flags &= ~(1UL << (pos - 1));
                    break;
                case 2:
                    if (content.Length > 0)
                        a.Nick = content;
                    break;
                case 3:
                    if (content.Length > 0)
                        a.HeadIcon = content;
                    break;
                case 4:
                    if (a.DailyDay != Today)
                    {
                        a.DailyDay = Today;
                        a.Coins += CoinsDaily;
                    }
                    a.Flags &= ~32UL;
                    Set(s, s.PlayerId, new Dictionary<string, object> { ["coins"] = a.Coins }); // the client clears its own flag
                    break;
                case 5:
                    a.NoticeRead = _opt.Notice;
                    Msg(s, 6, _opt.Notice ?? "");
                    break;
                case 6:
                    int n = a.FightsToday(Today);
                    bool taken = a.TaskDay == Today;
                    var task = new JObject
                    {
                        ["desc"] = taken ? "Reward taken today" : "Play " + TaskFights + " fights today: " + Math.Min(n, TaskFights) + "/" + TaskFights,
                        ["reward"] = TaskReward, ["accept"] = n >= TaskFights && !taken ? 1 : 0
                    };
                    Msg(s, 7, task.ToString(Formatting.None));
                    break;
                case 7:
                    if (a.FightsToday(Today) >= TaskFights && a.TaskDay != Today)
                    {
                        a.TaskDay = Today;
                        a.Coins += TaskReward;
                        Set(s, s.PlayerId, new Dictionary<string, object> { ["coins"] = a.Coins });
                    }
                    break;
            }
            Save();
        }

        void Pay(Session s, string productId)
        {
            if (!Products.Any(p => (string)p[0] == productId))
            {
                Msg(s, 5, "Unknown product " + productId);
                return;
            }
            // An order is made and handed to WeChat; nothing here ever reports it paid.
            string prepay = "wx" + DateTime.Now.ToString("yyyyMMddHHmmss") + (_nextOrder++).ToString("D4");
            // The app id and partner id are fixed here and the prepay id is built locally from the
            // time and a counter, whereas with WeChat Pay the prepay id is returned by WeChat when
            // an order is placed.
            var order = new JObject
            {
                ["appId"] = "wxsnakelocal", ["partnerId"] = "1000000001", ["prepayId"] = prepay,
                ["nonceStr"] = Guid.NewGuid().ToString("N"), ["timeStamp"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString()
            };
            string raw = string.Join("&", order.Properties().Select(p => p.Name + "=" + p.Value)) + "&product=" + productId + "&no=" + s.Acc.No;
            order["sign"] = Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(raw)));
            Print("order " + prepay + " " + s.Acc.No + " " + productId);
            Msg(s, 9, order.ToString(Formatting.None));
        }
    }
}
