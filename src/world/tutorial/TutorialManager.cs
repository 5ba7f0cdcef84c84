using combat;
using world;

namespace world.tutorial
{
	// The tutorial's hold on a battle: whether the player may leave it, and the ability-used
	// signal that closes hints.
	public class TutorialManager
	{
		public delegate void OnTutorialEvent(object data1, object data2, object data3, object data4);

		// Raised when the player executes a special ability.
		public static event OnTutorialEvent OnAbilityUsed;

		// Set while a tutorial waits for a screen of the home base to be closed.
		public static bool WAIT_FOR_SCREEN_CLOSE = false;

		private static bool s_hooked = false;

		// The player may leave a battle once the first tutorial battle (step 1) is done.
		public static bool allowCombatExit()
		{
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			return player == null || player.TutorialData.isDone(1);
		}

		public static void update(float time)
		{
			if (!s_hooked)
			{
				s_hooked = true;
				CombatDispatcher.instance.OnSpecialAbilityExecute += onAbilityExecute;
			}
		}

		private static void onAbilityExecute(int id, object data)
		{
			if (OnAbilityUsed != null)
			{
				OnAbilityUsed(id, data, null, null);
			}
		}
	}
}
