namespace combat
{
	// Sinks destroyed structures into the ground. It is an animation only: with no renderer
	// nothing collapses, so a frame just advances its clock.
	public class StructureCollapseManager
	{
		private static StructureCollapseManager s_instance = null;

		private float m_time = 0.0f;

		public static StructureCollapseManager Instance
		{
			get { return s_instance; }
		}

		public static void Init()
		{
			s_instance = new StructureCollapseManager();
		}

		public static void Dispose()
		{
			s_instance = null;
		}

		public void update(float time)
		{
			m_time += time;
		}
	}
}
