using UnityEngine;
using units.states;

namespace utils
{
    // Questions about the structures standing in the home base, asked by template id.
    public class UpgradeUtils
    {
        public static bool HasTemplateBuild(string templateId)
        {
            return find(templateId) != null;
        }

        // True while a structure of the template is still being built (not while it upgrades).
        public static bool IsCurrentlyBuilding(string templateId)
        {
            foreach (HomeStateMachineAI ai in Object.FindObjectsOfType<HomeStateMachineAI>())
            {
                if (ai.TemplateName == templateId && StateDispatcher.isBuilding(ai.gameObject.GetInstanceID())) return true;
            }
            return false;
        }

        private static HomeStateMachineAI find(string templateId)
        {
            foreach (HomeStateMachineAI ai in Object.FindObjectsOfType<HomeStateMachineAI>())
            {
                if (ai.TemplateName == templateId) return ai;
            }
            return null;
        }
    }
}
