/*
 * Opens the build menu from a prefab and fills its rows in Start, one per template that
 * available() returns, each row's click bound to onBuy with that row's template. onBuy either
 * opens the purchase of the missing resources, which runs onBuy again once the purchase succeeds,
 * or closes the menu and replaces every layer with a placement layer for the template. onClose is
 * the only exit path; it puts back the default back handler, destroys the menu and fires both
 * closed callbacks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using settings;
using utils;

namespace world
{
    // The build menu: every structure the player's command rank allows that is built from here
    // (a template with a cost that no other template upgrades into), one row each ("Buy ID") with
    // its cost and build time, the focused template (when one is given) marked. Picking one the
    // player can pay for closes the menu and starts its placement; one the player can't afford opens
    // the purchase of what is missing. Closing it (or the back key) calls onClosed and tells the UI that the store
    // closed.
    public class StoreController : MonoBehaviour
    {
        private const string PREFAB = "UI/Game/Store";
        private const string ITEM_PREFAB = "UI/Game/StoreItem";

        private Action m_onClosed;
        private ObjectTemplate m_focus;

        /// <summary>
        /// The fields are set right after AddComponent, and Unity runs Start later, so Start
        /// already sees onClosed and the focus.
        /// </summary>
        public static void CreateStore(Action onClosed, ObjectTemplate focus)
        {
            GameObject obj = NGUIUtils.Create(PREFAB);
            StoreController controller = obj.AddComponent<StoreController>();
            controller.m_onClosed = onClosed;
            controller.m_focus = focus;
        }

        // "250 plasma, 100 credits".
        public static string costString(int[] cost)
        {
            List<string> parts = new List<string>();
            // A null cost gives an empty string, and zero entries are skipped: a cost of {250, 0,
            // 100} gives two parts.
            for (int i = 0; cost != null && i < cost.Length; ++i)
            {
                if (cost[i] != 0) parts.Add(TextUtils.getResourceString(i, cost[i]) + " " + TextUtils.getResourceName(i));
            }
            return string.Join(", ", parts.ToArray());
        }

        private void Start()
        {
            Player player = Player.getPlayer(UserSerialization.ELocation.Home);
            NGUIUtils.setLabel(gameObject, "Label Title", Localizer.lookup("ui", "store_Title"));
            NGUIUtils.setClick(gameObject, "Button Close", onClose);
            // The back key takes the same path as the close button, and onClose hands the back key
            // to the default handler again.
            Engine.ProcessManager.setOnBack(data => onClose());

            Transform grid = UnityUtils.getTransform(gameObject, "Grid");
            foreach (ObjectTemplate template in available(player))
            {
                GameObject item = NGUIUtils.Create(ITEM_PREFAB);
                item.name = "Buy " + template.Id;
                // If the prefab has no Grid, the rows go under the menu itself and the table
                // reposition below is skipped.
                item.transform.parent = grid != null ? grid : transform;
                string name = null;
                bool pristine = false;
                ObjectTemplate.getTemplateDisplayName(template, ref name, ref pristine);
                NGUIUtils.setLabel(item, "Label Name", name);
                TextUtils.setButtonLabel(item, "Label Cost", costString(template.Cost), player.canBuy(template.Cost) == Player.EBuyStatus.Success);
                NGUIUtils.setLabel(item, "Label Time", TimeUtils.format(template.BuildTime));
                NGUIUtils.setEnabled(item, "Focus", template == m_focus);
                // Each click delegate captures its own variable holding that row's template.
                ObjectTemplate picked = template;
                NGUIUtils.setClick(item, delegate { onBuy(picked); }, true);
            }
            if (grid != null)
            {
                UITable table = grid.GetComponent<UITable>();
                if (table != null) table.Reposition();
            }
        }

        private static List<ObjectTemplate> available(Player player)
        {
            List<ObjectTemplate> list = new List<ObjectTemplate>();
            foreach (ObjectTemplate template in ObjectTemplate.Templates.Values)
            {
                // Skips templates that are dev-only, that have no cost, that have no home state
                // machine or that are reached by an upgrade.
                if (template.DevOnly || template.Cost == null || template.HomeStateMachine == null || UpgradeMatrix.upgradeLeaf(template)) continue;
                if (template.RequiredCommandRank > player.CommandRank) continue;
                list.Add(template);
            }
            // Sorts by required rank, then by the ordinal order of Id: rank 1 "b" comes before
            // rank 2 "a", and at the same rank "A" comes before "a".
            list.Sort((a, b) => a.RequiredCommandRank != b.RequiredCommandRank ? a.RequiredCommandRank.CompareTo(b.RequiredCommandRank) : string.CompareOrdinal(a.Id, b.Id));
            return list;
        }

        private void onBuy(ObjectTemplate template)
        {
            Player player = Player.getPlayer(UserSerialization.ELocation.Home);
            if (player.canBuy(template.Cost) != Player.EBuyStatus.Success)
            {
                ui.PurchaseResourcesController.Create(template.Cost, null, delegate(ui.PurchaseResourcesController.EResult result, object data)
                {
                    // A destroyed Unity object compares equal to null, so a purchase that finishes
                    // after the menu has closed does not reopen the build.
                    if (result == ui.PurchaseResourcesController.EResult.Success && this != null) onBuy(template);
                }, null, "build " + template.Id, gameObject);
                return;
            }
            // The menu closes first, then every layer goes, so the placement layer starts alone.
            onClose();
            Engine.LayerManager.Current.removeAll();
            Engine.LayerManager.Current.addLayer(new PlacementLayer(template));
        }

        private void onClose()
        {
            Engine.ProcessManager.setOnBack(Engine.ProcessManager.DefaultOnBack);
            Destroy(gameObject);
            if (UI.UIDispatcher.Instance.OnStoreClosed != null) UI.UIDispatcher.Instance.OnStoreClosed();
            if (m_onClosed != null) m_onClosed();
        }
    }
}
