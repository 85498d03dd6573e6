using UnityEngine;

/// <summary>
/// The player's settings on this device: music and sound volumes (0 to 1) and notifications. The volumes are kept and
/// routed to the audio as ZalnoviaAudioEventCode.SetMusicVolume / SetSFXVolume; MuteAllSounds silences both for a
/// while (an ad) without changing the kept volumes.
/// </summary>
public class GameSettings : MonoBehaviour
{
	private const string k_musicVolumeKey = "MusicVolume";
	private const string k_sfxVolumeKey = "SfxVolume";
	private const string k_enableNotificationsKey = "EnableNotifications";

	private bool m_muted = false;

	public float MusicVolume
	{
		get { return ZalnoviaPlayerPrefs.GetFloat(k_musicVolumeKey, 1.0f, true); }
		set
		{
			ZalnoviaPlayerPrefs.SetFloat(k_musicVolumeKey, Mathf.Clamp01(value), true);
			ApplyVolumes();
		}
	}

	public float SfxVolume
	{
		get { return ZalnoviaPlayerPrefs.GetFloat(k_sfxVolumeKey, 1.0f, true); }
		set
		{
			ZalnoviaPlayerPrefs.SetFloat(k_sfxVolumeKey, Mathf.Clamp01(value), true);
			ApplyVolumes();
		}
	}

	public bool EnableNotifications
	{
		get { return ZalnoviaPlayerPrefs.GetInt(k_enableNotificationsKey, 1, true) == 1; }
		set { ZalnoviaPlayerPrefs.SetInt(k_enableNotificationsKey, value ? 1 : 0, true); }
	}

	/// <summary>
	/// Silences music and sounds (true), or gives them back their kept volumes (false).
	/// </summary>
	public void MuteAllSounds(bool mute)
	{
		m_muted = mute;
		ApplyVolumes();
	}

	void Start()
	{
		ApplyVolumes();
	}

	private void ApplyVolumes()
	{
		EventRouter.Global.RouteEvent(ZalnoviaAudioEventCode.SetMusicVolume, m_muted ? 0.0f : MusicVolume);
		EventRouter.Global.RouteEvent(ZalnoviaAudioEventCode.SetSFXVolume, m_muted ? 0.0f : SfxVolume);
	}
}
