using System;
using System.Globalization;
using System.Linq;
using UnityEngine;

/// <summary>
/// The core of the maker's SDK: logging, localisation through Language, and what the game asks about the device.
/// Dialogs and the photo album go to the device (ZalnoviaDevice).
/// </summary>
public class ZalnoviaCore : ZalnoviaSingleton<ZalnoviaCore>
{
	/// <summary>
	/// The maker and the model of the device: the first word of the device model, and the rest (all of it when it
	/// is one word).
	/// </summary>
	public static string g_sManufacturer = SplitDeviceModel(true);
	public static string g_sModel = SplitDeviceModel(false);

	#region Logging

	/// <summary>
	/// Logs the message followed by the values given after it.
	/// </summary>
	public static void Log(string message, params object[] values)
	{
		Debug.Log(values.Length == 0 ? message : message + string.Concat(values));
	}

	public static void LogWarning(string message)
	{
		Debug.LogWarning(message);
	}

	public static void LogError(string message)
	{
		Debug.LogError(message);
	}

	/// <summary>
	/// Logs only in a debug build.
	/// </summary>
	public static void DebugLog(string message)
	{
		if (Debug.isDebugBuild)
		{
			Debug.Log(message);
		}
	}

	#endregion

	#region Localisation

	/// <summary>
	/// The text of the key in the given language (the current one when null); a key with no text gives itself.
	/// </summary>
	public static string Localise(string key, string language = null)
	{
		return Language.Get(key, language);
	}

	public static bool LocaliseKeyExists(string key)
	{
		return Language.HasKey(key);
	}

	/// <summary>
	/// The language of the device as a language code, e.g. "EN"; Chinese gives ZH_CN or ZH_TW.
	/// </summary>
	public static string GetSystemLanguageString()
	{
		SystemLanguage language = Application.systemLanguage;
		switch (language)
		{
		case SystemLanguage.ChineseSimplified:
			return LanguageCode.ZH_CN.ToString();
		case SystemLanguage.ChineseTraditional:
			return LanguageCode.ZH_TW.ToString();
		}
		CultureInfo culture = CultureInfo.GetCultures(CultureTypes.NeutralCultures).FirstOrDefault(c => c.EnglishName == language.ToString());
		return culture == null ? LanguageCode.EN.ToString() : culture.TwoLetterISOLanguageName.ToUpperInvariant();
	}

	#endregion

	#region Device

	public static string[] GetCommandLineArgs()
	{
		return Environment.GetCommandLineArgs();
	}

	public static string DeviceIdentifier()
	{
		return SystemInfo.deviceUniqueIdentifier;
	}

	public static string GetBundleVersion()
	{
		return Application.version;
	}

	public static bool IsInternetAvailable()
	{
		return Application.internetReachability != NetworkReachability.NotReachable;
	}

	public static bool IsDeviceTV()
	{
		return Application.platform == RuntimePlatform.tvOS;
	}

	/// <summary>
	/// How powerful the device is, from 0 (below standard) up: one step for each GB of memory past the first, up to
	/// 4, and no more than 2 with fewer than four cores.
	/// </summary>
	public static int GetDevicePowerIndex()
	{
		int index = Mathf.Clamp(SystemInfo.systemMemorySize / 1024, 0, 4);
		if (SystemInfo.processorCount < 4)
		{
			index = Mathf.Min(index, 2);
		}
		return index;
	}

	public static void ShowSystemDialog(string title, string body, string ok, string cancel, Action<bool> callback)
	{
		ZalnoviaDevice.ShowSystemDialog(title, body, ok, cancel, callback);
	}

	public static void SaveScreenshotToPhotoAlbum(string albumName)
	{
		ZalnoviaDevice.SaveScreenshotToPhotoAlbum(albumName);
	}

	static string SplitDeviceModel(bool manufacturer)
	{
		string model = SystemInfo.deviceModel.Trim();
		int space = model.IndexOf(' ');
		if (space < 0)
		{
			return model;
		}
		return manufacturer ? model.Substring(0, space) : model.Substring(space + 1);
	}

	#endregion
}
