// Stand-in for the KBEngine game server: matching, fight spaces and their simulation (10 Hz).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;

namespace SnakeServer
{
    public partial class GameServer
    {
        const float Speed = 4.5f, MaxTurn = 30f;
        const uint StartWeight = 15;
        const int FoodCount = 80;
        static readonly uint[] FoodWeight = { 0, 1, 2, 3, 5 };
        static readonly string[] AiNames =
        {
            "Slither", "Noodle", "Viper", "Zigzag", "Pepper", "Mamba", "Comet", "Biscuit", "Wiggles", "Rocket", "Cobra", "Pickle"
        };

        class Waiter
        {
            public Session S;
            public int Level;
            public double Until;
        }

        readonly List<Waiter> _waiting = new List<Waiter>();
        readonly List<Space> _spaces = new List<Space>();
        readonly List<KeyValuePair<Session, int>> _destroyLater = new List<KeyValuePair<Session, int>>();
        readonly List<Session> _coinsLater = new List<Session>();   // coins set once the fight's entities are gone
        int _nextFood = 1;

        static uint Fee(int level)
        {
            return level == 1 ? (uint)Bronze : level == 2 ? (uint)Silver : level == 3 ? (uint)Gold : 0u;
        }

        static short Milli(float v)
        {
            return (short)Math.Clamp(Math.Round(v * 1000), short.MinValue, short.MaxValue);
        }

        static Vector2 Dir(float degrees)
        {
            double r = degrees * Math.PI / 180;
            return new Vector2((float)Math.Cos(r), (float)Math.Sin(r));
        }

        float Rand(float a, float b)
        {
            return a + (float)_rnd.NextDouble() * (b - a);
        }

        void Bcast(Space sp, Action<Session> send)
        {
            foreach (var k in sp.Humans())
                send(k.Owner);
        }

        // ---- starting ----

        /// <summary>In a fight: has a Space and its snake there is not dead (a dead one went home).</summary>
        static bool InFight(Session s)
        {
            return s.Space != null && s.Space.Find(s.PlayerId)?.State != 2;
        }

        void BeginFight(Session s, int mode, int level)
        {
            if (s.Space != null && !InFight(s))
                LeaveSpace(s, true);   // a dead player's beginFight means it went home from that fight
            if (s.Space != null || _waiting.Any(w => w.S == s))
                return;
            if (mode == 4)
            {
                JoinEndless(s);
                return;
            }
            if (mode == 3)
            {
                if (s.Acc.Coins < Fee(level))
                {
                    Msg(s, 5, "Not enough coins for the entry fee");
                    return;
                }
                var other = _waiting.FirstOrDefault(w => w.Level == level && Holds(w.S) && w.S.Space == null);
                if (other == null)
                {
                    _waiting.Add(new Waiter { S = s, Level = level, Until = Now + _opt.MatchSeconds });
                    return;
                }
                _waiting.Remove(other);
                if (Collect(level, new List<Session> { other.S, s }, null, s))
                    StartFight(3, level, new List<Session> { other.S, s });
                return;
            }
            if (mode != 1 && mode != 2)
                return;
            var team = s.Team;
            var players = team == null ? new List<Session> { s } : team.Members.Where(m => !InFight(m)).ToList();
            if (team != null && level == 0)
                level = team.Level;
            if (!Collect(level, players, team, s))
                return;
            foreach (var m in players)
            {
                m.Team = null;
                _waiting.RemoveAll(w => w.S == m);
            }
            StartFight(mode, level, players);
        }

        /// <summary>Entry fees: each pays its own (AA), or the leader pays for those it invited with Pay.</summary>
        bool Collect(int level, List<Session> players, Team team, Session starter)
        {
            var due = new Dictionary<Session, uint>();
            foreach (var m in players)
            {
                byte type;
                var payer = team != null && team.InviteTypes.TryGetValue(m, out type) && type == 2 && players.Contains(team.Leader) ? team.Leader : m;
                due[payer] = (due.ContainsKey(payer) ? due[payer] : 0) + Fee(level);
            }
            foreach (var d in due)
            {
                if (d.Key.Acc.Coins < d.Value)
                {
                    Msg(starter, 5, d.Key == starter ? "Not enough coins for the entry fee" : d.Key.Acc.Nick + " has not enough coins for the entry fee");
                    return false;
                }
            }
            foreach (var d in due)
                d.Key.Acc.Coins -= d.Value;
            return true;
        }

