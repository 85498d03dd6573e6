using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays the sounds named by the ZalnoviaAudioEventCode events: PlayOneShotSound (a SoundClipNames) on the sound-effects
/// source, PlayMusic (a MusicClipNames) and StopMusic on the music source, PlayAmbient (an AmbientClipNames; None plays
/// none) and StopAmbient on the looping ambient source. A clip is the one of its list named as the value; a name with
/// no clip is logged. SetSFXVolume sets the sound-effects and ambient sources' volume. The music source's volume is its
/// StreamedMusicFixer's, which eases it to its base volume times a multiplier and fades it in after a resume, so
/// SetMusicVolume hands the volume on to it as that multiplier.
/// </summary>
public class ZalnoviaAudioManager : MonoBehaviour
{
	[SerializeField] private AudioClip[] m_clips = new AudioClip[0];
	[SerializeField] private AudioSource m_sfxSource;
	[SerializeField] private AudioSource m_musicSource;
	[SerializeField] private AudioSource m_ambientSource;

	private readonly List<RouterSubscription> m_subscriptions = new List<RouterSubscription>();

	#region Unity
	private void Awake()
	{
		EventRouter router = EventRouter.Global;
		m_subscriptions.Add(router.Subscribe(ZalnoviaAudioEventCode.PlayOneShotSound, OnPlayOneShotSound));
		m_subscriptions.Add(router.Subscribe(ZalnoviaAudioEventCode.PlayMusic, OnPlayMusic));
		m_subscriptions.Add(router.Subscribe(ZalnoviaAudioEventCode.StopMusic, OnStopMusic));
		m_subscriptions.Add(router.Subscribe(ZalnoviaAudioEventCode.PlayAmbient, OnPlayAmbient));
		m_subscriptions.Add(router.Subscribe(ZalnoviaAudioEventCode.StopAmbient, OnStopAmbient));
		m_subscriptions.Add(router.Subscribe(ZalnoviaAudioEventCode.SetSFXVolume, OnSetSFXVolume));
		m_subscriptions.Add(router.Subscribe(ZalnoviaAudioEventCode.SetMusicVolume, OnSetMusicVolume));
	}

	private void OnDestroy()
	{
		foreach (RouterSubscription subscription in m_subscriptions)
		{
			subscription.Dispose();
		}
		m_subscriptions.Clear();
	}
	#endregion

	#region Events
	private void OnPlayOneShotSound(Enum eventCode, object parameter)
	{
		AudioClip clip = FindClip(parameter);
		if (clip != null)
		{
			m_sfxSource.PlayOneShot(clip, 1.0f);
		}
	}

	private void OnPlayMusic(Enum eventCode, object parameter)
	{
		PlayLoop(m_musicSource, parameter);
	}

	private void OnStopMusic()
	{
		m_musicSource.Stop();
	}

	private void OnPlayAmbient(Enum eventCode, object parameter)
	{
		if ((AmbientClipNames)parameter == AmbientClipNames.None)
		{
			m_ambientSource.Stop();
		}
		else
		{
			PlayLoop(m_ambientSource, parameter);
		}
	}

	private void OnStopAmbient()
	{
		m_ambientSource.Stop();
	}

	private void OnSetSFXVolume(Enum eventCode, object parameter)
	{
		m_sfxSource.volume = (float)parameter;
		m_ambientSource.volume = (float)parameter;
	}

	private void OnSetMusicVolume(Enum eventCode, object parameter)
	{
		EventRouter.Global.RouteEvent(AudioEventCode.SetMusicVolumeMultiplier, (float)parameter);
	}
	#endregion

	#region Private
	/// <summary>
	/// Starts the named clip on the source, unless it is the one already playing there.
	/// </summary>
	private void PlayLoop(AudioSource source, object clipName)
	{
		AudioClip clip = FindClip(clipName);
		if (clip != null && (source.clip != clip || !source.isPlaying))
		{
			source.clip = clip;
			source.Play();
		}
	}

	private AudioClip FindClip(object clipName)
	{
		string name = clipName.ToString();
		foreach (AudioClip clip in m_clips)
		{
			if (clip != null && clip.name == name)
			{
				return clip;
			}
		}
		Debug.LogWarning("ZalnoviaAudioManager: no clip named " + name);
		return null;
	}
	#endregion
}
