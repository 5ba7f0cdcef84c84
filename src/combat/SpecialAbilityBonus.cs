using UnityEngine;

namespace combat
{
	// An ability finished having dealt damage: its bonus is announced to the HUD and the tally.
	public class SpecialAbilityBonus : Event
	{
		private int m_owner;
		private units.SpecialAbility m_ability;

		public SpecialAbilityBonus(int owner, units.SpecialAbility ability)
		{
			m_owner = owner;
			m_ability = ability;
		}

		public override void execute()
		{
			Debug.Log("[combat] " + m_ability.Template.Id + " hit");
			if (CombatDispatcher.instance.OnSpecialAbilityHit != null)
			{
				CombatDispatcher.instance.OnSpecialAbilityHit();
			}
		}
	}
}
