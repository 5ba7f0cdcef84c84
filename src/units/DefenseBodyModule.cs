/*
 * Defense structure body whose base health can be raised by StructureModifiers. The original
 * health from setBaseHealth is kept separately, so each modifier event recomputes the bonus
 * instead of stacking it. Modifier type 0 applies the bonus, and type 2 deals damage to wipe out
 * the part of the bonus not yet lost. In the tutorial it also reports through OnDefenseStructure
 * whether it still stands.
 */
using combat;
using settings;
using utils;

using UnityEngine;

namespace units
{
    public class DefenseBodyModule : BodyModule
    {
        private string m_templateId;
        private int m_originalHealth;
        private int m_healthAddition;

        public DefenseBodyModule()
        {
            // Subscribed at construction, not in Start, and removed in OnDestroy.
            CombatDispatcher.instance.OnStructureModifier += onStructureModifier;
        }

        public void setTemplateId(string id, bool isTutorial)
        {
            m_templateId = id;
            if (isTutorial)
            {
                // Only tutorial defenses answer OnDefenseStructure; OnDestroy removes the handler
                // in every case.
                CombatDispatcher.instance.OnDefenseStructure += onDefenseStructure;
            }
        }

        public override void setBaseHealth(int amount)
        {
            m_originalHealth = amount;
            base.setBaseHealth(amount);
        }

        protected override void OnDestroy()
        {
            CombatDispatcher.instance.OnStructureModifier -= onStructureModifier;
            CombatDispatcher.instance.OnDefenseStructure -= onDefenseStructure;
            base.OnDestroy();
        }

        protected override HealthBar createHealthBar()
        {
            // Segments are based on the base health at creation.
            return new DefenseHealthBar(m_baseHealth);
        }

        private void onStructureModifier(object data)
        {
            int type = (int)data;
            if (type == 0)
            {
                Vector3 pos = gameObject.transform.position;
                ObjectTemplate template = ObjectTemplate.Templates[m_templateId];
                // Resetting to the original first keeps repeated type 0 events from adding the
                // bonus twice.
                m_baseHealth = m_originalHealth;
                m_healthAddition = (int)StructureModifiers.healthAddition(template, pos, 0);
                if (m_healthAddition > 0)
                {
                    m_baseHealth += m_healthAddition;
                    updateMaxHealth();
                }
            }
            else if (m_healthAddition > 0 && type == 2 && Damage < m_healthAddition)
            {
                // Example: a bonus of 100 with damage 30 deals 70, the bonus not yet lost to
                // damage.
                float amount = m_healthAddition - Damage;
                DamageInfo damage = new DamageInfo(amount, GetInstanceID(), 0f);
                BodyModuleDamage(damage);
            }
        }

        private void onDefenseStructure(int id, ref float val)
        {
            if (enabled && Damage < BaseHealth)
            {
                // An enabled defense with health left sets val to 1; otherwise val is left as is.
                val = 1;
            }
        }
    }
}