        void StartFight(int mode, int level, List<Session> players)
        {
            var sp = new Space { Mode = mode, Level = level, EndAt = Now + _opt.FightSeconds };
            foreach (var p in players)
            {
                LeaveSpace(p, true);
                AddSnake(sp, p, (byte)(mode == 2 ? 1 : mode == 3 ? players.IndexOf(p) + 1 : 0));
            }
            if (mode == 1)
            {
                while (sp.Snakes.Count < 10)
                    AddSnake(sp, null, 0);
            }
            else if (mode == 2)
            {
                for (byte t = 1; t <= 3; t++)
                {
                    while (sp.Snakes.Count(k => k.Team == t) < 4)
                        AddSnake(sp, null, t);
                }
            }
            Open(sp);
            Print("fight mode " + mode + " level " + level + ": " + string.Join(",", players.Select(p => p.Who)));
        }

        void JoinEndless(Session s)
        {
            var sp = _spaces.FirstOrDefault(x => x.Mode == 4);
            if (sp == null)
            {
                sp = new Space { Mode = 4 };
                AddSnake(sp, s, 0);
                for (int i = 0; i < 5; i++)
                    AddSnake(sp, null, 0);
                Open(sp);
                return;
            }
            var k = AddSnake(sp, s, 0);
            foreach (var o in sp.Humans())
            {
                if (o != k)
                    Show(o.Owner, k);
            }
            Enter(sp, k);
        }

        void Open(Space sp)
        {
            var humans = sp.Humans().ToList();
            int i = 0;
            foreach (var k in sp.Snakes)
                k.CtrlPid = k.Owner != null ? k.Pid : humans[i++ % humans.Count].Pid;
            for (int f = 0; f < FoodCount; f++)
                AddFood(sp, RandomFoodType(), new Vector2(Rand(-Space.HalfW + 1, Space.HalfW - 1), Rand(-Space.HalfH + 1, Space.HalfH - 1)), 0);
            _spaces.Add(sp);
            foreach (var k in humans)
                Enter(sp, k);
        }

        Snake AddSnake(Space sp, Session s, byte team)
        {
            byte pid = 1;
            while (sp.Snakes.Any(k => k.Pid == pid))
                pid++;
            var n = new Snake { Pid = pid, Team = team, Owner = s };
            if (s != null)
            {
                n.Id = s.PlayerId;
                n.Name = s.Acc.Nick;
                n.Icon = s.Acc.HeadIcon;
                n.No = s.Acc.No;
                n.CtrlPid = pid;
                s.Space = sp;
            }
            else
            {
                n.Id = _nextId++;
                var free = AiNames.Where(a => !sp.Snakes.Any(k => k.Name == a)).ToList();
                n.Name = free.Count > 0 ? free[_rnd.Next(free.Count)] : "Snake" + pid;
                n.Icon = Eye1;
                var h = sp.Humans().FirstOrDefault();
                n.CtrlPid = h != null ? h.Pid : (byte)0;
            }
            Place(n);
            sp.Snakes.Add(n);
            return n;
        }

        /// <summary>A fresh snake: somewhere inside the map, heading inwards, invincible for 3 s.</summary>
        void Place(Snake k)
        {
            k.Head = new Vector2(Rand(-22, 22), Rand(-10, 10));
            k.Angle = k.Target = (float)(Math.Atan2(-k.Head.Y, -k.Head.X) * 180 / Math.PI) + Rand(-40, 40);
            k.Weight = StartWeight;
            k.State = 1;
            k.InvEnd = Now + 3;
            k.Accel = false;
            k.AngryEnd = 0;
            k.Trail.Clear();
            var back = -Dir(k.Angle) * Snake.Step;
            for (int i = 0; i < k.BodyNum * 2 + 20; i++)
                k.Trail.Add(k.Head + back * i);
        }

