// Stand-in for NGUI's input side (camera taps, buttons, toggles, inputs, bars, popup lists): no drawing, the events run.
using System.Collections.Generic;
using UnityEngine;

public class UICamera : MonoBehaviour
{
	public static GameObject hoveredObject;

	static GameObject mSelected;

	// As in NGUI, a change of selection sends OnSelect(false) to the old object and OnSelect(true) to the new.
	public static GameObject selectedObject
	{
		get { return mSelected; }
		set
		{
			if (mSelected == value) return;
			GameObject old = mSelected;
			mSelected = value;
			if (old != null) old.SendMessage("OnSelect", false, SendMessageOptions.DontRequireReceiver);
			if (value != null) value.SendMessage("OnSelect", true, SendMessageOptions.DontRequireReceiver);
		}
	}

	// The host's tap: the object becomes the hovered and selected one and gets OnClick.
	public static void Tap(GameObject go)
	{
		if (go == null) return;
		hoveredObject = go;
		selectedObject = go;
		go.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
	}
}

public class UIButtonColor : MonoBehaviour
{
	public enum State { Normal, Hover, Pressed, Disabled }

	public GameObject tweenTarget;

	protected bool mInitDone;
	protected State mState = State.Normal;

	protected void Init()
	{
		if (mInitDone) return;
		mInitDone = true;
		if (tweenTarget == null) tweenTarget = gameObject;
	}

	protected virtual void Awake() { Init(); }

	protected virtual void OnDisable() { }

	public virtual void SetState(State state, bool instant)
	{
		Init();
		mState = state;
	}
}

public class UIButton : UIButtonColor
{
	public static UIButton current;

	public List<EventDelegate> onClick = new List<EventDelegate>();

	bool mEnabled = true;

	public bool isEnabled
	{
		get { return enabled && mEnabled; }
		set
		{
			if (mEnabled == value) return;
			mEnabled = value;
			SetState(value ? State.Normal : State.Disabled, false);
		}
	}

	protected virtual void OnClick()
	{
		if (!isEnabled) return;
		UIButton old = current;
		current = this;
		try { EventDelegate.Execute(onClick); }
		finally { current = old; }
	}
}

// As NGUI's: a click sends the function's message, with the button, to the target (else to itself).
public class UIButtonMessage : MonoBehaviour
{
	public GameObject target;
	public string functionName;

	void OnClick()
	{
		if (enabled) (target != null ? target : gameObject).SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
	}
}

public class UIToggle : MonoBehaviour
{
	public static UIToggle current;

	public List<EventDelegate> onChange = new List<EventDelegate>();

	bool mValue;

	public bool value
	{
		get { return mValue; }
		set
		{
			if (mValue == value) return;
			mValue = value;
			UIToggle old = current;
			current = this;
			try { EventDelegate.Execute(onChange); }
			finally { current = old; }
		}
	}

	void OnClick() { if (enabled) value = !value; }
}

public class UIInput : MonoBehaviour
{
	public static UIInput current;

	public UILabel label;
	public int characterLimit;
	public bool hideInput;
	public List<EventDelegate> onSubmit = new List<EventDelegate>();
	public List<EventDelegate> onChange = new List<EventDelegate>();

	string mValue = "";
	string mDefaultText = "";

	public string value
	{
		get { return mValue; }
		set
		{
			string v = value ?? "";
			if (characterLimit > 0 && v.Length > characterLimit) v = v.Substring(0, characterLimit);
			if (v == mValue) return;
			mValue = v;
			UpdateLabel();
			UIInput old = current;
			current = this;
			try { EventDelegate.Execute(onChange); }
			finally { current = old; }
		}
	}

	public string defaultText { get { return mDefaultText; } set { mDefaultText = value ?? ""; UpdateLabel(); } }

	public bool isSelected
	{
		get { return UICamera.selectedObject == gameObject; }
		set
		{
			if (value) UICamera.selectedObject = gameObject;
			else if (UICamera.selectedObject == gameObject) UICamera.selectedObject = null;
		}
	}

	public void Submit()
	{
		UIInput old = current;
		current = this;
		try { EventDelegate.Execute(onSubmit); }
		finally { current = old; }
	}

	// The label shows the typed text, or the default text while nothing is typed.
	void UpdateLabel()
	{
		if (label == null) label = GetComponentInChildren<UILabel>();
		if (label != null) label.text = mValue.Length > 0 ? mValue : mDefaultText;
	}
}

public class UIProgressBar : MonoBehaviour
{
	public delegate void OnDragFinished();

	public static UIProgressBar current;

	public List<EventDelegate> onChange = new List<EventDelegate>();
	public OnDragFinished onDragFinished;

	float mValue = 1f;

	public float value
	{
		get { return mValue; }
		set
		{
			float v = Mathf.Clamp01(value);
			if (v == mValue) return;
			mValue = v;
			UIProgressBar old = current;
			current = this;
			try { EventDelegate.Execute(onChange); }
			finally { current = old; }
		}
	}
}

public class UISlider : UIProgressBar
{
	// A tap moves the thumb to the far end, as on a switch, and ends the drag there; a plain bar
	// (one whose change nobody listens to) keeps its value.
	void OnClick()
	{
		if (onChange.Count == 0 && onDragFinished == null) return;
		value = value < 0.5f ? 1f : 0f;
		if (onDragFinished != null) onDragFinished();
	}
}

public class UIPopupList : MonoBehaviour
{
	public static UIPopupList current;

	public List<string> items = new List<string>();
	public List<EventDelegate> onChange = new List<EventDelegate>();

	string mValue;

	public string value
	{
		get { return mValue; }
		set
		{
			if (mValue == value) return;
			mValue = value;
			UIPopupList old = current;
			current = this;
			try { EventDelegate.Execute(onChange); }
			finally { current = old; }
		}
	}

	public void Clear() { items.Clear(); }
}
