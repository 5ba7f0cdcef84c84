/*
 * A button that, once set up, returns to its normal state when disabled and stops any colour tween
 * on its target.
 */
using UnityEngine;

namespace zenvalor
{
    [AddComponentMenu("NGUI/Interaction/Zenvalor UIButton")]
    public class NetUIButton : UIButton
    {
        protected override void OnDisable()
        {
            if (!mInitDone || tweenTarget == null) return;

            SetState(State.Normal, true);
            TweenColor tc = tweenTarget.GetComponent<TweenColor>();

            if (tc != null)
            {
                tc.enabled = false;
            }
        }
    }
}
