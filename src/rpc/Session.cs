/*
 * Sends session heartbeat and refresh requests with no arguments and returns each promise without
 * installing an onResponse handler.
 */
using net;
using utils;

namespace rpc
{
	public class Session
	{
		public const int ERROR_SESSION_FAILURE = 200;
		
		/**
		 * HEARTBEAT
		 */
		public static ResponsePromise heartbeat ()
		{
			return CYTATEC.instance.call("session", "heartbeat", null);
		}
		
		/**
		 * REFRESH
		 */
		public static ResponsePromise refresh()
		{
			return CYTATEC.instance.call("session", "refresh", null);
		}
	}
}
