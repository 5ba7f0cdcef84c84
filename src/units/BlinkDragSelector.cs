using UnityEngine;
using world;

namespace units
{
	/// <summary>
	/// A blink's start and destination: the second point follows the drag on the ground.
	/// </summary>
	public class BlinkDragSelector : DragSelector
	{
		private Blink m_ability;

		public BlinkDragSelector(int owner, Mech mech, Vector3 anchor, SpecialAbilityTemplate template, Blink ability)
			: base(owner, mech, anchor, template)
		{
			m_ability = ability;
			m_targets.Add(new Target(anchor));
		}

		public override void drag(Vector3 pos)
		{
			pos.y = 0.0f;
			m_targets[1].position = pos;
		}
	}
}
