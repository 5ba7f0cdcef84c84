/*
 * Shows a promo button in the HUD's top-right anchor for the next promotion that has a game item,
 * and hides it when there is none. The button is rebuilt on construction and on every promo update
 * event, whose payload names a promotion to skip. When a promotion's end minus start is under
 * 31536000, a countdown label and pane are shown. The caller's per-frame update(float) then
 * rewrites the remaining time every 1.5 units of elapsed time. Clicking raises the display event,
 * and dispose detaches the update handler.
 */
using UnityEngine;
using Platform;
using utils;

namespace UI
{
    public class PromoAccess
    {
        Transform m_trans;
        Promotion m_promotion;
        float m_timerTimeout;
        string m_ignore;

        public PromoAccess()
        {
            Transform anchor = UnityUtils.getTransform(NGUIUtils.HUD, "AnchorTopRight");
            m_trans = UnityUtils.getTransform(anchor.gameObject, "Promo");
            UIDispatcher.Instance.OnPromosUpdated += onPromosUpdated;
            update();
        }
        public void dispose()
        {
            UIDispatcher.Instance.OnPromosUpdated -= onPromosUpdated;
            m_trans = null;
        }
        public void update(float time)
        {
            // A zero timeout both marks a promotion with no countdown and stops the ticking.
            if (m_timerTimeout > 0 && m_promotion != null)
            {
                m_timerTimeout -= time;
                if (m_timerTimeout <= 0)
                {
                    // Restarts the interval before writing. Remaining time is clamped at zero, so
                    // an end 40 before now shows 0.
                    m_timerTimeout = 1.5f;
                    long now = TimeUtils.getServerTime();
                    long diff = Mathf.Max(0, (int)(m_promotion.endTime - now));
                    NGUIUtils.setLabel(m_trans.gameObject, "Label", TimeUtils.format(diff));
                }
            }
        }
        void update()
        {                        
            m_promotion = PromoManager.getNextPromotionWithGameItem(m_ignore);
            if (m_promotion != null)
            {
                m_trans.gameObject.SetActive(true);
                long diff = m_promotion.endTime - m_promotion.startTime;
                if (diff < 31536000)
                {
                    // A tiny positive value makes the first update(float) call write the label at
                    // once instead of waiting a full interval.
                    m_timerTimeout = 0.001f;                    
                }
                else
                {
                    m_timerTimeout = 0;                    
                }
                Transform trans = UnityUtils.getTransform(m_trans.gameObject, "Label");                
                trans.gameObject.SetActive(m_timerTimeout > 0);                                
                trans = UnityUtils.getTransform(m_trans.gameObject, "Pane");                
                trans.gameObject.SetActive(m_timerTimeout > 0);                
                trans = UnityUtils.getTransform(m_trans.gameObject, "Quad");                
                NGUIUtils.setClick(m_trans.gameObject, onClicked, true);
            }
            else
            {
                m_trans.gameObject.SetActive(false);
            }                             
        }
        void onClicked()
        {
            // Looks the promotion up again with the same skip value rather than reusing
            // m_promotion.
            Promotion promotion = PromoManager.getNextPromotionWithGameItem(m_ignore);            
            UIDispatcher.Instance.OnDisplayPromo.Invoke(promotion);
        }
        void onPromosUpdated(object data)
        {
            // A null payload clears the skip value; any other payload must be a string, or the
            // cast throws.
            m_ignore = data == null ? null : (string)data;
            update();
        }
    }

}