        /// <summary>A snake's props; its owner's own Player gets the fight props alone (a coins set redoes the main screen once per Player entity).</summary>
        Dictionary<string, object> Props(Snake k, byte state, bool own)
        {
            var p = new Dictionary<string, object>
            {
                ["dieCount"] = k.Deaths, ["coinsCur"] = k.Reward, ["teamID"] = k.Team, ["bodyNum"] = k.BodyNum, ["killNum"] = k.Kills,
                ["weight"] = k.Weight, ["scale"] = k.Scale, ["speedBase"] = Speed, ["state"] = state, ["pid"] = k.Pid, ["controByPid"] = k.CtrlPid
            };
            if (!own)
            {
                p["name"] = k.Name;
                p["headIcon"] = k.Icon;
                p["no"] = k.No;
                p["isAi"] = (byte)(k.Owner == null ? 1 : 0);
            }
            return p;
        }

        /// <summary>A player's own Player gets its fight props and enters the space; the others and the foods are shown to it.</summary>
        void Enter(Space sp, Snake k)
        {
            var s = k.Owner;
            Set(s, k.Id, Props(k, k.State, true));
            if (sp.EndAt > 0)
                Me(s, "OnLeftTime", (ushort)Math.Max(0, Math.Round(sp.EndAt - Now)));
            SendId(s, "enterSpace", k.Id);
            foreach (var o in sp.Snakes)
            {
                if (o != k)
                    Show(s, o);
            }
            Me(s, "OnCreateFoods", FoodList(sp.Foods.Values));
        }

        void Show(Session s, Snake o)
        {
            if (_destroyLater.Remove(new KeyValuePair<Session, int>(s, o.Id)))
                SendId(s, "destroy", o.Id);
            // The client asks a snake's positions when its state leaves Nomal (0), so a snake in
            // state 0 is created as Invincible and set to 0 once in the world.
            Send(s, "create", new Dictionary<string, object>
            {
                ["id"] = o.Id, ["class"] = o.Owner == null ? "AiPlayer" : "Player", ["player"] = false, ["props"] = Props(o, o.State == 0 ? (byte)1 : o.State, false)
            });
            SendId(s, "enterWorld", o.Id);
            if (o.State == 0)
                Set(s, o.Id, new Dictionary<string, object> { ["state"] = (byte)0 });
        }

        /// <summary>
        /// leaveWorld now, destroy on the next tick: the client's leave-world event is queued and
        /// its handler would be dropped by a destroy in the same frame.
        /// </summary>
        void Remove(Session s, int id)
        {
            SendId(s, "leaveWorld", id);
            _destroyLater.Add(new KeyValuePair<Session, int>(s, id));
        }

        /// <summary>Takes the player's snake out of its space; with notify its own client leaves the space too.</summary>
        void LeaveSpace(Session s, bool notify)
        {
            var sp = s.Space;
            if (sp == null)
                return;
            s.Space = null;
            var k = sp.Find(s.PlayerId);
            if (k != null)
            {
                sp.Snakes.Remove(k);
                Bcast(sp, o => Remove(o, k.Id));
                if (notify)
                {
                    SendId(s, "leaveSpace", k.Id);
                    foreach (var o in sp.Snakes)
                        Remove(s, o.Id);
                }
            }
            var humans = sp.Humans().ToList();
            if (humans.Count == 0)
            {
                _spaces.Remove(sp);
                return;
            }
            int i = 0;
            foreach (var ai in sp.Snakes.Where(a => a.Owner == null && !humans.Any(h => h.Pid == a.CtrlPid)))
            {
                ai.CtrlPid = humans[i++ % humans.Count].Pid;
                Bcast(sp, o => Set(o, ai.Id, new Dictionary<string, object> { ["controByPid"] = ai.CtrlPid }));
            }
        }

        // ---- foods ----

        byte RandomFoodType()
        {
            double r = _rnd.NextDouble();
            return (byte)(r < 0.55 ? 1 : r < 0.8 ? 2 : r < 0.95 ? 3 : 4);
        }

        Food AddFood(Space sp, byte type, Vector2 pos, double vanishAt)
        {
            pos = Vector2.Clamp(pos, new Vector2(-Space.HalfW + 0.5f, -Space.HalfH + 0.5f), new Vector2(Space.HalfW - 0.5f, Space.HalfH - 0.5f));
            var f = new Food { Id = _nextFood++, Type = type, Pos = pos, VanishAt = vanishAt };
            sp.Foods[f.Id] = f;
            return f;
        }

