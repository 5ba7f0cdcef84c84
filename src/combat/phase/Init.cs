using System.Collections.Generic;
using Engine;
using UnityEngine;

namespace combat.phase
{
	// The battle itself: starts it on the first frame, then takes the player's input and runs
	// the battle steps (and the hints' timers) until no enemy object that keeps the base from
	// falling is left; a replay runs until it has played the battle to its end.
	public class Init : Phase
	{
		private bool m_started = false;
		private bool m_defended = false;

		public override void init()
		{
			CombatState.PhaseState = CombatState.EPhaseState.Frozen;
		}

		// The camera looks at the middle of the enemy base, and the battlefield takes the
		// player's input.
		private static void start()
		{
			Vector3 centre = Vector3.zero;
			List<GameObject> enemies = ObjectManager.instance.CopyEnemyUnits();
			foreach (GameObject obj in enemies)
			{
				centre += obj.transform.position / enemies.Count;
			}
			world.WorldCamera.instance.setPosition(centre);
			CombatInstance.LayerManager.addLayer(CombatState.ScoutMode() ? new ScoutIdle() : new Idle());
		}

		public override void update(float time, CombatInstance combat)
		{
			if (!m_started)
			{
				m_started = true;
				start();
				CombatState.PhaseState = CombatState.EPhaseState.Active;
				CombatDispatcher dispatcher = CombatDispatcher.instance;
				if (dispatcher.OnStart != null) dispatcher.OnStart();
				if (dispatcher.OnCombatStart != null) dispatcher.OnCombatStart();
			}

			world.WorldInput.instance.update(time);
			combat.updateBattle(time);
			Hints.Update(time);

			bool defended = defenseLeft();
			if (CombatState.Mode == CombatState.EMode.Replay && CombatState.Replay.Over)
			{
				combat.battleComplete(!defended);
			}
			else if (defended)
			{
				m_defended = true;
			}
			else if (m_defended && CombatState.Mode != CombatState.EMode.Replay)
			{
				if (CombatDispatcher.instance.OnDefensesDestroyed != null)
				{
					CombatDispatcher.instance.OnDefensesDestroyed();
				}
				combat.battleComplete(true);
			}
		}

		private static bool defenseLeft()
		{
			foreach (GameObject obj in ObjectManager.instance.CopyEnemyUnits())
			{
				ObjectManager.Entry entry = ObjectManager.instance.getEntry(obj.GetInstanceID());
				if (entry != null && entry.unitAi != null && entry.unitAi.preventsDefeat())
				{
					return true;
				}
			}
			return false;
		}
	}
}
