/*
 * Drives the animated reward rows of the post-combat stats window. Each RewardData subclass finds
 * its bar sprites and label under StatsWindow and fixes its start and end values when constructed.
 * AddAmount then accumulates increments into an added value, doubled while
 * CombatComplete.ProdDouble is set. A separate per-row update method copies that value into the
 * bar and label, and OnSkip jumps straight to the end value. The credits and plasma rows draw
 * start, possible and increase bars with a carrot marker, and their public Init method must be
 * called to paint the first frame.
 */
using System;
using combat;
using settings;
using utils;
using UnityEngine;

namespace UI.RewardScreen
{
    /// <summary>
    /// The currentXp passed in already includes the reward, so the bar animates from currentXp
    /// minus the earned amount up to currentXp.
    /// </summary>
    public class BattleXPRewardData : RewardData
    {
        private float m_xpStart;
        private float m_xpEnd;
        private float m_xpAdd;
        private float m_xpCap;

        private UISprite m_xpProgressBar;
        private UILabel m_xpLabel;

        public BattleXPRewardData(Transform parent, float xpEarned, float currentXp, float xpCap)
            : base(parent)
        {
            var xpTransform = parent.FindChild("StatsWindow").FindChild("XP").gameObject;

            m_xpProgressBar = xpTransform.transform.FindChild("Fill").GetComponent<UISprite>();
            m_xpLabel = xpTransform.transform.FindChild("Label").GetComponent<UILabel>();

            // Doubles the earned total before the clamp, so the start value below is derived from
            // the doubled amount.
            if (CombatComplete.ProdDouble)
            {
                xpEarned *= 2;
            }

            //Only display earned xp that was added to the player's XP
            xpEarned = Mathf.Min(xpCap - currentXp, xpEarned);

            // For example, with currentXp 900, cap 1000 and 50 earned, the clamp keeps 50, the bar
            // starts at 850 and it ends at min(900, 1000) = 900.
            InitBattleXP(xpEarned, currentXp - xpEarned, xpCap);
        }

        public void UpdateXPProgress()
        {
            m_xpProgressBar.fillAmount = (m_xpStart + m_xpAdd) / m_xpCap;
            // The cast truncates, so 850.7 shows as 850.
            m_xpLabel.text = Localizer.formatNumber((int)(m_xpStart + m_xpAdd));
        }

        private void InitBattleXP(float xpEarned, float currentXp, float xpCap)
        {
            m_xpStart = currentXp;
            m_xpCap = xpCap;

            m_xpAdd = 0;
            m_xpEnd = Mathf.Min(currentXp + xpEarned, xpCap);
            m_xpLabel.text = Localizer.formatNumber((int)m_xpStart);

            m_xpProgressBar.fillAmount = (float)m_xpStart / (float)m_xpCap;
        }

        public override void AddAmount(float amount)
        {
            // Increments are doubled under the same flag that doubled the earned total in the
            // constructor.
            if (CombatComplete.ProdDouble)
            {
                amount *= 2;
            }

            m_xpAdd += amount;

            // Keeps start + add at or below the end value, which never exceeds the cap, so the
            // bar never passes full.
            m_xpAdd = Mathf.Min(m_xpEnd - m_xpStart, m_xpAdd);
        }

        public override void OnSkip()
        {
            // Skip writes the end value straight to the bar and label and leaves m_xpAdd as it
            // was.
            m_xpProgressBar.fillAmount = (float)m_xpEnd / (float)m_xpCap;
            m_xpLabel.text = Localizer.formatNumber((int)m_xpEnd);
        }
    }

    /// <summary>
    /// Credits row: the end value is the start plus the looted credits, limited by the credit cap.
    /// </summary>
    public class CreditsRewardData : RewardData
    {
        private float m_creditsStart;
        private float m_creditsEnd;
        private float m_creditsAdd;
        private float m_creditsCap;

        private UISprite m_creditsStartProgressBar;
        private UISprite m_creditsPossibleProgressBar;
        private UISprite m_creditsIncreaseProgressBar;
        private UILabel m_creditsAddLabel;
        private GameObject m_creditsCarrot;

