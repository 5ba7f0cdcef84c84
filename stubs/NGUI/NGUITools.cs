// Stand-in for NGUI's helper classes (NGUITools, NGUIMath, NGUIText, Localization): nothing is drawn.
using UnityEngine;

public static class NGUITools
{
	public static float soundVolume = 1f;

	public static T AddMissingComponent<T>(GameObject go) where T : Component
	{
		T comp = go.GetComponent<T>();
		if (comp == null) comp = go.AddComponent<T>();
		return comp;
	}

	public static void DestroyChildren(Transform t)
	{
		// Children are detached at once, so the parent looks empty before they are destroyed.
		for (int i = t.childCount - 1; i >= 0; --i)
		{
			Transform child = t.GetChild(i);
			child.parent = null;
			Object.Destroy(child.gameObject);
		}
	}

	public static void SetActive(GameObject go, bool state)
	{
		if (go != null) go.SetActive(state);
	}
}

public static class NGUIMath
{
	public static Bounds CalculateRelativeWidgetBounds(Transform trans)
	{
		return CalculateRelativeWidgetBounds(trans, trans);
	}

	// The box around the active widgets under content (centre pivot), in relativeTo's space.
	public static Bounds CalculateRelativeWidgetBounds(Transform relativeTo, Transform content)
	{
		if (relativeTo == null || content == null) return new Bounds(Vector3.zero, Vector3.zero);
		bool found = false;
		Bounds b = new Bounds(Vector3.zero, Vector3.zero);
		foreach (UIWidget w in content.GetComponentsInChildren<UIWidget>())
		{
			if (!w.enabled) continue;
			float hx = w.width * 0.5f, hy = w.height * 0.5f;
			Vector3[] corners = { new Vector3(-hx, -hy, 0f), new Vector3(hx, hy, 0f) };
			foreach (Vector3 c in corners)
			{
				Vector3 p = relativeTo.InverseTransformPoint(w.transform.TransformPoint(c));
				if (!found) { b = new Bounds(p, Vector3.zero); found = true; }
				else b.Encapsulate(p);
			}
		}
		return b;
	}

	// Places trans over target as the cameras would see it; with no cameras it keeps its place.
	public static void OverlayPosition(Transform trans, Transform target) { }
}

public static class NGUIText
{
	public enum Alignment { Automatic, Left, Center, Right, Justified }

	public static Font dynamicFont;
}

public static class Localization
{
	static string mLanguage;

	public static string[] knownLanguages;

	public static string language
	{
		get
		{
			if (mLanguage == null && knownLanguages != null && knownLanguages.Length > 0) return knownLanguages[0];
			return mLanguage;
		}
		set { mLanguage = value; }
	}
}