        static List<object> FoodList(IEnumerable<Food> foods)
        {
            return foods.Select(f => (object)new Dictionary<string, object>
            {
                ["id"] = f.Id, ["type"] = f.Type, ["x"] = Milli(f.Pos.X), ["y"] = Milli(f.Pos.Y)
            }).ToList();
        }

        // ---- requests on snakes ----

        void Cell(Session s, int id, string method, List<object> args)
        {
            var sp = s.Space;
            if (sp == null)
                return;
            var me = sp.Find(s.PlayerId);
            var k = sp.Find(id);
            switch (method)
            {
                case "ReqPositions":
                    var t = sp.Find((int)Int(args[0]));
                    if (t != null && t.State != 2)
                    {
                        var pos = new List<object>();
                        for (int i = 0; i < t.BodyNum; i++)
                        {
                            pos.Add(Milli(t.Node(i).X));
                            pos.Add(Milli(t.Node(i).Y));
                        }
                        Me(s, "OnSetPositions", t.Id, pos);
                    }
                    break;
                case "ReqUpdateAccel":
                    if (me != null)
                        me.Accel = Int(args[0]) == 1 && me.State != 2 && me.Weight > StartWeight - 5;
                    break;
                case "ReqRelive":
                    if (me != null && me.State == 2 && sp.Mode != 4)
                        Respawn(sp, me);
                    break;
                case "ReqUpdateAngle":
                    if (k != null && (k == me || k.Owner == null) && k.State != 2)
                    {
                        k.Target = Int(args[0]) * 2;
                        if (k.Owner == null)
                            k.NextTurn = Now + 1;
                    }
                    break;
                case "ReqEatFood":
                    if (k != null)
                        Eat(sp, k, (int)Int(args[0]));
                    break;
                case "CollideWithOther":
                    if (k != null)
                        Collide(sp, k, (int)Int(args[0]), Int(args[1]) == 1);
                    break;
                default:
                    Print("ignored " + method);
                    break;
            }
        }

        void Eat(Space sp, Snake k, int foodId)
        {
            Food f;
            if (k.State == 2 || !sp.Foods.TryGetValue(foodId, out f))
                return;
            sp.Foods.Remove(foodId);
            k.Weight += FoodWeight[f.Type];
            Bcast(sp, o =>
            {
                Call(o, k.Id, "OnEatFoods", foodId);
                Set(o, k.Id, new Dictionary<string, object> { ["weight"] = k.Weight, ["bodyNum"] = k.BodyNum, ["scale"] = k.Scale });
            });
            if (f.Type == 4)
            {
                if (k.AngryEnd == 0)
                    Bcast(sp, o => Call(o, k.Id, "OnAngry", (byte)1));
                k.AngryEnd = Now + 5;
            }
            if (f.VanishAt == 0)
            {
                var n = AddFood(sp, RandomFoodType(), new Vector2(Rand(-Space.HalfW + 1, Space.HalfW - 1), Rand(-Space.HalfH + 1, Space.HalfH - 1)), 0);
                Bcast(sp, o => Me(o, "OnCreateFoods", FoodList(new[] { n })));
            }
        }

        void Collide(Space sp, Snake k, int otherId, bool wall)
        {
            if (k.State != 0)
                return;
            Snake other = null;
            if (!wall)
            {
                other = sp.Find(otherId);
                if (other == null || other == k || other.State != 0 || (k.Team != 0 && k.Team == other.Team))
                    return;
                other.Kills++;
            }
            // Dies: its body turns into foods that vanish after a while.
            k.State = 2;
            k.Deaths++;
            k.Accel = false;
            k.AngryEnd = 0;
            k.ReviveAt = Now + 3;
            var foods = new List<Food>();
            for (int i = 0; i < k.BodyNum; i++)
                foods.Add(AddFood(sp, 2, k.Node(i) + new Vector2(Rand(-0.1f, 0.1f), Rand(-0.1f, 0.1f)), Now + 15));
            Bcast(sp, o =>
            {
                Set(o, k.Id, new Dictionary<string, object> { ["state"] = (byte)2, ["dieCount"] = k.Deaths });
                if (other != null)
                    Set(o, other.Id, new Dictionary<string, object> { ["killNum"] = other.Kills });
                Me(o, "OnCreateFoods", FoodList(foods));
            });
            Print("dead " + k.Name + (other != null ? " by " + other.Name : " at the wall"));
            if (sp.Mode == 4 && k.Owner != null)
            {
                CountFight(k.Owner.Acc);
                LeaveSpace(k.Owner, true);
                Save();
            }
        }