        public CreditsRewardData(Transform parent, int[] attackerLoot, int[] startingResources, int[] resourceCaps)
            : base(parent)
        {
            var transform = parent.FindChild("StatsWindow").FindChild("Credits").gameObject;
            m_creditsStartProgressBar = transform.transform.FindChild("Start").GetComponent<UISprite>();
            m_creditsPossibleProgressBar = transform.transform.FindChild("Possible").GetComponent<UISprite>();
            m_creditsIncreaseProgressBar = transform.transform.FindChild("Increase").GetComponent<UISprite>();
            m_creditsCarrot = m_creditsIncreaseProgressBar.transform.FindChild("Carrot").gameObject;
            m_creditsAddLabel = m_creditsCarrot.GetComponentInChildren<UILabel>();

            // All three arrays are read at the CREDITS index, so each must be at least that long.
            var maxResource = (float)resourceCaps[(int)SimResourceType.CREDITS];
            var lootCredits = attackerLoot[(int)SimResourceType.CREDITS];

            InitCredits(startingResources[(int)SimResourceType.CREDITS], maxResource, lootCredits);
        }

        private void InitCredits(float start, float cap, float creditsPossible)
        {
            m_creditsStart = start;
            // For example, start 800, loot 500 and cap 1000 give an end of 1000, so a skip shows
            // +200.
            m_creditsEnd = Mathf.Min(start + creditsPossible, cap);
            m_creditsAdd = 0;
            m_creditsCap = cap;
        }

        public void InitCredits()
        {
            m_creditsStartProgressBar.fillAmount = m_creditsStart / m_creditsCap;
            // The possible bar is painted full, and the increase bar begins level with the start
            // bar, with the carrot at its edge labelled +0.
            m_creditsPossibleProgressBar.fillAmount = 1;

            m_creditsIncreaseProgressBar.fillAmount = m_creditsStartProgressBar.fillAmount;

            m_creditsAddLabel.text = "+0";
            SetCarrotPosition(m_creditsIncreaseProgressBar, m_creditsCarrot.gameObject, false);
        }

        public void UpdateCreditProgress()
        {
            m_creditsIncreaseProgressBar.fillAmount = (m_creditsStart + m_creditsAdd) / m_creditsCap;
            m_creditsAddLabel.text = "+" + TextUtils.getResourceString((int)SimResourceType.CREDITS, (int)m_creditsAdd);
            SetCarrotPosition(m_creditsIncreaseProgressBar, m_creditsCarrot, false);
        }

        public override void OnSkip()
        {
            m_creditsIncreaseProgressBar.fillAmount = (float)m_creditsEnd / (float)m_creditsCap;
            m_creditsAddLabel.text = "+" + TextUtils.getResourceString((int)SimResourceType.CREDITS, (int)(m_creditsEnd - m_creditsStart));
            SetCarrotPosition(m_creditsIncreaseProgressBar, m_creditsCarrot, false);
        }

        public override void AddAmount(float amount)
        {
            if (CombatComplete.ProdDouble)
            {
                amount *= 2;
            }

            m_creditsAdd += amount;
            // Trims the excess so start plus added equals the cap: start 900 and 150 added against
            // a cap of 1000 leaves 100 added. The limit is the cap, not m_creditsEnd.
            if (m_creditsStart + m_creditsAdd > m_creditsCap)
            {
                m_creditsAdd -= (m_creditsStart + m_creditsAdd) - m_creditsCap;
            }
        }
    }

    /// <summary>
    /// Influence row: its bar is measured against the end value rather than a cap, so a skip fills
    /// it to exactly 1.
    /// </summary>
    public class InfluenceRewardData : RewardData
    {
        private float m_influenceStartValue;
        private float m_influenceEndValue;
        private float m_influenceAddValue;

        private UISprite m_influenceProgressBar;
        private UILabel m_influenceLabel;

