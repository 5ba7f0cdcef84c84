using System;
using System.Collections.Generic;
using UnityEngine;
using settings;
using utils;

namespace world
{
    // The build menu: every structure the player's command rank allows, one row each, the focused
    // template (when one is given) marked. Closing it calls onClosed and tells
    // the UI that the store closed.
    public class StoreController : MonoBehaviour
    {
        private const string PREFAB = "UI/Game/Store";
        private const string ITEM_PREFAB = "UI/Game/StoreItem";

        private Action m_onClosed;
        private ObjectTemplate m_focus;

        public static void CreateStore(Action onClosed, ObjectTemplate focus)
        {
            GameObject obj = NGUIUtils.Create(PREFAB);
            StoreController controller = obj.AddComponent<StoreController>();
            controller.m_onClosed = onClosed;
            controller.m_focus = focus;
        }

        private void Start()
        {
            Player player = Player.getPlayer(UserSerialization.ELocation.Home);
            NGUIUtils.setLabel(gameObject, "Label Title", Localizer.lookup("ui", "store_Title"));
            NGUIUtils.setClick(gameObject, "Button Close", onClose);

            Transform grid = UnityUtils.getTransform(gameObject, "Grid");
            foreach (ObjectTemplate template in available(player))
            {
                GameObject item = NGUIUtils.Create(ITEM_PREFAB);
                item.name = template.Id;
                item.transform.parent = grid != null ? grid : transform;
                string name = null;
                bool pristine = false;
                ObjectTemplate.getTemplateDisplayName(template, ref name, ref pristine);
                NGUIUtils.setLabel(item, "Label Name", Localizer.lookup(name));
                NGUIUtils.setEnabled(item, "Focus", template == m_focus);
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
                if (template.DevOnly || template.ProductId != null) continue;
                if (template.RequiredCommandRank > player.CommandRank) continue;
                list.Add(template);
            }
            list.Sort((a, b) => a.RequiredCommandRank != b.RequiredCommandRank ? a.RequiredCommandRank.CompareTo(b.RequiredCommandRank) : string.CompareOrdinal(a.Id, b.Id));
            return list;
        }

        private void onClose()
        {
            Destroy(gameObject);
            if (UI.UIDispatcher.Instance.OnStoreClosed != null) UI.UIDispatcher.Instance.OnStoreClosed();
            if (m_onClosed != null) m_onClosed();
        }
    }
}
