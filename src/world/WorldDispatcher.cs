using UnityEngine;

namespace world
{
    // Events of the base (world) scene. WorldInstance creates the instance with Init on entering the
    // scene and drops it with Dispose on leaving, so instance is null outside the world.
    public class WorldDispatcher
    {
        public delegate void onCallback();
        public delegate void onBoolCallback(bool value);
        public delegate void onDataCallback(object data);
        public delegate void onObjectCallback(GameObject obj);
        // The targeted callbacks carry the id of the object (or the resource) they are about;
        // handlers filter on it.
        public delegate void onTargetedCallback(int id);
        public delegate void onTargetedDataCallback(int id, object data);
        // Queries: each handler adds its part to data or result.
        public delegate void onTargetedRefDataCallback(int id, ref object data);
        public delegate void onTargetedRefBoolCallback(int id, ref bool result);

        public static WorldDispatcher instance = null;

        public onCallback OnSetStartingLayer;
        public onCallback OnInboxUpdated;
        // An object of the base is being turned (what faces the camera under it turns again).
        public onObjectCallback OnObjectRotating;

        // Notifications that the static calls below raise.
        public onCallback OnLeavingWorld;
        public onCallback OnWorldUpdated;
        public onCallback OnIdleEnded;
        public onCallback OnScreenOpened;

        // Requests to the world scene (WorldInstance listens).
        public onCallback OnLeaveWorld;
        public onCallback OnInvalidLocation;
        public onCallback OnValidLocation;
        public onCallback OnUpgradeRank;
        public onCallback OnHideInbox;
        public onBoolCallback OnHideRanges;

        public onCallback OnCommandRankUpdated;
        public onCallback OnNewItemsUpdated;
        public onDataCallback OnMechRepaired;
        // Resources granted from the inbox (plasma, credits, influence), which WorldInstance adds to
        // the player; raised without a check for listeners, so it starts with an empty handler.
        public onDataCallback OnResourcesUpdated = delegate { };

        // Repairs: a repair starts (markers react), an object is repaired (its selection fades), and
        // the query whether a builder is already repairing the object of id.
        public onCallback OnStartRepair;
        public onTargetedCallback OnObjectRepair;
        public onTargetedRefBoolCallback OnObjectRepairing;

        // Queries of the base: each beam source / reflector adds its instance id to the List<int> of
        // data; each home building adds its hourly rate of resource id to the boxed float of data.
        public onTargetedDataCallback OnGetBeamSources;
        public onTargetedDataCallback OnGetBeamReflectors;
        public onTargetedRefDataCallback OnGetResourcesPerHour;

        public static void Init()
        {
            instance = new WorldDispatcher();
        }

        public static void Dispose()
        {
            instance = null;
        }

        // Keeps a freshly read inbox, and tells the world when it is open.
        public static void inboxUpdated(object inboxData)
        {
            UserSerialization.InboxData = inboxData;
            if (instance != null && instance.OnInboxUpdated != null)
            {
                instance.OnInboxUpdated();
            }
        }

        // The world is about to be left for another scene (a visit, a replay, another map, a battle).
        public static void leavingWorld()
        {
            raise(instance != null ? instance.OnLeavingWorld : null);
        }

        // Asks the world scene to leave (WorldInstance saves the base, then raises leavingWorld).
        public static void leaveWorld()
        {
            raise(instance != null ? instance.OnLeaveWorld : null);
        }

        // The base changed: something was built, upgraded or repaired, or a home building came up.
        public static void worldUpdated()
        {
            raise(instance != null ? instance.OnWorldUpdated : null);
        }

        // The base is no longer at rest (a gesture started, a screen or store opened).
        public static void idleEnded()
        {
            raise(instance != null ? instance.OnIdleEnded : null);
        }

        // A full screen opens over the base.
        public static void onScreenOpened()
        {
            raise(instance != null ? instance.OnScreenOpened : null);
        }

        private static void raise(onCallback callback)
        {
            if (callback != null)
            {
                callback();
            }
        }
    }
}
