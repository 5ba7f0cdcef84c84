/*
 * Client calls for the research service's start and complete actions. Both go through the shared
 * call helper, which maps a false reply to onFailure(ERROR_FAILURE). Otherwise it compares the
 * reply with the client's resources and, when clientPoints is zero or more, with its points,
 * before calling onSuccess.
 */
using System.Collections.Generic;

using utils;

namespace rpc
{
	public class Research
	{

		#region Research Types
		/// <summary>
		/// Possible values for the type argument that start and complete send.
		/// </summary>
		public const int TYPE_COMPONENT_SLOT_UNLOCK		= 1;
		public const int TYPE_COMPONENT_SLOT_UPGRADE	= 2;
		public const int TYPE_MECH_SLOT_UNLOCK			= 3;
		public const int TYPE_REINFORCEMENT_SLOT_UNLOCK	= 4;
		public const int TYPE_CERTIFICATE_UNLOCK		= 5;
        public const int TYPE_SPELL_UPGRADE             = 6;
        #endregion
		
		/**
		 * RESEARCH START
		 */
		public static net.ResponsePromise start ( string id, int type, int[] clientResources, int clientPoints, long time )
		{
			Dictionary<string, object> args = new Dictionary<string, object>();
			args.Add ("id", id);
			args.Add ("type", type);
			args.Add("time", time);

			// Passes clientPoints through, so the reply is checked against points as well; a value
			// of 0 still counts as one to compare.
			return call("start", clientResources, clientPoints, args);
		}

		/**
		 * RESEARCH COMPLETE
		 */
		public static net.ResponsePromise complete ( string id, int type, int[] clientResources, long time, bool bribe )
		{
			Dictionary<string, object> args = new Dictionary<string, object>();
			args.Add ("id", id);
			args.Add ("type", type);
			args.Add("time", time);
			args.Add ("bribe", bribe);
			
			// Passing -1 makes call skip the points comparison. bribe goes to the server as a
			// flag.
			return call("complete", clientResources, -1, args);
		}
		
		/**
		 * PRIVATE API CALL
		 */
		private static net.ResponsePromise call ( string action, int[] clientResources, int clientPoints, Dictionary<string, object> args = null )
		{
			net.ResponsePromise promise = net.CYTATEC.instance.call("research", action, args);
			promise.onResponse = delegate(object response) 
			{
				if (response is bool && !((bool)response)) {
					promise.onFailure(ERROR_FAILURE);
				} else {
					if (clientResources != null) {
						SyncUtils.compareResources(promise, response, clientResources);
					}
					// Negative values mean there are no points to check. For example, -1 skips the
					// comparison, while 0 and 5 are both compared.
					if (clientPoints >= 0)
					{
						SyncUtils.comparePoints(promise, response, clientPoints);
					}
					promise.onSuccess(response);
				}
			};
			
			return promise;
		}

		#region Research Error Codes
		public const int ERROR_FAILURE   = 200;
		#endregion
	}
}
