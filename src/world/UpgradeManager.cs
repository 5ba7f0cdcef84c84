using System.Collections.Generic;
using units.states;

namespace world
{
    // Follows the structures of the home base that finish building or upgrading: their state
    // machines report it, and on the next update the base is told once (production rates and the
    // player's panel change with the new level).
    public class UpgradeManager
    {
        private List<int> m_completed = new List<int>();

        public UpgradeManager()
        {
            StateDispatcher.instance.OnBuilt += onBuilt;
            StateDispatcher.instance.OnUpgraded += onUpgraded;
        }

        public void dispose()
        {
            StateDispatcher.instance.OnBuilt -= onBuilt;
            StateDispatcher.instance.OnUpgraded -= onUpgraded;
            m_completed.Clear();
        }

        public void update(float time)
        {
            if (m_completed.Count == 0) return;
            m_completed.Clear();
            WorldDispatcher.worldUpdated();
            if (UI.UIDispatcher.Instance.OnUpdatePlayerUI != null) UI.UIDispatcher.Instance.OnUpdatePlayerUI();
        }

        private void onBuilt(int id, string data)
        {
            if (!m_completed.Contains(id)) m_completed.Add(id);
        }

        private void onUpgraded(int id, object data)
        {
            if (!m_completed.Contains(id)) m_completed.Add(id);
        }
    }
}
