using settings;

namespace utils
{
    /// <summary>
    /// Both hooks are empty; calling them has no effect.
    /// </summary>
    public class MATEventDOSTracking
    {
		/// <summary>
		/// Tracks the tutorial finished.
		/// </summary>
		public static void TrackTutorialFinished()
		{
		}
		
		/// <summary>
		/// Tracks the late engagement.
		/// </summary>
		/// <param name='commandRank'>
		/// The command rank.
		/// </param>
		public static void TrackLateEngagement(int commandRank)
		{
		}
	}
}
