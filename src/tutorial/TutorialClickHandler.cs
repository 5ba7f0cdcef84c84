using UnityEngine;
using utils;
using world;

namespace tutorial
{
	// While a tutorial step holds the screen (NGUIUtils.TUTORIAL_SINGULAR, e.g. a text box), a tap
	// on the base's ground counts as a tap on that step's object, so "tap to continue" works
	// anywhere on the screen.
	public class TutorialClickHandler
	{
		public TutorialClickHandler()
		{
			WorldInput.instance.OnEnd += onWorldInputEnd;
		}

		public void dispose()
		{
			if (WorldInput.instance != null)
			{
				WorldInput.instance.OnEnd -= onWorldInputEnd;
			}
		}

		private void onWorldInputEnd(Vector3 pos)
		{
			GameObject target = NGUIUtils.TUTORIAL_SINGULAR;
			if (target != null && target.activeInHierarchy)
			{
				target.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
			}
		}
	}
}
