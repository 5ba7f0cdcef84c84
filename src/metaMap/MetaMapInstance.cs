using System.Collections.Generic;
using UnityEngine;
using combat;
using world;

namespace metaMap
{
	/// <summary>
	/// The root behaviour of the meta map scene (MetaScene2): the planet's sectors (config
	/// "metaMap") as the player's meta data on the server holds them, each a marker named "Sector ID" with its
	/// progress bar, and a timer on the sectors held. A tap on an open sector turns the camera to
	/// it and shows its panel (the target, the attack's cost); "Button Sector Attack" pays, flies
	/// the fleet there and starts the battle against the sector's target; "Button Back" goes home.
	/// </summary>
	public class MetaMapInstance : MonoBehaviour
	{
		public static MetaMapInstance Instance = null;

		/// <summary>
		/// Whether a tap on the map selects a zone; the tutorial turns it off while it shows the map.
		/// </summary>
		public bool SelectionActive = true;

		private Engine.LayerManager m_layerManager;
		private GameObject m_panel;
		private List<MetaMapProgressBarBehaviour> m_bars = new List<MetaMapProgressBarBehaviour>();
		private bool m_barsSet = false;
		private int m_selected = -1;
		private bool m_leaving = false;

		void Awake()
		{
			Instance = this;
			MetaMapDispatcher.Instance = new MetaMapDispatcher();
			// The scene's planet and its camera.
			new GameObject("NavigationRoot").AddComponent<MetaMapManager>();
			new GameObject("MetaCamera", typeof(Camera)).AddComponent<MetaCamera>();
			m_layerManager = new Engine.LayerManager();
		}

		// The sectors as the server holds them now: the player's record is read again.
		void Start()
		{
			// The fleet's flight waits for an attack.
			GetComponent<MetaMapTrajectoryBehaviour>().enabled = false;
			net.ResponsePromise promise = rpc.User.read(net.CYTATEC.instance.getUserId());
			promise.onSuccess = delegate(object record)
			{
				Dictionary<string, object> blobs = ((Dictionary<string, object>)record)["data"] as Dictionary<string, object>;
				build(MetaData.load(blobs["meta"], UserSerialization.ELocation.Home));
			};
		}

		private void build(MetaData data)
		{
			GameObject ui = GameObject.Find("UI Root");
			List<settings.MetaMap.Sector> sectors = settings.MetaMap.Sectors;
			foreach (settings.MetaMap.Sector sector in sectors)
			{
				GameObject marker = new GameObject("Sector " + sector.Id);
				Vector3 pos;
				Quaternion rot;
				MetaMapManager.WorldPositionFromHex((int)sector.Position.x, (int)sector.Position.y, out pos, out rot);
				marker.transform.position = pos;
				marker.transform.rotation = rot;
				DetailMarkerBehaviour detail = marker.AddComponent<DetailMarkerBehaviour>();
				detail.HeaderText = sectorText(data, sector.Id);
				UIButtonMessage button = marker.AddComponent<UIButtonMessage>();
				button.target = gameObject;
				button.functionName = "OnSectorClicked";
				if (data.isUnlocked(sector.Id))
				{
					GameObject bar = (GameObject)Instantiate(utils.TemplateCache.getTemplate("Meta2/Prefabs/SectorProgressBar"));
					bar.name = marker.name + " Progress";
					bar.transform.parent = marker.transform;
					m_bars.Add(bar.AddComponent<MetaMapProgressBarBehaviour>());
				}
				if (data.isOwned(sector.Id))
				{
					MetaMapSectorTimer.Create(marker).Paused = true;
				}
			}
			m_panel = utils.UnityUtils.getTransform(ui, "SectorPanel").gameObject;
			m_panel.SetActive(false);
			foreach (string name in new string[] { "Button Sector Attack", "Button Back" })
			{
				UIButtonMessage button = utils.UnityUtils.getTransform(name == "Button Back" ? ui : m_panel, name).gameObject.AddComponent<UIButtonMessage>();
				button.target = gameObject;
				button.functionName = name == "Button Back" ? "OnBack" : "OnSectorAttack";
			}
			rendering.FullScreenFade.FadeIn(0.4f, true);
			Debug.Log("[meta] " + sectors.Count + " sectors, " + data.numUnlockedSectors() + " open, " + data.numOwnedSectors() + " held");
		}

