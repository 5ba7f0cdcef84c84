namespace combat
{
	// The recoil of turret barrels after a shot. It is an animation only: with no renderer there
	// is nothing to move, so the step just advances the clock of the recoils.
	public class BarrelRecoils
	{
		private static float s_time = 0.0f;

		public static void Init()
		{
			s_time = 0.0f;
		}

		public static void Dispose()
		{
			s_time = 0.0f;
		}

		public static void Update(float time)
		{
			s_time += time;
		}
	}
}
