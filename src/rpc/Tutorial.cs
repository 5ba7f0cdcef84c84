/*
 * Client calls for the tutorial service: bubble, done, pending and restart. Each passes its
 * arguments to call, which maps a literal false reply to onFailure(ERROR_TUTORIAL_FAILURE) and any
 * other reply to onSuccess. No client resources are compared.
 */
using System.Collections.Generic;
using utils;

namespace rpc
{
	public class Tutorial
	{
		public static net.ResponsePromise bubble ( int id, bool set )
		{
			string action = "bubble";
			Dictionary<string, object> args = new Dictionary<string, object>();
			args.Add ("id", id);
			args.Add ("set", set);
			return call(action, args);
		}
		
		public static net.ResponsePromise done ( int id )
		{
			string action = "done";
			Dictionary<string, object> args = new Dictionary<string, object>();
			args.Add("id", id);
			return call(action, args);
		}
		
		public static net.ResponsePromise pending ( int id, bool add )
		{									   
			string action = "pending";
			Dictionary<string, object> args = new Dictionary<string, object>();
			args.Add ("id", id);
			args.Add ("add", add);
			return call(action, args);
		}
		
		public static net.ResponsePromise restart()
		{
			// Sends no arguments; call forwards the null args to the service as they are.
			return call("restart");
		}
		
		private static net.ResponsePromise call ( string action, Dictionary<string, object> args = null )
		{
			net.ResponsePromise promise = net.CYTATEC.instance.call("tutorial", action, args);
			promise.onResponse = delegate(object response) {
				if (response is bool && !((bool)response)) {
					promise.onFailure(ERROR_TUTORIAL_FAILURE);
				} else {

					promise.onSuccess(response);
				}
			};
			return promise;
		}
		
		public const int ERROR_TUTORIAL_FAILURE   = 200;
	}
}
