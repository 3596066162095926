// Stand-in for UnityEngine.Debug: console lines `error: ...`.
namespace UnityEngine
{
    public static class Debug
    {
        public static void LogError(object message)
        {
            Engine.Log("error: " + message);
        }
    }
}
