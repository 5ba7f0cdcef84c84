using UnityEngine;
using settings;

namespace tutorial
{
	/// <summary>
	/// Drives one tutorial sequence from its own object: the template starts on Start, steps every
	/// frame and is disposed once its last action is done. The first executer running is the
	/// tutorial's current one.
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
			Template.init();
		}

		void Update()
		{
			if (m_running && Template.update(Time.deltaTime))
			{
				// done: the step is complete, and dispose destroys this object
				m_running = false;
				release();
				Template.dispose();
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
