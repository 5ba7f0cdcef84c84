/*
 * Tutorial body module that, once defenses are destroyed, sets base health from the tutorial's
 * initial target, or 50 without one, and rescales existing damage to keep the same share of health
 * left.
 */
using combat;
using settings;
using utils;

using UnityEngine;

namespace units
{
    public class AwayTutorialBodyModule : BodyModule
    {
        protected override void Start()
        {
            base.Start();
            CombatDispatcher.instance.OnDefensesDestroyed += onDefensesDestroyed;
        }

        protected override void OnDestroy()
        {
            CombatDispatcher.instance.OnDefensesDestroyed -= onDefensesDestroyed;
            base.OnDestroy();
        }

        private void onDefensesDestroyed()
        {
            // Unsubscribes inside the handler so the reset runs at most once.
            CombatDispatcher.instance.OnDefensesDestroyed -= onDefensesDestroyed;

            // Taken before setBaseHealth changes BaseHealth; 1 means untouched, 0 or less means no
            // health left.
            float ratioStealable = 1 - Damage / BaseHealth;
            Tutorial.InitialTarget target = Tutorial.getInitialTargetFromTargetUserId();
            int health = target == null ? 50 : target.DefensesDestroyedHealth;
            setBaseHealth(health);
            updateMaxHealth();
            // Untouched or fully damaged bodies keep their damage as is.
            if (ratioStealable > 0 && ratioStealable < 1)
            {
                // Scales the old ratio onto the new health. A ratio of 0.7 with health 50 gives
                // damage 15, leaving 35.
                SyncDamage = (1 - ratioStealable) * health;
            }
        }
    }
}
