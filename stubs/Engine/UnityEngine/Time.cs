// Stand-in for UnityEngine.Time: real seconds, taken at the start of each frame.
namespace UnityEngine
{
    public static class Time
    {
        public static float time
        {
            get { return Engine.FrameTime; }
        }

        public static float deltaTime
        {
            get { return Engine.DeltaTime; }
        }

        public static float realtimeSinceStartup
        {
            get { return Engine.Now; }
        }
    }
}
