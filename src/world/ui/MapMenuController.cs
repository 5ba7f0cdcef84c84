/*
 * Marks the player's current map among MAP_COUNT buttons. When a different map is chosen, it sends
 * switch_map with the player's resources. On success, it closes the menu, tells the world it is
 * being left if a dispatcher exists, and reloads the world scene. m_busy blocks further choices
 * while a request is pending and is cleared only on failure, so another map can be tried after a
 * failure.
 */
using UnityEngine;
using Engine;
using utils;

namespace world.ui
{
	/// <summary>
	/// The choice of the base's map: one button per map ("Map 0", "Map 1" ...), the current one
	/// marked. Choosing another asks the server (player/switch_map) and reloads the base on it.
	/// </summary>
	public class MapMenuController : MonoBehaviour
	{
		private const int MAP_COUNT = 3;

		private bool m_busy = false;

		public static MapMenuController Create()
		{
			GameObject go = NGUIUtils.Create("UI/Game/MapMenu", UI_LAYOUT.STANDARD);
			return go.AddComponent<MapMenuController>();
		}

		void Start()
		{
			UnityUtils.convertStrings(gameObject);
			int current = Player.getPlayer(UserSerialization.ELocation.Home).MapIndex;
			for (int i = 0; i < MAP_COUNT; ++i)
			{
				// A copy of i for each pass, since a for loop's variable is shared by every lambda
				// and would read MAP_COUNT once the loop ends.
				int index = i;
				GameObject map = UnityUtils.getTransform(gameObject, "Map " + i).gameObject;
				NGUIUtils.setEnabled(map, "Sprite Selected", i == current);
				NGUIUtils.setClick(gameObject, "Map " + i, () => onMapSelected(index));
			}
			NGUIUtils.setClick(gameObject, "Button Close", onClose);
			ProcessManager.setOnBack(onBack);
		}

		private void onBack(object data)
		{
			onClose();
		}

		private void onMapSelected(int index)
		{
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			if (m_busy || index == player.MapIndex)
			{
				return;
			}
			m_busy = true;
			net.ResponsePromise promise = rpc.Player.switch_map(index, player.resources());
			promise.onSuccess = delegate(object data)
			{
				onClose();
				if (WorldDispatcher.instance != null)
				{
					WorldDispatcher.leavingWorld();
				}
				LoadSceneInstance.LoadScene(LoadSceneInstance.ESceneType.ReloadWorld);
			};
			promise.onFailure = delegate(int code)
			{
				m_busy = false;
			};
		}

		private void onClose()
		{
			ProcessManager.setOnBack(ProcessManager.DefaultOnBack);
			Destroy(gameObject);
		}
	}
}
