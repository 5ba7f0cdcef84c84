using System.Collections.Generic;
using UnityEngine;
using Engine;
using settings;
using utils;

namespace world.ui
{
	/// <summary>
	/// The screen of a mech newly in the hangar: the rig and the levels it can reach. The player
	/// record asks for it with the mech's template id in "pending_mechs", which the server hands
	/// out once.
	/// </summary>
	public class MechProgressController : MonoBehaviour
	{
		private const string KEY_MECHS = "pending_mechs";

		private string m_mechId;
		private System.Action m_onClosed;
		private GameObject[] m_hidden;

		/// <summary>
		/// The template id of a new mech the player record asks to show, or null.
		/// </summary>
		public static string Show()
		{
			List<object> ids = MechLevelupController.pending(KEY_MECHS);
			return ids.Count > 0 ? ids[0].ToString() : null;
		}

		/// <summary>
		/// Opens the screen of the mech; the objects given are hidden while it is open.
		/// </summary>
		public static MechProgressController Create(string mechId, System.Action onClosed = null, GameObject[] hidden = null)
		{
			GameObject go = NGUIUtils.Create("UI/Game/MechProgress", 1);
			MechProgressController controller = go.AddComponent<MechProgressController>();
			controller.m_mechId = mechId;
			controller.m_onClosed = onClosed;
			controller.m_hidden = hidden;
			return controller;
		}

		void Start()
		{
			string shown = m_mechId;
			MechLevelupController.pending(KEY_MECHS).RemoveAll(entry => entry.ToString() == shown);
			showHidden(false);
			UnityUtils.convertStrings(gameObject);

			MechTemplate template = MechTemplate.getTemplate(m_mechId);
			if (template != null)
			{
				NGUIUtils.setLabel(gameObject, "Label Name", template.Name);
				BlinkRigCampaignController.createRig(gameObject, template);
			}
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			NGUIUtils.setLabel(gameObject, "Label Level", player.MechData.getHighestLevel(template).ToString());
			NGUIUtils.setClick(gameObject, "Button Close", onClose);
			ProcessManager.setOnBack(onBack);
		}

		private void showHidden(bool show)
		{
			if (m_hidden != null)
			{
				foreach (GameObject go in m_hidden)
				{
					if (go != null)
					{
						go.SetActive(show);
					}
				}
			}
		}

		private void onBack(object data)
		{
			onClose();
		}

		private void onClose()
		{
			if (m_mechId == null)
			{
				return;
			}
			m_mechId = null;
			showHidden(true);
			ProcessManager.setOnBack(ProcessManager.DefaultOnBack);
			Destroy(gameObject);
			if (m_onClosed != null)
			{
				m_onClosed();
			}
			else if (WorldDispatcher.instance != null && WorldDispatcher.instance.OnSetStartingLayer != null)
			{
				WorldDispatcher.instance.OnSetStartingLayer();
			}
		}
	}
}
