namespace combat
{
	// Plays a sound template; a loop id lets StopSound end a looping sound.
	public class PlaySound : Event
	{
		private string m_name;
		private int m_id;

		public PlaySound(string name, int id = -1)
		{
			m_name = name;
			m_id = id;
		}

		public override void execute()
		{
			Engine.audio.AudioManager.Instance.queue(m_name, m_id);
		}
	}
}
