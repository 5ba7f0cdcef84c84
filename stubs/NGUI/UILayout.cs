// Stand-in for NGUI's layout components (table, grid, scroll view): they place transforms and draw nothing.
using UnityEngine;

public class UITable : MonoBehaviour
{
	public bool hideInactive = true;
	public bool repositionNow;

	void Start() { Reposition(); }

	void LateUpdate() { if (repositionNow) Reposition(); }

	// Stacks the children top to bottom in sibling order, each below the widgets of the one before.
	public void Reposition()
	{
		repositionNow = false;
		float y = 0f;
		for (int i = 0; i < transform.childCount; ++i)
		{
			Transform child = transform.GetChild(i);
			if (hideInactive && !child.gameObject.activeSelf) continue;
			Bounds b = NGUIMath.CalculateRelativeWidgetBounds(child);
			Vector3 pos = child.localPosition;
			pos.x = 0f;
			pos.y = y - b.max.y;
			child.localPosition = pos;
			y = pos.y + b.min.y;
		}
	}
}

public class UIGrid : MonoBehaviour
{
	public bool hideInactive = true;
}

public class UIScrollView : MonoBehaviour
{
	public bool disableDragIfFits;
	public Vector3 currentMomentum = Vector3.zero;

	UIPanel mPanel;
	Vector3 mStartPosition;
	bool mStartKnown;

	// As in NGUI, a scroll view always has a panel.
	public UIPanel panel { get { if (mPanel == null) mPanel = NGUITools.AddMissingComponent<UIPanel>(gameObject); return mPanel; } }

	void Awake() { KeepStart(); }

	void KeepStart()
	{
		if (mStartKnown) return;
		mStartKnown = true;
		mStartPosition = transform.localPosition;
	}

	public void MoveRelative(Vector3 relative)
	{
		KeepStart();
		transform.localPosition += relative;
	}

	// Back to where the view started: the top of its content.
	public void ResetPosition()
	{
		KeepStart();
		transform.localPosition = mStartPosition;
		currentMomentum = Vector3.zero;
	}
}
