using UnityEngine;
using world;

namespace units
{
	/// <summary>
	/// A path on the ground: a drag point is kept once it is a unit or more from the last one.
	/// </summary>
	public class PositionDragSelector : DragSelector
	{
		private const float MIN_SPACING = 1.0f;

		public PositionDragSelector(int owner, Mech mech, Vector3 anchor, SpecialAbilityTemplate template)
			: base(owner, mech, anchor, template)
		{
		}

		public override void drag(Vector3 pos)
		{
			pos.y = 0.0f;
			Vector3 last = m_targets[m_targets.Count - 1].position;
			last.y = 0.0f;
			if ((pos - last).magnitude >= MIN_SPACING)
			{
				base.drag(pos);
			}
		}
	}
}
