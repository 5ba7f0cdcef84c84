using System.Collections.Generic;
using UnityEngine;
using utils;
using world;

namespace UI
{
	/// <summary>
	/// The unread counts of the inbox, by the tab that shows them: defenses (invasions), messages
	/// (player and alliance mail) and system rewards. An entry counts until the player has seen it.
	/// setNotif puts a count on the badge of a HUD button.
	/// </summary>
	public class SocialNotifs
	{
		private object m_inboxData;
		private List<int> m_defenses = new List<int>();
		private List<int> m_messages = new List<int>();
		private List<int> m_sysRewards = new List<int>();
		private Dictionary<string, Notif> m_notifs = new Dictionary<string, Notif>();

		public SocialNotifs(object inboxData)
		{
			m_inboxData = inboxData;

			InboxSerializer serializer = new InboxSerializer(inboxData, UserSerialization.ELocation.Home);
			serializer.OnInvasion += (data, applicable) => count(m_defenses, data);
			serializer.OnMessage += data => count(m_messages, data);
			serializer.OnAllianceInvite += data => count(m_messages, data);
			serializer.OnAllianceApplication += data => count(m_messages, data);
			serializer.OnAllianceMessage += data => count(m_messages, data);
			serializer.OnAllianceKick += data => count(m_messages, data);
			serializer.OnAddResource += data => count(m_sysRewards, data);
			serializer.parse();
		}

		public object InboxData { get { return m_inboxData; } }
		public int Defenses { get { return m_defenses.Count; } }
		public int Messages { get { return m_messages.Count; } }
		public int SysRewards { get { return m_sysRewards.Count; } }
		public int DisplayTotal { get { return Defenses + Messages + SysRewards; } }

		private void count(List<int> list, object data)
		{
			Dictionary<string, object> item = (Dictionary<string, object>)data;
			int id = int.Parse(item["id"].ToString());
			if (!Player.getPlayer(UserSerialization.ELocation.Home).Transactions.hasSeen(id))
			{
				list.Add(id);
			}
		}

		/// <summary>
		/// Drops deleted entries from the counts.
		/// </summary>
		public void remove(List<int> ids)
		{
			foreach (int id in ids)
			{
				m_defenses.Remove(id);
				m_messages.Remove(id);
				m_sysRewards.Remove(id);
			}
		}

		/// <summary>
		/// Shows n on the badge of the button named name (in the HUD, else in the windows); the
		/// badge hides at zero.
		/// </summary>
		public void setNotif(string name, int n)
		{
			Notif notif;
			if (!m_notifs.TryGetValue(name, out notif))
			{
				GameObject root = NGUIUtils.HUD != null ? NGUIUtils.HUD : NGUIUtils.Windows;
				Transform button = UnityUtils.getTransform(root, name);
				Transform badge = UnityUtils.getTransform(button.gameObject, "Badge");
				notif = new Notif(badge.gameObject, 0, "notif");
				m_notifs[name] = notif;
			}
			notif.setValue(n);
		}

		public void dispose()
		{
			foreach (Notif notif in m_notifs.Values)
			{
				notif.dispose();
			}
			m_notifs.Clear();
			m_inboxData = null;
		}
	}
}
