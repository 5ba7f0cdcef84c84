/*
 * Mech body module that skips reporting damage to the home player's mech.
 */
using combat;

using UnityEngine;

namespace units
{
    public class ChallengeMechBodyModule : MechBodyModule
    {
        protected override void updateMechDamage(float damage) { }
    }
}
