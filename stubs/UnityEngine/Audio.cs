// Stand-in for the Unity engine: silent audio sources and clips that keep play time, and the audio mixer's state.
using System;
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine {
	public enum FFTWindow { BlackmanHarris }

	public class AudioClip : Object {
		public float length { get; private set; }
		AudioClip() { }
		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) {
			return new AudioClip { name = name, length = (float)lengthSamples / frequency };
		}
	}

	public class AudioSource : Behaviour {
		static readonly List<AudioSource> all = new List<AudioSource>();
		static AudioSource() {
			Engine.Tick += Advance;
			Engine.Resetting += all.Clear;
		}
		public AudioSource() { all.Add(this); }

		public AudioClip clip;
		public float volume = 1f, pitch = 1f, time;
		public bool loop;
		public AudioMixerGroup outputAudioMixerGroup;
		bool playing;
		float oneShotsLeft;

		public bool isPlaying { get { return playing || oneShotsLeft > 0f; } }
		public void Play() {
			if (clip == null || !isActiveAndEnabled) return;
			time = 0f;
			playing = true;
		}
		public void Pause() { playing = false; }
		public void Stop() {
			playing = false;
			oneShotsLeft = time = 0f;
		}
		public void PlayOneShot(AudioClip clip, float volumeScale) {
			if (clip != null && isActiveAndEnabled) oneShotsLeft = Math.Max(oneShotsLeft, clip.length);
		}
		/// <summary>
		/// The buffer is always zeroed, so every spectrum reads as silence; Unity fills it from the
		/// sound that is playing.
		/// </summary>
		public void GetSpectrumData(float[] samples, int channel, FFTWindow window) { Array.Clear(samples, 0, samples.Length); }

		// Audio ignores Time.timeScale, as Unity's does.
		static void Advance() {
			all.RemoveAll(s => s == null);
			foreach (AudioSource s in all) {
				if (!s.isActiveAndEnabled) {
					s.Stop();
					continue;
				}
				float dt = Time.unscaledDeltaTime * s.pitch, len = s.clip == null ? 0f : s.clip.length;
				s.oneShotsLeft -= dt;
				if (!s.playing) continue;
				s.time += dt;
				if (s.time < len) continue;
				if (s.loop && len > 0f) s.time %= len;
				else s.playing = false;
			}
		}
	}
}

namespace UnityEngine.Audio {
	// The placeholder mixer exposes every parameter, and has each snapshot and group that is asked for.
	public class AudioMixer : Object {
		readonly Dictionary<string, float> values = new Dictionary<string, float>();
		readonly Dictionary<string, AudioMixerSnapshot> snapshots = new Dictionary<string, AudioMixerSnapshot>();
		readonly Dictionary<string, AudioMixerGroup> groups = new Dictionary<string, AudioMixerGroup>();
		public AudioMixerSnapshot currentSnapshot;

		public bool SetFloat(string name, float value) {
			values[name] = value;
			return true;
		}
		public bool GetFloat(string name, out float value) { return values.TryGetValue(name, out value); }

		public AudioMixerSnapshot FindSnapshot(string name) {
			AudioMixerSnapshot s;
			if (!snapshots.TryGetValue(name, out s)) snapshots[name] = s = new AudioMixerSnapshot { name = name, audioMixer = this };
			return s;
		}
		public AudioMixerGroup[] FindMatchingGroups(string subPath) {
			AudioMixerGroup g;
			if (!groups.TryGetValue(subPath, out g)) groups[subPath] = g = new AudioMixerGroup { name = subPath, audioMixer = this };
			return new[] { g };
		}
		/// <summary>
		/// Switches at once to the snapshot with the largest weight, the first one on a tie. Unity
		/// blends the snapshots by weight over timeToReach.
		/// </summary>
		public void TransitionToSnapshots(AudioMixerSnapshot[] snapshots, float[] weights, float timeToReach) {
			int best = 0;
			for (int i = 1; i < weights.Length; i++)
				if (weights[i] > weights[best]) best = i;
			currentSnapshot = snapshots[best];
		}
	}

	public class AudioMixerGroup : Object {
		internal AudioMixerGroup() { }
		public AudioMixer audioMixer { get; internal set; }
	}

	public class AudioMixerSnapshot : Object {
		internal AudioMixerSnapshot() { }
		public AudioMixer audioMixer { get; internal set; }
		public void TransitionTo(float timeToReach) { audioMixer.currentSnapshot = this; }
	}
}
