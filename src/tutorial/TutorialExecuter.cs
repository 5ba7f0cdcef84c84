using UnityEngine;
using settings;

namespace tutorial
{
	/// <summary>
	/// Drives one tutorial sequence from its own object: the template starts on Start, steps every
	/// frame and is disposed once its last action is done. The first executer running is the
	/// tutorial's current one; when it ends, the base starts its layers again (OnRestartLayers).
	/// </summary>
	public class TutorialExecuter : MonoBehaviour
	{
		public TutorialSequences.SequenceTemplate Template;
		private bool m_running = false;

		void Start()
		{
			// A sequence outlives scene changes unless it asks to end with its scene.
			if (!Template.DisposeOnSceneExit)
			{
				DontDestroyOnLoad(gameObject);
			}
			if (Tutorial.CurrentTutorialExecuter == null)
			{
				Tutorial.CurrentTutorialExecuter = this;
			}
			m_running = true;
			Debug.Log("[tutorial] " + Template.Id + " runs");
			Template.init();
		}

		void Update()
		{
			if (m_running && Template.update(Time.deltaTime))
			{
				// done: the step is complete (a sequence flagged BuildMenuUnlocked unlocks the build
				// menu: the buttons that WorldInstance hid until then show; a FirstVictoryWon one, the
				// mech bay's button), and dispose destroys this object
				m_running = false;
				Debug.Log("[tutorial] " + Template.Id + " done");
				bool current = Tutorial.CurrentTutorialExecuter == this;
				release();
				if (Template.BuildMenuUnlocked)
				{
					world.Player.getPlayer(world.UserSerialization.ELocation.Home).TutorialData.complete((int)Tutorial.EStep.BuildmenuUnlocked, true);
					utils.NGUIUtils.setEnabled(utils.NGUIUtils.HUD, "Button Shop", true);
					utils.NGUIUtils.setEnabled(utils.NGUIUtils.HUD, "0 Main", true);
				}
				if (Template.FirstVictoryWon)
				{
					utils.NGUIUtils.setEnabled(utils.NGUIUtils.HUD, "Button Rigs", true);
				}
				Template.dispose();
				// the tutorial that held the base is over: the base picks what runs next
				if (current && UI.UIDispatcher.Instance.OnRestartLayers != null)
				{
					UI.UIDispatcher.Instance.OnRestartLayers();
				}
			}
		}

		/// <summary>
		/// Ends the sequence before its last action; its step is not marked done.
		/// </summary>
		public void stop()
		{
			deinit();
			Destroy(gameObject);
		}

		void OnDestroy()
		{
			// the scene ended under a running sequence
			deinit();
		}

		private void deinit()
		{
			if (m_running)
			{
				m_running = false;
				Template.deinit();
			}
			release();
		}

		private void release()
		{
			if (Tutorial.CurrentTutorialExecuter == this)
			{
				Tutorial.CurrentTutorialExecuter = null;
			}
		}
	}
}
