// Stand-in for UnityEngine.Debug: console lines `log: ...` and `error: ...`.
namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message)
        {
            Engine.Log("log: " + message);
        }

        public static void LogError(object message)
        {
            Engine.Log("error: " + message);
        }
    }
}
