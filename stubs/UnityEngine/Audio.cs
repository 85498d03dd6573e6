// Stand-in for Unity's audio (AudioSource, AudioClip, AudioListener, UnityEngine.Audio's mixer and snapshot; Unity engine): nothing is heard; a source plays from Play until Stop or until its clip's length has passed (in real time, as audio runs).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class AudioClip : Object
	{
		[SerializeField]
		int m_samples;
		[SerializeField]
		int m_frequency = 44100;

		/// <summary>The clip's length in seconds (a blank clip, missing art, has none).</summary>
		public float length
		{
			get { return m_frequency > 0 ? (float)m_samples / m_frequency : 0f; }
		}

		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
		{
			return new AudioClip { name = name, m_samples = lengthSamples, m_frequency = frequency };
		}
	}

	public sealed class AudioListener : Behaviour
	{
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
		/// <summary>The clip position kept while paused.</summary>
		[NonSerialized]
		float m_position;
		/// <summary>The one-shots playing: when each started and its clip's length.</summary>
		[NonSerialized]
		readonly List<KeyValuePair<float, float>> m_oneShots = new List<KeyValuePair<float, float>>();

		public AudioClip clip { get; set; }
		public float pitch { get; set; } = 1f;
		public bool loop { get; set; }
		public bool playOnAwake { get; set; } = true;

		public float volume
		{
			get { return m_Volume; }
			set { m_Volume = Mathf.Clamp01(value); }
		}

		static float Now
		{
			get { return Time.unscaledTime; }
		}

		/// <summary>Playing from Play until Stop or Pause, or until the clip's length has passed (a looping clip plays on); a one-shot plays for its clip's length.</summary>
		public bool isPlaying
		{
			get
			{
				if (m_playing && !m_paused && clip != null && (loop || Now - m_startedAt <= clip.length))
				{
					return true;
				}
				m_oneShots.RemoveAll(s => Now - s.Key > s.Value);
				return m_oneShots.Count > 0;
			}
		}

		/// <summary>Plays the clip from the start, or on from where Pause left it.</summary>
		public void Play()
		{
			if (clip == null)
			{
				return;
			}
			if (!m_paused)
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
			m_oneShots.Clear();
		}

		public void Pause()
		{
			if (m_playing && !m_paused)
			{
				m_position = Now - m_startedAt;
				m_paused = true;
			}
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

		/// <summary>A source set to play on awake starts when it is enabled.</summary>
		internal override void OnEnabled()
		{
			if (playOnAwake && !m_playing)
			{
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
	}

	public class AudioMixerSnapshot : Object
	{
		/// <summary>Nothing is heard, so a transition to a snapshot changes nothing.</summary>
		public void TransitionTo(float timeToReach)
		{
		}
	}
}
