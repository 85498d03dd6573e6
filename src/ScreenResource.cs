using System;

/// <summary>
/// One entry of the screen manager: the screen, popup or overlay that stands for a name, as the
/// screen component of its prefab. A name may have one entry per A/B group; the entry of the
/// player's group is used, else the first entry of the name.
/// </summary>
[Serializable]
public class ScreenResource
{
	/// <summary>
	/// The groups of the interface A/B test. Values run from 0 in declaration order; the debug
	/// panel's buttons count on it.
	/// </summary>
	public enum ABGroup
	{
		A,
		B
	}

	public enum Kind
	{
		Screen,
		Popup,
		Overlay
	}

	public Kind m_kind;
	/// <summary>
	/// The member name of ScreenNames, PopupNames or OverlayNames, by the kind.
	/// </summary>
	public string m_name;
	public ABGroup m_abGroup;
	public ZalnoviaScreenBase m_prefab;
	/// <summary>
	/// Made during the boot queue rather than when first opened (screens and overlays only; a popup
	/// is made each time it opens).
	/// </summary>
	public bool m_preload;
	/// <summary>
	/// For a screen: back returns to the screen shown before it. Off for screens whose back does
	/// something else, such as the race screen, whose back opens the pause popup.
	/// </summary>
	public bool m_backReturnsToPrevious;
	/// <summary>
	/// For a screen: back never returns to it (the race's HUD and results, once the race is left).
	/// </summary>
	public bool m_keptOutOfHistory;
	/// <summary>
	/// For a screen: the other names that the same screen stands for (the race HUD is also the RaceEvent
	/// that a race's reset refreshes).
	/// </summary>
	public string[] m_otherNames = new string[0];

	/// <summary>
	/// Whether the entry stands for the name: its own or one of its other names.
	/// </summary>
	public bool Answers(string name)
	{
		return m_name == name || Array.IndexOf(m_otherNames, name) >= 0;
	}
}
