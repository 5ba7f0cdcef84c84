/*
 * Builds the client side of the player service's remote actions. Each public method packs its
 * arguments into a string-keyed dictionary and hands it, with an action name, to the shared call
 * helper. call sends the request to the "player" service through CYTATEC.instance.call. It
 * installs an onResponse handler that turns a literal false reply into onFailure(ERROR_FAILURE)
 * and any other reply into onSuccess. Before onSuccess, the caller's resource array and A/B test
 * label, when given, are checked against the reply through SyncUtils; neither value is added to
 * the request arguments.
 */
using System.Collections.Generic;
using combat;
using utils;
using net;
using Platform;

namespace rpc
{
	public class Player
	{
		/// <summary>
		/// Sends the purchased resource array and a context string. clientResources and abTest stay
		/// local: call uses them only to compare against the reply.
		/// </summary>
		public static ResponsePromise buy_resources(int[] resources, int[] clientResources, string context, string abTest)
		{
			string action = "buy_resources";
			System.Collections.Generic.Dictionary<string, object> args = new System.Collections.Generic.Dictionary<string, object>();
			args.Add("resources", resources);
			args.Add("context", context);
			return call(action, clientResources, args, abTest);
		}

        /// <summary>
        /// None of the set_* methods passes client resources or an A/B label, so call skips both
        /// comparisons and only maps a false reply to failure. Each one wraps its whole dictionary
        /// under a single key.
        /// </summary>
        public static ResponsePromise set_invasion_data(Dictionary<string, object> invasionData)
        {
            string action = "set_invasion_data";
            System.Collections.Generic.Dictionary<string, object> args = new System.Collections.Generic.Dictionary<string, object>();
            args.Add("items", invasionData);
            return call(action, null, args, null); 
        }

        public static ResponsePromise set_player_news(Dictionary<string, object> news)
        {
            string action = "set_player_news";
            System.Collections.Generic.Dictionary<string, object> args = new System.Collections.Generic.Dictionary<string, object>();
            args.Add("items", news);
            return call(action, null, args, null);
        }

        public static ResponsePromise set_rewards(Dictionary<string, object> rewards)
        {
            string action = "set_rewards";
            System.Collections.Generic.Dictionary<string, object> args = new System.Collections.Generic.Dictionary<string, object>();
            args.Add("rewards", rewards);
            return call(action, null, args, null);
        }

        public static ResponsePromise set_transactions(Dictionary<string, object> transactions)
        {
            string action = "set_transactions";
            System.Collections.Generic.Dictionary<string, object> args = new System.Collections.Generic.Dictionary<string, object>();
            args.Add("transactions", transactions);
            return call(action, null, args, null);
        }

        /// <summary>
        /// The sent time comes from TimeUtils.getServerTime at the moment the request is built. The
        /// reply is then compared against clientResources.
        /// </summary>
        public static ResponsePromise buy_power(int id, int[] clientResources, string pid, long startTime)
		{
			string action = "buy_power";
			System.Collections.Generic.Dictionary<string, object> args = new System.Collections.Generic.Dictionary<string, object>();
			args.Add("id", id);
			args.Add("pid", pid);
			args.Add("time", TimeUtils.getServerTime());

			return call(action, clientResources, args);
		}

		public static ResponsePromise buy_power_instant(int id, int[] clientResources, string pid)
		{
			string action = "buy_power_instant";
			System.Collections.Generic.Dictionary<string, object> args = new System.Collections.Generic.Dictionary<string, object>();
			args.Add("id", id);
			args.Add("pid", pid);
			return call(action, clientResources, args);
		}

		/// <summary>
		/// Sends the caller's startTime under st and the current server time under time. With no
		/// client resources given, the reply is only checked for a false result.
		/// </summary>
		public static ResponsePromise start_power(int id, long startTime)
		{
			string action = "start_power";
			System.Collections.Generic.Dictionary<string, object> args = new System.Collections.Generic.Dictionary<string, object>();
			args.Add("id", id);
			args.Add("st", startTime);				
			args.Add("time", TimeUtils.getServerTime());
			return call(action, null, args);
		}

		public static ResponsePromise stop_power(int id, int[] clientResources, long startTime)
		{
			string action = "stop_power";
			System.Collections.Generic.Dictionary<string, object> args = new System.Collections.Generic.Dictionary<string, object>();
			args.Add("id", id);
			args.Add("time", TimeUtils.getServerTime());
			return call(action, clientResources, args);
		}

		public static ResponsePromise skip_power(int id, int[] clientResources)
		{
			string action = "skip_power";
			System.Collections.Generic.Dictionary<string, object> args = new System.Collections.Generic.Dictionary<string, object>();
			args.Add("id", id);
			args.Add("time", TimeUtils.getServerTime());
			return call(action, clientResources, args);
		}

		/// <summary>
		/// Sends the whole id array under ids with one server time stamp, so a single request
		/// covers several powers.
		/// </summary>
		public static ResponsePromise skip_powers(int[] ids, int[] clientResources)
		{
			string action = "skip_powers";
			System.Collections.Generic.Dictionary<string, object> args = new System.Collections.Generic.Dictionary<string, object>();
			args.Add("ids", ids);
			args.Add("time", TimeUtils.getServerTime());
			return call(action, clientResources, args);
		}

		public static ResponsePromise power_complete(int id)
		{
			string action = "power_complete";
			System.Collections.Generic.Dictionary<string, object> args = new System.Collections.Generic.Dictionary<string, object>();
			args.Add("id", id);
			args.Add("time", TimeUtils.getServerTime());
			return call(action, null, args);
		}

