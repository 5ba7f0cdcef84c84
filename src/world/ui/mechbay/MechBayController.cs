using System.Collections.Generic;
using UnityEngine;
using utils;
using world;

namespace world.ui.mechbay
{
	/// <summary>
	/// The mech bay screen: one open at a time, with the grid of the player's mechs (a card each:
	/// name, level, health and the levels of its component slots) and the repair of the damaged
	/// ones (world/repair).
	/// </summary>
	public class MechBayController : MonoBehaviour
	{
		private const float REFRESH_SECONDS = 1.0f;

		public static MechBayController Instance = null;

		public MechGrid MechGrid;

		private float m_refresh;

		void Awake()
		{
			Instance = this;
			MechGrid = new MechGrid( UnityUtils.getTransform( gameObject, "Grid" ) );
		}

		void Start()
		{
			NGUIUtils.setClick(gameObject, "Button Close", onClose);
			NGUIUtils.setClick(gameObject, "Button Repair", onRepair);
			Engine.ProcessManager.setOnBack(onBack);
			WorldDispatcher.instance.OnMechRepaired += onMechRepaired;
			refresh();
		}

		// Repairs whose time has run end as the screen shows them.
		void Update()
		{
			m_refresh -= Time.deltaTime;
			if (m_refresh <= 0.0f)
			{
				refresh();
			}
		}

		void OnDestroy()
		{
			if (Instance == this)
			{
				Instance = null;
			}
			if (WorldDispatcher.instance != null)
			{
				WorldDispatcher.instance.OnMechRepaired -= onMechRepaired;
			}
		}

		private void refresh()
		{
			m_refresh = REFRESH_SECONDS;
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			player.updateRepairs();
			bool damaged = false;
			foreach (Mech mech in player.MechData.getAvailableMechs(true, true))
			{
				float damage = player.MechData.getCurrentDamagePercent(mech.Id);
				damaged |= damage > 0.0f && !player.MechData.isBeingRepaired(mech.Id);
				GameObject card = MechGrid.getCard(mech);
				card.setLabel("Label Name", mech.Template != null ? mech.Template.Name : mech.Id);
				card.setLabel("Label Level", mech.Level.ToString());
				card.setLabel("Label Health", Mathf.FloorToInt((1.0f - damage) * 100) + "%");
				List<string> slots = new List<string>();
				foreach (string type in new string[] { "Weapon", "Ability", "Frame", "Core" })
				{
					slots.Add(type + " " + mech.ComponentSlotLevels[Player.getComponentTypeIndex(type)]);
				}
				card.setLabel("Label Slots", string.Join(", ", slots.ToArray()));
			}
			NGUIUtils.setButtonEnable(gameObject, "Button Repair", damaged);
		}

		// A repair starts: the world's listeners react (a fallen mech's marker goes).
		private void onRepair()
		{
			NGUIUtils.setButtonEnable(gameObject, "Button Repair", false);
			if (WorldDispatcher.instance.OnStartRepair != null)
			{
				WorldDispatcher.instance.OnStartRepair();
			}
			net.ResponsePromise promise = rpc.World.repair();
			promise.onSuccess = onRepaired;
			promise.onFailure = delegate(int code) { refresh(); };
		}

		// {"repaired": [mech ids]}: the server has repaired them.
		private void onRepaired(object data)
		{
			MechData mechs = Player.getPlayer(UserSerialization.ELocation.Home).MechData;
			foreach (object id in (List<object>)((Dictionary<string, object>)data)["repaired"])
			{
				mechs.repairComplete(id.ToString(), MechData.ECompleteType.Server, "mechbay");
			}
		}

		private void onMechRepaired(object id)
		{
			Debug.Log("[mechbay] mech " + id + " repaired");
			m_refresh = 0.0f;
		}

		private void onBack(object data)
		{
			onClose();
		}

		private void onClose()
		{
			Engine.ProcessManager.setOnBack(Engine.ProcessManager.DefaultOnBack);
			Destroy(gameObject);
		}
	}

	/// <summary>
	/// The scrolling row of mech cards in the mech bay; each card is named by its mech's id.
	/// </summary>
	public class MechGrid
	{
		private const float SCROLL_SECONDS = 0.3f;

		private Transform m_grid;

		public MechGrid(Transform grid)
		{
			m_grid = grid;
		}

		// The mech's card, named by its id; made when the grid has none.
		public GameObject getCard(Mech mech)
		{
			return UnityUtils.getTransform(m_grid.gameObject, mech.Id).gameObject;
		}

		/// <summary>
		/// Scrolls the row so that the mech's card sits in the middle; does nothing when the mech
		/// has no card.
		/// </summary>
		public void centerOn(Mech mech, bool animate)
		{
			Transform card = null;
			foreach (Transform child in m_grid)
			{
				if (child.name == mech.Id)
				{
					card = child;
					break;
				}
			}
			if (card == null)
			{
				return;
			}
			Vector3 position = m_grid.localPosition;
			position.x = -card.localPosition.x;
			if (animate)
			{
				TweenPosition tween = m_grid.gameObject.GetComponent<TweenPosition>();
				if (tween == null)
				{
					tween = m_grid.gameObject.AddComponent<TweenPosition>();
				}
				tween.from = m_grid.localPosition;
				tween.to = position;
				tween.duration = SCROLL_SECONDS;
				tween.ResetToBeginning();
				tween.PlayForward();
			}
			else
			{
				m_grid.localPosition = position;
			}
		}
	}
}
