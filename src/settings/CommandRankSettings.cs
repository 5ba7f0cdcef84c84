namespace settings
{
	// Command ranks: the rating a rank's challenge asks for and the score it gives.
	public class CommandRankSettings : SettingsReader
	{
		public class RatingScore
		{
			public int Rating;
			public int Score;
		}
	}
}
