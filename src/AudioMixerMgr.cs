/*
 * Connects named sound sources to mixer groups, blends between two mixer snapshots, and sets
 * exposed mixer parameters for wind effects. AddSourceToMixer and RemoveSourceFromMixer look up an
 * AudioSource by key through SoundMgr; if none is found, they log an error and stop, otherwise
 * they set or clear its output group. AudioMix picks the serialized snapshot that matches the enum
 * and starts a timed transition to it.
 */
using UnityEngine;
using UnityEngine.Audio;
using System.Collections;

public enum AudioMixerGroupName {
    Guitar,
    Wind,
    FastWind,
	Lake,
	sfx,
	bgm,
	Leaves,
    GentleWind,
    FatBoySound
}

public enum AudioMixerSnapshotName {
    Normal,
    Dream
}

public class AudioMixerMgr : PELTARO.SingletonMonoBehaviourClass<AudioMixerMgr> {

    public AudioMixer mixer;

    public AudioMixerGroup guitarGroup;
    public AudioMixerGroup windGroup;
	public AudioMixerGroup fastWindGroup;
	public AudioMixerGroup lakeGroup;
	public AudioMixerGroup leavesGroup;
    public AudioMixerGroup gentleWindGroup;
    public AudioMixerGroup sfxGroup;
    public AudioMixerGroup bgmGroup;
    public AudioMixerGroup fatboySoundGroup;

    public AudioMixerSnapshot normal;
    public AudioMixerSnapshot dream;

    float fastWindWeight;
    float fastWindTargetWeight;

    /// <summary>
    /// Routes the source to the group field that matches the enum value; if that field is
    /// unassigned, the output is set to null.
    /// </summary>
    public void AddSourceToMixer(string _audioSource, AudioMixerGroupName _groupName) {
        var _source = SoundMgr.Instance.GetAudioSource(_audioSource);
        if (_source == null) {
            Debug.LogError("No AudioSource Found. AudioMixerMgr");
            return;
        }

        switch (_groupName) {
            case AudioMixerGroupName.Guitar:
                _source.outputAudioMixerGroup = guitarGroup;
                break;
            case AudioMixerGroupName.Wind:
                _source.outputAudioMixerGroup = windGroup;
                break;
            case AudioMixerGroupName.FastWind:
                _source.outputAudioMixerGroup = fastWindGroup;
                break;
			case AudioMixerGroupName.Lake:
				_source.outputAudioMixerGroup = lakeGroup;
				break;
		case AudioMixerGroupName.sfx:
				_source.outputAudioMixerGroup = sfxGroup;
				break;
			case AudioMixerGroupName.bgm:
				_source.outputAudioMixerGroup = bgmGroup;
				break;
			case AudioMixerGroupName.Leaves:
				_source.outputAudioMixerGroup = leavesGroup;
				break;
            case AudioMixerGroupName.GentleWind:
                _source.outputAudioMixerGroup = gentleWindGroup;
                break;
            case AudioMixerGroupName.FatBoySound:
                _source.outputAudioMixerGroup = fatboySoundGroup;
                break;
        }
    }

    public void RemoveSourceFromMixer(string _audioSource) {
        var _source = SoundMgr.Instance.GetAudioSource(_audioSource);
        if (_source == null) {
            Debug.LogError("No AudioSource Found. AudioMixerMgr");
            return;
        }

        // With a null output group, the source bypasses the mixer and plays straight to the
        // listener.
        _source.outputAudioMixerGroup = null;
    }

    public void AudioMix(AudioMixerSnapshotName _snapshotName, float _duration) {
        AudioMixerSnapshot _snapshot = null;
        switch (_snapshotName) {
            case AudioMixerSnapshotName.Normal:
                _snapshot = normal;
                break;
            case AudioMixerSnapshotName.Dream:
                _snapshot = dream;
                break;
        }
        // This happens when the matching snapshot field is unassigned in the inspector.
        if (_snapshot == null) {
            Debug.LogError("No Valid Snapshot");
            return;
        }
        _snapshot.TransitionTo(_duration);
    }

    public void FastWindEffect(float _targetWeight) {
        // Mathf.Lerp clamps the weight to 0..1, so weight 0.5 gives volume -12 and pitch 1.1, and
        // weight 2 gives -8 and 1.2.
        mixer.SetFloat("FastWindVolume", Mathf.Lerp(-16f, -8f, _targetWeight));
        mixer.SetFloat("FastWindPitch", Mathf.Lerp(1f, 1.2f, _targetWeight));
    }

    public void WindEffect(float _targetWeight) {
        // Uses the same 0..1 mapping for pitch only; this method leaves wind volume unchanged.
        mixer.SetFloat("WindPitch", Mathf.Lerp(1f, 1.2f, _targetWeight));
    }

    private IEnumerator WaitAndStopSoundEffect(float waitTime) {
        yield return new WaitForSeconds(waitTime);
        // Returns to the Normal snapshot almost at once after the wait.
        normal.TransitionTo(0.01f);
    }
}
