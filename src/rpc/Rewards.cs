/*
 * Claims defensive rewards through the "rewards" service. call turns a false reply into
 * onFailure(ERROR_FAILURE) and otherwise compares the reply with clientResources before onSuccess.
 */
using System.Collections.Generic;
using utils;

namespace rpc
{
	public class Rewards
	{
		public static net.ResponsePromise claimDefensive( int templateId, int sourceId, int value, int[] clientResources )
		{
			string action = "claim_defensive";
			Dictionary<string, object> args = new Dictionary<string, object>();
			args.Add("template_id", templateId);
			args.Add("source_id", sourceId);
			args.Add("value", value);
			
			return call (action, clientResources, args);
		}		
		private static net.ResponsePromise call ( string action, int[] clientResources, Dictionary<string, object> args = null)
		{
			net.ResponsePromise promise = net.CYTATEC.instance.call("rewards", action, args);
			promise.onResponse = delegate(object response) {
				if (response is bool && !((bool)response)) {
					promise.onFailure(ERROR_FAILURE);
				} else {
					// Every non-false reply is passed to SyncUtils.compareResources with
					// clientResources as given, null included.
					SyncUtils.compareResources(promise, response, clientResources);
					promise.onSuccess(response);
				}
			};
			return promise;
		}
		
		public const int ERROR_FAILURE = 200;
	}
}