        public InfluenceRewardData(Transform parent, float possibleInfluence)
            : base(parent)
        {
            var influenceTransform = parent.FindChild("StatsWindow").FindChild("Influence").gameObject;
            m_influenceProgressBar = influenceTransform.transform.FindChild("Fill").GetComponent<UISprite>();
            m_influenceLabel = influenceTransform.transform.FindChild("Label").GetComponent<UILabel>();
            // This runs before InitInfluence, so the start field still holds its default and the
            // label shows 0 until the first update.
            m_influenceLabel.text = m_influenceStartValue.ToString();
            m_influenceProgressBar.fillAmount = 0;

            var player = world.Player.getPlayer(world.UserSerialization.ELocation.Home);
            var currentInfluence = player.getResource((int)SimResourceType.INFLUENCE);

            // The player's stored influence already includes the reward, so the start is current
            // minus possible. For example, 1200 held with 200 possible starts at 1000, ends at
            // 1200 and first fills to about 0.83.
            InitInfluence(currentInfluence - possibleInfluence, possibleInfluence);
        }

        public void UpdateInfluenceProgress()
        {
            m_influenceProgressBar.fillAmount = (m_influenceStartValue + m_influenceAddValue) / m_influenceEndValue;
            m_influenceLabel.text = Localizer.formatNumber((int)(m_influenceStartValue + m_influenceAddValue));
        }

        private void InitInfluence(float current, float influencePossible)
        {
            m_influenceStartValue = current;
            m_influenceEndValue = current + influencePossible;
            m_influenceAddValue = 0;
        }

        public override void AddAmount(float amount)
        {
            if (CombatComplete.ProdDouble)
            {
                amount *= 2;
            }

            // The added value is not clamped here, unlike the credits and plasma rows.
            m_influenceAddValue += amount;
        }

        public override void OnSkip()
        {
            // Sets the added value to the full difference, so a later UpdateInfluenceProgress
            // keeps the bar at the end.
            m_influenceAddValue = m_influenceEndValue - m_influenceStartValue;
            m_influenceProgressBar.fillAmount = 1;
            m_influenceLabel.text = Localizer.formatNumber((int)m_influenceEndValue);
        }
    }

    /// <summary>
    /// Plasma row: it mirrors the credits row, reading the PLASMA index and the Phazon child.
    /// </summary>
    public class PlasmaRewardData : RewardData
    {
        private float m_plasmaStart;
        private float m_plasmaEnd;
        private float m_plasmaAdd;
        private float m_plasmaCap;

        private UISprite m_phazonStartProgressBar;
        private UISprite m_phazonPossibleProgressBar;
        private UISprite m_phazonIncreaseProgressBar;
        private UILabel m_plasmaAddLabel;
        private GameObject m_phazonCarrot;

        public PlasmaRewardData(Transform parent, int[] attackerLoot, int[] startingResources, int[] resourceCaps)
            : base(parent)
        {
            var transform = parent.FindChild("StatsWindow").FindChild("Phazon").gameObject;
            m_phazonStartProgressBar = transform.transform.FindChild("Start").GetComponent<UISprite>();
            m_phazonPossibleProgressBar = transform.transform.FindChild("Possible").GetComponent<UISprite>();
            m_phazonIncreaseProgressBar = transform.transform.FindChild("Increase").GetComponent<UISprite>();
            m_phazonCarrot = m_phazonIncreaseProgressBar.transform.FindChild("Carrot").gameObject;
            m_plasmaAddLabel = m_phazonCarrot.GetComponentInChildren<UILabel>();

            var plasmaLooted = attackerLoot[(int)SimResourceType.PLASMA];
            var maxResource = (float)resourceCaps[(int)SimResourceType.PLASMA];

            InitPlasma(startingResources[(int)SimResourceType.PLASMA], maxResource, plasmaLooted);
        }

        private void InitPlasma(float start, float cap, float lootedPlasma)
        {
            m_plasmaStart = start;
            // For example, start 300, loot 200 and cap 1000 give an end of 500 and a skip label of
            // +200.
            m_plasmaEnd = Mathf.Min(start + lootedPlasma, cap);
            m_plasmaCap = cap;
            m_plasmaAdd = 0;
        }

