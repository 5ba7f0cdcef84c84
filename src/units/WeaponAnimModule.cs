/*
 * Drives a weapon's "Open" animation from StateDispatcher animation events for its own object. Aim
 * set plays it, while Aim cleared or Reload plays the flagged variant, and a Reload plays it again
 * once the given seconds pass. m_open tracks the last played direction, so repeats are dropped.
 * Events from the handler are queued on CombatInstance.EventQueue, while the timed reopen from
 * Update is executed at once.
 */
using combat;
using UnityEngine;
using units.states;

namespace units
{
	public class WeaponAnimModule : MonoBehaviour
	{
		private float m_timeout = 0f;
		private int m_id;
		private bool m_open = false;

		private void Start()
		{
			useGUILayout = false;
			m_id = gameObject.GetInstanceID();
			StateDispatcher.instance.OnSetAnimation += onSetAnim;
		}

		private void OnDestroy()
		{
			StateDispatcher.instance.OnSetAnimation -= onSetAnim;
		}

		private void Killed()
		{
			// Disabling stops Update, so a reopen still pending after a reload never plays.
			enabled = false;
		}

		private void onSetAnim(int id, MechAnimController.EMode mode, bool set, bool time, float seconds)
		{
			if (id == m_id)
			{
				if (mode == MechAnimController.EMode.Reload)
				{
					open(false, false);
					// A Reload with zero or negative seconds closes the weapon without ever
					// reopening it.
					m_timeout = seconds;
				}
				else if (mode == MechAnimController.EMode.Aim)
				{
					if (set)
					{
						open(true, false);
					}
					else
					{
						open(false, false);
						// Releasing aim cancels any pending reopen.
						m_timeout = 0f;
					}
				}
			}
		}

		private void Update()
		{
			if (m_timeout > 0f)
			{
				m_timeout -= Time.deltaTime;

				// The reopen fires once, since the now negative timeout stops further countdown.
				if (m_timeout < 0f)
				{
					open(true, true);
				}
			}
		}

		private void open(bool val, bool mainThread)
		{
			// Only a change of state sends an event, so repeated Aim or Reload notices add
			// nothing.
			if (val != m_open)
			{
				if (val)
				{
					addEvent(new PlayAnimation(m_id, "Open"), mainThread);
				}
				else
				{
					addEvent(new PlayAnimation(m_id, "Open", true), mainThread);
				}

				m_open = val;
			}
		}

		private void addEvent(combat.Event evnt, bool mainThread)
		{
			if (mainThread)
			{
				CombatInstance.EventQueue.executeEvent(evnt);
			}
			else
			{
				CombatInstance.EventQueue.addEvent(evnt);
			}
		}
	}
}
