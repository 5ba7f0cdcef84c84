using System.Collections.Generic;

namespace settings
{
	// The tutorial from config["tutorial"]: the initial targets, the scripted bases the first
	// battles are fought against, in order. The player's InitialTargets is the number beaten so far.
	// EStep and eStep are tutorial data ids (Player.TutorialData.isDone).
	public class Tutorial : SettingsReader
	{
		public enum EStep
		{
			OpeningCine = 0,
			FirstWinCongratsPop = 9,
			BuildmenuUnlocked = 10,
			TheOrbUnlock = 11,
			OrbUnlockedScreenPop = 12,
			TheOrbFirstWinFromTheWorldPop = 13,
			TheOrbSecondWinFromTheWorldPop = 15,
			CommandRankIncrease = 16,
			InvausionFightNow = 17,
			BaseDestroyedChoice = 20
		}

		public enum eStep
		{
			MonarchGift = 1,
			Firing = 2,
			Battery = 3,
			CompleteAttack = 4,
			HomeIntro = 5
		}

		public class InitialTarget
		{
			public string Id;
			public int TargetUserId;
			public int DefensesDestroyedHealth;
			public bool HideCombatTimer;
		}

		private static List<InitialTarget> s_targets = new List<InitialTarget>();

		public static void Init(Dictionary<string, object> config)
		{
			Dictionary<string, object> section = getSection(config, "tutorial");
			s_targets = new List<InitialTarget>();
			foreach (object o in (List<object>)section["InitialTargets"])
			{
				Dictionary<string, object> data = (Dictionary<string, object>)o;
				InitialTarget t = new InitialTarget();
				t.Id = getPossibleString(data, "Id");
				t.TargetUserId = getPossibleInt(data, "TargetUserId");
				t.DefensesDestroyedHealth = getPossibleInt(data, "DefensesDestroyedHealth");
				t.HideCombatTimer = getPossibleBool(data, "HideCombatTimer");
				s_targets.Add(t);
			}
		}

		// The next initial target after the given number beaten; null once all are beaten.
		public static InitialTarget getTarget(int initialTargets)
		{
			return initialTargets >= 0 && initialTargets < s_targets.Count ? s_targets[initialTargets] : null;
		}

		public static int targetIndex(InitialTarget target)
		{
			return s_targets.IndexOf(target);
		}

		// Index of the current initial target: the number beaten, at most the number of targets.
		public static int currentIndex(int initialTargets)
		{
			return System.Math.Min(System.Math.Max(initialTargets, 0), s_targets.Count);
		}
	}
}
