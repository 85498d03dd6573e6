/*
 * Adapts a UniversalMediaPlayer, added to this object in Awake, to IMediaPlayer: calls pass
 * straight through, and its end-reached, stopped and paused events are relayed to the three Action
 * properties. Each relay reads its property when the event fires, so a handler assigned after
 * Awake is still called.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// The IMediaPlayer that ZalnoviaMediaPlayer plays through: it drives a UniversalMediaPlayer on the
/// same object and hands its events on.
/// </summary>
public class UniversalMediaPlayerImpl : MonoBehaviour, IMediaPlayer
{
	private UniversalMediaPlayer m_player;

	public Action OnPlaybackComplete { get; set; }
	public Action OnPlaybackStopped { get; set; }
	public Action OnPlaybackPaused { get; set; }

	public bool IsPlaying
	{
		get { return m_player.IsPlaying; }
	}

	/// <summary>
	/// The player counts in milliseconds.
	/// </summary>
	public long LengthInSeconds
	{
		// Integer division truncates, so a length of 2500 ms reports 2 seconds.
		get { return m_player.Length / 1000; }
	}

	public GameObject RenderTarget
	{
		// Only the first rendering object is reported; with none set, this gives null.
		get { return m_player.RenderingObjects != null && m_player.RenderingObjects.Length > 0 ? m_player.RenderingObjects[0] : null; }
		// Setting replaces every existing rendering object with this single one.
		set { m_player.RenderingObjects = new GameObject[] { value }; }
	}

	private void Awake()
	{
		// Every other member uses m_player, so they rely on Awake having run first.
		m_player = gameObject.AddComponent<UniversalMediaPlayer>();
		m_player.AddEndReachedEvent(() => Raise(OnPlaybackComplete));
		m_player.AddStoppedEvent(() => Raise(OnPlaybackStopped));
		m_player.AddPausedEvent(() => Raise(OnPlaybackPaused));
	}

	public void Play(string path, bool loop = false, bool muteAudio = false)
	{
		m_player.Path = path;
		m_player.Loop = loop;
		m_player.Mute = muteAudio;
		m_player.Prepare();
		// Playback starts here only when Prepare has left the player ready straight away.
		if (m_player.IsReady)
		{
			m_player.Play();
		}
	}

	public void Resume()
	{
		m_player.Play();
	}

	public void Stop()
	{
		m_player.Stop();
	}

	public void Pause()
	{
		m_player.Pause();
	}

	public void SetVolume(float value_01)
	{
		m_player.Volume = value_01;
	}

	public void AddTimeChangedEventHandler(UnityAction<long> handler)
	{
		m_player.AddTimeChangedEvent(handler);
	}

	public void RemoveTimeChangedEventHandler(UnityAction<long> handler)
	{
		m_player.RemoveTimeChangedEvent(handler);
	}

	public void AddErrorEventHandler(UnityAction handler)
	{
		m_player.AddEncounteredErrorEvent(handler);
	}

	public void RemoveErrorEventHandler(UnityAction handler)
	{
		m_player.RemoveEncounteredErrorEvent(handler);
	}

	private static void Raise(Action action)
	{
		// An unset handler is skipped, so an event with no listener does nothing.
		if (action != null)
		{
			action();
		}
	}
}