        void Respawn(Space sp, Snake k)
        {
            Place(k);
            Bcast(sp, o => Set(o, k.Id, new Dictionary<string, object>
            {
                ["weight"] = k.Weight, ["bodyNum"] = k.BodyNum, ["scale"] = k.Scale, ["state"] = k.State
            }));
        }

        // ---- the tick ----

        void Tick()
        {
            double now = Now;
            foreach (var d in _destroyLater)
                SendId(d.Key, "destroy", d.Value);
            _destroyLater.Clear();
            foreach (var s in _coinsLater.Where(Holds))
                Set(s, s.PlayerId, new Dictionary<string, object> { ["coins"] = s.Acc.Coins });
            _coinsLater.Clear();
            foreach (var w in _waiting.Where(w => now >= w.Until).ToList())
            {
                _waiting.Remove(w);
                if (Holds(w.S))
                    Msg(w.S, 8, "");
            }
            foreach (var sp in _spaces.ToList())
                TickSpace(sp, now);
        }

        void TickSpace(Space sp, double now)
        {
            var moves = new List<object>();
            foreach (var k in sp.Snakes.ToList())
            {
                if (k.State == 2)
                {
                    if (k.Owner == null && now >= k.ReviveAt)
                        Respawn(sp, k);
                    continue;
                }
                if (k.State == 1 && now >= k.InvEnd)
                {
                    k.State = 0;
                    Bcast(sp, o => Set(o, k.Id, new Dictionary<string, object> { ["state"] = (byte)0 }));
                }
                if (k.AngryEnd > 0 && now >= k.AngryEnd)
                {
                    k.AngryEnd = 0;
                    Bcast(sp, o => Call(o, k.Id, "OnAngry", (byte)0));
                }
                if (k.Owner == null)
                    Steer(k, now);
                moves.Add(Move(k));
                if (k.Accel && ++k.Ticks % 5 == 0)
                {
                    // Speeding costs weight, down to a short snake.
                    k.Weight--;
                    k.Accel = k.Weight > StartWeight - 5;
                    Bcast(sp, o => Set(o, k.Id, new Dictionary<string, object> { ["weight"] = k.Weight, ["bodyNum"] = k.BodyNum, ["scale"] = k.Scale }));
                }
            }
            if (moves.Count > 0)
                Bcast(sp, o => Me(o, "OnUpdatePos", moves));
            var gone = sp.Foods.Values.Where(f => f.VanishAt > 0 && now >= f.VanishAt).Select(f => f.Id).ToList();
            if (gone.Count > 0)
            {
                foreach (int id in gone)
                    sp.Foods.Remove(id);
                Bcast(sp, o => Me(o, "OnVanishFoods", gone));
            }
            if (sp.Mode != 4 && _spaces.Contains(sp) && (now >= sp.EndAt || Won(sp)))
                EndFight(sp);
        }

        void Steer(Snake k, double now)
        {
            if (now >= k.NextTurn)
            {
                k.Target = k.Angle + Rand(-60, 60);
                k.NextTurn = now + Rand(1, 3);
            }
            var h = k.Head;
            if ((Math.Abs(h.X) > Space.HalfW - 3 || Math.Abs(h.Y) > Space.HalfH - 3) && Vector2.Dot(Dir(k.Target), h) > 0)
            {
                k.Target = (float)(Math.Atan2(-h.Y, -h.X) * 180 / Math.PI) + Rand(-30, 30);
                k.NextTurn = now + 1.5;
            }
        }

