using UnityEngine;
using units.states;

namespace combat
{
	// A continuous weapon: while on a target it deals DamageOverTime a second besides the shots,
	// and tells beam listeners (reflectors) when it switches on and off. A reflected beam names
	// the beam it came from as its source.
	public class Beam : Weapon
	{
		public class EnableInfo
		{
			public bool Enabled;
			public float Distance = -1.0f;
		}

		private int m_source;
		private bool m_enabled;

		public Beam(GameObject owner, WeaponTemplate template)
			: base(owner, template)
		{
		}

		public void setSource(int source)
		{
			m_source = source;
		}

		public override void shoot(int target)
		{
			base.shoot(target);
			enable(true);
		}

		public override void stop()
		{
			enable(false);
			base.stop();
		}

		public override void update(float time)
		{
			if (m_target != 0 && m_enabled && m_template.DamageOverTime != 0.0f)
			{
				CombatInstance.EventQueue.addEvent(new DoDamage(m_ownerId, m_target, m_template.DamageOverTime * time * WeaponSpeed));
			}
			base.update(time);
		}

		private void enable(bool enabled)
		{
			if (m_enabled == enabled)
			{
				return;
			}
			m_enabled = enabled;
			if (StateDispatcher.instance.OnBeamEnable != null)
			{
				EnableInfo info = new EnableInfo();
				info.Enabled = enabled;
				StateDispatcher.instance.OnBeamEnable(m_ownerId, m_source != 0 ? m_source : m_ownerId, info);
			}
		}
	}
}
