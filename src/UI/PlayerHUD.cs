/*
 * Builds and runs the player HUD. The constructor finds the resources panel and registers the
 * resource display globally. It also sets up optional mech health and rank parts, binds the
 * influence purchase button and creates optional tooltips. It subscribes to player update events
 * and refreshes at once if the player is already loaded. The owner must call update each frame for
 * mech health polling and tooltip dismissal. The owner must also call dispose to unsubscribe and
 * release the parts.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UI.mfd;
using settings;
using utils;
using world;
using world.ui;
using Platform;

namespace UI
{
    public class PlayerHud
    {
        private PlayerResources m_playerResources;
        private Tooltip[] m_tooltips;
        private PlayerInfoUI m_playerInfo;
        private MechHealthUI m_mechHealth;
        private UILabel m_xp;
        private UILabel m_rating;
        private float m_repairTimeout;
        private bool m_inputDown;

        public PlayerHud(GameObject parent, bool tooltips, bool mechHealth)
        {
            // With no parent, the global Resources object is used. Otherwise the Resources child
            // of the given parent is used.
            if (parent == null)
            { parent = GameObject.Find("Resources"); }
            else
            {
                Transform t = parent.getTransform("Resources");
                parent = t.gameObject;
            }
            m_playerResources = new PlayerResources(parent.transform);
            PlayerStats.ResourceUI = m_playerResources;

            if (mechHealth)
            {
                m_mechHealth = new MechHealthUI();
            }

            Transform player = NGUIUtils.HUD.getTransform("Player");
            m_playerInfo = new PlayerInfoUI(player.gameObject);

            // The rank label is only looked up together with mech health, so without it the rating
            // text is never set.
            if (mechHealth)
            {
                Transform rank = NGUIUtils.HUD.getTransform("Rank");
                m_rating = rank.GetComponentInChildren<UILabel>();
            }

            // The purchase button is searched for under the resources panel first, then on the
            // HUD. It is bound to only one of them.
            Transform purchase = parent.getTransform("Purchase Influence");
            if (purchase != null)
            {
                NGUIUtils.setClick(parent, "Purchase Influence", onPurchaseInfluence, true);
            }
            else
            {
                purchase = NGUIUtils.HUD.getTransform("Purchase Influence");
                if (purchase != null)
                {
                    NGUIUtils.setClick(NGUIUtils.HUD, "Purchase Influence", onPurchaseInfluence, true);
                }
            }

            if (tooltips)
            {
                List<Tooltip> tooltipList = new List<Tooltip>()
			    {
				    new XPTooltip(parent.getTransform("XP")),
				    new ResourceTooltip(parent.getTransform("Phazon"), 0),
				    new ResourceTooltip(parent.getTransform("Credits"), 1)
			    };
                tooltipList.Add(new RatingTooltip(NGUIUtils.HUD.getTransform("Rank")));

                m_tooltips = tooltipList.ToArray();

                foreach (var t in m_tooltips)
                {
                    t.init();
                }
            }
            else
            {
                m_tooltips = new Tooltip[0];
            }
            

            UIDispatcher.Instance.OnUpdatePlayerUI += onPlayerUpdated;
            // If the player data is already present, the HUD fills in at once instead of waiting
            // for the next update event.
            if (Player.loaded())
            {
                onPlayerUpdated();

                if (m_mechHealth != null)
                {
                    m_mechHealth.updateMechHealth();
                }
            }

        }
        

        /// <summary>
        /// Unsubscribing first stops further events from reaching parts that are about to be
        /// released.
        /// </summary>
        public void dispose()
        {
            UIDispatcher.Instance.OnUpdatePlayerUI -= onPlayerUpdated;
            foreach (var t in m_tooltips)
            {
                t.dispose();
            }

            m_playerInfo.dispose();
            m_playerResources.Dispose();

            if (m_mechHealth != null)
            {
                m_mechHealth.dispose();
                m_mechHealth = null;
            }

            m_tooltips = null;

            m_playerInfo = null;
        }

        public void update(float time)
        {
            if (m_mechHealth != null)
            {
                // Mech health is refreshed at most every 1.25 seconds. The timeout starts at zero,
                // so the first update refreshes immediately.
                m_repairTimeout -= time;
                if (m_repairTimeout <= 0.0f)
                {
                    m_repairTimeout = 1.25f;
					m_mechHealth.updateMechHealth();
                }
            }

            updateTooltips();
        }

        private void onPlayerUpdated()
        {
            Player player = Player.getPlayer();

            if (m_rating != null)
            {
                m_rating.text = player.Rating.ToString();
            }

            // update tooltip status
            foreach (var t in m_tooltips)
            {
                t.update();
            }

            m_playerResources.OnPlayerUpdated();
        }

        private void updateTooltips()
        {
            // Acts only on the frame the button goes down. m_inputDown blocks repeats until the
            // button is released.
            bool input = Input.GetMouseButton(0);
            if (input)
            {
                if (!m_inputDown)
                {
                    m_inputDown = true;
                    GameObject objectClicked = null;
                    Ray ray = NGUIUtils.UiCam.ScreenPointToRay(Input.mousePosition);
                    RaycastHit hit;
                    // The ray is cast from the UI camera. The object hit, or null when nothing is
                    // hit, is passed on so that its own tooltip is not hidden.
                    if (Physics.Raycast(ray, out hit, Mathf.Infinity, NGUIUtils.TheLayerMask()))
                    {
                        objectClicked = hit.collider.gameObject;
                    }
                    UIDispatcher.hideTooltips(objectClicked);
                }
            }
            else if (m_inputDown)
            {
                m_inputDown = false;
            }
        }

        private void onPurchaseInfluence()
        {
            // Notifies listeners that the store opened and ends the idle state before the store is
            // created.
            UIDispatcher.IAPStoreOpened();
            WorldDispatcher.idleEnded();
            IAPController.Create(new IAPConfig());
        }
    }
}
