using UnityEngine;

namespace combat
{
	// Ends the sound started under a loop id by PlaySound.
	public class StopSound : Event
	{
		private int m_id;

		public StopSound(int id)
		{
			m_id = id;
		}

		public override void execute()
		{
			Engine.audio.AudioManager.Instance.stop(m_id);
		}
	}
}
