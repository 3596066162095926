// Stand-in for the KBEngine game server: the console start.
using System;
using System.Threading;

namespace SnakeServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var server = new GameServer(ServerOptions.Parse(args));
            server.Start();
            var done = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; done.Set(); };
            done.WaitOne();
            server.Stop();
        }
    }
}
