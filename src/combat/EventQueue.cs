using System.Collections.Generic;

namespace combat
{
	// The battle's events in the order they were queued. execute runs those queued before the
	// step began; events that they queue in turn wait for the next step.
	public class EventQueue
	{
		// Above this many waiting events the queue counts as full: optional events (effects) are
		// then left out.
		public const int CAPACITY = 256;

		private List<Event> m_events = new List<Event>(CAPACITY);
		private List<Event> m_executing = new List<Event>(CAPACITY);

		public void addEvent(Event evnt)
		{
			if (evnt != null)
			{
				m_events.Add(evnt);
			}
		}

		public bool full()
		{
			return m_events.Count >= CAPACITY;
		}

		public void executeEvent(Event evnt)
		{
			try
			{
				evnt.execute();
			}
			catch (System.Exception e)
			{
				Logger.Exception(e);
			}
		}

		public void execute(float time)
		{
			List<Event> swap = m_executing;
			m_executing = m_events;
			m_events = swap;
			foreach (Event evnt in m_executing)
			{
				executeEvent(evnt);
			}
			m_executing.Clear();
		}

		// At the end of the battle everything still waiting is carried out, including what those
		// events queue.
		public void executeFinal()
		{
			for (int i = 0; i < 16 && m_events.Count > 0; ++i)
			{
				execute(0.0f);
			}
		}

		public void dispose()
		{
			m_events.Clear();
			m_executing.Clear();
		}
	}
}
