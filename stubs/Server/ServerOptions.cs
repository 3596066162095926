// Stand-in for the KBEngine game server: its command-line options.
using System;

namespace SnakeServer
{
    public class ServerOptions
    {
        public int Port = 20013;                 // 0 picks a free port
        public string Db = "server-db.json";
        public int FightSeconds = 180;
        public int MatchSeconds = 5;
        public int LatestVersion;
        public string Download = "";
        public string Notice;                    // null: no notice

        public static ServerOptions Parse(string[] args)
        {
            var o = new ServerOptions();
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                string v = args[i + 1];
                switch (args[i])
                {
                    case "--port": o.Port = int.Parse(v); break;
                    case "--db": o.Db = v; break;
                    case "--fight-seconds": o.FightSeconds = int.Parse(v); break;
                    case "--match-seconds": o.MatchSeconds = int.Parse(v); break;
                    case "--latest-version": o.LatestVersion = int.Parse(v); break;
                    case "--download": o.Download = v; break;
                    case "--notice": o.Notice = v; break;
                    default: throw new ArgumentException("unknown option " + args[i]);
                }
            }
            return o;
        }
    }
}
