/*
 * Enemy health bar divided into equal segments, one per ClientSettings.HealthBarSegmentHealth of
 * maximum health. Example: maximum 500 with segment health 100 gives 5 segments, each a fifth of
 * the bar's width. The table's first child is one segment, so it is resized and cloned segments -
 * 1 times, and the table is repositioned.
 */
using settings;
using utils;

using UnityEngine;

namespace units
{
    public class DefenseHealthBar : HealthBar
    {
        private int m_maxHealth;

        public DefenseHealthBar(int maxHealth)
        {
            m_maxHealth = maxHealth;
        }

        protected override string Asset
        {
            get
            {
                return "UI/Combat/HealthBar_Enemy";
            }
        }

        protected override void initAssets(GameObject parent)
        {
            base.initAssets(parent);

            Transform table = UnityUtils.getTransform(Bar, "Table");
            UISprite bar = Bar.GetComponent<UISprite>();
            float width = bar.width;
            int segments = Mathf.RoundToInt(m_maxHealth / ClientSettings.HealthBarSegmentHealth);
            float piece = width / segments;

            Transform child = table.transform.GetChild(0);
            UISprite seg = child.gameObject.GetComponent<UISprite>();
            // Widths are truncated to whole pixels, so the segments can fall slightly short of the
            // full bar.
            seg.width = (int)piece;
            for (int i = 0; i < segments - 1; ++i)
            {
                GameObject clone = UnityUtils.copy(child.gameObject);
                seg = clone.GetComponent<UISprite>();
                seg.width = (int)piece;
            }
            UITable uitable = table.gameObject.GetComponent<UITable>();
            uitable.Reposition();
        }
    }
}
