/*
 * Opens an alliance join celebration over the UI. It hides the given objects, fills the name, the
 * localized body and the badge, and queues a sound. Closing shows the hidden objects again and
 * destroys the screen, with no callback to the caller.
 */
using UnityEngine;
using Engine;
using world.alliance;
using utils;

namespace world.ui.celebration
{
	/// <summary>
	/// The screen that celebrates joining an alliance: its badge and name. The objects given are
	/// hidden while it shows.
	/// </summary>
	public class JoinedAllianceController : MonoBehaviour
	{
		private AllianceInfo m_info;
		private GameObject[] m_hidden;

		public static JoinedAllianceController Create(AllianceInfo info, GameObject[] hidden)
		{
			GameObject go = NGUIUtils.Create("UI/Alliance/JoinedAlliance", UI_LAYOUT.STANDARD + 1);
			JoinedAllianceController controller = go.AddComponent<JoinedAllianceController>();
			controller.m_info = info;
			controller.m_hidden = hidden;
			return controller;
		}

		void Start()
		{
			// Hidden before the labels are set; onClose makes the same objects active again.
			show(false);
			UnityUtils.convertStrings(gameObject);
			NGUIUtils.setLabel(gameObject, "Label Name", m_info.Name);
			// The alliance name fills the {name} of the alliance_joined notice.
			NGUIUtils.setLabel(gameObject, "Label Body", Localizer.lookup("notices", "alliance_joined", Localizer.sub("name", m_info.Name)));
			// The badge is drawn on the "Sprite Insignia" child from the alliance's insignia.
			UI.AllianceBadge.CreateOnSprite(UnityUtils.getTransform(gameObject, "Sprite Insignia").gameObject, m_info.Insignia, true);
			NGUIUtils.setClick(gameObject, "Button Close", onClose);
			Engine.audio.AudioManager.Instance.queue("allianceJoined");
		}

		private void show(bool active)
		{
			if (m_hidden != null)
			{
				foreach (GameObject go in m_hidden)
				{
					if (go != null)
					{
						// Null entries are skipped, so objects destroyed while the screen was open
						// do no harm.
						go.SetActive(active);
					}
				}
			}
		}

		private void onClose()
		{
			show(true);
			Destroy(gameObject);
		}
	}
}
