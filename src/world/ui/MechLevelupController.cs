using UnityEngine;
using Engine;
using utils;

namespace world.ui
{
	/// <summary>
	/// The popup that tells a mech went up a level. The level last shown of each mech is kept on
	/// the device, so each level up is told once; a mech first seen is taken as it is.
	/// </summary>
	public class MechLevelupController : MonoBehaviour
	{
		private const string SEEN_KEY = "mechLevelSeen_";

		private Mech m_mech;

		/// <summary>
		/// The first mech whose level rose since it was last shown, or null.
		/// </summary>
		public static Mech Show()
		{
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			foreach (Mech mech in player.MechData.getAvailableMechs(false))
			{
				string key = SEEN_KEY + mech.Id;
				if (!PlayerPrefs.HasKey(key))
				{
					PlayerPrefs.SetInt(key, mech.Level);
				}
				else if (mech.Level > PlayerPrefs.GetInt(key))
				{
					return mech;
				}
			}
			return null;
		}

		public static MechLevelupController Create(Mech mech)
		{
			GameObject go = NGUIUtils.Create("UI/Game/MechLevelup", 1);
			MechLevelupController controller = go.AddComponent<MechLevelupController>();
			controller.m_mech = mech;
			return controller;
		}

		void Start()
		{
			UnityUtils.convertStrings(gameObject);
			string name = (m_mech.Template != null) ? Localizer.lookup(m_mech.Template.Name) : m_mech.Id;
			NGUIUtils.setLabel(gameObject, "Label Name", name);
			NGUIUtils.setLabel(gameObject, "Label Level", m_mech.Level.ToString());
			NGUIUtils.setClick(gameObject, "Button Close", onClose);
			ProcessManager.setOnBack(onBack);
		}

		private void onBack(object data)
		{
			onClose();
		}

		private void onClose()
		{
			if (m_mech == null)
			{
				return;
			}
			PlayerPrefs.SetInt(SEEN_KEY + m_mech.Id, m_mech.Level);
			m_mech = null;
			ProcessManager.setOnBack(ProcessManager.DefaultOnBack);
			Destroy(gameObject);
			// The next pending screen, if any, follows.
			WorldDispatcher.instance.OnSetStartingLayer();
		}
	}
}
