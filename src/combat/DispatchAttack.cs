using System.Collections.Generic;
using net;
using utils;

namespace combat
{
	// Reports a finished attack to the server ("combat/attack"): the replay, what was destroyed,
	// merit, damage, the win, battle points, the rating change, the mechs' state and, for a
	// revenge, the defence report it answers. The battle id of the reply is kept for the invasion
	// record.
	public class DispatchAttack : BatchJob
	{
		private Dictionary<string, object> m_args = new Dictionary<string, object>();

		public object BattleId = null;

		public DispatchAttack(Dictionary<string, object> replay, string sigId, string killed, float merit, float percent, bool win, int xp, int rating, Dictionary<string, object> mechs, bool hidden)
		{
			m_args.Add("replay", replay);
			m_args.Add("sig", sigId);
			m_args.Add("killed", killed);
			m_args.Add("merit", merit);
			m_args.Add("percent", percent);
			m_args.Add("win", win);
			m_args.Add("xp", xp);
			m_args.Add("rating", rating);
			m_args.Add("mechs", mechs);
			m_args.Add("hidden", hidden);
			m_args.Add("target", CombatState.TargetUserId);
			m_args.Add("sector", CombatState.MetaSectorId);
			m_args.Add("irs", CombatState.BattleFromRevenge);
			m_args.Add("trans", CombatState.RevengeTransactionKey);
		}

		public override void Perform()
		{
			ResponsePromise promise = CYTATEC.instance.call("combat", "attack", m_args);
			promise.onSuccess = delegate(object data)
			{
				Dictionary<string, object> result = data as Dictionary<string, object>;
				if (result != null && result.ContainsKey("battle_id"))
				{
					BattleId = result["battle_id"];
				}
				OnComplete();
			};
			promise.onFailure = delegate(int error)
			{
				Logger.Crash("combat/attack failed: " + error);
				OnComplete();
			};
		}
	}

}
