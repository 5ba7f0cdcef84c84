using UnityEngine;

namespace UI
{
    // Events of the game's UI, for the run: the one instance exists from first use on, so screens
    // of any scene can raise or listen to them.
    public class UIDispatcher
    {
        public delegate void onCallback();
        public delegate void onDataCallback(object data);
        public delegate void onIdCallback(int id);

        private static UIDispatcher s_instance = null;

        public onCallback OnNameChanged;
        public onCallback OnShowHud;
        public onCallback OnHideHud;
        public onCallback OnStoreClosed;
        public onCallback OnIAPStoreOpened;
        public onCallback OnHideTextBoxes;

        // The view of the base moved or zoomed: what sits over the scene places itself again.
        public onCallback OnViewChanged;
        public onCallback OnWorldLoaded;
        public onCallback OnShowAbilities;
        public onCallback OnHaltPanning;
        public onCallback OnCommandRankScreenOpen;
        public onCallback OnUpdateNotif;
        // The player's resources, xp or rank changed; raised without a check for listeners at
        // places, so it starts with an empty handler.
        public onCallback OnUpdatePlayerUI = delegate { };

        // Requests to the world scene (WorldInstance listens): open the alliance screen (data: the
        // alliance id), a promotion's popup (data: the Platform.Promotion, raised without a check
        // for listeners), the mech bay, the starting layers again.
        public onDataCallback OnDisplayAlliance;
        public onDataCallback OnDisplayPromo = delegate { };
        public onCallback OnOpenMechbay;
        public onCallback OnRestartLayers;

        // data: the id of a promotion to skip, or null.
        public onDataCallback OnPromosUpdated;
        // data: the PlayerInfo of the player card whose Reply was tapped.
        public onDataCallback OnPlayerCardReply;
        // data: the upgraded loadout slot, slot level or power template.
        public onDataCallback OnRefreshTierPage;
        // data: the id of the mech whose slot was upgraded.
        public onDataCallback OnMechSlotUpdated;
        // The id of the support power that started or completed.
        public onIdCallback OnPowerStarted;
        public onIdCallback OnPowerComplete;

        public static UIDispatcher Instance
        {
            get
            {
                if (s_instance == null)
                {
                    s_instance = new UIDispatcher();
                }
                return s_instance;
            }
        }

        // Asks the scene to show or hide its heads-up display.
        public void showHud(bool show)
        {
            onCallback callback = show ? OnShowHud : OnHideHud;
            if (callback != null)
            {
                callback();
            }
        }

        public static void displayAlliance(object allianceId)
        {
            if (Instance.OnDisplayAlliance != null)
            {
                Instance.OnDisplayAlliance(allianceId);
            }
        }

        public static void playerCardClose()
        {
            PlayerCardController.close();
        }

        // Hides the shown tooltips but the one of the object tapped (null: all).
        public static void hideTooltips(GameObject clicked)
        {
            UI.mfd.Tooltip.hideAll(clicked);
        }

        public static void IAPStoreOpened()
        {
            if (Instance.OnIAPStoreOpened != null)
            {
                Instance.OnIAPStoreOpened();
            }
        }

        public static void onHideTextBoxes()
        {
            if (Instance.OnHideTextBoxes != null)
            {
                Instance.OnHideTextBoxes();
            }
        }
    }
}
