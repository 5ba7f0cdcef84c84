// Values of the game shared across screens.
public static class Constants
{
	// Tutorial data ids (Player.TutorialData.isDone) that have no settings.Tutorial.EStep.
	public static class eTutorial
	{
		// Sent with the first command rank upgrade; it closes the "006" step of the tutorial log
		// (TutorialLog.TutorialDataStep) that the CommandRankIncrease step opens.
		public const int CommRankUpgradeRequestSent = 18;
	}
}
