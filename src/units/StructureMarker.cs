using UnityEngine;
using utils;

namespace units
{
	/// <summary>
	/// The marker over a structure of the home base, named by the structure's server id
	/// ("Structure 7"): it shows what the structure's state tells (the time left of a construction,
	/// what a resource building holds) and, tapped, passes the tap on to the structure's state.
	/// </summary>
	public class StructureMarker : ObjectMarker
	{
		private const string PREFAB = "UI/Game/StructureMarker";

		private string m_status = string.Empty;

		protected override void Start()
		{
			base.Start();
			m_screen = UnityUtils.createUIObject(PREFAB);
			m_screen.name = "Structure " + GetComponent<StoredDataModule>().Id;
			NGUIUtils.setClick(m_screen, onClick, true);
			NGUIUtils.setLabel(m_screen, "Label", m_status);
			onViewChanged();
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			if (m_screen != null)
			{
				Destroy(m_screen);
				m_screen = null;
			}
		}

		public static void setStatus(GameObject structure, string status)
		{
			StructureMarker marker = structure.GetComponent<StructureMarker>();
			if (marker == null || marker.m_status == status)
			{
				return;
			}
			marker.m_status = status ?? string.Empty;
			if (marker.m_screen != null)
			{
				NGUIUtils.setLabel(marker.m_screen, "Label", marker.m_status);
			}
		}

		private void onClick()
		{
			Engine.Statemachine machine = StateMachineAI.getStateMachine(gameObject.GetInstanceID());
			if (machine != null)
			{
				machine.click();
			}
		}
	}
}
