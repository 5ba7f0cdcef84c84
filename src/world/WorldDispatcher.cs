namespace world
{
    // Events of the base (world) scene. WorldInstance creates the instance with Init on entering the
    // scene and drops it with Dispose on leaving, so instance is null outside the world.
    public class WorldDispatcher
    {
        public delegate void onCallback();

        public static WorldDispatcher instance = null;

        public onCallback OnSetStartingLayer;
        public onCallback OnInboxUpdated;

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
    }
}