        /// <summary>
        /// The client's current rank goes out under rank, and the reply is checked against
        /// clientResources.
        /// </summary>
        public static ResponsePromise upgrade_rank(int clientRank, int[] clientResources)
		{
			string action = "upgrade_rank";
			System.Collections.Generic.Dictionary<string, object> args = new System.Collections.Generic.Dictionary<string, object>();
			args.Add("rank", clientRank);
			return call(action, clientResources, args);
		}
        
		public static ResponsePromise upgrade_tier(int tier)
		{
			string action = "upgrade_tier";
			System.Collections.Generic.Dictionary<string, object> args = new System.Collections.Generic.Dictionary<string, object>();
			args.Add("tier", tier);
			return call(action, null, args);
		}

		/// <summary>
		/// Uses the short keys cr and s for the client rank and the scout flag.
		/// </summary>
		public static ResponsePromise buy_attack (int clientRank, bool scout, int[] clientResources)
		{
			string action = "buy_attack";
			System.Collections.Generic.Dictionary<string, object> args = new System.Collections.Generic.Dictionary<string, object>();
			args.Add("cr", clientRank);
			args.Add("s", scout);
			ResponsePromise promise = call (action, clientResources, args);
			// This assignment replaces any onSuccess the promise already had. call's onResponse
			// handler reads promise.onSuccess only when the reply arrives, so this handler runs on
			// a good reply. A caller that assigns onSuccess after this method returns overwrites
			// it.
			promise.onSuccess = delegate(object data)
			{
                ClientPLog.buyAttack = true;
                // The reply must be a dictionary for this cast. For example, {"resourcedouble":
                // "True"} sets CombatComplete.ProdDouble to true through bool.Parse. A missing or
                // null key leaves the flag unchanged.
                Dictionary<string, object> result = (Dictionary<string, object>)data;
                if (result.ContainsKey("resourcedouble") && result["resourcedouble"] != null)
                {
                    CombatComplete.ProdDouble = bool.Parse(result["resourcedouble"].ToString());
                }
			};
			return promise;
		}
        public static ResponsePromise buy_promo(string promoId, int[] clientResources, Dictionary<string, object> data)
        {
            string action = "buy_promo";
            System.Collections.Generic.Dictionary<string, object> args = new System.Collections.Generic.Dictionary<string, object>();
            args.Add("id", promoId);
            args.Add("data", data);
            return call(action, clientResources, args);
        }

        public static ResponsePromise save_rate_app_data(Dictionary<string, object> data)
		{
			// The action name sent is rate_app_data, which differs from the method name, and the
			// data goes under rg.
			string action = "rate_app_data";
			System.Collections.Generic.Dictionary<string, object> args = new System.Collections.Generic.Dictionary<string, object>();
			args.Add("rg", data);
			return call(action, null, args);
		}
		/// <summary>
		/// The amount to grant goes under c, and the reply is checked against clientResources.
		/// </summary>
		public static ResponsePromise tutorial_add_resources(int[] amount, int[] clientResources)
		{
			string action = "tutorial_add_resources";
			System.Collections.Generic.Dictionary<string, object> args = new System.Collections.Generic.Dictionary<string, object>();
			args.Add("c", amount);
			return call(action, clientResources, args);
		}

		public static ResponsePromise claim(int id, int[] clientResources)
		{
			string action = "claim";
			Dictionary<string, object> args = new Dictionary<string, object>();
			args.Add("cid", id);

			return call(action, clientResources, args);
		}

		/// <summary>
		/// Sends only the id, under t, and makes no resource comparison.
		/// </summary>
		public static ResponsePromise delete_transaction(int _transactionId)
		{
			string action = "delete_transaction";
			Dictionary<string, object> args = new Dictionary<string, object>();
			args.Add("t", _transactionId);

			return call(action, null, args);
		}

		public static ResponsePromise switch_map(int mapIndex, int[] clientResources)
		{
			string action = "switch_map";
			Dictionary<string, object> args = new Dictionary<string, object>();
			args.Add("index", mapIndex);
			return call(action, clientResources, args);
		}

		/// <summary>
		/// Shared by every public method above. abTest defaults to null, so only buy_resources can
		/// trigger the A/B comparison.
		/// </summary>
		private static ResponsePromise call ( string action, int[] clientResources, Dictionary<string, object> args = null, string abTest = null)
		{
			ResponsePromise promise = CYTATEC.instance.call("player", action, args);
			promise.onResponse = delegate(object response) 
			{
				// A reply that is exactly the boolean false is the failure signal; true or any
				// other object takes the success path. For example, false leads to onFailure(200).
				if (response is bool && !((bool)response)) {
					promise.onFailure(ERROR_FAILURE);
				} else {
					// The comparisons run before onSuccess, so whatever SyncUtils does with the
					// promise happens before the caller's success handler.
					if (clientResources != null) {
						SyncUtils.compareResources(promise, response, clientResources);
					}
					if ( abTest != null )
					{
						SyncUtils.compareABTest(promise, response, abTest);
					}
					promise.onSuccess(response);
				}
			};
			return promise;
		}
		
		/// <summary>
		/// The code passed to onFailure on a false reply; the other rpc helpers use the same value,
		/// 200.
		/// </summary>
		public const int ERROR_FAILURE = 200;
	}
}
