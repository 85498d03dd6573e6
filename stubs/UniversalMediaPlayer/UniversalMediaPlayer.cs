// Stand-in for UniversalMediaPlayer (the Universal Media Player plug-in): it keeps what is set and reports prepared, paused, stopped and errors through its events; it decodes nothing, so only a file on this device prepares (a file:// address or a path) and any other address reports an error, as an off-line device does.
using System;
using System.IO;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// The media player component. Nothing is decoded: the length and the time stay 0, so a playback
/// goes on until it is paused or stopped.
/// </summary>
public class UniversalMediaPlayer : MonoBehaviour
{
	private UnityAction<string> m_pathPrepared;
	private UnityAction m_paused;
	private UnityAction m_stopped;
	private UnityAction m_endReached;
	private UnityAction<long> m_timeChanged;
	private UnityAction m_encounteredError;

	public string Path { get; set; }
	public bool Loop { get; set; }
	public bool Mute { get; set; }
	public float Volume { get; set; }

	/// <summary>
	/// The objects that the video is drawn on.
	/// </summary>
	public GameObject[] RenderingObjects { get; set; }

	public bool IsReady { get; private set; }
	public bool IsPlaying { get; private set; }

	/// <summary>
	/// The length of the media in milliseconds: 0, nothing is decoded.
	/// </summary>
	public long Length
	{
		get { return 0; }
	}

	/// <summary>
	/// The resolution and format that a video of a hosting site is picked in; nothing is fetched from a
	/// hosting site here, so it picks nothing.
	/// </summary>
	public void SetCompatibilityTarget(VideoCompabilityStruct target)
	{
	}

	/// <summary>
	/// Opens the media at Path: a file on this device is prepared; anything else reports an error.
	/// </summary>
	public void Prepare()
	{
		IsReady = IsLocalFile(Path);
		if (!IsReady)
		{
			Raise(m_encounteredError);
			return;
		}
		if (m_pathPrepared != null)
		{
			m_pathPrepared(Path);
		}
	}

	public void Play()
	{
		if (!IsReady)
		{
			Prepare();
			if (!IsReady)
			{
				return;
			}
		}
		IsPlaying = true;
	}

	public void Pause()
	{
		if (!IsPlaying)
		{
			return;
		}
		IsPlaying = false;
		Raise(m_paused);
	}

	public void Stop()
	{
		if (!IsReady)
		{
			return;
		}
		IsPlaying = false;
		Raise(m_stopped);
	}

	public void AddPathPreparedEvent(UnityAction<string> action) { m_pathPrepared += action; }
	public void AddPausedEvent(UnityAction action) { m_paused += action; }
	public void AddStoppedEvent(UnityAction action) { m_stopped += action; }
	public void AddEndReachedEvent(UnityAction action) { m_endReached += action; }
	public void AddTimeChangedEvent(UnityAction<long> action) { m_timeChanged += action; }
	public void RemoveTimeChangedEvent(UnityAction<long> action) { m_timeChanged -= action; }
	public void AddEncounteredErrorEvent(UnityAction action) { m_encounteredError += action; }
	public void RemoveEncounteredErrorEvent(UnityAction action) { m_encounteredError -= action; }

	private static void Raise(UnityAction action)
	{
		if (action != null)
		{
			action();
		}
	}

	private static bool IsLocalFile(string path)
	{
		if (string.IsNullOrEmpty(path))
		{
			return false;
		}
		Uri uri;
		if (Uri.TryCreate(path, UriKind.Absolute, out uri) && !uri.IsFile)
		{
			return false;
		}
		return File.Exists(uri != null ? uri.LocalPath : path);
	}
}
