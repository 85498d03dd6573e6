// Stand-in for Unity's audio (AudioSource, AudioClip, AudioListener, UnityEngine.Audio's mixer, snapshot and group; Unity engine): nothing is heard; a source plays from Play until Stop or until its clip's length has passed (in real time, as audio runs); the mixer keeps the values set.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public sealed class AudioClip : Object
	{
		[SerializeField]
		int m_samples;
		[SerializeField]
		int m_frequency = 44100;
		[SerializeField]
		int m_channels = 1;

		/// <summary>The clip's length in seconds (a blank clip, missing art, has none).</summary>
		public float length
		{
			get { return m_frequency > 0 ? (float)m_samples / m_frequency : 0f; }
		}

		public int samples
		{
			get { return m_samples; }
		}

		public int frequency
		{
			get { return m_frequency; }
		}

		public int channels
		{
			get { return m_channels; }
		}

		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
		{
			return new AudioClip { name = name, m_samples = lengthSamples, m_channels = channels, m_frequency = frequency };
		}
	}

	public sealed class AudioListener : Behaviour
	{
		public static float volume { get; set; } = 1f;
		public static bool pause { get; set; }
	}

	public sealed class AudioSource : Behaviour
	{
		[SerializeField]
		float m_Volume = 1f;
		[NonSerialized]
		bool m_playing;
		[NonSerialized]
		bool m_paused;
		/// <summary>The real time at which the clip's start would have been, for the playing sound.</summary>
		[NonSerialized]
		float m_startedAt;
		/// <summary>The clip position kept while paused or stopped.</summary>
		[NonSerialized]
		float m_position;
		[NonSerialized]
		readonly List<KeyValuePair<float, float>> m_oneShots = new List<KeyValuePair<float, float>>();

		public AudioClip clip { get; set; }
		public float pitch { get; set; } = 1f;
		public bool loop { get; set; }
		public bool mute { get; set; }
		public bool playOnAwake { get; set; } = true;
		public float spatialBlend { get; set; }
		public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }

		public float volume
		{
			get { return m_Volume; }
			set { m_Volume = Mathf.Clamp01(value); }
		}

		static float Now
		{
			get { return Time.unscaledTime; }
		}

		float ClipLength
		{
			get { return clip != null ? clip.length : 0f; }
		}

		/// <summary>Playing from Play until Stop or Pause, or until the clip's length has passed (a looping clip plays on); a one-shot plays for its clip's length.</summary>
		public bool isPlaying
		{
			get
			{
				if (m_playing && !m_paused && clip != null && (loop || Now - m_startedAt <= ClipLength))
				{
					return true;
				}
				m_oneShots.RemoveAll(s => Now - s.Key > s.Value);
				return m_oneShots.Count > 0;
			}
		}

		/// <summary>The playing position in the clip, in seconds.</summary>
		public float time
		{
			get
			{
				if (!m_playing || m_paused)
				{
					return m_position;
				}
				float played = Now - m_startedAt;
				return loop && ClipLength > 0f ? played % ClipLength : Mathf.Min(played, ClipLength);
			}
			set
			{
				m_position = value;
				m_startedAt = Now - value;
			}
		}

		/// <summary>Plays the clip from the start, or on from where Pause left it.</summary>
		public void Play()
		{
			if (clip == null)
			{
				return;
			}
			if (m_playing && !m_paused)
			{
				m_position = 0f;
			}
			m_startedAt = Now - m_position;
			m_playing = true;
			m_paused = false;
		}

		public void Stop()
		{
			m_playing = false;
			m_paused = false;
			m_position = 0f;
			m_oneShots.Clear();
		}

		public void Pause()
		{
			if (m_playing && !m_paused)
			{
				m_position = time;
				m_paused = true;
			}
		}

		public void UnPause()
		{
			if (m_paused)
			{
				m_paused = false;
				m_startedAt = Now - m_position;
			}
		}

		public void PlayOneShot(AudioClip clip)
		{
			PlayOneShot(clip, 1f);
		}

		public void PlayOneShot(AudioClip clip, float volumeScale)
		{
			if (clip == null)
			{
				Debug.LogError("PlayOneShot was called with a null AudioClip.");
				return;
			}
			m_oneShots.Add(new KeyValuePair<float, float>(Now, clip.length));
		}

		internal override void OnEnabled()
		{
			if (playOnAwake && !m_playing)
			{
				m_position = 0f;
				Play();
			}
		}

		internal override void OnDisabled()
		{
			Stop();
		}
	}
}

namespace UnityEngine.Audio
{
	public class AudioMixer : Object
	{
		readonly Dictionary<string, float> m_values = new Dictionary<string, float>();
		internal AudioMixerSnapshot m_snapshot;

		/// <summary>Sets an exposed parameter; the stand-in keeps any name.</summary>
		public bool SetFloat(string name, float value)
		{
			m_values[name] = value;
			return true;
		}

		/// <summary>The value last set for the parameter; false for one never set.</summary>
		public bool GetFloat(string name, out float value)
		{
			return m_values.TryGetValue(name, out value);
		}

		public bool ClearFloat(string name)
		{
			return m_values.Remove(name);
		}
	}

	public class AudioMixerSnapshot : Object
	{
		public AudioMixer audioMixer { get; set; }

		/// <summary>Makes this the mixer's snapshot (the transition's time is not played out).</summary>
		public void TransitionTo(float timeToReach)
		{
			if (audioMixer != null)
			{
				audioMixer.m_snapshot = this;
			}
		}
	}

	public class AudioMixerGroup : Object
	{
		public AudioMixer audioMixer { get; set; }
	}
}
