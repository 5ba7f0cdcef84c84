using System.Collections.Generic;
using UnityEngine;
using combat;
using world;

namespace units
{
	/// <summary>
	/// A mech's special ability: its template, the points chosen with its drag selector, and the
	/// crit and damage bonuses of its owner. execute starts it, update runs it until it answers
	/// false, dispose ends it.
	/// </summary>
	public class SpecialAbility
	{
		protected int m_owner;
		protected Mech m_mech;
		protected SpecialAbilityTemplate m_template;
		protected List<DragSelector.Target> m_targets;
		protected string m_crit;
		protected float m_damageAddition;

		public SpecialAbility(int owner, Mech mech, string template)
		{
			m_owner = owner;
			m_mech = mech;
			m_template = SpecialAbilityTemplate.getTemplate(template);
			if (m_template == null)
			{
				Logger.Crash("no special ability template " + template);
			}
		}

		// The mech's special ability (its template's SpecialAbility) of the class the template names.
		public static SpecialAbility create(GameObject owner, Mech mech)
		{
			string id = mech.Template.SpecialAbility;
			if (SpecialAbilityTemplate.getTemplate(id) is BlinkSpecialAbilityTemplate) return new Blink(owner.GetInstanceID(), mech, id);
			if (id == "CuttingLaser") return new CuttingLaser(owner, mech, id);
			return new SpecialAbility(owner.GetInstanceID(), mech, id);
		}

		public int Owner
		{
			get { return m_owner; }
		}

		public SpecialAbilityTemplate Template
		{
			get { return m_template; }
		}

		// The points chosen with the selector, in the order they were dragged.
		public List<DragSelector.Target> Targets
		{
			get { return m_targets; }
			set { m_targets = value; }
		}

		public virtual DragSelector getSelector(Vector3 anchor)
		{
			return new DragSelector(m_owner, m_mech, anchor, m_template);
		}

		public virtual bool execute()
		{
			if (CombatDispatcher.instance.OnSpecialAbilityExecute != null)
			{
				CombatDispatcher.instance.OnSpecialAbilityExecute(m_owner, this);
			}
			return true;
		}

		public virtual bool update(float time)
		{
			return true;
		}

		public virtual void dispose()
		{
			if (CombatDispatcher.instance.OnSpecialAbilityComplete != null)
			{
				CombatDispatcher.instance.OnSpecialAbilityComplete(m_owner, this);
			}
		}

		public virtual float decalRadius()
		{
			return m_template.AOERadius;
		}

		public virtual bool ClearStartOnActivate
		{
			get { return true; }
		}

		// The damage factor against a kind of target: the template's damage against it over its Damage.
		public float DamageMultiplier(string templateId)
		{
			return m_template.Damage != 0.0f ? m_template.getDamage(templateId) / m_template.Damage : 1.0f;
		}
	}
}
