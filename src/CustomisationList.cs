using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// One worksheet of customisation sets, one per truck; the asset is named after the truck. Row order is the order in
/// the garage, and the first row is the truck's own look ("Default").
/// </summary>
[GoogleWorksheet(typeof(CustomisationSet))]
public class CustomisationList : ScriptableObject, IGoogleWorksheet
{
	[SerializeField]
	private string m_truckName;
	[SerializeField]
	private List<CustomisationSet> m_items = new List<CustomisationSet>();

	public string TruckName
	{
		get { return string.IsNullOrEmpty(m_truckName) ? name : m_truckName; }
	}

	public List<CustomisationSet> Items
	{
		get { return m_items; }
	}

	public void SetEntries(IEnumerable entries)
	{
		m_items = entries.Cast<CustomisationSet>().ToList();
		m_truckName = name;
	}
}
