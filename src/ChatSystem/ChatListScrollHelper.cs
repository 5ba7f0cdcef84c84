using UnityEngine;

namespace ChatSystem
{
	/// <summary>
	/// Tweens a chat list's scroll view back to a height: the panel's y goes from From to To along
	/// animationCurve over the tween's duration.
	/// </summary>
	public class ChatListScrollHelper : UITweener
	{
		public float From;
		public float To;
		public UIScrollView Target;
		public AnimationCurve animationCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));

		protected override void OnUpdate(float factor)
		{
			if (Target == null) return;
			float t = animationCurve != null ? animationCurve.Evaluate(factor) : factor;
			float y = From + (To - From) * t;
			float current = Target.panel.transform.localPosition.y;
			Target.MoveRelative(new Vector3(0f, y - current, 0f));
		}
	}
}
