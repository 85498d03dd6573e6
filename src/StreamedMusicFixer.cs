/*
 * Keeps a music source near its inspector volume times a multiplier set through router events,
 * easing toward the target at a duck rate. After an application pause or resume the volume drops
 * to zero. On resume it stays silent for 0.5 s and then fades in over 0.5 s. All timing uses
 * unscaled time, so a zero time scale does not freeze it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class StreamedMusicFixer : MonoBehaviour
{
	private void Start()
	{
		this.m_audioSource = base.GetComponent<AudioSource>();
		this.m_volume = this.m_audioSource.volume;
		this.m_subscriptions.Add(EventRouter.Global.Subscribe(new EventRouter.Handler2(this.OnSetMusicVolumeMultipler), new Enum[]
		{
			AudioEventCode.SetMusicVolumeMultiplier
		}));
	}

	private void OnDestroy()
	{
		foreach (RouterSubscription routerSubscription in this.m_subscriptions)
		{
			routerSubscription.Dispose();
		}
	}

	private void Update()
	{
		this.UpdateMusicVolume();
	}

	private void OnApplicationPause(bool isPaused)
	{
		// Skipped if Start has not yet cached the source.
		if (this.m_audioSource != null)
		{
			this.m_audioSource.volume = 0f;
			// Only a resume starts the fade-in; a pause just silences the source.
			this.m_isFadingIn = !isPaused;
			this.m_fadeStart = Time.unscaledTime;
		}
	}

	private void UpdateMusicVolume()
	{
		float targetVolume = this.m_volume * this.m_volumeMultiplier;
		if (this.m_isFadingIn)
		{
			if (Time.unscaledTime > this.m_fadeStart + k_deadTime)
			{
				// Progress runs 0 to 1 over the 0.5 s after the dead time, eased through
				// CurveUtils.SineInOut.
				float fadeProgress = Mathf.Clamp01((Time.unscaledTime - this.m_fadeStart - k_deadTime) / k_fadeTime);
				this.m_audioSource.volume = CurveUtils.SineInOut(fadeProgress) * targetVolume;
				if (this.m_audioSource.volume >= targetVolume)
				{
					this.m_isFadingIn = false;
				}
			}
			else
			{
				this.m_audioSource.volume = 0f;
			}
		}
		else if (this.m_audioSource.volume < targetVolume)
		{
			// Outside a fade-in, volume moves toward target by the duck rate per second. Ducking
			// from 1 to 0.3 at the default 2 takes 0.35 s.
			this.m_audioSource.volume += Time.unscaledDeltaTime * this.m_duckRate;
			if (this.m_audioSource.volume > targetVolume)
			{
				this.m_audioSource.volume = targetVolume;
			}
		}
		else if (this.m_audioSource.volume > targetVolume)
		{
			this.m_audioSource.volume -= Time.unscaledDeltaTime * this.m_duckRate;
			if (this.m_audioSource.volume < targetVolume)
			{
				this.m_audioSource.volume = targetVolume;
			}
		}
	}

	private void OnSetMusicVolumeMultipler(Enum enumValue, object parameter)
	{
		// A null parameter restores a multiplier of 1 and the default duck rate.
		float multiplier = 1f;
		float duckRate = k_defaultDuckRate;
		if (parameter != null)
		{
			// An object array carries the multiplier first and an optional duck rate second; a
			// bare value is the multiplier alone.
			if (parameter is Array)
			{
				object[] values = parameter as object[];
				if (values.Length > 0)
				{
					multiplier = (float)values[0];
				}
				if (values.Length > 1)
				{
					duckRate = (float)values[1];
				}
			}
			else
			{
				multiplier = (float)parameter;
			}
			// Negative multipliers clamp to 0; there is no upper limit.
			if (multiplier < 0f)
			{
				multiplier = 0f;
			}
		}
		this.m_volumeMultiplier = multiplier;
		this.m_duckRate = duckRate;
	}

	private const float k_deadTime = 0.5f;

	private const float k_fadeTime = 0.5f;

	private const float k_defaultDuckRate = 2f;

	private AudioSource m_audioSource;

	private bool m_isFadingIn;

	private float m_fadeStart;

	private float m_volume = 1f;

	private float m_volumeMultiplier = 1f;

	private float m_duckRate = k_defaultDuckRate;

	private List<RouterSubscription> m_subscriptions = new List<RouterSubscription>();
}
