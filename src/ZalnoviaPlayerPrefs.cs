using System;

/// <summary>
/// The player's prefs, in two stores. A value set with the trailing bool true is kept on the device, outside the
/// save profile; any other value belongs to the profile, kept in the cloud prefs instance once the game has handed
/// one (it is asked for with RequestCloudPrefsInstance), else in a profile file on the device.
/// </summary>
public class ZalnoviaPlayerPrefs : ZalnoviaSingleton<ZalnoviaPlayerPrefs>
{
	const string k_deviceFile = "ZalnoviaPlayerPrefs";
	const string k_profileFile = "ZalnoviaPlayerPrefsProfile";

	/// <summary>
	/// Raised when a profile value is used while no cloud prefs instance has been handed.
	/// </summary>
	public static event Action RequestCloudPrefsInstance;

	Prefs m_devicePrefs;
	Prefs m_profilePrefs;
	ICloudPrefs m_cloudPrefs;

	public static void SetCloudPrefsInstance(ICloudPrefs cloudPrefs)
	{
		Get.m_cloudPrefs = cloudPrefs;
	}

	#region Accessors

	public static int GetInt(string key, int def = 0, bool outsideProfile = false)
	{
		return Store(outsideProfile).GetInt(key, def);
	}

	public static float GetFloat(string key, float def = 0, bool outsideProfile = false)
	{
		return Store(outsideProfile).GetFloat(key, def);
	}

	public static string GetString(string key, string def = "", bool outsideProfile = false)
	{
		return Store(outsideProfile).GetString(key, def);
	}

	public static void SetInt(string key, int val, bool outsideProfile = false)
	{
		Store(outsideProfile).SetInt(key, val);
	}

	public static void SetFloat(string key, float val, bool outsideProfile = false)
	{
		Store(outsideProfile).SetFloat(key, val);
	}

	public static void SetString(string key, string val, bool outsideProfile = false)
	{
		Store(outsideProfile).SetString(key, val);
	}

	public static void DeleteKey(string key, bool outsideProfile = false)
	{
		Prefs prefs = Store(outsideProfile);
		prefs.DeleteKey(key);
		prefs.Save();
	}

	/// <summary>
	/// Clears every value of one store: the device's (true) or the profile's (false).
	/// </summary>
	public static void DeleteAll(bool outsideProfile)
	{
		Store(outsideProfile).Clear();
	}

	#endregion

	static Prefs Store(bool outsideProfile)
	{
		ZalnoviaPlayerPrefs instance = Get;
		if (outsideProfile)
		{
			if (instance.m_devicePrefs == null)
			{
				instance.m_devicePrefs = new Prefs(k_deviceFile);
			}
			return instance.m_devicePrefs;
		}
		if (instance.m_cloudPrefs == null && RequestCloudPrefsInstance != null)
		{
			RequestCloudPrefsInstance();
		}
		if (instance.m_cloudPrefs != null && instance.m_cloudPrefs.CloudPrefs != null)
		{
			return instance.m_cloudPrefs.CloudPrefs;
		}
		if (instance.m_profilePrefs == null)
		{
			instance.m_profilePrefs = new Prefs(k_profileFile);
		}
		return instance.m_profilePrefs;
	}
}
