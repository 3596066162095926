// Stand-in for UnityEngine.Application: frame rate, bundle id, language, OpenURL and Quit.
namespace UnityEngine
{
    public static class Application
    {
        // The loop paces to this; -1 (unset) runs at 60.
        public static int targetFrameRate = -1;

        public static string bundleIdentifier
        {
            get { return ProjectSettings.BundleIdentifier; }
        }

        public static SystemLanguage systemLanguage
        {
            get { return Engine.Language; }
        }

        public static void OpenURL(string url)
        {
            Engine.Log("open url: " + url);
        }

        public static void Quit()
        {
            Engine.Quit = true;
        }
    }
}
