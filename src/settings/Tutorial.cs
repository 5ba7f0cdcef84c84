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
			public bool HideUI;
		}

		// The TutorialBattleComplete scenario of the command rank intro.
		public const int COMMAND_RANK_SCENARIO = 3;

		private static List<InitialTarget> s_targets = new List<InitialTarget>();

		// The executer of the tutorial sequence running now, if any.
		public static tutorial.TutorialExecuter CurrentTutorialExecuter = null;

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
				t.HideUI = getPossibleBool(data, "HideUI");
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

		// Index of the current initial target: the number beaten, at most the number of targets;
		// -1 once the command rank step that the last one opens is done (the training is over).
		public static int currentIndex(int initialTargets)
		{
			world.Player player = world.Player.getPlayer(world.UserSerialization.ELocation.Home);
			if (player != null && player.TutorialData.isDone((int)EStep.CommandRankIncrease))
			{
				return -1;
			}
			return System.Math.Min(System.Math.Max(initialTargets, 0), s_targets.Count);
		}

		// The initial target that the combat being fought is against; null outside the tutorial.
		public static InitialTarget getInitialTargetFromTargetUserId()
		{
			foreach (InitialTarget target in s_targets)
			{
				if (target.TargetUserId == combat.CombatState.TargetUserId)
				{
					return target;
				}
			}
			return null;
		}

		// Starts the tutorial battle against the target: the load scene sets the combat up from it.
		public static void loadTarget(InitialTarget target)
		{
			LoadSceneInstance.LoadScene(LoadSceneInstance.ESceneType.TutorialCombat, target);
		}

		// Sets the combat state for a battle against the target, a scripted base with no player.
		public static void setupCombat(InitialTarget target)
		{
			combat.CombatState.TutorialTarget = target;
			combat.CombatState.TargetUserId = target.TargetUserId;
			combat.CombatState.Bot = true;
		}

		// The combat scene starts: a battle against an initial target runs that target's tutorial
		// battle sequence (TutorialBattle, 1-based target index), whose end does the step of the
		// same number (eStep: the first battle MonarchGift, the second Firing, the third Battery).
		public static void combatInit()
		{
			if (combat.CombatState.TutorialTarget == null || TutorialSequences.SequenceTemplates == null)
			{
				return;
			}
			TutorialSequences.SequenceTemplate template = TutorialSequences.getTutorialBattleSequence();
			if (template != null)
			{
				template.execute(template.TutorialBattle);
			}
		}

		// A tutorial battle that runs out of time shows the out-of-time phase before it ends.
		public static bool shouldShowOutOfTimeSequence()
		{
			return combat.CombatState.TutorialTarget != null;
		}

		// Once the initial targets are beaten the command rank intro shows, until the command rank
		// step is done, while the player is still at rank 1 and has not asked for the upgrade.
		public static bool shouldShowCommandRankUpgradeIntro()
		{
			world.Player player = world.Player.getPlayer(world.UserSerialization.ELocation.Home);
			return player != null && player.CommandRank <= 1 &&
				player.TutorialData.hasPending((int)EStep.CommandRankIncrease) &&
				!player.TutorialData.isDone(Constants.eTutorial.CommRankUpgradeRequestSent) &&
				TutorialSequences.SequenceTemplates != null &&
				TutorialSequences.getTutorialBattleCompleteSequence(COMMAND_RANK_SCENARIO) != null;
		}

		// A won rig challenge shows its intro sequence back at the base: sequence gets its id. Unless
		// peek, the intro is taken, so it shows once.
		public static bool shouldShowHangarUpgradeIntro(ref string sequence, bool peek)
		{
			sequence = MetaMap.wonChallengeIntro(peek);
			return sequence != null && TutorialSequences.SequenceTemplates != null && TutorialSequences.getSequence(sequence) != null;
		}

		// A battle won against a scripted base that is an initial target: beating the first one
		// opens the first victory's pop-up, beating the last one the command rank step.
		public static void win(int targetUserId, bool bot, InitialTarget target)
		{
			if (!bot || target == null || target.TargetUserId != targetUserId)
			{
				return;
			}
			world.Player player = world.Player.getPlayer(world.UserSerialization.ELocation.Home);
			player.InitialTargets = System.Math.Max(player.InitialTargets, targetIndex(target) + 1);
			if (targetIndex(target) == 0)
			{
				player.TutorialData.addPending((int)EStep.FirstWinCongratsPop, true);
			}
			if (targetIndex(target) == s_targets.Count - 1)
			{
				player.TutorialData.addPending((int)EStep.CommandRankIncrease, true);
			}
		}

		// A lost tutorial battle is fought again: the sequence of the battle stops, not done, and
		// starts over with the next try.
		public static void lose(InitialTarget target)
		{
			if (target != null && CurrentTutorialExecuter != null)
			{
				CurrentTutorialExecuter.stop();
				CurrentTutorialExecuter = null;
			}
		}

		// Stops the tutorial that is running, leaving its step not done, so that it starts again
		// from that step on the next run.
		public static void Restart()
		{
			if (CurrentTutorialExecuter != null)
			{
				CurrentTutorialExecuter.stop();
				CurrentTutorialExecuter = null;
			}
			tutorial.AlternativeShowText.Enabled = false;
			TutorialSequences.worldInit();
		}
	}
}
