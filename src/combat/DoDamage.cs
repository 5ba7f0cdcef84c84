using UnityEngine;
using Engine;
using settings;

namespace combat
{
	// Damage from one object to another, sent to the target's BodyModule. A crit template rolls
	// its tiers in order: the first whose Percent beats the roll multiplies the damage.
	public class DoDamage : Event
	{
		public string Crit;

		private int m_source;
		private int m_target;
		private float m_amount;

		public DoDamage(int source, int target, float amount)
		{
			m_source = source;
			m_target = target;
			m_amount = amount;
		}

		public override void execute()
		{
			ObjectManager.Entry entry = ObjectManager.instance.getEntry(m_target);
			if (entry == null)
			{
				return;
			}
			float amount = m_amount;
			CritTemplate template = CritTemplate.getTemplate(Crit);
			if (template != null)
			{
				float roll = CritTemplate.random();
				foreach (CritTemplate.Crit crit in template.Crits)
				{
					if (roll < crit.Percent)
					{
						amount *= crit.Multiplier;
						CombatInstance.EventQueue.addEvent(new CriticalHit(m_source, m_target));
						break;
					}
				}
			}
			entry.obj.SendMessage(BodyModule.DAMAGE, new BodyModule.DamageInfo(amount, m_source, 0.0f),
			                      SendMessageOptions.DontRequireReceiver);
		}
	}
}
