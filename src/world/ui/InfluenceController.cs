/*
 * Unity component with a public transaction flag, initially false, and an empty, overridable
 * slot-state hook.
 */
using UnityEngine;


namespace world.ui
{
   
    public class InfluenceController : MonoBehaviour {

        public bool TransactionActive = false;

        public InfluenceController () {
        }


        public virtual void SetIAPSlotStat(bool able) {
        }

    }




}
