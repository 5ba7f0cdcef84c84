using System.Collections.Generic;
using UnityEngine;
using Engine;
using settings;
using utils;

namespace world.ui
{
	/// <summary>
	/// The screen of a mech newly in the hangar: the rig and the levels it can reach. Each mech
	/// (by template) is shown once; the mechs of the first run are taken as already shown.
	/// </summary>
	public class MechProgressController : MonoBehaviour
	{
		private const string SHOWN_KEY = "mechProgressShown_";
		private const string STARTED_KEY = "mechProgressStarted";

		private string m_mechId;
		private System.Action m_onClosed;
		private GameObject[] m_hidden;

		/// <summary>
		/// The template id of a mech of the player not shown yet, or null.
		/// </summary>
		public static string Show()
		{
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			bool firstRun = !PlayerPrefs.HasKey(STARTED_KEY);
			PlayerPrefs.SetInt(STARTED_KEY, 1);
			foreach (Mech mech in player.MechData.getAvailableMechs(false))
			{
				if (mech.Template == null || PlayerPrefs.HasKey(SHOWN_KEY + mech.Template.Id))
				{
					continue;
				}
				if (firstRun)
				{
					PlayerPrefs.SetInt(SHOWN_KEY + mech.Template.Id, 1);
					continue;
				}
				return mech.Template.Id;
			}
			return null;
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
			PlayerPrefs.SetInt(SHOWN_KEY + m_mechId, 1);
			showHidden(false);
			UnityUtils.convertStrings(gameObject);

			MechTemplate template = MechTemplate.getTemplate(m_mechId);
			if (template != null)
			{
				NGUIUtils.setLabel(gameObject, "Label Name", Localizer.lookup(template.Name));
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
