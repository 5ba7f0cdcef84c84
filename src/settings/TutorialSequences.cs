/*
 * Loads tutorial sequences from config and runs them as ordered lists of actions. Init builds a
 * SequenceTemplate for each config entry and creates each action by reflection from its type name
 * in the tutorial namespace. The lookup methods then pick a template by a flag, an id or a battle
 * number. execute attaches a TutorialExecuter to a new GameObject for the template. update steps
 * through the actions one at a time, and dispose tears everything down, marking the tutorial
 * complete for the home player when the id is not negative.
 */
using System;
using System.Collections.Generic;
using tutorial;
using utils;
using world;
using Platform;

namespace settings
{
	public class TutorialSequences : SettingsReader
	{
		// this class is used to wrap up actions in a sequence that can be restarted in case of resetting tutorial data.
		public class SequenceTemplate
		{
			public SequenceTemplate SubSequence;

			private UnityEngine.GameObject m_executer;
			public string Id;
            public int TutorialBattle;
            public int TutorialBattleComplete;
			public bool DisposeOnSceneExit;
			public bool DisposeOnCombatEnd;
            public bool FirstVictoryWon;
            public bool PostOpeningCinematic;
            public bool FirstRepairComplete;
			public bool BuildMenuUnlocked;
			public bool FirstLoadout;
			public bool NoShowHintsOnExit;
			public bool HideHints;
			public List<tutorial.Action> Actions = new List<tutorial.Action>();
			/// <summary>
			/// Index of the running action; it equals Actions.Count once the sequence has finished.
			/// </summary>
			private int m_currentAction;
			/// <summary>
			/// Tutorial id given to execute; -1 means dispose marks nothing complete.
			/// </summary>
			private int m_tutorialId;

			/// <summary>
			/// The returned component holds this template, and its host object is destroyed again
			/// by dispose.
			/// </summary>
			public TutorialExecuter execute(int tutorialId)
			{
				m_executer = new UnityEngine.GameObject();
				m_executer.name = "TutorialExecuter " + tutorialId;
				TutorialExecuter comp = m_executer.AddComponent<TutorialExecuter>();
				comp.Template = this;
				m_tutorialId = tutorialId;
				return comp;
			}

			/// <summary>
			/// Restarts at the first action; Actions must not be empty, because index 0 is read
			/// directly.
			/// </summary>
			public void init()
			{
				m_currentAction = 0;
				Actions[ m_currentAction ].init();
			}

			/// <summary>
			/// Disposes every action in the list, not only the current one.
			/// </summary>
			public void dispose()
			{
				if (m_tutorialId >= 0)
				{
					Player player = Player.getPlayer( UserSerialization.ELocation.Home );
					player.TutorialData.complete(m_tutorialId, false);
				}
				foreach (tutorial.Action action in Actions)
				{
					action.dispose();
				}
				if (m_executer != null)
				{
					UnityEngine.Object.Destroy(m_executer);
					m_executer = null;
				}
			}

			/// <summary>
			/// The range check skips the call once m_currentAction has moved past the last action.
			/// </summary>
			public void deinit()
			{
				if (m_currentAction >= 0 && m_currentAction < Actions.Count)
				{
					Actions[ m_currentAction ].deinit();
				}
			}

			/// <summary>
			/// Returns true once all actions have finished. When an action's update returns true,
			/// that action is deinitialised and the next one initialised within the same call, so
			/// each action sees init, repeated updates, then deinit. With three actions, completing
			/// the third sets m_currentAction to 3 and returns true.
			/// </summary>
			public bool update( float time )
			{
				// are we done?
				if (m_currentAction >= Actions.Count)
				{
					return true;
				}
				// not done, update the current state
				if (Actions[ m_currentAction ].update( time ))
				{
					// we can never get back here so if we don't care
					if (useNextAction())
					{
					}

					// de-init the last state
					Actions[ m_currentAction ].deinit();
					// set new state
					m_currentAction++;
					// Without this check, init would index past the end of Actions.
					if (m_currentAction >= Actions.Count)
					{
						return true;
					}
					Actions[ m_currentAction ].init();
				}
				return false;
			}

