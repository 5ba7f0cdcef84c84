using System.Collections.Generic;
using settings;
using world;

namespace zonewar
{
    // The zone war of the player's alliance, while the base is open: Init fetches it from the
    // zone_war service when zone wars are on for the player, and Update fetches it again every
    // REFRESH_SECONDS.
    public class ZoneWarManager
    {
        private const float REFRESH_SECONDS = 60f;

        public static ZoneWarManager Instance = null;

        public ZoneWarState State = new ZoneWarState();

        private string m_allianceId;
        private float m_refresh = 0f;
        private bool m_fetching = false;

        public static void Init()
        {
            Instance = new ZoneWarManager();
            Player player = Player.getPlayer(UserSerialization.ELocation.Home);
            Instance.m_allianceId = player != null ? player.Alliance : null;
            Instance.fetch();
        }

        public static void Update(float time)
        {
            if (Instance == null) return;
            Instance.m_refresh += time;
            if (Instance.m_refresh >= REFRESH_SECONDS) Instance.fetch();
        }

        private void fetch()
        {
            m_refresh = 0f;
            if (!ClientSettings.ZoneWarsActive || string.IsNullOrEmpty(m_allianceId) || m_fetching) return;
            m_fetching = true;
            ZoneWarManager manager = this;
            net.ResponsePromise promise = rpc.ZoneWar.fetch(m_allianceId);
            promise.onSuccess = data =>
            {
                manager.m_fetching = false;
                Dictionary<string, object> reply = data as Dictionary<string, object>;
                if (reply != null) manager.State.read(reply);
            };
            promise.onFailure = code => { manager.m_fetching = false; };
        }
    }
}
