// Stand-in for the Unity engine (UnityEngine, UnityEngine.Audio): AudioSource, AudioClip and the audio mixer; they
// hold their settings and play nothing. A source "plays" from Play() for its clip's length (or until Stop, looping).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum AudioRolloffMode
	{
		Logarithmic = 0,
		Linear = 1,
		Custom = 2,
	}

	public sealed class AudioClip : Object
	{
		AudioClip() { }

		public float length => frequency > 0 ? (float)samples / frequency : 0f;
		public int samples { get; private set; }
		public int channels { get; private set; }
		public int frequency { get; private set; }

		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
			new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency };
	}

	public sealed class AudioSource : Behaviour
	{
		[NonSerialized] bool m_Playing;
		[NonSerialized] float m_StartTime;
		[NonSerialized] float m_PlayLength;

		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;
		public bool loop { get; set; }
		public bool playOnAwake { get; set; } = true;
		public float spatialBlend { get; set; }
		public AudioRolloffMode rolloffMode { get; set; } = AudioRolloffMode.Logarithmic;
		public float minDistance { get; set; } = 1f;
		public float maxDistance { get; set; } = 500f;
		public float dopplerLevel { get; set; } = 1f;
		public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }

		public bool isPlaying => m_Playing && (loop && clip != null || Time.time - m_StartTime < m_PlayLength);

		public void Play()
		{
			if (clip == null)
				return;
			Start(clip.length);
		}

		public void PlayDelayed(float delay)
		{
			if (clip == null)
				return;
			Start(clip.length);
			m_PlayLength += delay;
		}

		public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);
		public void PlayOneShot(AudioClip clip, float volumeScale)
		{
			if (clip == null)
				return;
			Start(Math.Max(isPlaying ? m_PlayLength - (Time.time - m_StartTime) : 0f, clip.length));
		}

		void Start(float length)
		{
			m_Playing = true;
			m_StartTime = Time.time;
			m_PlayLength = pitch != 0f ? length / Math.Abs(pitch) : length;
		}

		public void Stop() => m_Playing = false;
		public void Pause() => m_Playing = false;
	}
}

namespace UnityEngine.Audio
{
	public class AudioMixerGroup : Object
	{
		// The group's path in its mixer ("Master/SFX").
		internal string m_Path;
	}

	public class AudioMixerSnapshot : Object
	{
		public void TransitionTo(float timeToReach) { }
	}

	// A mixer asset: made by UnityEngine.StandIn.AudioMixers.Create with its groups and snapshots; its exposed
	// parameters are set and read for real.
	public class AudioMixer : Object
	{
		internal readonly List<AudioMixerGroup> m_Groups = new List<AudioMixerGroup>();
		internal readonly List<AudioMixerSnapshot> m_Snapshots = new List<AudioMixerSnapshot>();
		readonly Dictionary<string, float> m_Parameters = new Dictionary<string, float>();

		internal AudioMixer() { }

		public bool SetFloat(string name, float value)
		{
			m_Parameters[name] = value;
			return true;
		}

		// False for a parameter never set.
		public bool GetFloat(string name, out float value) => m_Parameters.TryGetValue(name, out value);

		// The groups whose path contains subPath, as Unity matches them.
		public AudioMixerGroup[] FindMatchingGroups(string subPath) => m_Groups.Where(g => g.m_Path.Contains(subPath)).ToArray();

		public AudioMixerSnapshot FindSnapshot(string name) => m_Snapshots.FirstOrDefault(s => s.name == name);
	}
}
