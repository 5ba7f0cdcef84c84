/*
 * Client-side wrappers for the "world" RPC service, which cover building and wall actions. Each
 * method packs its arguments and hands them to the private call. That helper sends them through
 * net.CYTATEC.instance.call and sets onResponse: a false reply fails with ERROR_WORLD_FAILURE. Any
 * other reply runs SyncUtils.compareResources first, when client resources were passed, and then
 * onSuccess. bypass, collect, salvage, upgrade and upgrade_walls pass resources; the rest pass
 * null.
 */
using System.Collections.Generic;

namespace rpc
{
    public class World
    {
        #region Class constants

        // World actions.
        public const int ERROR_WORLD_FAILURE = 200;

        #endregion

        #region World actions

        public static net.ResponsePromise bypass(
            int id, int[] cost, int[] clientResources)
        {
            var args = new Dictionary<string, object>();
            args.Add("id", id);
            // Server time, not local time, is sent as ts.
            args.Add("ts", utils.TimeUtils.getServerTime());
            args.Add("r", cost);

            // cost goes out as r, and the current client resources are kept for the check on the
            // reply.
            return call("bypass", clientResources, args);
        }

        // percent of resources collected
        // used to notify on premature draining of a resource harvester
        public static net.ResponsePromise collect(
            int id, int[] amounts, int[] clientResources, float percent)
        {
            var args = new Dictionary<string, object>();
            args.Add("id", id);
            args.Add("ts", utils.TimeUtils.getServerTime());
            args.Add("r", amounts);
            args.Add("p", percent);

            return call("collect", clientResources, args);
        }

        public static net.ResponsePromise move(int id, float x, float y, float z)
        {
            var args = new Dictionary<string, object>();
            args.Add("id", id);
            args.Add("x", x);
            args.Add("y", y);
            args.Add("z", z);

            // Passing null resources means the reply is not compared.
            return call("move", null, args);
        }

        public static net.ResponsePromise place(
            string templateId, int id, float x, float y, float z, int r, bool create = false)
        {
            var args = new Dictionary<string, object>();
            args.Add("template", templateId);
            args.Add("id", id);
            args.Add("x", x);
            args.Add("y", y);
            args.Add("z", z);
            args.Add("r", r);
            args.Add("ts", utils.TimeUtils.getServerTime());
            // create is sent as c even when it is false.
            args.Add("c", create);

            return call("place", null, args);
        }

        public static net.ResponsePromise repair()
        {
            // No argument dictionary is sent at all.
            return call("repair", null);
        }

        public static net.ResponsePromise rotate(int id, int r)
        {
            var args = new Dictionary<string, object>();
            args.Add("id", id);
            args.Add("r", r);

            return call("rotate", null, args);
        }

        public static net.ResponsePromise salvage(int id, int[] clientResources)
        {
            var args = new Dictionary<string, object>();
            args.Add("id", id);

            // salvage sends only the id but still compares resources on the reply.
            return call("salvage", clientResources, args);
        }

        public static net.ResponsePromise set_mech_markers(List<object> mechMarkers)
        {
            var args = new Dictionary<string, object>();
            args.Add(
                "data", mechMarkers == null ? null : new List<object>(mechMarkers));

            return call("set_mech_markers", null, args);
        }

        public static net.ResponsePromise upgrade(int id, bool instant, long ts)
        {
            // Resources are read from the Home player when the call is made, not passed in by the
            // caller, and are later compared against the reply.
            int[] clientResources = world.Player.getPlayer(
                world.UserSerialization.ELocation.Home).resources();

            var args = new Dictionary<string, object>();
            args.Add("id", id);
            args.Add("ts", ts);
            // instant is added only when true, whereas upgrade_walls always sends it.
            if (instant) {
                args["instant"] = true;
            }

            return call("upgrade", clientResources, args);
        }

        public static net.ResponsePromise upgrade_walls(
            string templateId, bool instant)
        {
            int[] clientResources = world.Player.getPlayer(
                world.UserSerialization.ELocation.Home).resources();

            var args = new Dictionary<string, object>();
            args.Add("template", templateId);
            args.Add("instant", instant);

            return call("upgrade_walls", clientResources, args);
        }

        public static net.ResponsePromise walls(
            object walls, object wallsDestroyed)
        {
            var args = new Dictionary<string, object>();
            args.Add("w", walls);
            args.Add("dw", wallsDestroyed);

            return call("walls", null, args);
        }

        private static net.ResponsePromise call(
            string action, int[] clientResources,
            Dictionary<string, object> args = null)
        {
            var promise = net.CYTATEC.instance.call("world", action, args);

            // Any reply other than false, null included, takes the success path.
            promise.onResponse = (response) => {
            if ((response is bool) && (bool)response == false) {
                promise.onFailure(ERROR_WORLD_FAILURE);
            }
            else
            {
                // compareResources runs before onSuccess, which is the reverse of the order in the
                // user service helper.
                if (clientResources != null) {
                    utils.SyncUtils.compareResources(
                        promise, response, clientResources);
                }
                promise.onSuccess(response);
            }
            };

            return promise;
        }

        #endregion
    }
}
