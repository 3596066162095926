// Stand-in for FairyGUI's GRoot and Stage: the 1920x1080 root component, touch target, modal wait and the UI sound switch.
using UnityEngine;

namespace FairyGUI
{
    public class GRoot : GComponent
    {
        private static GRoot _inst;

        public GObject touchTarget;
        internal bool modalWaiting;

        public static GRoot inst
        {
            get
            {
                if (_inst == null)
                    _inst = new GRoot();
                return _inst;
            }
        }

        private GRoot()
        {
            name = "GRoot";
            SetSize(1920, 1080);
        }

        internal static void Reset()
        {
            _inst = null;
            Stage.soundEnabled = true;
        }

        /// <summary>
        /// Both arguments are ignored and the root just takes the screen's pixel size, unlike
        /// FairyGUI, which scales content to the design resolution.
        /// </summary>
        public void SetContentScaleFactor(int designResolutionX, int designResolutionY)
        {
            SetSize(Screen.width, Screen.height);
        }

        public Vector2 GlobalToLocal(Vector2 pt)
        {
            return pt;
        }

        public void ShowModalWait()
        {
            modalWaiting = true;
        }

        public void CloseModalWait()
        {
            modalWaiting = false;
        }

        public void EnableSound()
        {
            Stage.soundEnabled = true;
        }

        public void DisableSound()
        {
            Stage.soundEnabled = false;
        }

        public void PlayOneShotSound(AudioClip clip)
        {
            // Only logs the clip name here; FairyGUI plays the clip.
            if (clip != null && Stage.soundEnabled)
                Engine.Log("sound: " + clip.name);
        }
    }

    public class Stage
    {
        private static Stage _inst;
        private GameObject _gameObject;
        internal static bool soundEnabled = true;

        public static Stage inst
        {
            get
            {
                if (_inst == null)
                    _inst = new Stage();
                return _inst;
            }
        }

        // The Stage's GameObject: made again when the engine has destroyed it.
        public GameObject gameObject
        {
            get
            {
                if (_gameObject == null)
                {
                    _gameObject = new GameObject("Stage");
                    _gameObject.hideFlags = HideFlags.HideInHierarchy;
                }
                return _gameObject;
            }
        }

        public void EnableSound()
        {
            soundEnabled = true;
        }

        public void DisableSound()
        {
            soundEnabled = false;
        }
    }
}
