using System.Collections.Generic;
using UnityEngine;
using units.states;

namespace combat
{
	// A continuous weapon: while on a target it deals DamageOverTime a second besides the shots,
	// and tells beam listeners (reflectors) when it switches on and off. The beams of the enemy's
	// structures answer the reflectors' call for beams (OnGetBeams), and shine into a reflector
	// they feed while it signals them a target (OnBeamInAngle). A reflected beam names the beam it
	// came from as its source: it fires at what its owner (the reflector) aims at, and stops when
	// its source's beam does.
	public class Beam : Weapon
	{
		public class EnableInfo
		{
			public bool Enabled;
			public float Distance = -1.0f;
		}

		private int m_source;
		private bool m_enabled;
		private bool m_signalled;

		public Beam(GameObject owner, WeaponTemplate template)
			: base(owner, template)
		{
			StateDispatcher.instance.OnGetBeams += onGetBeams;
			StateDispatcher.instance.OnBeamEnable += onBeamEnable;
			StateDispatcher.instance.OnBeamInAngle += onBeamInAngle;
		}

		public void setSource(int source)
		{
			m_source = source;
		}

		public override void shoot(int target)
		{
			if (m_source != 0)
			{
				reflect();
			}
			else
			{
				base.shoot(target);
			}
			enable(true);
		}

		private void reflect()
		{
			int target = ownerTarget();
			if (target != m_target && target != 0)
			{
				Debug.Log("[combat] " + m_owner.name + " reflects the beam of " + name(m_source) + " at " + name(target));
			}
			base.shoot(target);
		}

		private static string name(int id)
		{
			Engine.ObjectManager.Entry entry = Engine.ObjectManager.instance.getEntry(id);
			return entry != null ? entry.obj.name : id.ToString();
		}

		public override void stop()
		{
			enable(m_signalled);
			base.stop();
		}

		public override void update(float time)
		{
			if (m_source != 0 && m_enabled && ownerTarget() != m_target)
			{
				reflect();
			}
			if (m_target != 0 && m_enabled && m_template.DamageOverTime != 0.0f)
			{
				CombatInstance.EventQueue.addEvent(new DoDamage(m_ownerId, m_target, m_template.DamageOverTime * time * WeaponSpeed));
			}
			base.update(time);
		}

		public override void dispose()
		{
			StateDispatcher.instance.OnGetBeams -= onGetBeams;
			StateDispatcher.instance.OnBeamEnable -= onBeamEnable;
			StateDispatcher.instance.OnBeamInAngle -= onBeamInAngle;
			m_signalled = false;
			base.dispose();
		}

		private int ownerTarget()
		{
			UnitAI ai = m_owner != null ? m_owner.GetComponent<UnitAI>() : null;
			return ai != null && Engine.ObjectManager.instance.getEntry(ai.Target) != null ? ai.Target : 0;
		}

		private void onGetBeams(int id, List<int> beams)
		{
			if (m_source == 0 && m_owner != null && m_ownerId != id && !beams.Contains(m_ownerId) && m_owner.GetComponent<EnemyStructureAI>() != null)
			{
				beams.Add(m_ownerId);
			}
		}

		private void onBeamEnable(int id, int source, object data)
		{
			if (m_source != 0 && source == m_source && id != m_ownerId && !((EnableInfo)data).Enabled)
			{
				stop();
			}
		}

		private void onBeamInAngle(int id, object data)
		{
			if (id == m_ownerId)
			{
				m_signalled = ((SignalSourceState.SignalSourceInfo)data).Valid;
				// A new signal is told again, so that the reflector fires for it.
				m_enabled &= !m_signalled;
				enable(m_signalled || m_target != 0);
			}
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
