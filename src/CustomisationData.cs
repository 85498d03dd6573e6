using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The customisation sheet: one CustomisationList of sets per truck, and the lookups of an item or a set by its
/// GUID across all trucks.
/// </summary>
public class CustomisationData : ScriptableObject, IGoogleSheetRoot
{
	[SerializeField]
	private CustomisationList[] m_lists = new CustomisationList[0];

	public void SetWorkSheets(IEnumerable<ScriptableObject> worksheets)
	{
		m_lists = worksheets.Cast<CustomisationList>().ToArray();
	}

	/// <summary>The sets of a truck, or null when the sheet has none for it.</summary>
	public CustomisationList GetList(string truckName)
	{
		for (int i = 0; i < m_lists.Length; ++i)
		{
			if (m_lists[i] != null && m_lists[i].TruckName == truckName)
			{
				return m_lists[i];
			}
		}

		return null;
	}

	/// <summary>The list holding the item with this GUID, or null.</summary>
	public CustomisationList GetListOfItem(string itemGUID)
	{
		for (int i = 0; i < m_lists.Length; ++i)
		{
			if (m_lists[i] == null)
			{
				continue;
			}

			foreach (CustomisationSet set in m_lists[i].Items)
			{
				if (set.HubGUID == itemGUID || set.MascotGUID == itemGUID || set.PaintJobGUID == itemGUID)
				{
					return m_lists[i];
				}
			}
		}

		return null;
	}

	/// <summary>A new item for the hub, mascot or paint job with this GUID, or null when no row holds it.</summary>
	public CustomisationItem GetItem(string itemGUID)
	{
		if (string.IsNullOrEmpty(itemGUID))
		{
			return null;
		}

		CustomisationList list = GetListOfItem(itemGUID);
		if (list == null)
		{
			return null;
		}

		foreach (CustomisationSet set in list.Items)
		{
			if (set.HubGUID == itemGUID)
			{
				return set.GetHub();
			}
			if (set.MascotGUID == itemGUID)
			{
				return set.GetMascot();
			}
			if (set.PaintJobGUID == itemGUID)
			{
				return set.GetPaintJob();
			}
		}

		return null;
	}

	/// <summary>The set with this GUID, or null.</summary>
	public CustomisationSet GetSet(string setGUID)
	{
		for (int i = 0; i < m_lists.Length; ++i)
		{
			if (m_lists[i] == null)
			{
				continue;
			}

			foreach (CustomisationSet set in m_lists[i].Items)
			{
				if (set.SetGUID == setGUID)
				{
					return set;
				}
			}
		}

		return null;
	}
}
