using System.Collections.Generic;
using UnityEngine;
using Engine;
using utils;

namespace world.ui
{
	/// <summary>
	/// The popup that tells a mech went up a level: the player record asks for it with the mech's
	/// id in "pending_levelups", which the server hands out once.
	/// </summary>
	public class MechLevelupController : MonoBehaviour
	{
		private const string KEY_LEVELUPS = "pending_levelups";

		private Mech m_mech;

		/// <summary>
		/// The first mech whose level up the player record asks to tell, or null.
		/// </summary>
		public static Mech Show()
		{
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			List<object> ids = pending(KEY_LEVELUPS);
			return player.MechData.getAvailableMechs(true, true).Find(mech => ids.Exists(id => id.ToString() == mech.Id));
		}

		/// <summary>
		/// The list of the home player record under key (a list the screens take their entries off).
		/// </summary>
		public static List<object> pending(string key)
		{
			Dictionary<string, object> blob = UserSerialization.GetPlayerBlob(UserSerialization.ELocation.Home) as Dictionary<string, object>;
			List<object> list = blob != null && blob.ContainsKey(key) ? blob[key] as List<object> : null;
			return list ?? new List<object>();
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
			string name = (m_mech.Template != null) ? m_mech.Template.Name : m_mech.Id;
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
			string id = m_mech.Id;
			pending(KEY_LEVELUPS).RemoveAll(entry => entry.ToString() == id);
			m_mech = null;
			ProcessManager.setOnBack(ProcessManager.DefaultOnBack);
			Destroy(gameObject);
			// The next pending screen, if any, follows.
			WorldDispatcher.instance.OnSetStartingLayer();
		}
	}
}
