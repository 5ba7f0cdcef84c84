/*
 * Drives the HUD resource readouts: a label for each of three resources, fill sliders, the battle
 * XP label and slider, and an optional power cell counter. The constructor finds each child by
 * name and stores the labels in arrays indexed by EResources. It puts the XP slider in slot 0 and
 * then calls OnPlayerUpdated to paint everything. OnPlayerUpdated and CanCollect both reload the
 * resource and XP caps from Settings into static fields shared by every instance. Dispose only
 * drops the references, so OnPlayerUpdated must not run after it.
 */
using UnityEngine;
using utils;
using settings;
using world;
using world.ui;
using Object = UnityEngine.Object;

namespace UI
{
    class PlayerResources
    {
        UILabel[] m_resourceLabels = null;
        Transform[] m_resourceUI = null;

        UISlider[] m_sliders = null;

        UILabel m_battleXpLabel = null;
        UILabel m_powerCellsLabel = null;

        public PlayerResources(Transform parent)
        {
            m_resourceUI = new Transform[3];
            m_resourceLabels = new UILabel[3];
            m_sliders = new UISlider[3];
            Transform phazon = UnityUtils.getTransform(parent.gameObject, "Label PlayerPhazon");
            Transform credits = UnityUtils.getTransform(parent.gameObject, "Label PlayerCredits");
            Transform merits = UnityUtils.getTransform(parent.gameObject, "Label PlayerMerits");
            Transform battleXp = UnityUtils.getTransform(parent.gameObject, "XP");
            m_battleXpLabel = battleXp.gameObject.GetComponentInChildren<UILabel>();
            Transform powerCells = UnityUtils.getTransform(parent.gameObject, "PowerCells");
            // A missing PowerCells child is skipped. m_powerCellsLabel then stays null and
            // OnPlayerUpdated leaves the counter alone.
            if (powerCells != null)
            {
                // The counter is wired up only when the client setting is on and tutorial step 17
                // is done; in every other case the object is hidden.
                if (ClientSettings.POWER_CELLS)
                {
                    Player player = Player.getPlayer(UserSerialization.ELocation.Home);
                    if (player.TutorialData.isDone(17))
                    {
                        m_powerCellsLabel = powerCells.gameObject.GetComponentInChildren<UILabel>();
                        UnityUtils.addPowerCellIcon(powerCells, "Sprite");
                        NGUIUtils.setClick(powerCells.gameObject, onPurchasePowerCells, true);
                    }
                    else
                    {
                        powerCells.gameObject.SetActive(false);
                    }
                }
                else
                {
                    powerCells.gameObject.SetActive(false);
                }
            }

            m_resourceLabels[(int)EResources.Plasma] = phazon.gameObject.GetComponent<UILabel>();
            m_resourceUI[(int)EResources.Plasma] = m_resourceLabels[(int)EResources.Plasma].transform;
            m_resourceLabels[(int)EResources.Credits] = credits.gameObject.GetComponent<UILabel>();
            m_resourceUI[(int)EResources.Credits] = m_resourceLabels[(int)EResources.Credits].transform;
            m_resourceLabels[(int)EResources.Influence] = merits.gameObject.GetComponent<UILabel>();
            m_resourceUI[(int)EResources.Influence] = m_resourceLabels[(int)EResources.Influence].transform;
            m_sliders = new UISlider[3];
            m_sliders[0] = battleXp.GetComponentInChildren<UISlider>();
            m_sliders[1] = UnityUtils.getTransform(parent.gameObject, "Phazon").GetComponentInChildren<UISlider>();
            m_sliders[2] = UnityUtils.getTransform(parent.gameObject, "Credits").GetComponentInChildren<UISlider>();

            OnPlayerUpdated();
        }

        /// <summary>
        /// Refreshes the shared caps, then returns true only while the amount is strictly below its
        /// cap; for example, 1000 held against a cap of 1000 gives false.
        /// </summary>
        public bool CanCollect(int resourceType)
        {
            Player player = Player.getPlayer(UserSerialization.ELocation.Home);
            Settings.getResourceCaps(out m_resourceCaps, out m_lastXpCap);
            return player.getResource(resourceType) < m_resourceCaps[resourceType];
        }

        private void SetResourceSlider(int resource, int[] resourceCaps)
        {
            Player player = Player.getPlayer(UserSerialization.ELocation.Home);
            float res = player.getResource(resource);
            if (m_resourceLabels[resource] != null)
            {
                m_resourceLabels[resource].text = TextUtils.getResourceString(resource, res);
            }
            // Slot 0 holds the XP slider, so a resource's slider sits one slot higher; for
            // example, resource 1 uses slot 2. A resource whose shifted slot is 3 or more gets
            // only its label.
            int index = resource + 1;
            if (index < m_sliders.Length && m_sliders[index] != null)
            {
                float cap = (float)resourceCaps[resource];
                // This is float division: 250 held with a cap of 1000 gives 0.25, and a cap of 0
                // yields infinity or NaN rather than an exception.
                float amount = res / cap;
                m_sliders[index].value = amount;
            }
        }

        public void OnPlayerUpdated()
        {
            Player player = Player.getPlayer(UserSerialization.ELocation.Home);

            // The caps are reloaded on every refresh, so slider fractions follow any change to the
            // cap settings.
            Settings.getResourceCaps(out m_resourceCaps, out m_lastXpCap);
            SetResourceSlider((int)EResources.Plasma, m_resourceCaps);
            SetResourceSlider((int)EResources.Credits, m_resourceCaps);
            SetResourceSlider((int)EResources.Influence, m_resourceCaps);
            m_battleXpLabel.text = Localizer.formatNumber((float)player.Tier.Points, "N0");
            // For example, 300 tier points with an XP cap of 1200 fill the bar to 0.25.
            m_sliders[0].value = (float)player.Tier.Points / (float)m_lastXpCap;
            
            if(m_powerCellsLabel != null)
            {
                // Shows how many "powerCell" items the home player holds, as plain text.
                m_powerCellsLabel.text = player.inventoryCount("powerCell").ToString();
            }
        }

        public void Dispose()
        {
            m_sliders = null;
            m_resourceLabels = null;
            m_resourceUI = null;
            m_battleXpLabel = null;
            m_powerCellsLabel = null;
        }

        void onPurchasePowerCells()
        {
            PowerCellStoreController.Create();
        }

        /// <summary>
        /// These are static, so every instance shares them and each call to CanCollect or
        /// OnPlayerUpdated overwrites them.
        /// </summary>
        static int[] m_resourceCaps = null;
        static int m_lastXpCap = 0;
    }
}
