using System.Collections.Generic;
using UnityEngine;
using Engine;
using settings;
using utils;

namespace world.ui
{
	/// <summary>
	/// Shows the player's pending gifts one at a time: the message and what the gift holds
	/// (plasma, credit, influence, powerCell). Claiming hands the gift to the player and tells the
	/// server (player/claim); after the last one the HUD comes back and the next pending screen
	/// follows.
	/// </summary>
	public class ShowGiftsController : MonoBehaviour
	{
		private static readonly string[] CONTENTS = { "plasma", "credit", "influence", "powerCell" };

		private Dictionary<string, object> m_gift;
		private bool m_busy = false;

		public static ShowGiftsController Create()
		{
			GameObject go = NGUIUtils.Create("UI/Game/Gifts", 1);
			return go.AddComponent<ShowGiftsController>();
		}

		void Start()
		{
			UnityUtils.convertStrings(gameObject);
			NGUIUtils.setClick(gameObject, "Button Claim", onClaim);
			ProcessManager.setOnBack(onBack);
			showNext();
		}

		private void showNext()
		{
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			List<Dictionary<string, object>> pending = player.Gifts.getPending();
			if (pending.Count == 0)
			{
				close();
				return;
			}
			m_gift = pending[0];
			NGUIUtils.setLabel(gameObject, "Label Body", SettingsReader.getPossibleString(m_gift, "msg"));
			System.Text.StringBuilder contents = new System.Text.StringBuilder();
			foreach (string key in CONTENTS)
			{
				int amount = SettingsReader.getPossibleInt(m_gift, key);
				if (amount > 0)
				{
					contents.AppendLine(amount + " x " + Localizer.lookup("items", key));
				}
			}
			NGUIUtils.setLabel(gameObject, "Label Contents", contents.ToString());
		}

		private void onBack(object data)
		{
			onClaim();
		}

		private void onClaim()
		{
			if (m_busy || m_gift == null)
			{
				return;
			}
			// Claimed here first, as the server is told the resources the client holds after it.
			m_busy = true;
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			int id = SettingsReader.getPossibleInt(m_gift, "id");
			player.Gifts.claim(id);
			net.ResponsePromise promise = rpc.Player.claim(id, player.resources());
			promise.onSuccess = delegate(object data)
			{
				m_busy = false;
				showNext();
			};
			promise.onFailure = delegate(int code)
			{
				m_busy = false;
				close();
			};
		}

		private void close()
		{
			m_gift = null;
			ProcessManager.setOnBack(ProcessManager.DefaultOnBack);
			Destroy(gameObject);
			UI.UIDispatcher.Instance.showHud(true);
			WorldDispatcher.instance.OnSetStartingLayer();
		}
	}
}
