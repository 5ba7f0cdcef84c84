using System.Collections.Generic;
using UnityEngine;
using world;

namespace units
{
	/// <summary>
	/// Turns a drag on the ground into an ability's target points: the first is the anchor where
	/// the drag began, each drag position adds the next.
	/// </summary>
	public class DragSelector
	{
		public class Target
		{
			public Vector3 position;

			public Target(Vector3 pos)
			{
				position = pos;
			}
		}

		protected int m_owner;
		protected Mech m_mech;
		protected SpecialAbilityTemplate m_template;
		protected List<Target> m_targets = new List<Target>();

		public DragSelector(int owner, Mech mech, Vector3 anchor, SpecialAbilityTemplate template)
		{
			m_owner = owner;
			m_mech = mech;
			m_template = template;
			m_targets.Add(new Target(anchor));
		}

		public virtual void drag(Vector3 pos)
		{
			m_targets.Add(new Target(pos));
		}

		public List<Target> Targets
		{
			get { return m_targets; }
		}
	}
}
