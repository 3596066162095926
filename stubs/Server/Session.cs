// Stand-in for the KBEngine game server: one connection, and the team a player forms.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;

namespace SnakeServer
{
    public class Session
    {
        public TcpClient Client;
        public StreamWriter Out;
        public Account Acc;
        public int PlayerId;                 // the Player entity, 0 until logDeviceInfo
        public int Version;
        public Space Space;
        public Team Team;
        public TeamInvite Invite;            // the last team invite received
        public ulong Challenged;             // no of the friend this player challenged
        public bool Closed;

        public string Who { get { return Acc != null ? Acc.Name : "-"; } }

        public void Write(string line)
        {
            if (Closed)
                return;
            try
            {
                Out.Write(line + "\n");
                Out.Flush();
            }
            catch (Exception)
            {
                Closed = true;
            }
        }
    }

    public class Team
    {
        public Session Leader;
        public byte Mode, Level;
        public List<Session> Members = new List<Session>();
        public Dictionary<Session, byte> InviteTypes = new Dictionary<Session, byte>(); // 1 AA, 2 paid by the leader
    }

    public class TeamInvite
    {
        public Session From;
        public byte Mode, Level, Type;
    }
}
