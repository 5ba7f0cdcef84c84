using System.Collections.Generic;
using UnityEngine;
using settings;
using units.states;

namespace world
{
    // The upgrades of the home base's structures: upgrade() takes a built structure up to the next
    // template of its chain (UpgradeMatrix), paying that level's cost, once the server agrees. It
    // follows the structures that finish building or upgrading: their state machines report it,
    // and on the next update the base is told once (production rates and the player's panel change
    // with the new level).
    public class UpgradeManager
    {
        public static UpgradeManager instance = null;

        private List<int> m_completed = new List<int>();

        public UpgradeManager()
        {
            instance = this;
            StateDispatcher.instance.OnBuilt += onBuilt;
            StateDispatcher.instance.OnUpgraded += onUpgraded;
        }

        public void dispose()
        {
            StateDispatcher.instance.OnBuilt -= onBuilt;
            StateDispatcher.instance.OnUpgraded -= onUpgraded;
            m_completed.Clear();
            if (instance == this) instance = null;
        }

        public void update(float time)
        {
            if (m_completed.Count == 0) return;
            m_completed.Clear();
            WorldDispatcher.worldUpdated();
            if (UI.UIDispatcher.Instance.OnUpdatePlayerUI != null) UI.UIDispatcher.Instance.OnUpdatePlayerUI();
        }

        // Refused (and logged) when the structure is at its last level, busy, or above the
        // player's command rank; a cost the player can't meet opens the purchase of what is missing.
        public void upgrade(GameObject structure)
        {
            int id = structure.GetInstanceID();
            StoredDataModule module = structure.GetComponent<StoredDataModule>();
            ObjectTemplate next = ObjectTemplate.getTemplate(UpgradeMatrix.getNext(module.Template));
            Player player = Player.getPlayer(UserSerialization.ELocation.Home);
            if (next == null || next.Id == module.Template || StateDispatcher.isBuilding(id) || StateDispatcher.isUpgrading(id) || next.RequiredCommandRank > player.CommandRank)
            {
                Debug.Log("[base] " + module.Template + " " + module.Id + " can't be upgraded now");
                return;
            }
            if (player.spend(next.Cost, Player.EUpdateResourcesContext.Build, next.Id) != Player.EBuyStatus.Success)
            {
                ui.PurchaseResourcesController.Create(next.Cost, null, delegate(ui.PurchaseResourcesController.EResult result, object data)
                {
                    if (result == ui.PurchaseResourcesController.EResult.Success && structure != null) upgrade(structure);
                }, null, "upgrade", null);
                return;
            }

            net.ResponsePromise promise = rpc.World.upgrade(module.Id, false, utils.TimeUtils.getServerTime());
            promise.onSuccess = delegate(object reply)
            {
                long end = System.Convert.ToInt64(((Dictionary<string, object>)reply)["end"]);
                Engine.Statemachine machine = units.StateMachineAI.getStateMachine(id);
                if (machine != null)
                {
                    machine.setState("Upgrading", end);
                }
                Debug.Log("[base] " + module.Template + " " + module.Id + " upgrading to " + next.Id + " until " + end);
            };
            promise.onFailure = delegate(int code)
            {
                refund(player, next.Cost);
                Debug.Log("[base] the server refused the upgrade of " + module.Id + " (" + code + ")");
            };
        }

        public static void refund(Player player, int[] cost)
        {
            for (int i = 0; i < cost.Length; ++i)
            {
                player.updateResources(i, cost[i], Player.EUpdateResourcesContext.Sync, null);
            }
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
