// Stand-in for NGUI's widgets, panels and root: they keep their data and draw nothing.
using System.Collections.Generic;
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
	public abstract float alpha { get; set; }

	// Anchors are not laid out: nothing is drawn.
	public void SetAnchor(Transform t) { }
}

public class UIWidget : UIRect
{
	public UIDrawCall drawCall;

	Color mColor = Color.white;
	int mWidth = 100;
	int mHeight = 100;
	int mDepth;

	public Color color { get { return mColor; } set { mColor = value; } }
	public override float alpha { get { return mColor.a; } set { mColor.a = Mathf.Clamp01(value); } }
	public int width { get { return mWidth; } set { mWidth = value; } }
	public int height { get { return mHeight; } set { mHeight = value; } }
	public int depth { get { return mDepth; } set { mDepth = value; } }
}

public class UILabel : UIWidget
{
	string mText = "";

	public string text { get { return mText; } set { mText = value ?? ""; } }
	public int fontSize = 16;
	public bool multiLine = true;
	public NGUIText.Alignment alignment = NGUIText.Alignment.Automatic;
}

public class UIBasicSprite : UIWidget
{
	public enum Type { Simple, Sliced, Tiled, Filled, Advanced }

	float mFillAmount = 1f;

	public Type type = Type.Simple;
	public float fillAmount { get { return mFillAmount; } set { mFillAmount = Mathf.Clamp01(value); } }
}

public class UISprite : UIBasicSprite
{
	public string spriteName;
}

public class UITexture : UIBasicSprite
{
	public Texture mainTexture;
	public Material material;
}

public class UIDrawCall : MonoBehaviour
{
	public static List<UIDrawCall> inactiveList = new List<UIDrawCall>();

	public Material dynamicMaterial;

	public static void ReleaseInactive()
	{
		foreach (UIDrawCall dc in inactiveList.ToArray())
			if (dc != null) Object.Destroy(dc.gameObject);
		inactiveList.Clear();
	}
}

public class UIPanel : UIRect
{
	float mAlpha = 1f;

	public override float alpha { get { return mAlpha; } set { mAlpha = Mathf.Clamp01(value); } }
	public Vector4 baseClipRegion = Vector4.zero;
}

public class UIRoot : MonoBehaviour
{
	public static List<UIRoot> list = new List<UIRoot>();

	public int manualHeight = 720;

	/// <summary>
	/// Here this is always manualHeight; NGUI's activeHeight depends on the scaling style and can
	/// follow the screen height.
	/// </summary>
	public int activeHeight { get { return manualHeight; } }

	public float pixelSizeAdjustment { get { return Screen.height > 0 ? (float)activeHeight / Screen.height : 1f; } }

	void OnEnable() { if (!list.Contains(this)) list.Add(this); }
	void OnDisable() { list.Remove(this); }
}
