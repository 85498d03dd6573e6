/*
 * Adds a "Language" section to the debug panel, registered in Start and removed in OnDestroy only
 * while the panel still exists. Each render shows the system language, a toggle for
 * Language.m_verbose, and a scrolling list with one button per entry from Language.GetLanguages
 * that switches to that language.
 */
using UnityEngine;

public class DebugSwitchLanguage : MonoBehaviour
{
	private Vector2 m_scrollPos = Vector2.zero;

	void Start()
	{
		DebugPanel.RegisterSection("Language", 90, RenderDebugPanel);
	}

	private void OnDestroy()
	{
		if (DebugPanel.Exists)
		{
			DebugPanel.UnregisterSection("Language");
		}
	}

	void RenderDebugPanel()
	{
		GUILayout.BeginVertical();

		GUILayout.Label("System language: " + ZalnoviaCore.GetSystemLanguageString());

		if (GUILayout.Button("Verbose Warnings: " + (Language.m_verbose ? "ON" : "OFF"), GUILayout.Width(175)))
		{
			Language.m_verbose = !Language.m_verbose;
		}

		GUILayout.Label("Switch language to:");

		m_scrollPos = GUILayout.BeginScrollView(m_scrollPos, GUILayout.Height(125));

		string[] languages = Language.GetLanguages();
		int languageCount = languages.Length;

		for (int i = 0; i < languageCount; ++i)
		{
			// A name such as "en-US" is both shown on the button and passed to SwitchLanguage as
			// "en_US".
			string lang = languages[i].Replace('-', '_');

			GUILayout.BeginHorizontal();
			GUILayout.Space(20);
			if (GUILayout.Button(lang, GUILayout.Width(75)))
			{
				Language.SwitchLanguage(lang);
			}
			GUILayout.EndHorizontal();
		}

		GUILayout.EndScrollView();

		GUILayout.EndVertical();
	}
}
