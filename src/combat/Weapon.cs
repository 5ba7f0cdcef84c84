using System.Collections.Generic;
using UnityEngine;
using Engine;
using units;
using units.states;

namespace combat
{
	// A unit's gun: once given a target it waits PreShotTime, then fires every ShotTime (both
	// sped up by WeaponSpeed), each shot a DoDamage event on the target and, with a Radius, on
	// the target's side within it, and its projectile (if any) flying there. The AI states call
	// shoot and update each step.
	public class Weapon
	{
		public float AdditionalRange;
		public float WeaponSpeed = 1.0f;

		protected GameObject m_owner;
		protected int m_ownerId;
		protected WeaponTemplate m_template;
		protected int m_target;
		protected float m_timeout;

		public static Weapon Create(GameObject owner, WeaponTemplate template)
		{
			if (template == null)
			{
				return null;
			}
			if (template.Type == "Beam")
			{
				return new Beam(owner, template);
			}
			return new Weapon(owner, template);
		}

		public Weapon(GameObject owner, WeaponTemplate template)
		{
			m_owner = owner;
			m_ownerId = owner != null ? owner.GetInstanceID() : 0;
			m_template = template;
		}

		public WeaponTemplate Template
		{
			get { return m_template; }
		}

		public float getMaxRange()
		{
			return m_template.MaxRange + AdditionalRange;
		}

		// The id shot at, 0 when idle.
		public int getTarget()
		{
			return m_target;
		}

		public virtual void shoot(int target)
		{
			if (target != m_target)
			{
				bool wasIdle = m_target == 0;
				m_target = target;
				// A new target after a pause waits the pre-shot time; switching targets keeps the
				// reload running.
				if (wasIdle)
				{
					m_timeout = m_template.PreShotTime;
					StateDispatcher.setAnimation(m_ownerId, MechAnimController.EMode.Aim, true);
				}
			}
		}

		public virtual void stop()
		{
			if (m_target != 0)
			{
				m_target = 0;
				StateDispatcher.setAnimation(m_ownerId, MechAnimController.EMode.Aim, false);
			}
		}

		public virtual void update(float time)
		{
			if (m_target == 0)
			{
				return;
			}
			m_timeout -= time * WeaponSpeed;
			if (m_timeout <= 0.0f)
			{
				fire();
				m_timeout += Mathf.Max(m_template.ShotTime, 0.05f);
			}
		}

		public virtual void dispose()
		{
			stop();
			m_owner = null;
		}

		protected virtual void fire()
		{
			ObjectManager.Entry target = ObjectManager.instance.getEntry(m_target);
			if (target == null)
			{
				stop();
				return;
			}
			if (m_template.Projectile != null && m_owner != null)
			{
				ProjectileManager.Create(m_template.Projectile, m_owner.transform, m_target, target.transform.position, m_template.LUTIndex);
			}
			if (m_template.Damage != 0.0f)
			{
				CombatInstance.EventQueue.addEvent(new DoDamage(m_ownerId, m_target, m_template.Damage));
				if (m_template.Radius > 0.0f)
				{
					bool player = ObjectManager.instance.PlayerUnits.Contains(target.obj);
					List<int> hits = ObjectManager.instance.getObjectsInCircle(target.transform.position, m_template.Radius, player);
					foreach (int id in hits)
					{
						if (id != m_target && id != m_ownerId)
						{
							CombatInstance.EventQueue.addEvent(new DoDamage(m_ownerId, id, m_template.Damage));
						}
					}
				}
			}
			StateDispatcher.setAnimation(m_ownerId, MechAnimController.EMode.Reload, true, true, m_template.ShotTime / Mathf.Max(WeaponSpeed, 0.01f));
		}
	}
}
