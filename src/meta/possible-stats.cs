/*
 * Declares static event delegates for meta-game notifications and a static store of per-status
 * counts keyed by integer ids 0 to 2. Loading merges counts from a string-keyed dictionary, while
 * saving and any() consider only the WINS entry.
 */
using System.Collections.Generic;

namespace meta
{
    public class MetaDispatcher 
    {
        public delegate void onEvent();
        public delegate void onTargetedEvent(int id);
        public delegate void onSectorEvent(int id, int data);

        public static onEvent OnPanComplete;
        public static onEvent OnSceneLoaded;
        public static onTargetedEvent OnSectorUnlocked;
        public static onSectorEvent OnSectorState;
    }

	public class SessionStatus
	{
		public static int[] LastResourcesStolen = null;
		public static bool CLAMP_BATTLE_POINTS = true;
		public static int CommandShipLevel = -1;

		/// <summary>
		/// Ids follow the constants below, and m_debug holds one name per id in the same order.
		/// </summary>
		private static Dictionary<int, int> m_status = new Dictionary<int, int>();
		private static System.String[] m_debug = {
			"upgraded_mech",
			"player_leveled",
			"wins",
		};

		public const int UPGRADED_MECH = 0;
		public const int PLAYER_LEVELED_UP = 1;
		public const int WINS = 2;

		private const int MAX = 3;
		
		public static void load(System.Object data)
		{
			var dict = data as Dictionary<string, System.Object>;
			// Each key must parse as an int, or int.Parse throws. Loaded values overwrite existing
			// counts, and ids absent from the data are kept.
			foreach (var entry in dict)
			{
				var key = int.Parse(entry.Key);
				m_status[key] = System.Convert.ToInt32(entry.Value);
			}
		}
		
		public static System.Object save()
		{
			// Only the WINS count is persisted; with no WINS entry the result is null.
			if (m_status.ContainsKey(WINS))
			{
				Dictionary<string, System.Object> json = new Dictionary<string, System.Object>();
				json.Add(WINS.ToString(), m_status[WINS]);
				return json;
			}
			return null;
		}

	    public static bool any()
	    {
			return (m_status.ContainsKey(WINS));
	    }

		public static string debug()
		{
			string str = string.Empty;
			// Joins the names of all statuses with a count above zero; for example, counts {0: 2,
			// 2: 1} give "upgraded_mech,wins".
			for (int i = 0; i < MAX; i++)
			{
				if (getStatusCount(i) > 0)
				{
					if (str.Length > 0)
					{
						str += ",";
					}
					str += m_debug[i];
				}
			}
			return str;
		}

		public static void removeStatus(int status)
		{
			m_status.Remove(status);
		}
		
		public static int getStatusCount(int status)
		{
			// A status that was never set or has been removed counts as 0.
			if (m_status.ContainsKey(status))
			{
				return m_status[status];
			}
			return 0;
		}
	}
}
