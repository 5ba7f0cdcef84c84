using System;
using UnityEngine;
using utils;

namespace metaMap
{
    // The screen that celebrates the Blink rig's unlock, for the challenge of the given sector (0
    // when it was bought). Its continue button closes it and calls onClosed.
    public class BlinkRigUnlockController : MonoBehaviour
    {
        private const string PREFAB = "UI/Meta/BlinkRigUnlock";

        private int m_sectorId;
        private Action m_onClosed;

        public static void CreateScreen(int sectorId, Action onClosed)
        {
            GameObject screen = NGUIUtils.Create(PREFAB, 1);
            BlinkRigUnlockController controller = screen.AddComponent<BlinkRigUnlockController>();
            controller.m_sectorId = sectorId;
            controller.m_onClosed = onClosed;
        }

        private void Start()
        {
            NGUIUtils.setLabel(gameObject, "Label Title", Localizer.lookup("ui", "blinkRig_Unlocked"));
            NGUIUtils.setEnabled(gameObject, "Label Sector", m_sectorId != 0);
            NGUIUtils.setClick(gameObject, "Button Continue", onContinue);
        }

        private void onContinue()
        {
            Destroy(gameObject);
            if (m_onClosed != null) m_onClosed();
        }
    }
}
