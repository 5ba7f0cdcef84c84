/*
 * Client calls for the "transaction" service, covering creating, destroying and listing
 * transactions and reading metadata. Every method builds a dictionary and goes through call. call
 * turns a literal false reply into onFailure(ERROR_TRANSACTION_FAILURE) and any other reply into
 * onSuccess, with no client-state comparison.
 */
using System.Collections.Generic;
using utils;

namespace rpc
{
	public class Transaction
	{
		public const int ERROR_TRANSACTION_FAILURE = 200;
		
		/// <summary>
		/// metadata is added only when it has entries; a null or empty dictionary sends no metadata
		/// key at all.
		/// </summary>
		public static net.ResponsePromise create(int user_id, string type, Dictionary<string, object> data, Dictionary<string, object> metadata = null)
		{
			Dictionary<string, object> args = new Dictionary<string, object>();
			args.Add ("id", user_id);
			args.Add ("type", type);
			args.Add ("data", data);

			if (metadata != null && metadata.Count > 0)
			{
				args["metadata"] = metadata;
			}
			
			return call("create", args);
		}
		
		/// <summary>
		/// String form of metadata: a non-empty key string is sent under the same metadata key that
		/// the dictionary overload uses.
		/// </summary>
		public static net.ResponsePromise create(int user_id, string type, Dictionary<string, object> data, string metaKey = null)
		{
			Dictionary<string, object> args = new Dictionary<string, object>();
			args.Add ("id", user_id);
			args.Add ("type", type);
			args.Add ("data", data);
			
			if (metaKey != null && metaKey.Length > 0)
			{
				args["metadata"] = metaKey;
			}
			
			return call("create", args);
		}

		/// <summary>
		/// Here data is a plain string, and no metadata is sent.
		/// </summary>
		public static net.ResponsePromise create(int user_id, string type, string data)
		{
			string action = "create";
			Dictionary<string, object> args = new Dictionary<string, object>();
			args.Add ("id", user_id);
			args.Add ("type", type);
			args.Add ("data", data);
			
			return call(action, args);
		}
		
		public static net.ResponsePromise destroy(int[] transaction_ids)
		{
			string action = "destroy";
			Dictionary<string, object> args = new Dictionary<string, object>();
			args.Add ("ids", transaction_ids);
			
			return call(action, args);
		}

		/// <summary>
		/// Wraps the single id in a one-element array, so the request has the same ids shape as the
		/// array overload.
		/// </summary>
		public static net.ResponsePromise destroy(int transaction_id)
		{
			return destroy(new int[]{transaction_id});
		}

		public static net.ResponsePromise plog_mail ( string header, Dictionary<string, object> hash )
		{
			// hash is sent as the entire argument dictionary.
			return call ("plog_mail", hash);
		}

		public static net.ResponsePromise inbox ( int user_id = -1, string type = null, string[] types = null )
		{
			Dictionary<string, object> args = new Dictionary<string, object>();
			
			// Only positive ids are sent; both the default -1 and 0 leave id out. For example,
			// inbox() sends an empty dictionary, and inbox(7, null, new[]{"a"}) sends id and
			// types.
			if (user_id > 0)
			{
				args["id"] = user_id;
			}
			
			if (type != null)
			{
				args["type"] = type;
			}
			
			if (types != null)
			{
				args["types"] = types;
			}
			
			return call ("inbox", args);
		}
		
		public static net.ResponsePromise metadata ( string key )
		{
			string action = "metadata";
			Dictionary<string, object> args = new Dictionary<string, object>();
			args.Add ("key", key);
			return call (action, args);
		}
		
		private static net.ResponsePromise call ( string action, Dictionary<string, object> args = null )
		{
			net.ResponsePromise promise = net.CYTATEC.instance.call("transaction", action, args);
			promise.onResponse = delegate(object response) 
			{
				if (response is bool && !((bool)response)) 
				{
					promise.onFailure(ERROR_TRANSACTION_FAILURE);
				} 
				else 
				{
					promise.onSuccess(response);
				}
			};
			return promise;
		}
	}
}
