using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A scroll rect that makes its rows from a row prefab: one row per item (or per n items when the
/// row is a ZalnoviaScrollRectRow of n items), laid out along the scroll axis, each told its index.
/// </summary>
public class ZalnoviaScrollRect : ScrollRect
{
	private const float k_autoScrollDuration = 0.3f;

	[SerializeField] private ZalnoviaScrollerItem m_rowPrefab;
	[SerializeField] private float m_spacing;

	private readonly List<ZalnoviaScrollerItem> m_rows = new List<ZalnoviaScrollerItem>();
	private int m_itemCount;
	private int m_selectedIndex = -1;
	private int m_itemViewIndex;

	private bool m_isAutoScrolling;
	private float m_autoScrollStart;
	private float m_autoScrollFrom;
	private float m_autoScrollTo;

	/// <summary>
	/// Setting the count makes the rows that are missing, hides the rows that are not needed and
	/// hands every shown row its index again.
	/// </summary>
	public int ItemCount
	{
		get { return m_itemCount; }
		set
		{
			m_itemCount = Mathf.Max(0, value);
			RefreshContent();
		}
	}

	/// <summary>
	/// The row that holds the selected index shows its highlight; -1 selects nothing.
	/// </summary>
	public int SelectedIndex
	{
		get { return m_selectedIndex; }
		set
		{
			m_selectedIndex = value;
			UpdateSelection();
		}
	}

	/// <summary>
	/// Which of the caller's lists the rows show (the results' leaderboard or trucks tab); setting it starts the view
	/// at the list's first row.
	/// </summary>
	public int ItemViewIndex
	{
		get { return m_itemViewIndex; }
		set
		{
			m_itemViewIndex = value;
			Snap(0);
		}
	}

	private int ItemsPerRow
	{
		get
		{
			ZalnoviaScrollRectRow row = m_rowPrefab as ZalnoviaScrollRectRow;
			return row != null ? row.ItemsPerRow : 1;
		}
	}

	private int RowCount
	{
		get { return (m_itemCount + ItemsPerRow - 1) / ItemsPerRow; }
	}

	private bool IsVertical
	{
		get { return vertical || !horizontal; }
	}

	private float RowStep
	{
		get
		{
			Rect rect = ((RectTransform)m_rowPrefab.transform).rect;
			return (IsVertical ? rect.height : rect.width) + m_spacing;
		}
	}

	private RectTransform View
	{
		get { return viewport != null ? viewport : (RectTransform)transform; }
	}

	/// <summary>
	/// How far the content can move: its length less the length of the view, never below zero.
	/// </summary>
	private float ScrollRange
	{
		get
		{
			Rect view = View.rect;
			return Mathf.Max(0f, RowCount * RowStep - m_spacing - (IsVertical ? view.height : view.width));
		}
	}

	private float ScrollOffset
	{
		get { return IsVertical ? content.anchoredPosition.y : -content.anchoredPosition.x; }
		set
		{
			float offset = Mathf.Clamp(value, 0f, ScrollRange);
			content.anchoredPosition = IsVertical ? new Vector2(content.anchoredPosition.x, offset) : new Vector2(-offset, content.anchoredPosition.y);
			float normalised = ScrollRange > 0f ? offset / ScrollRange : 0f;
			// A vertical scroll rect counts from the top (1) down to the bottom (0).
			normalizedPosition = IsVertical ? new Vector2(normalizedPosition.x, 1f - normalised) : new Vector2(normalised, normalizedPosition.y);
		}
	}

	/// <summary>
	/// Hands every shown row its index again, making or hiding rows to match the item count.
	/// </summary>
	public void RefreshContent()
	{
		int rowCount = RowCount;
		while (m_rows.Count < rowCount)
		{
			ZalnoviaScrollerItem row = Instantiate(m_rowPrefab, content);
			m_rows.Add(row);
		}

		float step = RowStep;
		float length = rowCount * step - m_spacing;
		content.sizeDelta = IsVertical ? new Vector2(content.sizeDelta.x, Mathf.Max(0f, length)) : new Vector2(Mathf.Max(0f, length), content.sizeDelta.y);
		for (int i = 0; i < m_rows.Count; ++i)
		{
			ZalnoviaScrollerItem row = m_rows[i];
			bool shown = i < rowCount;
			row.gameObject.SetActive(shown);
			if (shown)
			{
				((RectTransform)row.transform).anchoredPosition = IsVertical ? new Vector2(0f, -i * step) : new Vector2(i * step, 0f);
				row.SetIndex(i);
			}
		}
		UpdateSelection();
	}

	/// <summary>
	/// Scrolls smoothly until the item is at the start of the view (or as near as the content allows).
	/// </summary>
	public void AutoScroll(int index)
	{
		m_autoScrollFrom = ScrollOffset;
		m_autoScrollTo = index / ItemsPerRow * RowStep;
		m_autoScrollStart = Time.unscaledTime;
		m_isAutoScrolling = true;
	}

	/// <summary>
	/// Jumps so the item is at the start of the view (or as near as the content allows).
	/// </summary>
	public void Snap(int index)
	{
		m_isAutoScrolling = false;
		StopMovement();
		ScrollOffset = index / ItemsPerRow * RowStep;
	}

	private void Update()
	{
		if (!m_isAutoScrolling)
		{
			return;
		}
		float time = Mathf.Clamp01((Time.unscaledTime - m_autoScrollStart) / k_autoScrollDuration);
		ScrollOffset = Mathf.Lerp(m_autoScrollFrom, m_autoScrollTo, CurveUtils.ApplyCurve(CurveUtils.CurveType.kSineInOut, time));
		m_isAutoScrolling = time < 1f;
	}

	private void UpdateSelection()
	{
		int itemsPerRow = ItemsPerRow;
		foreach (ZalnoviaScrollerItem row in m_rows)
		{
			row.IsSelected = m_selectedIndex >= 0 && row.Index == m_selectedIndex / itemsPerRow;
		}
	}
}
