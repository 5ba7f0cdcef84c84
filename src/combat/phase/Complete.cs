using UnityEngine;

namespace combat.phase
{
	// The battle is over: the field freezes, the end screen (the scene's, or made from its prefab)
	// shows the result, and once the
	// result has reached the server (or at once when there was nothing to send) the player goes
	// home.
	public class Complete : Phase
	{
		public const float MIN_SECONDS = 3.0f;

		private bool m_success;
		private bool m_victory100;
		private float m_elapsed = 0.0f;
		private bool m_leaving = false;

		public Complete(bool success, bool victory100)
		{
			m_success = success;
			m_victory100 = victory100;
		}

		public override void init()
		{
			CombatState.PhaseState = CombatState.EPhaseState.Frozen;
			if (CombatState.instance != null)
			{
				CombatEndScreenController screen = Object.FindObjectOfType(typeof(CombatEndScreenController)) as CombatEndScreenController;
				if (screen == null)
				{
					screen = utils.NGUIUtils.Create("UI/Combat/CombatEndScreen").GetComponent<CombatEndScreenController>();
				}
				screen.Initialize(CombatState.TargetUserName, CombatState.instance.DamagePercent, m_success || m_victory100);
			}
		}

		public override void update(float time, CombatInstance combat)
		{
			m_elapsed += time;
			bool reported = CombatComplete.Complete || CombatState.Mode != CombatState.EMode.Attack
				|| !CombatState.instance.AttackStarted || CombatComplete.Hidden;
			if (!m_leaving && m_elapsed >= MIN_SECONDS && reported)
			{
				m_leaving = true;
				LoadSceneInstance.LoadScene(LoadSceneInstance.ESceneType.World);
			}
		}
	}
}
