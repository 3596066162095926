// Stand-in for UnityEngine.AudioSource: Play prints `music: NAME` (nothing is heard).
namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }

        public bool loop { get; set; }

        public float volume { get; set; } = 1;

        public void Play()
        {
            if (clip != null && enabled)
            {
                Engine.Log("music: " + clip.name);
            }
        }
    }
}
