// Stand-in for UnityEngine.AudioSource: Play, or enabling it with a clip, prints `music: NAME`;
// disabling it while it plays prints `music: stop NAME` (nothing is heard).
namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        private bool _playing;

        public AudioClip clip { get; set; }

        public bool loop { get; set; }

        public float volume { get; set; } = 1;

        public override bool enabled
        {
            get { return base.enabled; }
            set
            {
                base.enabled = value;
                if (value && !_playing)
                {
                    Play();
                }
                else if (!value && _playing)
                {
                    _playing = false;
                    Engine.Log("music: stop " + clip.name);
                }
            }
        }

        public void Play()
        {
            if (clip != null && enabled)
            {
                _playing = true;
                Engine.Log("music: " + clip.name);
            }
        }
    }
}
