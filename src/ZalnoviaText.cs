using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A text that can show a localisation key. Setting the key or its parameter localises the text again
/// through the localisation system that the game hands over at boot.
/// </summary>
public class ZalnoviaText : Text
{
	private static Func<string, string> s_localise;
	private static Func<string, bool> s_localiseKeyExists;

	[SerializeField] private LocalisationKeys m_localisationKey = LocalisationKeys.None;
	[SerializeField] private string m_localisationParameter;

	/// <summary>
	/// None leaves the text as it is; any other key replaces the text with its localised string.
	/// </summary>
	public LocalisationKeys LocalisationKey
	{
		get { return m_localisationKey; }
		set
		{
			m_localisationKey = value;
			Relocalise();
		}
	}

	/// <summary>
	/// The format argument of the key's string, e.g. a truck name in "{0} UNLOCKED".
	/// </summary>
	public string LocalisationParameter
	{
		get { return m_localisationParameter; }
		set
		{
			m_localisationParameter = value;
			Relocalise();
		}
	}

	protected override void Awake()
	{
		base.Awake();
		Relocalise();
	}

	private void Relocalise()
	{
		if (m_localisationKey == LocalisationKeys.None)
		{
			return;
		}
		text = m_localisationParameter == null ? Localise(m_localisationKey) : Localise(m_localisationKey, m_localisationParameter);
	}

	/// <summary>
	/// Hands over the game's lookups; the texts already on screen are localised again with them.
	/// </summary>
	public static void SetLocalisationSystem(Func<string, string> localise, Func<string, bool> localiseKeyExists)
	{
		s_localise = localise;
		s_localiseKeyExists = localiseKeyExists;
		foreach (ZalnoviaText zalnoviaText in FindObjectsOfType<ZalnoviaText>())
		{
			zalnoviaText.Relocalise();
		}
	}

	public static string Localise(LocalisationKeys key, params object[] parameters)
	{
		return Localise(key.ToString(), parameters);
	}

	/// <summary>
	/// A string that is no key (or any string before the system is set) is shown as it is; the
	/// parameters fill its format items.
	/// </summary>
	public static string Localise(string key, params object[] parameters)
	{
		string localised = key;
		if (s_localise != null && key != null && (s_localiseKeyExists == null || s_localiseKeyExists(key)))
		{
			localised = s_localise(key);
		}
		if (parameters != null && parameters.Length > 0 && localised != null)
		{
			localised = string.Format(localised, parameters);
		}
		return localised;
	}
}
