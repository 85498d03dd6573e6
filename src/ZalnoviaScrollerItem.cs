using UnityEngine;

/// <summary>
/// A row of a ZalnoviaScrollRect. Rows are made from the scroll rect's row prefab and reused: each
/// time a row is handed another item index, OnIndexChanged rebuilds its content from that index.
/// </summary>
[RequireComponent(typeof(RectTransform))]
public class ZalnoviaScrollerItem : MonoBehaviour
{
	[SerializeField] private GameObject m_selectedHighlight;

	private int m_index = -1;
	private bool m_isSelected;

	public int Index
	{
		get { return m_index; }
	}

	/// <summary>
	/// Shows the highlight object, if the row has one, while the row holds the scroll rect's
	/// selected index.
	/// </summary>
	public bool IsSelected
	{
		get { return m_isSelected; }
		set
		{
			m_isSelected = value;
			if (m_selectedHighlight != null)
			{
				m_selectedHighlight.SetActive(value);
			}
		}
	}

	protected virtual void Awake()
	{
	}

	/// <summary>
	/// Called by the scroll rect with the row's item index, also when the index did not change but
	/// the content has to be shown again.
	/// </summary>
	public void SetIndex(int index)
	{
		m_index = index;
		OnIndexChanged(index);
	}

	protected virtual void OnIndexChanged(int index)
	{
	}
}
