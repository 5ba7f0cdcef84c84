using System.Collections.Generic;
using net;
using utils;

namespace combat
{
	// Reports an attack on the player's own base ("combat/attack_self"): only the replay, the
	// damage, the win and the mechs are sent, nothing is awarded.
	public class DispatchAttackSelf : BatchJob
	{
		private Dictionary<string, object> m_args = new Dictionary<string, object>();

		public DispatchAttackSelf(Dictionary<string, object> replay, float percent, bool win, Dictionary<string, object> mechs)
		{
			m_args.Add("replay", replay);
			m_args.Add("percent", percent);
			m_args.Add("win", win);
			m_args.Add("mechs", mechs);
		}

		public override void Perform()
		{
			ResponsePromise promise = CYTATEC.instance.call("combat", "attack_self", m_args);
			promise.onSuccess = delegate(object data) { OnComplete(); };
			promise.onFailure = delegate(int error)
			{
				Logger.Crash("combat/attack_self failed: " + error);
				OnComplete();
			};
		}
	}
}
