// Stand-in for UnityEngine.Social: a local platform whose user signs in at once and whose score reports print `social: score N board B`.
using System;

namespace UnityEngine
{
    public static class Social
    {
        private static LocalUser _user = new LocalUser();

        public static object Active
        {
            get { return _user; }
        }

        public static LocalUser localUser
        {
            get { return _user; }
        }

        public static void ReportScore(long score, string board, Action<bool> callback)
        {
            Engine.Log("social: score " + score + " board " + board);
            if (callback != null)
            {
                callback(true);
            }
        }

        internal static void Reset()
        {
            _user = new LocalUser();
        }

        public sealed class LocalUser
        {
            public bool authenticated { get; private set; }

            public void Authenticate(Action<bool> callback)
            {
                authenticated = true;
                callback(true);
            }
        }
    }
}
