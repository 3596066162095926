// Stand-in for the KBEngine game server: a fight space, its snakes and foods.
using System;
using System.Collections.Generic;
using System.Numerics;

namespace SnakeServer
{
    public class Space
    {
        public const float HalfW = 27.32f, HalfH = 15.32f;
        public int Mode, Level;
        public double EndAt;                 // 0: never (EndLess)
        public List<Snake> Snakes = new List<Snake>();
        public Dictionary<int, Food> Foods = new Dictionary<int, Food>();

        public IEnumerable<Snake> Humans()
        {
            foreach (var k in Snakes)
                if (k.Owner != null)
                    yield return k;
        }

        public Snake Find(int id)
        {
            return Snakes.Find(k => k.Id == id);
        }
    }

    public class Snake
    {
        public const float Step = 0.15f;     // path spacing: body nodes sit every second step
        public int Id;
        public byte Pid, Team, CtrlPid, State;
        public Session Owner;                // null for AI
        public string Name, Icon;
        public ulong No;
        public Vector2 Head;
        public float Angle, Target;          // degrees
        public bool Accel;
        public uint Weight, Reward;
        public ushort Kills, Deaths;
        public double InvEnd, AngryEnd, ReviveAt, NextTurn;
        public int Ticks;
        public List<Vector2> Trail = new List<Vector2>(); // head first, Step apart

        public uint BodyNum { get { return Math.Min(100u, 5 + Weight / 5); } }
        public uint Score { get { return State == 2 ? 0 : Weight; } }   // a dead snake counts 0, as its client shows it
        public float Scale { get { return 1f + Math.Min(Weight, 1000u) / 1000f; } }

        public Vector2 Node(int i)
        {
            return Trail[Math.Min(i * 2, Trail.Count - 1)];
        }
    }

    public class Food
    {
        public int Id;
        public byte Type;
        public Vector2 Pos;
        public double VanishAt;              // 0: stays until eaten
    }
}