		void Update()
		{
			// Once the scene's behaviours have started: the navigation planet takes the planet's
			// texture, and a sector's bar shows it taken, full once held.
			if (!m_barsSet && m_panel != null)
			{
				m_barsSet = true;
				GetComponent<MetamapNavigationBehaviour>().Init();
				MetaData data = MetaData.getMetaData(UserSerialization.ELocation.Home);
				foreach (MetaMapProgressBarBehaviour bar in m_bars)
				{
					bar.SetProgress(data.isOwned(int.Parse(bar.transform.parent.name.Substring("Sector ".Length))) ? 1f : 0f);
				}
			}
			m_layerManager.update(Time.deltaTime);
		}

		void OnDestroy()
		{
			m_layerManager.dispose();
			MetaMapDispatcher.Instance = null;
			if (Instance == this)
			{
				Instance = null;
			}
		}

		private static string sectorText(MetaData data, int id)
		{
			string state = data.isOwned(id) ? "held" : data.isUnlocked(id) ? data.targetName(id) : "locked";
			return "Sector " + id + ": " + state;
		}

		private void OnSectorClicked(GameObject marker)
		{
			MetaData data = MetaData.getMetaData(UserSerialization.ELocation.Home);
			int id = int.Parse(marker.name.Substring("Sector ".Length));
			if (!SelectionActive || m_leaving || !data.isUnlocked(id) || data.isOwned(id))
			{
				return;
			}
			m_selected = id;
			settings.MetaMap.Sector sector = settings.MetaMap.getSector(id);
			MetaCamera.Instance.moveTo(sector.Position);
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			int[] cost = settings.MetaMap.getAttackCost(player.CommandRank);
			m_panel.SetActive(true);
			utils.NGUIUtils.setLabel(m_panel, "Label Target", data.targetName(id));
			utils.NGUIUtils.setLabel(m_panel, "Label Cost", utils.TextUtils.getResourceString(0, cost[0]));
			if (MetaMapDispatcher.Instance.OnSectorOptions != null)
			{
				MetaMapDispatcher.Instance.OnSectorOptions();
			}
		}

		/// <summary>
		/// As a revenge is bought (InvasionInboxItemHandler.buyRevenge): the cost is spent on the
		/// client first (and kept in the cached record, from which the world is built again however
		/// the battle ends), the purchase goes to the server, and the battle starts at once.
		/// </summary>
		private void OnSectorAttack(GameObject button)
		{
			if (m_selected < 0 || m_leaving)
			{
				return;
			}
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			if (player.MechData.getAvailableMechs(false).Count == 0)
			{
				m_layerManager.addLayer(new Engine.PopupLayer(Localizer.lookup("notices:illegalAttack_mechsDead"), Engine.PopupLayer.EType.Ok));
				return;
			}
			int[] cost = settings.MetaMap.getAttackCost(player.CommandRank);
			if (player.spend(cost, Player.EUpdateResourcesContext.Attack, null) != Player.EBuyStatus.Success)
			{
				m_layerManager.addLayer(new Engine.PopupLayer(Localizer.lookup("notices:meta_attackNoCash"), Engine.PopupLayer.EType.Ok));
				return;
			}
			rpc.Player.buy_attack(player.CommandRank, false, player.resources());
			UserSerialization.savePlayerForCache();
			MetaData data = MetaData.getMetaData(UserSerialization.ELocation.Home);
			long now = utils.TimeUtils.getServerTimeMilliseconds();
			MetaMapTrajectoryBehaviour flight = GetComponent<MetaMapTrajectoryBehaviour>();
			flight.enabled = true;
			flight.Init(data.homeSector(), m_selected, now, now + 400);
			m_leaving = true;
			CombatState.MetaSectorId = m_selected;
			CombatState.TargetUserId = data.targetId(m_selected);
			CombatState.TargetUserName = data.targetName(m_selected);
			Debug.Log("[meta] attack on sector " + m_selected + ": " + CombatState.TargetUserName);
			LoadSceneInstance.LoadScene(LoadSceneInstance.ESceneType.Combat);
		}

		private void OnBack(GameObject button)
		{
			if (!m_leaving)
			{
				m_leaving = true;
				LoadSceneInstance.LoadScene(LoadSceneInstance.ESceneType.World);
			}
		}
	}
}
