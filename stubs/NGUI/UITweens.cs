// Stand-in for NGUI's tweens and sprite animation: values move frame by frame on the widgets' data; nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
	public enum Method { Linear, EaseIn, EaseOut, EaseInOut }

	public static UITweener current;

	public Method method = Method.Linear;
	public float delay;
	public float duration = 1f;
	public int tweenGroup;
	public List<EventDelegate> onFinished = new List<EventDelegate>();

	float mFactor;
	float mDirection = 1f;
	bool mStarted;
	float mWait;

	void Update()
	{
		// Time here is always scaled; NGUI's tweens ignore timeScale by default.
		float dt = Time.deltaTime;
		if (!mStarted) { mStarted = true; mWait = delay; }
		if (mWait > 0f)
		{
			mWait -= dt;
			if (mWait > 0f) return;
			dt = -mWait;
			mWait = 0f;
		}

		mFactor += (duration > 0f ? dt / duration : 1f) * mDirection;
		bool done = mDirection > 0f ? mFactor >= 1f : mFactor <= 0f;
		mFactor = Mathf.Clamp01(mFactor);
		Sample(mFactor);
		if (!done) return;

		enabled = false;
		UITweener old = current;
		current = this;
		try { EventDelegate.Execute(onFinished); }
		finally { current = old; }
	}

	void Sample(float factor)
	{
		float f = factor;
		switch (method)
		{
			case Method.EaseIn: f = 1f - Mathf.Cos(factor * Mathf.PI * 0.5f); break;
			case Method.EaseOut: f = Mathf.Sin(factor * Mathf.PI * 0.5f); break;
			// NGUI's EaseInOut is f − sin(2πf)/2π; this cosine curve is a different one.
			case Method.EaseInOut: f = (1f - Mathf.Cos(factor * Mathf.PI)) * 0.5f; break;
		}
		OnUpdate(f);
	}

	protected abstract void OnUpdate(float factor);

	public void AddOnFinished(EventDelegate del) { EventDelegate.Add(onFinished, del); }

	public void RemoveOnFinished(EventDelegate del) { onFinished.Remove(del); }

	/// <summary>
	/// Unlike NGUI, Play does not take its first step at once; the first sample waits for the next
	/// Update.
	/// </summary>
	public void Play(bool forward)
	{
		mDirection = forward ? 1f : -1f;
		if (!enabled)
		{
			mStarted = false;
			enabled = true;
		}
	}

	public void PlayForward() { Play(true); }

	public void PlayReverse() { Play(false); }

	public void ResetToBeginning()
	{
		mStarted = false;
		mFactor = mDirection > 0f ? 0f : 1f;
		Sample(mFactor);
	}
}

public class TweenAlpha : UITweener
{
	public float from = 1f;
	public float to = 1f;

	UIRect mRect;

	protected override void OnUpdate(float factor)
	{
		if (mRect == null) mRect = GetComponentInChildren<UIRect>();
		if (mRect != null) mRect.alpha = from + (to - from) * factor;
	}
}

public class TweenColor : UITweener
{
	public Color from = Color.white;
	public Color to = Color.white;

	UIWidget mWidget;

	protected override void OnUpdate(float factor)
	{
		if (mWidget == null) mWidget = GetComponentInChildren<UIWidget>();
		if (mWidget != null) mWidget.color = Color.Lerp(from, to, factor);
	}
}

public class TweenHeight : UITweener
{
	public int from = 100;
	public int to = 100;

	UIWidget mWidget;

	protected override void OnUpdate(float factor)
	{
		if (mWidget == null) mWidget = GetComponent<UIWidget>();
		if (mWidget != null) mWidget.height = Mathf.RoundToInt(from + (to - from) * factor);
	}
}

public class TweenPosition : UITweener
{
	public Vector3 from;
	public Vector3 to;

	protected override void OnUpdate(float factor)
	{
		transform.localPosition = from + (to - from) * factor;
	}
}

/// <summary>
/// A click plays nothing here, unlike NGUI, whose UIPlayTween plays its tweens on OnClick by
/// default.
/// </summary>
public class UIPlayTween : MonoBehaviour
{
	public GameObject tweenTarget;
	public int tweenGroup;
	public bool includeChildren;

	// Plays the target's tweens of the same group.
	public void Play(bool forward)
	{
		GameObject go = tweenTarget != null ? tweenTarget : gameObject;
		UITweener[] tweens = includeChildren ? go.GetComponentsInChildren<UITweener>(true) : go.GetComponents<UITweener>();
		foreach (UITweener tw in tweens)
			if (tw.tweenGroup == tweenGroup) tw.Play(forward);
	}
}

// No sprite frames are run through: the animation loops from the start until it is disabled.
public class UISpriteAnimation : MonoBehaviour
{
	public bool isPlaying { get { return enabled; } }

	public void ResetToBeginning() { enabled = true; }
}