			/// <summary>
			/// Offers the following action to the current one through use; update discards the
			/// result, so removing a merged action is left to use itself.
			/// </summary>
			private bool useNextAction()
			{
				// is there a next state
				if ( m_currentAction + 1 < Actions.Count)
				{
					// use is responsible for removing states that were merged, e.g. ShowText
					if (Actions[ m_currentAction ].use( Actions[ m_currentAction + 1 ] ))
					{
						// next state was used and should be discarded
						return true;
					}
				}
				return false;
			}
		}
		/// <summary>
		/// Set once the attack button flash has started, so startGenericBaseTutorial shows it only
		/// once until worldInit resets it.
		/// </summary>
		private static bool m_showingFlash;
		public static List<SequenceTemplate> SequenceTemplates = null;

		/// <summary>
		/// Replaces SequenceTemplates with one template per entry of the "tutorialSequences" list,
		/// in config order, which decides the template that the flag lookups below find first.
		/// </summary>
		public static void Init( Dictionary<string, object> config )
		{
			if (!config.ContainsKey("tutorialSequences"))
			{
				Logger.Crash("config does not contain tutorial sequence data");
			}
			List<object> sequences = (List<object>)config["tutorialSequences"];
			SequenceTemplates = new List<SequenceTemplate>(sequences.Count);
			foreach (object sequence in sequences)
			{
				SequenceTemplate template = loadTemplate(sequence);
				SequenceTemplates.Add( template );
			}
		}

		/// <summary>
		/// Optional fields go through the getPossible helpers, but "Actions" is read directly and
		/// must be present.
		/// </summary>
		public static SequenceTemplate loadTemplate( object tutorialSequence)
		{
			Dictionary<string, object> sequenceData = (Dictionary<string, object>)tutorialSequence;
			SequenceTemplate template = new SequenceTemplate();
			template.Id = getPossibleString(sequenceData, "Id");
			template.DisposeOnSceneExit = getPossibleBool( sequenceData, "DisposeOnSceneExit" );
			template.DisposeOnCombatEnd = getPossibleBool( sequenceData, "DisposeOnCombatEnd" );
			template.TutorialBattle = getPossibleInt( sequenceData, "TutorialBattle" );
			template.TutorialBattleComplete = getPossibleInt( sequenceData, "TutorialBattleComplete" );
            template.FirstVictoryWon = getPossibleBool( sequenceData, "FirstVictoryWon" );
            template.PostOpeningCinematic = getPossibleBool( sequenceData, "PostOpeningCinematic" );
            template.FirstRepairComplete = getPossibleBool( sequenceData, "FirstRepairComplete" );
            template.BuildMenuUnlocked = getPossibleBool( sequenceData, "BuildMenuUnlocked" );
			template.FirstLoadout = getPossibleBool( sequenceData, "FirstLoadout" );
			template.NoShowHintsOnExit = getPossibleBool( sequenceData, "NoShowHintsOnExit" );
			template.HideHints = getPossibleBool( sequenceData, "HideHints" );
			
			List<object> actions = (List<object>)sequenceData["Actions"];
			foreach (object actionObject in actions)
			{
				Dictionary<string, object> actionList = (Dictionary<string, object>)actionObject;
				// Each entry maps action class names to their argument dictionaries; one entry may
				// hold several actions, added in the dictionary's enumeration order.
				foreach (KeyValuePair<string, object> pair in actionList)
				{
					Dictionary<string, object> arguments = (Dictionary<string, object>)pair.Value;
					string fullAction = "tutorial."+pair.Key;
					Type t = Type.GetType(fullAction);
					if (t == null)
					{
						Logger.Bomb("Unable to find state type " + fullAction);
					}
					// Passes the argument dictionary to the one-parameter constructor, the form
					// that Action(Dictionary<string, object>) declares.
					tutorial.Action a = (tutorial.Action)Activator.CreateInstance( t, new object [] { arguments });
					if ( a == null )
					{
						Logger.Bomb("Unable to create state "+fullAction);
					}
					template.Actions.Add( a );
				}
			}
			return template;
		}

		/// <summary>
		/// Returns the first template with the flag set, or null; the next three lookups work the
		/// same way.
		/// </summary>
		public static SequenceTemplate getFirstVictorySequence()
		{
			foreach (SequenceTemplate template in SequenceTemplates)
			{
				if (template.FirstVictoryWon)
				{
					return template;
				}
			}
			return null;
		}

