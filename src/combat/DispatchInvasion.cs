/*
 * A batch job that sends the invasion record with the battle id that the attack report received.
 * All arguments but the battle id are collected at construction.
 */
using System.Collections.Generic;
using net;
using utils;

namespace combat
{
	// Records the attack in the defender's invasion list ("combat/invasion"), after the attack
	// itself is reported.
	public class DispatchInvasion : BatchJob
	{
		private DispatchAttack m_attack;
		private Dictionary<string, object> m_args = new Dictionary<string, object>();

		public DispatchInvasion(DispatchAttack attack, int commandRank, int rating, string killed, float percent, bool win)
		{
			AddDependency(typeof(DispatchAttack));
			m_attack = attack;
			m_args.Add("defender", CombatState.TargetUserId);
			m_args.Add("cr", commandRank);
			m_args.Add("rating", rating);
			m_args.Add("killed", killed);
			m_args.Add("percent", percent);
			m_args.Add("win", win);
		}

		public override void Perform()
		{
			// Read here rather than in the constructor because the attack reply arrives later; it
			// stays null if that call failed or its reply had no battle_id.
			m_args["battle_id"] = m_attack.BattleId;
			ResponsePromise promise = CYTATEC.instance.call("combat", "invasion", m_args);
			promise.onSuccess = delegate(object data) { OnComplete(); };
			promise.onFailure = delegate(int error)
			{
				Logger.Crash("combat/invasion failed: " + error);
				OnComplete();
			};
		}
	}

}
