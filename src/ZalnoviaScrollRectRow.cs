using UnityEngine;

/// <summary>
/// A scroll rect row that holds several items side by side: row r hands its items the item indices
/// r * n to r * n + n - 1, where n is the number of items in the row.
/// </summary>
public class ZalnoviaScrollRectRow : ZalnoviaScrollerItem
{
	/// <summary>
	/// One item of a row; it rebuilds itself from the item index that its row hands it.
	/// </summary>
	public abstract class RowItem : MonoBehaviour
	{
		public abstract void OnIndexChanged(int index);
	}

	[SerializeField] private RowItem[] m_items = new RowItem[0];

	public int ItemsPerRow
	{
		get { return Mathf.Max(1, m_items.Length); }
	}

	protected override void OnIndexChanged(int index)
	{
		base.OnIndexChanged(index);

		for (int i = 0; i < m_items.Length; ++i)
		{
			m_items[i].OnIndexChanged(index * m_items.Length + i);
		}
	}
}
