/*
 * Declares contracts only, with no shared state: a per-request offline cache, a media player with
 * callbacks and handler add/remove pairs, and a receiver for a found target and its tag.
 */
using System;
using UnityEngine;

public interface IOfflineRequestCache
{
	bool IsOfflineRequest(RESTAPIRequest request);
	bool ShouldQueue(RESTAPIRequest request);
	RESTAPIRequest GetCurrentRequest(RESTAPIRequest request);
	void RemoveFromCache(RESTAPIRequest request);
}

public interface IMediaPlayer
{
	bool IsPlaying { get; }
	long LengthInSeconds { get; }
	GameObject RenderTarget { get; set; }

	Action OnPlaybackComplete { get; set; }
	Action OnPlaybackStopped { get; set; }
	Action OnPlaybackPaused { get; set; }

	/// <summary>
	/// These defaults apply only to calls made through an IMediaPlayer reference; calls through the
	/// implementing class use that class's own defaults.
	/// </summary>
	void Play(string path, bool loop = false, bool muteAudio = false);
	void Resume();
	void Stop();
	void Pause();
	void SetVolume(float value_01);

	void AddTimeChangedEventHandler(UnityEngine.Events.UnityAction<long> handler);
	void RemoveTimeChangedEventHandler(UnityEngine.Events.UnityAction<long> handler);
	void AddErrorEventHandler(UnityEngine.Events.UnityAction handler);
	void RemoveErrorEventHandler(UnityEngine.Events.UnityAction handler);
}

public interface ITagSearcher
{
	void OnFoundTarget(RectTransform target, string tag);
}