        public static SequenceTemplate getPostOpeningCinematicSequence()
        {
            foreach (SequenceTemplate template in SequenceTemplates)
            {
                if (template.PostOpeningCinematic)
                {
					// Finding this template also opens tutorial log record "003", which
					// TutorialLog closes when TutorialDataStep receives 6.
					TutorialLog.currentStepStartRecord("003","OPENING_CINE");
                    return template;
                }
            }
            
            return null;
        }

        public static SequenceTemplate getFirstRepairCompleteSequence()
        {
            foreach (SequenceTemplate template in SequenceTemplates)
            {
                if (template.FirstRepairComplete)
                {
                    return template;
                }
            }

            return null;
        }
		public static SequenceTemplate getFirstLoadoutSequence()
        {
			foreach (SequenceTemplate template in SequenceTemplates)
            {
				if (template.FirstLoadout)
                {
					return template;
				}
			}
            
			return null;
		}

		public static SequenceTemplate getTutorialBattleSequence()
		{
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			Tutorial.InitialTarget target = Tutorial.getTarget(player.InitialTargets);
			if (target != null)
			{
				// Shifted by one, so target index 0 matches TutorialBattle 1.
				int id = Tutorial.targetIndex(target) + 1;
				foreach (SequenceTemplate template in SequenceTemplates)
				{
					if (template.TutorialBattle == id)
					{
						return template;
					}
				}
			}
			return null;
		}

		public static SequenceTemplate getTutorialBattleCompleteSequence(int id)
		{
			foreach (SequenceTemplate template in SequenceTemplates)
			{
				// Templates with 0 never match, even when id is 0.
				if (template.TutorialBattleComplete != 0 && template.TutorialBattleComplete == id)
				{
					return template;
				}
			}
			return null;
		}

		public static SequenceTemplate getRigChallengeIntroSequence(int sectorId)
		{
			if (sectorId > 0)
			{
				MetaMap.Challenge challenge = MetaMap.activeChallenge(sectorId);
				if (challenge != null && challenge.IntroTutorialSequences != null)
				{
					// Only the low 16 bits of the sector id select the entry, counted from 1; for
					// example, sectorId 0x20003 gives 3 and so index 2.
					int index = sectorId & 0xFFFF;
					index--;
					// An empty entry means no intro sequence, and null is returned.
					if (index < challenge.IntroTutorialSequences.Length && !string.IsNullOrEmpty(challenge.IntroTutorialSequences[index]))
					{
						return getSequence(challenge.IntroTutorialSequences[index]);
					}
				}
			}
			return null;
		}

		public static SequenceTemplate getSequence( string id )
		{
			foreach (SequenceTemplate template in SequenceTemplates)
			{
				if (template.Id == id)
				{
					return template;
				}
			}
			return null;
		}

		public static void worldInit()
		{
			m_showingFlash = false;
		}

		/// <summary>
		/// True only while a world dispatcher with OnSetStartingLayer exists, tutorial 6 is done,
		/// tutorial 8 is not, and no tutorial executer is running.
		/// </summary>
		public static bool genericBaseTutorialValid()
		{
			if (WorldDispatcher.instance != null && WorldDispatcher.instance.OnSetStartingLayer != null)
			{
				Player player = Player.getPlayer( UserSerialization.ELocation.Home );
				if (player.TutorialData.isDone(6) && !player.TutorialData.isDone(8) && Tutorial.CurrentTutorialExecuter == null)
				{
					return true;
				}
			}
			return false;
		}

		public static void startGenericBaseTutorial()
		{
			SequenceTemplate template = getSequence("genericBase");
			// Run with -1, so disposing it marks no tutorial complete.
			template.execute(-1);
			if (!m_showingFlash)
			{
				m_showingFlash = true;
				// The flash and the click wait are created outside the sequence's Actions list, so
				// its dispose does not reach them.
				Dictionary<string, object> args = new Dictionary<string, object>();
				args.Add("Object", "Button Attack");
				args.Add("Seconds", "100000");
				args.Add("ignoreOffset", "true");
				FlashUI fc = new FlashUI( args );
				fc.init();

				args = new Dictionary<string, object>();
				args.Add("Object", "Button Attack");
				WaitForClickOnUI wc = new WaitForClickOnUI( args );
				wc.init();
			}
		}
	}
}
