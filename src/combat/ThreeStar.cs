/*
 * Each condition is checked on demand against the finished battle's globals; the ones read from
 * CombatState are false when no battle state exists.
 */
namespace combat
{
	// The three-star conditions of a finished battle: each one holds or not from the result and
	// the state of the battle.
	public class ThreeStar
	{
		public enum Conds
		{
			Win,
			FullDestruction,
			MainHullDestroyed,
			UnderOneMinute,
			NoPowersUsed,
			NoMechDamaged,
			NotHidden,
		}

		public static bool StarValid(Conds cond)
		{
			CombatState state = CombatState.instance;
			switch (cond)
			{
				case Conds.Win: return CombatComplete.Win;
				case Conds.FullDestruction: return state != null && state.DamagePercent >= 1.0f;
				case Conds.MainHullDestroyed: return state != null && state.MainHullDestroyed;
				// Battle length in seconds: a start at 100 and an end at 160 give 60, which still
				// earns the star.
				case Conds.UnderOneMinute: return state != null && state.EndSeconds - CombatState.StartSeconds <= 60;
				case Conds.NoPowersUsed: return state != null && state.PowersUsed.Count == 0;
				case Conds.NoMechDamaged:
					world.Player player = world.Player.getPlayer(world.UserSerialization.ELocation.Home);
					foreach (world.Mech mech in CombatState.Mechs)
					{
						// Any damage recorded for a mech in the home player's data, however small,
						// fails the condition.
						if (player.MechData.getDamagePercent(mech.Id) > 0.0f) return false;
					}
					return true;
				case Conds.NotHidden: return !CombatComplete.Hidden;
			}
			return false;
		}
	}
}
