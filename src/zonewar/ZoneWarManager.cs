using System.Collections.Generic;
using UnityEngine;
using settings;
using world;

namespace zonewar
{
    // The zone war of the player's alliance, while the base is open: Init fetches it from the
    // zone_war service when zone wars are on for the player, and Update fetches it again every
    // REFRESH_SECONDS. The first time in a session that the alliance is found in one, the base opens
    // the zone war screen (ZoneWarCombatState.OpenScreen). The player joins and leaves the war and
    // places himself on a hex (with his rating as his defence) or takes his placement back; each
    // reply is the whole war, and OnChanged tells the screen.
    public class ZoneWarManager
    {
        private const float REFRESH_SECONDS = 60f;

        public static ZoneWarManager Instance = null;

        public static event System.Action OnChanged;

        private static bool s_found = false;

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

        public string AllianceId
        {
            get { return m_allianceId; }
        }

        public bool hasJoined()
        {
            return State.Joined.Exists(id => System.Convert.ToInt32(id) == net.CYTATEC.instance.getUserId());
        }

        public void join()
        {
            m_fetching = true;
            answer(rpc.ZoneWar.join(m_allianceId, net.CYTATEC.instance.getUserId()), "join");
        }

        public void leave()
        {
            m_fetching = true;
            answer(rpc.ZoneWar.leave(m_allianceId, net.CYTATEC.instance.getUserId()), "leave");
        }

        public void placeMember(int x, int y)
        {
            int defense = Player.getPlayer(UserSerialization.ELocation.Home).Rating;
            m_fetching = true;
            answer(rpc.ZoneWar.addMember(x, y, m_allianceId, net.CYTATEC.instance.getUserId(), defense), "place at " + x + "," + y);
        }

        public void removeMember()
        {
            m_fetching = true;
            answer(rpc.ZoneWar.removeMemberPlacement(m_allianceId, net.CYTATEC.instance.getUserId()), "remove");
        }

        private void fetch()
        {
            m_refresh = 0f;
            if (!ClientSettings.ZoneWarsActive || string.IsNullOrEmpty(m_allianceId) || m_fetching) return;
            m_fetching = true;
            answer(rpc.ZoneWar.fetch(m_allianceId), "fetch");
        }

        // A war read from the reply; false (no war, or the action refused) leaves the state as it was.
        private void answer(net.ResponsePromise promise, string action)
        {
            ZoneWarManager manager = this;
            promise.onSuccess = data =>
            {
                manager.m_fetching = false;
                Dictionary<string, object> reply = data as Dictionary<string, object>;
                Debug.Log("[zonewar] " + action + (reply != null ? "" : ": refused"));
                if (reply == null) return;
                manager.State.read(reply);
                if (!s_found)
                {
                    s_found = true;
                    ZoneWarCombatState.OpenScreen = true;
                }
                if (OnChanged != null) OnChanged();
            };
            promise.onFailure = code => { manager.m_fetching = false; };
        }
    }
}
