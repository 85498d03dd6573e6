using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The debug panel: draws the sections that scripts register, by ascending order (sections of the same order in the
/// order they were registered), each under its title, from OnGUI. Sections may be registered before the panel
/// exists. Once the panel is up it routes BOOT_DebugPanelInitialized, persistently, so that scripts register their
/// sections. Its "Debug" toggle shows and hides the sections; a panel that starts closed draws none until it is opened.
/// </summary>
public class DebugPanel : ZalnoviaSingleton<DebugPanel>
{
	class Section
	{
		public string m_title;
		public int m_order;
		public Action m_render;
	}

	static readonly List<Section> s_sections = new List<Section>();

	[SerializeField] bool m_isOpen = true;

	static GUIStyle s_openButtonStyle;
	static GUIStyle s_closeButtonStyle;
	static GUIStyle s_titleStyle;

	#region Styles

	/// <summary>
	/// The button that opens a closed entry.
	/// </summary>
	public static GUIStyle OpenButtonStyle
	{
		get
		{
			if (s_openButtonStyle == null)
			{
				s_openButtonStyle = new GUIStyle(GUI.skin.button) { alignment = TextAnchor.MiddleLeft };
			}
			return s_openButtonStyle;
		}
	}

	/// <summary>
	/// The box around an open entry; its title closes it.
	/// </summary>
	public static GUIStyle CloseButtonStyle
	{
		get
		{
			if (s_closeButtonStyle == null)
			{
				s_closeButtonStyle = new GUIStyle(GUI.skin.box);
			}
			return s_closeButtonStyle;
		}
	}

	/// <summary>
	/// The title of an open entry or of a section.
	/// </summary>
	public static GUIStyle TitleStyle
	{
		get
		{
			if (s_titleStyle == null)
			{
				s_titleStyle = new GUIStyle(GUI.skin.label) { fontStyle = FontStyle.Bold };
			}
			return s_titleStyle;
		}
	}

	#endregion

	/// <summary>
	/// Adds a section, or replaces the section of the same title.
	/// </summary>
	public static void RegisterSection(string title, int order, Action render)
	{
		UnregisterSection(title);
		int index = s_sections.FindIndex(s => s.m_order > order);
		s_sections.Insert(index < 0 ? s_sections.Count : index, new Section { m_title = title, m_order = order, m_render = render });
	}

	public static void UnregisterSection(string title)
	{
		s_sections.RemoveAll(s => s.m_title == title);
	}

	void Start()
	{
		EventRouter.Global.RoutePersistentEvent(BootCodes.BOOT_DebugPanelInitialized);
	}

	void OnGUI()
	{
		m_isOpen = GUILayout.Toggle(m_isOpen, "Debug");
		if (!m_isOpen)
		{
			return;
		}
		GUILayout.BeginVertical();
		foreach (Section section in s_sections.ToArray())
		{
			GUILayout.BeginVertical(CloseButtonStyle);
			GUILayout.Label(section.m_title, TitleStyle);
			section.m_render();
			GUILayout.EndVertical();
		}
		GUILayout.EndVertical();
	}
}
