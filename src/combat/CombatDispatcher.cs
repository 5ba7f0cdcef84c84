using System;
using UI;
using UI.RewardScreen;
using UnityEngine;

namespace combat
{
    /// <summary>
    /// Central event hub for combat. Fields are public delegates that callers invoke after a null
    /// check, and listeners attach with += and detach with -=.
    /// </summary>
    public class CombatDispatcher
    {
        #region Delegates
        
        public delegate void OnEvent();

        public delegate void OnPos(int id, Vector3 pos);

        public delegate void OnData(System.Object data);

        public delegate void OnNamedData(string id, System.Object data);

        public delegate void OnStateData(StateData data);

        public delegate void OnValue(int id, float val);

        public delegate void OnDirectedData(int id, System.Object data);

        public delegate void onCreateObject(int id, String templateName, UnityEngine.Vector3 pos);

        /// <summary>
        /// Handlers change the value in place through the ref parameter, so each listener sees the
        /// result of the ones before it.
        /// </summary>
        public delegate void OnModifyValue(int id, ref float amount);

        public delegate void OnBonus(String template, int score);

        public delegate void OnDamage(int id, BodyModule.DamageInfo damageInfo);

        public delegate void OnCombatEnd(bool playerQuit, bool timerExpired);

        public delegate void OnInvokeReward(RewardInfo rewardInfo);

        #endregion

        #region static members
        /// <summary>
        /// A single shared instance. Restart swaps it for a fresh one, which drops every subscriber
        /// at once.
        /// </summary>
        public static CombatDispatcher instance = new CombatDispatcher();

        public static void Restart()
        {
            instance = new CombatDispatcher();
        }


        #endregion

        #region data structures
        public enum EState
        {
            eNone,
            eSpecialAbility
        }

        public class StateData
        {
            public EState state;
            public Int32 id;
            public System.Object data;
        }

        public class UnitKilledData
        {
            public String type;
            /// <summary>
            /// Where the unit was when it died.
            /// </summary>
            public Vector3 position; /// death position
            public Int32 id;
            public Int32 sourceId;
            public bool tally;
            public bool handled;
        }
        #endregion

        #region specific data structures
        public class SpecialAbilityData
        {
            public units.SpecialAbility ability;
            public Vector3 position;
        }
        #endregion

        #region event dispatchers
        //when a building or unit moves.
        public OnPos OnMove;

        public OnPos OnMoveToAbility;

        //when a unit or building moves near a special ability.
        public OnDirectedData OnSpecialAbilityStart;

        //when a unit or building begins a special ability.
        public OnDirectedData OnSpecialAbilityBegin;

        //when a unit or building executes a special ability.
        public OnDirectedData OnSpecialAbilityExecute;

        //when a unit or building completes a special ability.
        public OnDirectedData OnSpecialAbilityComplete;

        //when a unit or building takes visual damage.
        public OnDirectedData OnVisualDamage;

        //when a unit or building idles.
        public OnDirectedData OnIdle;

        //when a unit or building toggles an ability on or off.
        public OnDirectedData OnAbilityToggled;

        //when a unit or building triggers an ability on or off.
        public OnDirectedData OnAbilityTriggered;

        //when a global power is toggled on or off.
        public OnData OnPowerToggled;

        //when the structure's state is modified.
        public OnData OnStructureModifier;

        //when a new character is selected.
        public OnData OnCharacterSelect;

        //when a character is added to combat.
        public OnData OnCharacterAdded;

        //when a character is removed from combat.
        public OnData OnCharacterRemoved;

        //when a unit is selected in combat.
        public OnData OnCharacterSelected;

        //when a unit is deselected in combat.
        public OnData OnCharacterDeselected;

        // when there is a dropship landing nearby and we can click on it
        public OnData OnCharacterReinforcement;

        //when all combat units are selected.
        public OnEvent OnAllCharacterSelected;

        //recalc the % damage.
        public OnEvent OnZoneWarScoreUpdated;

        //when defenses are destroyed.
        public OnEvent OnDefensesDestroyed;

        //when a unit is killed.
        public OnData OnUnitKilled;
        
        //when a unit death animation has started
        public OnData OnUnitDeath;

        public OnNamedData OnPowerTriggered;

        //update visual damage to UI
        public OnNamedData OnMechDamage;
                
        public OnStateData OnGetStateData;

        public OnValue OnHealthUpdate;

        public OnData OnValidateTarget;

        // to change specific merit bonus loot based on merits
        public OnBonus OnGainXP;

        /// to change damage if a specific merit is in game
        public OnDamage OnModifyDamage;

        public OnModifyValue OnIsIdle;

        public OnModifyValue OnCanCollectRepair;

        public OnModifyValue OnAdjustedRadius;

        public OnModifyValue OnDefenseStructure;

        public OnEvent OnPlayerQuit;
        
        public OnData OnPlayerStart;

        public OnEvent OnDebugPaths;

        public OnEvent OnTimerExpired;

        public OnEvent OnCombatLoadComplete;

        public OnEvent OnCombatComplete;

        public OnEvent OnCombatStart;

        public OnEvent OnScoutStart;

        public OnEvent OnCombatPhaseStartStart;

        public OnEvent OnSpecialAbilityHit;

        public OnEvent OnVictoryScene;

        public OnDirectedData OnAbilityMoveCancelled;


        //when combat start is called
        public OnEvent OnStart;

        public OnData OnAbilityTargetingTimeout;


        //when the replayer kills something
        public OnData OnReplayDie;
        //when a replayer creates waves
        public OnData OnReplayCreateWaves;
        //when the replayer creates a drone
        public OnData OnReplayCreateDrone;
        //when the replayer uses blink return
        public OnDirectedData OnReplayBlinkReturn;
        //when the replay needs to change the resource state of a structure (no tanks)
        public OnDirectedData OnReplaySetResourceState;

        //when the camera moves
        public OnData OnCameraMoved;
        
        /// <summary>
        /// The first argument is true when the player quit and the second when the timer ran out.
        /// </summary>
        public OnCombatEnd OnEnd;

        public onCreateObject OnCreateObject;

        public OnDirectedData OnActivateShield;

        public OnInvokeReward InvokeReward;

        #endregion

        public CombatDispatcher()
        {
        }
    }
}
