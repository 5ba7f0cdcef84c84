using UnityEngine;
using Engine;

namespace combat
{
	// Fades a blinked unit back in where it now stands.
	public class EndBlinkFX : Event
	{
		private int m_id;

		public EndBlinkFX(int id)
		{
			m_id = id;
		}

		public override void execute()
		{
			ObjectManager.Entry entry = ObjectManager.instance.getEntry(m_id);
			if (entry == null)
			{
				return;
			}
			BlinkFXBehaviour fx = entry.obj.GetComponent<BlinkFXBehaviour>();
			if (fx != null)
			{
				fx.FadeIn();
			}
		}
	}
}
