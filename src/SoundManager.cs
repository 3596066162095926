/*
 * A static audio helper with two switches saved in PlayerPrefs. The music switch gates looping
 * background clips, and the sound switch gates one-shot effects and FairyGUI's UI sound. Init must
 * run first so the music flag is loaded and the defaults exist. Background music reuses one
 * persistent GameObject tagged "Sound", while each effect gets its own object that is destroyed
 * after the clip length. Stopping the music fades it out with DOTween.
 */
using DG.Tweening;
using UnityEngine;

public class SoundManager
{
    static bool _musicEnable;
    public static void Init()
    {
        // On first launch both keys are written as 1, so music and sound start enabled.
        if (!PlayerPrefs.HasKey("music"))
        {
            PlayerPrefs.SetInt("music", 1);
            PlayerPrefs.SetInt("sound", 1);
        }
        _musicEnable = PlayerPrefs.GetInt("music") == 1;
        if (PlayerPrefs.GetInt("sound") != 1)
        {
            FairyGUI.Stage.inst.DisableSound();
        }
    }

    public static bool MusicEnable
    {
        get { return _musicEnable; }
        set
        {
            _musicEnable = value;
            if (value)
            {
                PlayerPrefs.SetInt("music", 1);
            }
            else
            {
                PlayerPrefs.SetInt("music", 0);
                // Turning music off destroys every object tagged "Sound", including the looping
                // source; _loopSource then tests false as a destroyed Unity object, so the next
                // music play builds a new one.
                GameObject[] music = GameObject.FindGameObjectsWithTag("Sound");
                foreach (var o in music)
                {
                    Object.Destroy(o);
                }
            }
        }
    }

    public static bool SoundEnable
    {
        // Read from PlayerPrefs on every access rather than cached.
        get { return PlayerPrefs.GetInt("sound") == 1; }
        set
        {
            if (value)
            {
                PlayerPrefs.SetInt("sound", 1);
                FairyGUI.Stage.inst.EnableSound();
            }
            else
            {
                PlayerPrefs.SetInt("sound", 0);
                FairyGUI.Stage.inst.DisableSound();
            }
        }
    }

    private static GameObject _loopSource;

    /// <summary>
    /// 播放声音，循环时作为背景音乐
    /// </summary>
    public static void PlaySound(AudioClip clip, bool loop = true, float volume = 1)
    {
        if (clip == null)
        {
            return;
        }

        // Looping clips count as music and one-shot clips as effects; each is dropped while its
        // switch is off.
        if (loop && !MusicEnable)
        {
            return;
        }

        if (!loop && !SoundEnable)
        {
            return;
        }

        if (loop)
        {
            if (!_loopSource)
            {
                _loopSource = new GameObject("sound");
                _loopSource.tag = "Sound";
                AudioSource audioS = _loopSource.AddComponent<AudioSource>();
                Play(clip, loop, volume, audioS);
            }
            else
            {
                AudioSource audioS = _loopSource.GetComponent<AudioSource>();
                // A stop's fade still running would silence and clear this clip.
                audioS.DOKill();
                Play(clip, loop, volume, audioS);
            }
        }
        else
        {
            GameObject source = new GameObject("sound");
            // The lowercase tag differs from the music tag "Sound", so the search in MusicEnable
            // does not pick these objects up.
            source.tag = "sound";
            AudioSource audioS = source.AddComponent<AudioSource>();
            Play(clip, loop, volume, audioS);
            // The object is removed after the clip's length in seconds.
            Object.Destroy(source, clip.length);
        }
    }

    private static void Play(AudioClip clip, bool loop, float volume, AudioSource audioS)
    {
        audioS.clip = clip;
        audioS.loop = loop;
        audioS.volume = volume;
        audioS.Play();
    }

    /// <summary>
    /// 播放背景音效
    /// </summary>
    public static void PlayBackGroundMusic(string bundleName)
    {
        // Loads by Resources path; a missing clip comes back null, and PlaySound then does
        // nothing.
        AudioClip clip = Resources.Load<AudioClip>(bundleName);
        PlaySound(clip);
    }

    /// <summary>
    /// 停止播放背景音效
    /// </summary>
    internal static void StopBackGroundMusic()
    {
        if (_loopSource)
        {
            AudioSource audioS = _loopSource.GetComponent<AudioSource>();
            // Fades to volume 0 over 0.2 s and then clears the clip, unless new music starts first.
            // The volume stays 0 until Play sets it again.
            audioS.DOFade(0, 0.2f).OnComplete(() => { audioS.clip = null; });
        }
    }
}
