/*
 * Lists the pending free items as "count x localized name" lines. On Claim or the back key, it
 * adds each item to the inventory, clears the player's pending inventory, saves the player to
 * cache, restores the back handler, destroys the popup and asks the world to pick its starting
 * layer again. A null pending inventory makes claiming do nothing, so a second claim cannot add
 * the items twice.
 */
using System.Collections;
using UnityEngine;
using Engine;
using utils;

namespace world.ui
{
	/// <summary>
	/// The popup of the items given for free (the player's pending inventory: item id to count).
	/// Taking them puts them in the inventory; the next pending screen follows.
	/// </summary>
	public class FreeItemController : MonoBehaviour
	{
		private IDictionary m_items;

		public static FreeItemController Create(object pendingInventory)
		{
			GameObject go = NGUIUtils.Create("UI/Game/FreeItem", 1);
			FreeItemController controller = go.AddComponent<FreeItemController>();
			// Anything that is not an IDictionary leaves m_items null. The popup then lists
			// nothing, and claiming adds nothing but still clears the pending inventory.
			controller.m_items = pendingInventory as IDictionary;
			return controller;
		}

		void Start()
		{
			UnityUtils.convertStrings(gameObject);
			System.Text.StringBuilder text = new System.Text.StringBuilder();
			if (m_items != null)
			{
				foreach (DictionaryEntry item in m_items)
				{
					text.AppendLine(item.Value + " x " + Localizer.lookup("items", item.Key.ToString()));
				}
			}
			NGUIUtils.setLabel(gameObject, "Label Items", text.ToString());
			NGUIUtils.setClick(gameObject, "Button Claim", onClaim);
			ProcessManager.setOnBack(onBack);
		}

		private void onBack(object data)
		{
			onClaim();
		}

		private void onClaim()
		{
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			if (player.PendingInventory == null)
			{
				return;
			}
			if (m_items != null)
			{
				foreach (DictionaryEntry item in m_items)
				{
					player.addToInventory(item.Key.ToString(), System.Convert.ToInt32(item.Value));
				}
			}
			player.PendingInventory = null;
			UserSerialization.savePlayerForCache();
			ProcessManager.setOnBack(ProcessManager.DefaultOnBack);
			Destroy(gameObject);
			WorldDispatcher.instance.OnSetStartingLayer();
		}
	}
}