        /// <summary>One tick of movement; the head's path is kept in steps of Snake.Step, as the client lays it.</summary>
        Dictionary<string, object> Move(Snake k)
        {
            float diff = ((k.Target - k.Angle) % 360 + 540) % 360 - 180;
            k.Angle += Math.Clamp(diff, -MaxTurn, MaxTurn);
            float speed = Speed * (k.Accel ? 2 : 1) * (k.AngryEnd > 0 ? 1.5f : 1);
            var next = k.Head + Dir(k.Angle) * speed * 0.1f;
            if (Math.Abs(next.X) > Space.HalfW - 0.1f)
            {
                next.X = Math.Clamp(next.X, -Space.HalfW + 0.1f, Space.HalfW - 0.1f);
                k.Angle = k.Target = 180 - k.Angle;
            }
            if (Math.Abs(next.Y) > Space.HalfH - 0.1f)
            {
                next.Y = Math.Clamp(next.Y, -Space.HalfH + 0.1f, Space.HalfH - 0.1f);
                k.Angle = k.Target = -k.Angle;
            }
            int z = Math.Clamp((int)Math.Round(Vector2.Distance(k.Head, next) / Snake.Step), 1, 255);
            for (int j = 1; j <= z; j++)
                k.Trail.Insert(0, Vector2.Lerp(k.Head, next, j / (float)z));
            k.Head = next;
            int keep = (int)k.BodyNum * 2 + 20;
            if (k.Trail.Count > keep)
                k.Trail.RemoveRange(keep, k.Trail.Count - keep);
            return new Dictionary<string, object> { ["id"] = k.Pid, ["x"] = Milli(next.X), ["y"] = Milli(next.Y), ["z"] = (byte)z };
        }

        // ---- the end ----

        bool Won(Space sp)
        {
            if (sp.Mode == 3)
                return sp.Snakes.Any(k => k.Score >= WinWeight1);
            if (sp.Mode == 2)
                return sp.Snakes.GroupBy(k => k.Team).Any(g => g.Sum(k => (long)k.Score) >= WinWeight4);
            return false;
        }

        void CountFight(Account a)
        {
            if (a.FightDay != Today)
            {
                a.FightDay = Today;
                a.Fights = 0;
            }
            a.Fights++;
        }

        void EndFight(Space sp)
        {
            uint fee = Fee(sp.Level);
            var teams = sp.Snakes.GroupBy(k => k.Team).OrderByDescending(g => g.Sum(k => (long)k.Score)).Select(g => g.Key).ToList();
            var ranked = sp.Snakes.OrderBy(k => sp.Mode == 2 ? teams.IndexOf(k.Team) : 0)
                .ThenByDescending(k => k.Score).ThenByDescending(k => k.Kills).ToList();
            // Rewards: race 3, 2, 1 fees to the first three; 1v1 the winner takes both fees; team fight 2 fees each to the first team, 1 to the second.
            for (int i = 0; i < ranked.Count; i++)
            {
                var k = ranked[i];
                if (sp.Mode == 1)
                    k.Reward = i < 3 ? fee * (uint)(3 - i) : 0;
                else if (sp.Mode == 3)
                    k.Reward = i == 0 ? fee * 2 : 0;
                else
                    k.Reward = fee * (uint)Math.Max(0, 2 - teams.IndexOf(k.Team));
            }
            var humans = sp.Humans().ToList();
            foreach (var k in humans)
            {
                k.Owner.Acc.Coins += k.Reward;
                CountFight(k.Owner.Acc);
            }
            foreach (var k in humans)
            {
                var s = k.Owner;
                foreach (var o in sp.Snakes)
                {
                    var props = new Dictionary<string, object> { ["coinsCur"] = o.Reward };
                    if (o == k && k.State == 1)
                        props["state"] = (byte)0;
                    Set(s, o.Id, props);
                }
                Me(s, "OnFightEnd");
            }
            var win = ranked[0];
            string text = sp.Mode == 2 ? win.Name + "'s team won the team fight!" : win.Name + (sp.Mode == 3 ? " won the 1v1 fight!" : " won the race!");
            foreach (var o in _online.Values.Where(o => o.PlayerId != 0).ToList())
                Msg(o, 4, text);
            foreach (var k in humans.Where(k => sp.Mode == 2 ? k.Team == win.Team : k == win))
                Msg(k.Owner, 6, "You won! Reward: " + k.Reward + " coins");
            foreach (var k in humans)
            {
                SendId(k.Owner, "leaveSpace", k.Id);
                foreach (var o in sp.Snakes)
                {
                    if (o != k)
                        Remove(k.Owner, o.Id);
                }
                k.Owner.Space = null;
                _coinsLater.Add(k.Owner);
            }
            _spaces.Remove(sp);
            Print("fight end mode " + sp.Mode + ": " + string.Join(", ", ranked.Select(k => k.Name + " " + k.Score + " +" + k.Reward)));
            Save();
        }
    }
}
