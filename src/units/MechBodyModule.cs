/*
 * Body module for the player's mech. Damage is also reported to the home player's mech record
 * through updateMechDamage, which subclasses can override. Repairs are applied as negative damage.
 * Start hooks sync by combat mode. In Authority mode each sync request appends this mech's id and
 * damage. In Replay mode synced values overwrite damage, and incoming damage is capped at the next
 * recorded value. PlayerHealthBar shows health with a trailing slider and a color by health range.
 */
using System.Globalization;

using combat;
using settings;
using utils;



using world;

using UnityEngine;


using units.states;

namespace units
{ 
    public class MechBodyModule : BodyModule
    { 
        /// <summary>
        /// Matches the name of the OnMechRepair method below.
        /// </summary>
        public const string REPAIR = "OnMechRepair";

        public Mech Mech;
        private int m_ownerId;
        private int m_mechId;
        private float m_nextDamage;

        protected override void Start()
        {
            base.Start();
            m_ownerId = gameObject.GetInstanceID();
            m_mechId = Engine.ObjectManager.instance.getMechGameId(m_ownerId);
            // A negative value means no cap until the first onSync arrives.
            m_nextDamage = -1f;
                
            CombatDispatcher.instance.OnCanCollectRepair += onCanCollectRepair;

            if (CombatState.Mode == CombatState.EMode.Replay)
            {
                StateDispatcher.instance.OnSync += onSync;
                CombatDispatcher.instance.OnModifyDamage += onModifyDamage;
            }
            else if (CombatState.Mode == CombatState.EMode.Authority)
            {
                StateDispatcher.instance.OnGetSync += onGetSync;
            }
        }

        protected override void OnDestroy()
        {
            CombatDispatcher.instance.OnCanCollectRepair -= onCanCollectRepair;
            // All handlers are removed whatever the mode; removing one that was never added does
            // nothing.
            StateDispatcher.instance.OnSync -= onSync;
            CombatDispatcher.instance.OnModifyDamage -= onModifyDamage;
            StateDispatcher.instance.OnGetSync -= onGetSync;
            base.OnDestroy();
        }

        protected override HealthBar createHealthBar()
        {
            return new PlayerHealthBar(gameObject);
        }

        protected override void damageDone(float damage)
        {
            base.damageDone(damage);

            updateMechDamage(damage);
        }

        protected virtual void updateMechDamage(float damage)
        {
            Player.getPlayer(UserSerialization.ELocation.Home).mechDamaged(Mech, m_baseHealth, damage);
        }

        protected override bool updatePosition()
        {
            Bar.update();
            return true;
        }

        private void OnMechRepair(float amount)
        {
            // Repair goes through the normal damage path as a negative amount with source 0.
            BodyModule.DamageInfo info = new BodyModule.DamageInfo(-amount, 0, 0);
            BodyModuleDamage(info);
        }

        private void onCanCollectRepair(int id, ref float val)
        {
            if (id == m_ownerId && !Damaged)
            {
                val = 1;
            }
        }

        private void onGetSync(int id, ref object data)
        {
            // data is built up as a string of "id_damage:" entries, e.g. mech 7 with damage 12.5
            // appends "7_12.5:". The invariant culture keeps "." as the decimal mark.
            data += m_mechId.ToString();
            data += "_";
            data += SyncDamage.ToString(CultureInfo.InvariantCulture);
            data += ":";
        }

        private void onModifyDamage(int id, BodyModule.DamageInfo damageInfo)
        {
            // Example: Damage 40, next 50 and incoming 20 reduce the hit to 10, so replay damage
            // cannot pass the recorded value.
            if (id == m_ownerId && m_nextDamage >= 0 && Damage + damageInfo.Amount > m_nextDamage)
            {
                damageInfo.Amount = m_nextDamage - Damage;
            }
        }

        private void onSync(int id, float damage, float next)
        {
            if (id == m_ownerId)
            {
                SyncDamage = damage;
                m_nextDamage = next;
            }
        }
    }

    public class PlayerHealthBar : HealthBar
    {
        private UISprite m_sprite;
        private UIProgressBar m_secondarySlider;
        private UISpriteAnimation m_animation;
        private float m_destination;
        private float m_source;
        private float m_timeout;

        /// <summary>
        /// Seconds the trailing slider takes to reach a new value.
        /// </summary>
        private float TIMEOUT = 1.0f;

        public PlayerHealthBar(GameObject parent)
        {
            init(parent);
            m_timeout = 0f;
            // Assigning Value to itself after init runs the setter, which sets the color and
            // slider endpoints.
            Value = Value;
        }

        protected override void initAssets(GameObject parent)
        {
            base.initAssets(parent);
            
            Transform fg = UnityUtils.getTransform(Bar, "Foreground");
            m_sprite = fg.GetComponent<UISprite>();

            UIProgressBar[] bars = Bar.GetComponents<UIProgressBar>();
            // Needs at least two progress bars on the asset; the second is the trailing slider.
            m_secondarySlider = bars[1];

            m_animation = Bar.GetComponent<UISpriteAnimation>();
        }

        public override void dispose()
        {
            m_sprite = null;
            m_secondarySlider = null;
            m_animation = null;

            base.dispose();
        }

        public override void update()
        {
            base.update();

            if (m_timeout > 0)
            {
                m_timeout -= Time.deltaTime;
                if (m_timeout < 0)
                {
                    m_timeout = 0;
                }
                // Goes from 0 to 1 as the timeout runs out, e.g. 0.25 left of 1.0 gives 0.75 of
                // the way.
                float percent = 1 - m_timeout / TIMEOUT;
                m_secondarySlider.value = Mathf.Lerp(m_source, m_destination, percent);
            }
        }

        protected override string Asset
        {
            get
            {
                return "UI/Combat/HealthBar_Player";
            }
        }

        protected override float Offset(GameObject parent) {
            return ClientSettings.RigHealthBarOffset;
        }

        public override float Value {
            get {
                return base.Value;
            }
            set {
                base.Value = value;
                // Starting from the slider's current value lets a new hit continue smoothly from
                // mid-animation.
                m_source = m_secondarySlider.value;
                m_destination = value;
                m_timeout = TIMEOUT;
                if (!m_animation.isPlaying)
                {
                    m_animation.ResetToBeginning ();
                }
                // The first state whose Value the health reaches sets the color, so the states
                // must be ordered from the highest threshold down.
                foreach (Settings.HealthBarState s in Settings.HealthBarStates)
                {
                    if (value >= s.Value)
                    {
                        m_sprite.color = s.Color;
                        break;
                    }
                }
            }
        }
    }
}
