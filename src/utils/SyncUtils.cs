using System;
using System.Collections.Generic;
using MiniJSON;
using UnityEngine;
using net;
using world;

namespace utils
{
    // Compares the client's view of the home player with what an RPC reply says the server holds:
    // "r" the resources, "xp" the tier points, "rating", "tutorial", "abtest". A key the reply
    // lacks is not compared. A difference is logged and the server's side taken: the difference
    // between the reply and the client's view at call time is added to the current values, so
    // changes the client made after the call are kept.
    public class SyncUtils
    {
        public const string KEY_RESOURCES = "r";
        public const string KEY_POINTS = "xp";
        public const string KEY_RATING = "rating";
        public const string KEY_TUTORIAL = "tutorial";
        public const string KEY_ABTEST = "abtest";

        public static void compareResources(ResponsePromise promise, object response, int[] clientResources)
        {
            Dictionary<string, object> reply = response as Dictionary<string, object>;
            List<object> server = reply != null && reply.ContainsKey(KEY_RESOURCES) ? reply[KEY_RESOURCES] as List<object> : null;
            if (server == null || clientResources == null)
            {
                return;
            }
            Player player = Player.getPlayer(UserSerialization.ELocation.Home);
            for (int i = 0; i < clientResources.Length && i < server.Count; i++)
            {
                int diff = Convert.ToInt32(server[i]) - clientResources[i];
                if (diff != 0)
                {
                    report(promise, "resource " + i, clientResources[i], server[i]);
                    if (player != null)
                    {
                        player.updateResources(i, diff, Player.EUpdateResourcesContext.Sync, null);
                    }
                }
            }
        }

        public static void comparePoints(ResponsePromise promise, object response, int clientPoints)
        {
            int diff;
            if (differs(promise, response, KEY_POINTS, clientPoints, out diff))
            {
                Player player = Player.getPlayer(UserSerialization.ELocation.Home);
                if (player != null)
                {
                    player.Tier.Points += diff;
                }
            }
        }

        public static void compareABTest(ResponsePromise promise, object response, string abTest)
        {
            Dictionary<string, object> reply = response as Dictionary<string, object>;
            if (reply != null && reply.ContainsKey(KEY_ABTEST) && reply[KEY_ABTEST] != null && reply[KEY_ABTEST].ToString() != abTest)
            {
                report(promise, KEY_ABTEST, abTest, reply[KEY_ABTEST]);
            }
        }

        // User calls: the reply may carry any of the compared keys.
        public static void checkSync(Dictionary<string, object> response, ResponsePromise promise, int[] clientResources, int clientXP, object clientTutorial, int clientRating)
        {
            compareResources(promise, response, clientResources);
            comparePoints(promise, response, clientXP);

            int diff;
            if (differs(promise, response, KEY_RATING, clientRating, out diff))
            {
                Player player = Player.getPlayer(UserSerialization.ELocation.Home);
                if (player != null)
                {
                    player.Rating += diff;
                }
            }

            // Both sides are compared as JSON text; the tutorial state is only reported.
            if (clientTutorial != null && response.ContainsKey(KEY_TUTORIAL))
            {
                string client = Json.Serialize(clientTutorial);
                string server = Json.Serialize(response[KEY_TUTORIAL]);
                if (client != server)
                {
                    report(promise, KEY_TUTORIAL, client, server);
                }
            }
        }

        private static bool differs(ResponsePromise promise, object response, string key, int client, out int diff)
        {
            diff = 0;
            Dictionary<string, object> reply = response as Dictionary<string, object>;
            if (reply == null || !reply.ContainsKey(key) || reply[key] == null)
            {
                return false;
            }
            diff = Convert.ToInt32(reply[key]) - client;
            if (diff != 0)
            {
                report(promise, key, client, reply[key]);
            }
            return diff != 0;
        }

        private static void report(ResponsePromise promise, string what, object client, object server)
        {
            Debug.LogWarning("[SyncUtils] " + promise.controller + "/" + promise.action + ": " + what + " client " + client + ", server " + server);
        }
    }
}
