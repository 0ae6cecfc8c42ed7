/*
 * Plays named background music and sound effects, and each one has its own AudioSource. Awake
 * creates a child AudioSource for each configured entry that has a clip, indexes the entries by
 * name in bgmTable or sfxTable, and passes each name and a mixer group to AudioMixerMgr. After
 * that, callers refer to sounds only by those names. Music keeps a playing flag in its AudioSet,
 * which gates PlayBgm and StopBgm. Effects have no such flag and are queried through
 * AudioSource.isPlaying. Fades are DOTween tweens on the source, and every path except one-shot
 * effects kills the source's earlier tweens first.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

[System.Serializable]
public class SoundMgr: MonoBehaviour
{
    public AudioSet[] bgms;
    public AudioSet[] sfxs;

    private static SoundMgr _instance;
    /// <summary>
    /// FindObjectOfType looks up the instance on first use and the result is cached. While no
    /// SoundMgr exists in the scene, this returns null and searches again on the next call.
    /// </summary>
    public static SoundMgr Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<SoundMgr>();
            }
            return _instance;
        }
    }

    /// <summary>
    /// Keyed by AudioSet.name and filled only in Awake. Entries without a clip never get in, so
    /// every other method treats their names as unknown.
    /// </summary>
    private Dictionary<string, AudioSet> sfxTable = new Dictionary<string, AudioSet>();
    private Dictionary<string, AudioSet> bgmTable = new Dictionary<string, AudioSet>();

    void Awake()
    {
        // Dictionary.Add throws on a repeated key, so names must be unique within bgms and within
        // sfxs.
        for (int i = 0; i < bgms.Length; i++)
        {
            if (bgms[i].clip != null)
            {
                GameObject go = new GameObject("audiosource_bgm");
                go.transform.parent = transform;
                AudioSource source = go.AddComponent<AudioSource>();
                source.clip = bgms[i].clip;
                bgms[i].audioSource = source;
                bgmTable.Add(bgms[i].name,bgms[i]);
                AudioMixerMgr.instance.AddSourceToMixer (bgms[i].name, AudioMixerGroupName.bgm);
            }
        }
        for (int i = 0; i < sfxs.Length; i++)
        {
            if (sfxs[i].clip != null)
            {
                GameObject go = new GameObject("audiosource_sfx");
                go.transform.parent = transform;
                AudioSource source = go.AddComponent<AudioSource>();
                source.clip = sfxs[i].clip;
				sfxs[i].audioSource = source;
                sfxTable.Add(sfxs[i].name,sfxs[i]);
                AudioMixerMgr.instance.AddSourceToMixer (sfxs[i].name, AudioMixerGroupName.sfx);
            }
        }

        // These names go to the mixer directly with their own groups, whether or not they appear
        // in bgms or sfxs.
        AudioMixerMgr.instance.AddSourceToMixer ("EnvironmentWind", AudioMixerGroupName.Wind);
        AudioMixerMgr.instance.AddSourceToMixer ("Leaves", AudioMixerGroupName.Leaves);
        AudioMixerMgr.instance.AddSourceToMixer ("GentleWind", AudioMixerGroupName.GentleWind);
        AudioMixerMgr.instance.AddSourceToMixer ("title", AudioMixerGroupName.Guitar);
        AudioMixerMgr.instance.AddSourceToMixer ("FastWind", AudioMixerGroupName.FastWind);
        AudioMixerMgr.instance.AddSourceToMixer ("FatBoyFootStep", AudioMixerGroupName.FatBoySound);
        AudioMixerMgr.instance.AddSourceToMixer ("FatBoyPawnDown", AudioMixerGroupName.FatBoySound);
        AudioMixerMgr.instance.AddSourceToMixer ("FatBoyJumpLantern", AudioMixerGroupName.FatBoySound);
        AudioMixerMgr.instance.AddSourceToMixer ("FatBoyJumpFloor", AudioMixerGroupName.FatBoySound);
    }

    /// <summary>
    /// Music is looked up first, so a name in both tables returns the music source. Unknown names
    /// return null.
    /// </summary>
    public AudioSource GetAudioSource(string _name)
    {
        if (bgmTable.ContainsKey(_name))
        {
            return bgmTable[_name].audioSource;
        }
        if (sfxTable.ContainsKey(_name))
        {
            return sfxTable[_name].audioSource;
        }

        return null;
    }

    /// <summary>
    /// Callers check the name first, because the indexer throws for an unknown key. Volume starts
    /// at 0, and DOFade raises it: with volume 0.8 and fadeTime 2 it climbs about 0.4 per second.
    /// DOKill drops any StopBgm fade-out, so that fade's completion callback cannot stop the
    /// restarted track.
    /// </summary>
    void _playBgm(string name,float volume, bool loop, float fadeTime = 0)
    {
        AudioSource source = bgmTable[name].audioSource;
        if (source != null)
        {
            source.volume = 0;
            source.loop = loop;
            source.DOKill();
            source.DOFade(volume, fadeTime);
            source.Play();
        }
    }

    IEnumerator _playBgmAfterTime(string name, float volume, bool loop, float waitTime, float fadeTime = 0)
    {
        // The flag is read again after the wait. If StopBgm ran in the meantime, the flag is false
        // and nothing plays.
        yield return new WaitForSeconds(waitTime);
        if (bgmTable[name].playing)
        {
            _playBgm(name, volume, loop, fadeTime);
        }
    }

    //播放BGM
    public void PlayBgm(string name,float volume, bool loop, float waitTime = 0, float fadeTime = 0)
    {
        if (!bgmTable.ContainsKey(name))
        {
            return;
        }
        if (bgmTable[name].playing)
        {
            return;
        }
        // The flag is set before any delay, so a second call during the wait returns early. For
        // example, a call with waitTime 2 and fadeTime 0.5 waits 2 seconds, then fades in over 0.5
        // seconds.
        bgmTable[name].playing = true;
        if (waitTime > 0)
        {
            StartCoroutine(_playBgmAfterTime(name,volume,loop,waitTime,fadeTime));
        }
        else
        {
            _playBgm(name,volume,loop,fadeTime);    
        }
    }

    public void StopBgm(string name,float fadeoutTime = 0)
    {
        if (!bgmTable.ContainsKey(name))
        {
            return;
        }
        
        if (!bgmTable[name].playing)
        {
            return;
        }

        // The flag drops at once, so GetBgmIsPlaying reports false while the fade-out still runs,
        // and PlayBgm can restart the track during it.
        bgmTable[name].playing = false;
        AudioSource source = bgmTable[name].audioSource;
        if (source != null)
        {
            source.DOKill();
            source.DOFade(0, fadeoutTime).OnComplete(() => {
                source.Stop();
            });
        }
    }
    
    public void SetBgmVolume(string name,float volume)
    {
        if (!bgmTable.ContainsKey(name))
        {
            return;
        }
        AudioSource source = bgmTable[name].audioSource;
        source.volume = volume;
    }

    /// <summary>
    /// Returns the flag, not AudioSource.isPlaying, so it is true during a start delay.
    /// </summary>
    public bool GetBgmIsPlaying(string name)
    {
        if (!bgmTable.ContainsKey(name))
        {
            return false;
        }
        return bgmTable[name].playing;
    }

    void _playSfx(string name, float volume, bool loop, float fadeinTime = 0)
    {
        if (!sfxTable.ContainsKey(name))
            return;

        AudioSource source = sfxTable[name].audioSource;
        if (source != null)
        {
            source.loop = loop;
            // Looping effects can fade in. A fadeinTime of exactly 0 sets the volume directly.
            if (loop)
            {
                if (fadeinTime != 0)
                {
                    source.volume = 0;
                    source.Play();
                    source.DOKill();
                    source.DOFade(volume, fadeinTime);
                }
                else
                {
                    // Killing tweens first stops a pending fade-out from lowering the volume or
                    // stopping the new loop.
                    source.DOKill();
                    source.volume = volume;
                    source.Play();
                }
            }
            else
            {
                source.volume = volume;
                // One-shots overlap on the same source. The clip plays at source.volume, with no
                // further scale.
                source.PlayOneShot(sfxTable[name].clip,1f);
            }
        }
    }

    /// <summary>
    /// StopSfx does not end this wait, so the effect still plays after waitTime.
    /// </summary>
    IEnumerator _playSfxAfterTime(string name,float volume, bool loop, float waitTime, float fadeinTime = 0)
    {
        yield return new WaitForSeconds(waitTime);
        _playSfx(name, volume, loop, fadeinTime);
    }

    //播放SFX
    public void PlaySfx(string name, float volume = 1f, bool loop = false, float waitTime = 0, float fadeinTime = 0)
    {
        if (waitTime > 0)
        {
            StartCoroutine(_playSfxAfterTime(name, volume, loop, waitTime, fadeinTime));
        }
        else
        {
            _playSfx(name, volume, loop, fadeinTime);
        }
    }

    public void SetSfxVolume(string name,float volume)
    {
        if (!sfxTable.ContainsKey(name))
            return;
        AudioSource source = sfxTable[name].audioSource;
        source.volume = volume;
    }

    public float GetSfxVolume(string name)
    {
        if (!sfxTable.ContainsKey(name))
        {
            // Unknown names log an error and return 0 instead of throwing.
            Debug.LogError("sfx not found!");
            return 0f;
        }
        AudioSource source = sfxTable[name].audioSource;
        return source.volume;
    }

    public void StopSfx(string name, float fadeoutTime = 0)
    {
        if (!sfxTable.ContainsKey(name))
        {
            return;
        }
        // With no playing flag, any source found by name is faded. The fade leaves volume at 0,
        // and each play path sets it again.
        AudioSource source = sfxTable[name].audioSource;
        if (source != null)
        {
            source.DOKill();
            source.DOFade(0, fadeoutTime).OnComplete(() => {
                source.Stop();
            });
        }
    }
   
    public bool IsSfxPlaying(string name)
    {
        if (sfxTable.ContainsKey(name))
        {
            AudioSource source = sfxTable[name].audioSource;
            return source.isPlaying;
        }
        return false;
    }
}
