using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A pool of rows for a long vertical list, after NGUI's UIWrapContent: the rows of a table are
/// laid out itemSize apart downwards, and a row that scrolls out at one end of the panel moves to
/// the other end and is bound to the entry there. A row at local y = -n * itemSize shows entry n.
/// OnUpdateItem binds a row: (row, index of the row in the pool, index of its entry).
/// </summary>
public class sw_UIWrapContent : MonoBehaviour
{
	public delegate void OnInitializeItem(Transform item, int panelIndex, int logicalIndex);

	private const int POOLED_ROWS = 6;

	public int itemSize = 100;
	public bool cullContent = true;
	// The range of row positions in items (y / itemSize); minIndex == maxIndex means no limit.
	public int minIndex = 0;
	public int maxIndex = 0;
	public OnInitializeItem OnUpdateItem;

	private List<Transform> m_children = new List<Transform>();
	private UIScrollView m_scroll;
	private float m_scrollStart;

	void Start()
	{
		for (Transform t = transform.parent; t != null && m_scroll == null; t = t.parent)
		{
			m_scroll = t.GetComponent<UIScrollView>();
		}
		if (m_scroll != null)
		{
			m_scrollStart = m_scroll.transform.localPosition.y;
		}
		// As NGUI's: the pool lays its rows out again, after a table that holds them has laid them
		// out its own way on its Start.
		SortBasedOnScrollMovement();
	}

	/// <summary>
	/// Takes the children of the table as the pool, lays them out from the top and binds each. A
	/// table that holds no rows (a prefab that is not written) gets a pool of blank rows, which
	/// only the pool lays out.
	/// </summary>
	public void PopulateChildren(Transform table)
	{
		m_children.Clear();
		if (table.childCount == 0 && table.GetComponent<UITable>() != null)
		{
			table.GetComponent<UITable>().enabled = false;
			for (int i = 0; i < POOLED_ROWS; ++i)
			{
				new GameObject("Row " + i).transform.SetParent(table, false);
			}
		}
		for (int i = 0; i < table.childCount; ++i)
		{
			m_children.Add(table.GetChild(i));
		}
		ResetChildPositions();
	}

	/// <summary>
	/// Binds every row of the pool again to the entry its position shows.
	/// </summary>
	public void UpdateChildren(Transform table)
	{
		if (m_children.Count != table.childCount)
		{
			PopulateChildren(table);
			return;
		}
		for (int i = 0; i < m_children.Count; ++i)
		{
			UpdateItem(m_children[i], i);
		}
	}

	/// <summary>
	/// Puts the rows back in pool order from the top: used after the list scrolled back to its
	/// start.
	/// </summary>
	public void SortBasedOnScrollMovement()
	{
		m_children.Sort((a, b) => b.localPosition.y.CompareTo(a.localPosition.y));
		ResetChildPositions();
	}

	void ResetChildPositions()
	{
		for (int i = 0; i < m_children.Count; ++i)
		{
			Transform t = m_children[i];
			t.localPosition = new Vector3(0f, -i * itemSize, 0f);
			UpdateItem(t, i);
		}
	}

	void LateUpdate()
	{
		WrapContent();
	}

	/// <summary>
	/// Moves the rows that left the pool's span around the panel's centre to the other end, within
	/// [minIndex, maxIndex].
	/// </summary>
	void WrapContent()
	{
		if (m_children.Count == 0 || itemSize <= 0)
		{
			return;
		}
		float extents = itemSize * m_children.Count * 0.5f;
		// The scroll view moves its own transform; the view's centre in row space moves the other way.
		float scrolled = (m_scroll != null) ? m_scroll.transform.localPosition.y - m_scrollStart : 0f;
		float center = -scrolled - extents + itemSize * 0.5f;
		bool limited = minIndex != maxIndex;

		for (int i = 0; i < m_children.Count; ++i)
		{
			Transform t = m_children[i];
			float distance = t.localPosition.y - center;
			float shift = 0f;
			if (distance < -extents)
			{
				shift = extents * 2f;
			}
			else if (distance > extents)
			{
				shift = -extents * 2f;
			}
			if (shift != 0f)
			{
				Vector3 pos = t.localPosition;
				pos.y += shift;
				int realIndex = Mathf.RoundToInt(pos.y / itemSize);
				if (!limited || (minIndex <= realIndex && realIndex <= maxIndex))
				{
					t.localPosition = pos;
					UpdateItem(t, i);
				}
			}
			if (cullContent)
			{
				bool visible = Mathf.Abs(t.localPosition.y - center) <= extents;
				if (t.gameObject.activeSelf != visible)
				{
					t.gameObject.SetActive(visible);
				}
			}
		}
	}

	void UpdateItem(Transform item, int panelIndex)
	{
		if (OnUpdateItem != null)
		{
			int logicalIndex = -Mathf.RoundToInt(item.localPosition.y / itemSize);
			OnUpdateItem(item, panelIndex, logicalIndex);
		}
	}
}
