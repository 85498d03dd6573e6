using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Keeps the player's profile prefs (the ZalnoviaPlayerPrefs values kept inside the profile) in a prefs file that is
/// copied to the server: after each change it is sent (api/user/profile) once the player is signed in, at most once every
/// m_syncInterval seconds and never while SyncPaused is set (a race). A device whose profile holds nothing of the
/// player's yet (no number but 0: the boot writes zero balances) takes the server's copy ("profile" in the user profile
/// that the server sends).
/// </summary>
public class CloudProfileManager : MonoBehaviour, ICloudPrefs
{
	private const string k_endPoint = "api/user/profile";

	[SerializeField] private string m_prefsName = "profile";
	[SerializeField] private float m_syncInterval = 10.0f;

	private Prefs m_prefs = null;
	private bool m_syncPaused = false;
	private bool m_isSyncing = false;
	private float m_nextSyncTime = 0.0f;
	private DateTime m_lastSyncedWrite = DateTime.MinValue;

	void Awake()
	{
		EventRouter.Global.Subscribe(GameEventCode.Network_ReceivedUserProfile, OnReceivedUserProfile).AddTo(this);
	}

	public Prefs CloudPrefs
	{
		get
		{
			if (m_prefs == null)
			{
				m_prefs = new Prefs(m_prefsName);
			}
			return m_prefs;
		}
	}

	/// <summary>
	/// While set, changes wait on the device; once cleared they are sent on the next frame.
	/// </summary>
	public bool SyncPaused
	{
		get { return m_syncPaused; }
		set
		{
			m_syncPaused = value;
			if (!value)
			{
				m_nextSyncTime = 0.0f;
			}
		}
	}

	void Update()
	{
		if (m_syncPaused || m_isSyncing || m_prefs == null || Time.unscaledTime < m_nextSyncTime || !ZalnoviaSingleton<ZalnoviaBackend>.Get.IsLoggedIn)
		{
			return;
		}

		DateTime lastWrite = m_prefs.LastWriteAccessUTC;
		if (lastWrite <= m_lastSyncedWrite)
		{
			return;
		}

		var profile = new Dictionary<string, object>();
		foreach (KeyValuePair<string, object> pair in m_prefs)
		{
			profile.Add(pair.Key, pair.Value);
		}

		m_nextSyncTime = Time.unscaledTime + m_syncInterval;
		m_isSyncing = Game.NetworkRequest(k_endPoint, new Dictionary<string, object> { { "profile", profile } },
			(IDictionary<string, object> response) =>
			{
				m_lastSyncedWrite = lastWrite;
				m_isSyncing = false;
			},
			(int statusCode, string message) =>
			{
				m_isSyncing = false;
			}, true);
	}

	private void OnReceivedUserProfile(Enum eventCode, object parameter)
	{
		var user = parameter as IDictionary<string, object>;
		object profile;
		if (user == null || !user.TryGetValue("profile", out profile) || !(profile is IDictionary<string, object>)
			|| CloudPrefs.Any(pair => !(pair.Value is string) && Convert.ToSingle(pair.Value) != 0.0f))
		{
			return;
		}

		foreach (KeyValuePair<string, object> pair in (IDictionary<string, object>)profile)
		{
			if (pair.Value is string)
			{
				m_prefs.SetString(pair.Key, (string)pair.Value);
			}
			else if (pair.Value is double || pair.Value is float)
			{
				m_prefs.SetFloat(pair.Key, Convert.ToSingle(pair.Value));
			}
			else if (pair.Value != null)
			{
				m_prefs.SetInt(pair.Key, Convert.ToInt32(pair.Value));
			}
		}
		// What came from the server need not go back to it.
		m_lastSyncedWrite = m_prefs.LastWriteAccessUTC;
	}
}
