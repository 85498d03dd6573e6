using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// The languages of the game and their texts, read once from the text asset Resources/Languages: an object with a
/// member per language code, each an object of key and text. The current language is the device's when the file has
/// it, else the first of the file. A key with no text in the current language localises to itself.
/// </summary>
public static class Language
{
	const string k_resourcePath = "Languages";

	/// <summary>
	/// When on, every key without a text is logged as a warning.
	/// </summary>
	public static bool m_verbose;

	static Dictionary<string, Dictionary<string, string>> s_texts;
	static string s_current;

	/// <summary>
	/// The language codes of the file, as the file writes them.
	/// </summary>
	public static string[] GetLanguages()
	{
		Load();
		return s_texts.Keys.ToArray();
	}

	/// <summary>
	/// Makes the language current; the code may use '-' or '_' and any case ("es-mx" and "ES_MX" are one language).
	/// A language that the file lacks is refused and the current one kept.
	/// </summary>
	public static void SwitchLanguage(string language)
	{
		string found = Find(language);
		if (found == null)
		{
			ZalnoviaCore.LogWarning("Language: no language '" + language + "', keeping " + Current);
			return;
		}
		s_current = found;
		ZalnoviaCore.Log("Language: switched to " + found);
	}

	static string Current
	{
		get
		{
			Load();
			return s_current;
		}
	}

	internal static string Get(string key, string language)
	{
		Load();
		string code = Find(language) ?? s_current;
		string text;
		if (key != null && code != null && s_texts[code].TryGetValue(key, out text) && !string.IsNullOrEmpty(text))
		{
			return text;
		}
		if (m_verbose)
		{
			ZalnoviaCore.LogWarning("Language: no text for '" + key + "' in " + code);
		}
		return key;
	}

	internal static bool HasKey(string key)
	{
		Load();
		return key != null && s_current != null && s_texts[s_current].ContainsKey(key);
	}

	static string Find(string language)
	{
		Load();
		if (language == null)
		{
			return null;
		}
		string wanted = Normalise(language);
		return s_texts.Keys.FirstOrDefault(code => Normalise(code) == wanted);
	}

	static string Normalise(string language)
	{
		return language.Trim().ToUpperInvariant().Replace('-', '_');
	}

	static void Load()
	{
		if (s_texts != null)
		{
			return;
		}
		s_texts = new Dictionary<string, Dictionary<string, string>>();
		TextAsset asset = Resources.Load<TextAsset>(k_resourcePath);
		if (asset == null)
		{
			ZalnoviaCore.LogError("Language: no text asset '" + k_resourcePath + "'");
			return;
		}
		foreach (JProperty language in JObject.Parse(asset.text).Properties())
		{
			s_texts[language.Name] = ((JObject)language.Value).Properties().ToDictionary(p => p.Name, p => (string)p.Value);
		}
		s_current = Find(ZalnoviaCore.GetSystemLanguageString()) ?? s_texts.Keys.FirstOrDefault();
	}
}
