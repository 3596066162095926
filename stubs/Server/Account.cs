// Stand-in for the KBEngine game server: an account as kept in the db file, and the file.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace SnakeServer
{
    public class Account
    {
        public string Name;
        public string Password;
        public bool Wechat;
        public string Nick;
        public string HeadIcon;
        public ulong No;
        public uint Coins;
        public ulong Flags;
        public string LoginDay;              // last login day, yyyy-MM-dd
        public string NoticeRead;            // the notice this account last read
        public string DailyDay;              // day the daily coins were taken
        public string TaskDay;               // day the task reward was taken
        public string FightDay;              // day Fights counts
        public int Fights;
        public List<ulong> Friends = new List<ulong>();
        public List<ulong> Invites = new List<ulong>();                             // friend requests to this account
        public Dictionary<ulong, List<string>> Chats = new Dictionary<ulong, List<string>>(); // chats waiting, by sender

        public int FightsToday(string today)
        {
            return FightDay == today ? Fights : 0;
        }
    }

    public class Db
    {
        public ulong NextNo = 100001;
        public List<Account> Accounts = new List<Account>();

        public static Db Load(string path)
        {
            return File.Exists(path) ? JsonConvert.DeserializeObject<Db>(File.ReadAllText(path)) : new Db();
        }

        public void Save(string path)
        {
            string tmp = path + ".tmp";
            File.WriteAllText(tmp, JsonConvert.SerializeObject(this, Formatting.Indented));
            File.Move(tmp, path, true);
        }
    }
}
