/*
 * Thin wrappers for the "zone_war" RPC service. Each method packs its arguments, mostly the
 * alliance id under aid, and the private call sends them with net.CYTATEC.instance.call. Unlike
 * the user and world wrappers, this class sets no onResponse handler, so it neither maps false to
 * a failure nor runs a sync check.
 */
using System.Collections.Generic;

namespace rpc
{
    public class ZoneWar
    {
        public static net.ResponsePromise fetch(string allianceId)
        {
            var args = new Dictionary<string, object>();
            args.Add("aid", allianceId);
            return call("fetch", args);
        }

        public static net.ResponsePromise addMember(int x, int y, string allianceId, int id, int defense)
        {
            var args = new Dictionary<string, object>();
            args.Add("x", x);
            args.Add("y", y);
            args.Add("aid", allianceId);
            args.Add("id", id);
            // defense is sent under the key sc, with the grid position as x and y.
            args.Add("sc", defense);
            return call("add_member", args);
        }

        public static net.ResponsePromise removeMemberPlacement(string allianceId, int id)
        {
            var args = new Dictionary<string, object>();
            args.Add("aid", allianceId);
            args.Add("id", id);
            // Only the alliance id and the member id are sent, with no position.
            return call("remove_member_placement", args);
        }

        public static net.ResponsePromise join(string allianceId, int userId)
        {
            var args = new Dictionary<string, object>();
            args.Add("aid", allianceId);
            args.Add("id", userId);
            // join and leave send identical arguments and differ only in the action name.
            return call("join", args);
        }

        public static net.ResponsePromise leave(string allianceId, int userId)
        {
            var args = new Dictionary<string, object>();
            args.Add("aid", allianceId);
            args.Add("id", userId);
            return call("leave", args);
        }

        // used by Backend only
        public static net.ResponsePromise set_log(string key, string id)
        {
            var args = new Dictionary<string, object>();
            args.Add("key", key);
            args.Add("id", id);
            return call("set_log", args);
        }

        //
        // Debug actions (accessible by Backend only):
        //

        public static net.ResponsePromise reset(string allianceId)
        {
            var args = new Dictionary<string, object>();
            args.Add("aid", allianceId);
            return call("reset", args);
        }

        public static net.ResponsePromise debug_continue(string allianceId)
        {
            var args = new Dictionary<string, object>();
            args.Add("aid", allianceId);
            return call("debug_continue", args);
        }

        private static net.ResponsePromise call(
            string action, Dictionary<string, object> args = null)
        {
            // The promise is returned as it is, with no handler attached.
            var promise = net.CYTATEC.instance.call("zone_war", action, args);
            return promise;
        }
    }
}
