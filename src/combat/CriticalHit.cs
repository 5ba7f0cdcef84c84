/*
 * Queued by a damage roll that crits; on execution it looks up the target and creates the
 * critical-hit effect two units above it, skipping a missing target or effect manager.
 */
using UnityEngine;
using Engine;

namespace combat
{
	// Marks a critical hit with an effect over the target.
	public class CriticalHit : Event
	{
		private int m_source;
		private int m_target;

		public CriticalHit(int source, int target)
		{
			m_source = source;
			m_target = target;
		}

		public override void execute()
		{
			ObjectManager.Entry entry = ObjectManager.instance.getEntry(m_target);
			if (entry != null && fx.FXManager.instance != null)
			{
				fx.FXManager.instance.create("fx:prefabs/hitfx/CriticalHitFX",
				                             entry.transform.position + Vector3.up * 2.0f, Quaternion.identity);
			}
		}
	}
}
