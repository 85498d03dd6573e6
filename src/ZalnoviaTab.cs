using UnityEngine;

/// <summary>
/// A tab of a toggle group: its page is shown while the tab is on, so the page's activeInHierarchy
/// tells which tab is selected.
/// </summary>
public class ZalnoviaTab : ZalnoviaToggle
{
	[SerializeField] private GameObject m_page;

	protected override void Awake()
	{
		base.Awake();
		OnToggled += ShowPage;
		ShowPage(isOn);
	}

	/// <summary>Turns the tab on or off, as a click would.</summary>
	public void Toggle(bool state)
	{
		isOn = state;
	}

	private void ShowPage(bool state)
	{
		if (m_page != null)
		{
			m_page.SetActive(state);
		}
	}
}
