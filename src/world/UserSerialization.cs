using System.Collections.Generic;

namespace world
{
    // Holds the blobs of a user record (the "data" of a user/read reply: "player", "world", "meta",
    // "alliance") per location, and the last inbox reply. Player and the other readers are built
    // from these blobs by their own load methods.
    public class UserSerialization
    {
        public enum ELocation
        {
            invalid = -1,
            Home,
            Away,
            Temp,
        }

        private const string KEY_DATA = "data";
        private const string KEY_PLAYER = "player";
        private const string KEY_WORLD = "world";
        private const string KEY_META = "meta";

        private static Dictionary<ELocation, Dictionary<string, object>> s_blobs = new Dictionary<ELocation, Dictionary<string, object>>();

        // The transaction/inbox reply as it came: a list of message dictionaries.
        public static object InboxData = null;

        // Takes a user record ({"id", "name", "data": {...}}) or its "data" dictionary; anything
        // else empties the location, so the Get*Blob calls return null.
        public static void load(object userData, ELocation location)
        {
            Dictionary<string, object> record = userData as Dictionary<string, object>;
            Dictionary<string, object> data = null;
            if (record != null)
            {
                data = record.ContainsKey(KEY_DATA) ? record[KEY_DATA] as Dictionary<string, object> : record;
            }

            if (data == null)
            {
                s_blobs.Remove(location);
            }
            else
            {
                s_blobs[location] = data;
            }
        }

        public static object GetPlayerBlob(ELocation location)
        {
            return getBlob(location, KEY_PLAYER);
        }

        public static object GetWorldBlob(ELocation location)
        {
            return getBlob(location, KEY_WORLD);
        }

        public static object GetMetaBlob(ELocation location)
        {
            return getBlob(location, KEY_META);
        }

        // Writes the home player's state back into the home user record, so a player read again
        // from the record (after clearPlayer) is the one the client holds now.
        public static void savePlayerForCache()
        {
            Dictionary<string, object> data;
            if (Player.loaded(ELocation.Home) && s_blobs.TryGetValue(ELocation.Home, out data))
            {
                data[KEY_PLAYER] = Player.getPlayer(ELocation.Home).save();
            }
        }

        // Leaving the base or closing a screen: the cache takes the player and, in the base, the
        // world as it stands (a return to the base builds it again from there), and the inbox record
        // changed on the client is sent to the server (the rest goes with each action).
        public static void save()
        {
            savePlayerForCache();
            Dictionary<string, object> data;
            if (WorldDispatcher.instance != null && s_blobs.TryGetValue(ELocation.Home, out data))
            {
                data[KEY_WORLD] = WorldSerializer.save(GetWorldBlob(ELocation.Home));
            }
            if (Player.loaded(ELocation.Home))
            {
                Player player = Player.getPlayer(ELocation.Home);
                if (player.Transactions.dirty())
                {
                    rpc.Player.set_transactions(player.Transactions.save());
                }
            }
        }

        private static object getBlob(ELocation location, string key)
        {
            Dictionary<string, object> data;
            if (s_blobs.TryGetValue(location, out data) && data.ContainsKey(key))
            {
                return data[key];
            }
            return null;
        }
    }
}
