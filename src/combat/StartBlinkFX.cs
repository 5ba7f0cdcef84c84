/*
 * Turns a unit's queued blink into its visible start: the unit, found by id, gets a
 * BlinkFXBehaviour if it lacks one, the effect is aimed and faded out, and the blink-start sound
 * is queued for the unit.
 */
using UnityEngine;
using Engine;

namespace combat
{
	// Starts the blink fade-out of a unit toward its destination.
	public class StartBlinkFX : Event
	{
		private int m_id;
		private Vector3 m_destination;
		private int m_lutIndex;

		public StartBlinkFX(int id, Vector3 destination, int lutIndex)
		{
			m_id = id;
			m_destination = destination;
			m_lutIndex = lutIndex;
		}

		public override void execute()
		{
			ObjectManager.Entry entry = ObjectManager.instance.getEntry(m_id);
			if (entry == null)
			{
				return;
			}
			BlinkFXBehaviour fx = entry.obj.GetComponent<BlinkFXBehaviour>();
			if (fx == null)
			{
				fx = entry.obj.AddComponent<BlinkFXBehaviour>();
			}
			Vector3 direction = m_destination - entry.transform.position;
			// Height is dropped so the effect points along the ground.
			direction.y = 0.0f;
			direction.Normalize();
			fx.Initialize(direction, m_lutIndex);
			fx.FadeOut();
			Engine.audio.AudioManager.Instance.queue("blinkStart", m_id);
		}
	}
}
