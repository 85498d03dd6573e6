using UnityEngine;

/// <summary>
/// The garage's list of one customisation category (hubs, mascots or paint jobs): one UICustomisationButton row per
/// set of the previewed truck, scrolled to the picked item.
/// </summary>
public class UICustomisationPanel : MonoBehaviour
{
	[SerializeField] private ZalnoviaScrollRect m_scrollRect;
	[SerializeField] private CustomisationItem.Category m_category = CustomisationItem.Category.None;

	/// <summary>Rebuilds the rows for the previewed truck and scrolls to the picked item.</summary>
	public void Reset()
	{
		Truck truck = Game.Player.LastPreviewedTruck;
		CustomisationList list = truck != null ? Game.CustomisationManager.m_data.GetList(truck.Name) : null;
		int count = list != null ? list.Items.Count : 0;
		int selected = Mathf.Max(0, Game.CustomisationManager.GetSelectedItemIndex(m_category));

		if (m_scrollRect)
		{
			m_scrollRect.ItemCount = count;
			m_scrollRect.RefreshContent();
			if (count > 0)
			{
				m_scrollRect.SelectedIndex = selected;
				m_scrollRect.AutoScroll(selected);
			}
		}

		UpdateButtons();
	}

	/// <summary>Redraws every row, as after a purchase changes what is owned.</summary>
	public void UpdateButtons()
	{
		foreach (UICustomisationButton button in GetComponentsInChildren<UICustomisationButton>(true))
		{
			button.UpdateButton();
		}
	}
}