        public void InitPlasma()
        {
            m_phazonStartProgressBar.fillAmount = m_plasmaStart / m_plasmaCap;
            m_phazonPossibleProgressBar.fillAmount = 1;

            m_phazonIncreaseProgressBar.fillAmount = m_phazonStartProgressBar.fillAmount;

            m_plasmaAddLabel.text = "+0";
            SetCarrotPosition(m_phazonIncreaseProgressBar, m_phazonCarrot.gameObject, false);
        }

        public void UpdatePhazonProgress()
        {
            m_phazonIncreaseProgressBar.fillAmount = (m_plasmaStart + m_plasmaAdd) / m_plasmaCap;
            m_plasmaAddLabel.text = "+" + TextUtils.getResourceString((int)SimResourceType.PLASMA, (int)m_plasmaAdd);
            SetCarrotPosition(m_phazonIncreaseProgressBar, m_phazonCarrot, false);
        }

        public override void OnSkip()
        {
            m_phazonIncreaseProgressBar.fillAmount = (float)m_plasmaEnd / (float)m_plasmaCap;
            m_plasmaAddLabel.text = "+" + TextUtils.getResourceString((int)SimResourceType.PLASMA, (int)(m_plasmaEnd - m_plasmaStart));
            SetCarrotPosition(m_phazonIncreaseProgressBar, m_phazonCarrot, false);
        }

        public override void AddAmount(float amount)
        {
            if (CombatComplete.ProdDouble)
            {
                amount *= 2;
            }

            m_plasmaAdd += amount;
            // Uses the same cap trim as the credits row, holding start plus added at the plasma
            // cap.
            if (m_plasmaStart + m_plasmaAdd > m_plasmaCap)
            {
                m_plasmaAdd -= (m_plasmaStart + m_plasmaAdd) - m_plasmaCap;
            }
        }
    }

    /// <summary>
    /// Base for the reward rows. Its constructor ignores the parent, and each subclass locates its
    /// own widgets.
    /// </summary>
    public class RewardData
    {
        /// <summary>
        /// NGUI colour-tagged "x2" marker text for doubled rewards.
        /// </summary>
        public const string ProdDoubleStr = "[ffc125]x2[-]";
        
        public RewardData(Transform parent)
        {
        }

        public virtual void OnSkip()
        {
        }

        /// <summary>
        /// Subclasses override this without calling base and apply the doubling themselves.
        /// </summary>
        public virtual void AddAmount(float amount)
        {
            if (CombatComplete.ProdDouble)
            {
                amount *= 2;
            }
        }

        public void SetCarrotPosition(UISprite progressBar, GameObject carrot, bool isFlipped)
        {
            // A NaN fill, such as 0 divided by a zero cap, is reset to 0 on the bar itself before
            // positioning.
            if (float.IsNaN(progressBar.fillAmount))
            {
                progressBar.fillAmount = 0;
            }

            // x runs from minus half the width at fill 0 to plus half at fill 1; width 200 at fill
            // 0.25 gives -50. y sits 8 beyond half the height, above or, when flipped, below, and
            // z is kept.
            carrot.transform.localPosition = new Vector3(((float)progressBar.width * progressBar.fillAmount) - progressBar.width / 2, isFlipped ? -progressBar.height / 2 - 8 : progressBar.height / 2 + 8, carrot.transform.localPosition.z);
        }
    }

    /// <summary>
    /// One reward entry: resource type, amount, label, optional item, and its position among the
    /// rewards.
    /// </summary>
    public struct RewardInfo
    {
        public int ResourceType;
        public float Amount;
        public string Label;
        public string Item;
        public int Index;
        public int TotalNumRewards;

        /// <summary>
        /// The constructor leaves Item null and TotalNumRewards at 1.
        /// </summary>
        public RewardInfo(int resourceType, float amount, string label, int index)
        {
            this.ResourceType = resourceType;
            this.Amount = amount;
            this.Label = label;
            this.Item = null;
            this.Index = index;
            this.TotalNumRewards = 1;
        }
    }
}
