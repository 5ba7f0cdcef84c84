/*
 * Shows the rank number and a localized line about it, and plays the rank-up sound. Close,
 * Continue and the back key all lead to one closing path: it restores the default back handler,
 * destroys the screen and then runs the callback given to Create.
 */
using UnityEngine;
using Engine;
using utils;

namespace world.ui
{
	/// <summary>
	/// The screen that celebrates a new command rank; closing it runs the callback.
	/// </summary>
	public class CommandRankCelebrationController : MonoBehaviour
	{
		private int m_commandRank;
		private System.Action m_onClosed;

		public static CommandRankCelebrationController Create(int commandRank, System.Action onClosed)
		{
			GameObject go = NGUIUtils.Create("UI/Game/CommandRankCelebration", 1);
			CommandRankCelebrationController controller = go.AddComponent<CommandRankCelebrationController>();
			controller.m_commandRank = commandRank;
			controller.m_onClosed = onClosed;
			return controller;
		}

		void Start()
		{
			UnityUtils.convertStrings(gameObject);
			NGUIUtils.setLabel(gameObject, "Label Rank", m_commandRank.ToString());
			NGUIUtils.setLabel(gameObject, "Label Body", Localizer.lookup("ui", "commandRank_celebration", Localizer.sub("value", m_commandRank.ToString())));
			NGUIUtils.setClick(gameObject, "Button Close", onClose);
			NGUIUtils.setClick(gameObject, "Button Continue", onClose);
			ProcessManager.setOnBack(onBack);
			Engine.audio.AudioManager.Instance.queue("commandRankUp");
		}

		private void onBack(object data)
		{
			onClose();
		}

		private void onClose()
		{
			// Closing sets the rank to -1, so later taps or back presses do nothing and the
			// callback runs only once.
			if (m_commandRank < 0)
			{
				return;
			}
			m_commandRank = -1;
			ProcessManager.setOnBack(ProcessManager.DefaultOnBack);
			Destroy(gameObject);
			if (m_onClosed != null)
			{
				m_onClosed();
			}
		}
	}
}
