/*
 * Sends client log entries to the "log" service, choosing the action from each entry's type field
 * through a fixed name table. init must run before either sending method, because both look types
 * up in the table that init builds. An entry with no type or an unmapped type is dropped without a
 * request. Each sent entry gets empty failure and response handlers, so its reply is not acted on.
 */
using System.Collections.Generic;
using Platform;
using net;
namespace rpc
{
	public class Plog
	{
        /// <summary>
        /// Maps client type names to the lowercase action names sent to the log service; it stays
        /// null until init runs.
        /// </summary>
        private static Dictionary<string, string> PLogTypeDict = null;

	    public static void init()
	    {
            // This guard makes init build the table only once, so repeated calls leave it as it
            // is.
            if (null == PLogTypeDict)
            {
                PLogTypeDict = new Dictionary<string, string>();
                PLogTypeDict.Add("Activation", "activation");
                PLogTypeDict.Add("Update", "update");
                PLogTypeDict.Add("LoginUI", "loginui");
                PLogTypeDict.Add("Load", "load");
                PLogTypeDict.Add("Chat", "chat");
                PLogTypeDict.Add("LogoutRole", "logoutrole");
                PLogTypeDict.Add("PVP", "pvp");
                PLogTypeDict.Add("Tutorial", "tutorial");
            }
	    }
		/// <summary>
		/// Walks the ClientPLog.DRPFPLog list and issues one request per mapped entry. The whole
		/// entry dictionary is sent as the arguments, type included. A null list returns at once.
		/// </summary>
		public static void DRPFLogToServer()
		{
            if(ClientPLog.DRPFPLog == null)
            {
                return;
            }
            foreach(Dictionary<string, object> en in ClientPLog.DRPFPLog)
            {
                if(en.ContainsKey("type"))
                {
                    var type = en["type"].ToString();
                    if(PLogTypeDict.ContainsKey(type))
                    {
                        var patternName = PLogTypeDict[type];

                        ResponsePromise promise = CYTATEC.instance.call("log", patternName, en);
                        promise.onFailure = delegate(int data)
                        {
                        };
                        promise.onResponse = delegate(object response)
                        {
                        };                                                
                    }
                }
            }
        }

		/// <summary>
		/// Handles a single entry. For example, {"type":"PVP", ...} is sent as action pvp, while a
		/// lowercase "pvp" type is not a table key and is skipped.
		/// </summary>
		public static void LogToServer(Dictionary<string, object> plogdata)
		{
            if (plogdata.ContainsKey("type"))
            {
                var type = plogdata["type"].ToString();
                if (PLogTypeDict.ContainsKey(type))
                {
                    var patternName = PLogTypeDict[type];

                    ResponsePromise promise = CYTATEC.instance.call("log", patternName, plogdata);
                    promise.onFailure = delegate(int data)
                    {
                    };
                    promise.onResponse = delegate(object response)
                    {
                    };                                                
                }
            }
		}

        private static void PlogCallSuccess()
        {
        }

        private static void PlogCallFail()
        {
        }
	}
}
