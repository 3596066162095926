// Stand-in for the Android Java class com.unity3d.player.UnityPlayer: only its current activity.
namespace com.unity3d.player
{
    public static class UnityPlayer
    {
        /// <summary>
        /// The Android activity the plug-ins are given; nothing reads it here.
        /// </summary>
        public static object currentActivity = new object();
    }
}
