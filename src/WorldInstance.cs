/*
 * Runs the home base scene: it starts scene-wide systems, wires HUD buttons and dispatcher events,
 * and loads the player's home world. Loading happens in stages. Start loads meta and player data
 * and asks world.Creator to build the world, which calls onExistingWorldCreated, then
 * worldLoadComplete, and finally onLoadComplete once the async scene loader reports completion.
 * Only then are rendering, the UI camera and Update turned on, and setStartingLayer picks the
 * first popup, tutorial sequence or idle layer. Screens opened from the HUD go through enterScreen
 * and exitScreen, and most close callbacks call setStartingLayer again so the next pending item is
 * shown. OnDestroy unhooks and disposes everything unless the application is quitting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

public class WorldInstance : MonoBehaviour
{
	private const float SCRIPT_RUN_TIMEOUT = 10f;
	/// <summary>
	/// Created in Start and disposed and nulled in OnDestroy. Close callbacks test it for null to
	/// tell whether the scene has already been torn down.
	/// </summary>
	private static Engine.LayerManager m_layerManager;
	/// <summary>
	/// This class only reads it: while true, setStartingLayer skips the supportIntro branch.
	/// </summary>
	public static bool HaveDestroyedUnits = false;

	public static Engine.LayerManager LayerManager { get { return m_layerManager; } }

#region UI elements
	private UI.PlayerHud		mHud;
	private UI.FPSUI			m_fps;
	private UI.Notif 			m_metaNotif;
	private UI.Notif			m_storeNotif;
	private UI.SocialNotifs		m_socialNotifs;
	private UI.PromoAccess		m_promoAccess;
	private UI.PromoData		m_promoData;
	private world.ui.Tip		m_tip;
	private world.ui.ObjectivesUI m_objectivesUI;
	private world.ui.CommandRankButton m_commandRankButton;
#endregion
	/// <summary>
	/// Position of the widest collider seen while the world was being created; onLoadComplete
	/// starts the world camera there.
	/// </summary>
	private Vector3			m_startingPosition;
	/// <summary>
	/// HUD root, popup list and tips window, shown and hidden together by enableHUD. Index 0 is the
	/// HUD root, and its activeSelf serves as the "HUD is showing" test in onMenuButton and
	/// onMechRepaired.
	/// </summary>
	private GameObject[]	m_hudElements;
	private GameObject		m_hud;
	private tutorial.TutorialClickHandler	m_tutorialClickHandler;

	private world.UpgradeManager			m_upgradeManager;
	private world.StructureModifierManager m_structureModifierManager;

	private string DEBUG_SCRIPTS;
	/// <summary>
	/// Widest collider bounds.x seen so far by onObjectCreated; it starts at 0, so any collider
	/// wider than 0 replaces it.
	/// </summary>
	private float	m_largestBuilding = 0;
	/// <summary>
	/// Set by leaveWorld and never cleared in this class. It blocks attack, build menu, settings,
	/// levels, campaign and rank upgrades, and stops the meta script updates.
	/// </summary>
	private bool	m_exiting = false;
	/// <summary>
	/// Guard kept by enterScreen and exitScreen so that two non-forced screens cannot open at once.
	/// </summary>
	private bool	m_screenOpen = false;
	/// <summary>
	/// While true, the "0 Main" badge shows 0 instead of the summed notification count.
	/// </summary>
	private bool	m_popupListVisible = false;
	/// <summary>
	/// Static, so it outlives scene reloads: the promotion intro branch of setStartingLayer can
	/// only win on the first call of the process.
	/// </summary>
	private static bool	m_fistTimeStartup = true;

#region UI calls
	/// <summary>
	/// Reaches this component through SendMessage on the GameObject named "Instance", so
	/// OnBuildMenu must keep its name and parameter type.
	/// </summary>
	public static void openBuildMenu(settings.ObjectTemplate focusObject)
	{
		var instanceObj = GameObject.Find("Instance");
		instanceObj.SendMessage("OnBuildMenu", focusObject);
	}

	/// <summary>
	/// Sends OnAttack through SendMessage with the HUD object as the button argument; OnAttack
	/// ignores the argument.
	/// </summary>
	public static void enterMeta()
	{
		var instanceObj = GameObject.Find("Instance");
		instanceObj.SendMessage("OnAttack", utils.NGUIUtils.HUD);
	}
#endregion
#region Unity calls
	private void Awake()
	{
		utils.NGUIUtils.Awake();
	}

	/// <summary>
	/// Start does not finish loading. It runs systems' Init calls, wiring and data loading, and the
	/// rest continues in callbacks that end in onLoadComplete.
	/// </summary>
	private void Start()
	{
		GPUSkinManager.Initialize();

		world.WorldDispatcher.Init();
		world.WorldGrid.Init();
		world.WorldInput.Init();
		world.WallManager.Init(world.UserSerialization.ELocation.Home);
		rendering.TerrainGridTexture.Init();
		combat.Hints.Init();
		world.BeamManager.Init();
		utils.NGUIUtils.SceneInit();
		utils.UnityUtils.SceneInit();
		utils.TimeUtils.Reset();
		// Stays true until worldLoadComplete clears it.
		Engine.ProcessManager.Loading = true;

		useGUILayout = false;

		GameObject popupList = GameObject.Find("Popup List");
		GameObject tipObj = utils.UnityUtils.getTransform(utils.NGUIUtils.Windows, "Tips").gameObject;
		
		m_hud				= GameObject.Find("HUD");
		// Order matters: enableHUD toggles all three entries, and the other code treats index 0 as
		// the HUD root.
		m_hudElements		= new GameObject[]{ m_hud, popupList, tipObj };

		Transform tip		= utils.UnityUtils.getTransform(m_hud, "Label Tips");
		m_tip				= new world.ui.Tip(tip.gameObject);

		utils.UnityUtils.convertStrings(m_hud);

		m_layerManager			= new Engine.LayerManager();
		m_upgradeManager		= new world.UpgradeManager();

		GameObject obj			= GameObject.Find("Button Attack");
		Transform badge			= utils.UnityUtils.getTransform(obj, "Badge");
		m_metaNotif				= new UI.Notif(badge.gameObject, 0, "orbNotif");
		
		obj						= GameObject.Find("Button Shop");
		badge					= utils.UnityUtils.getTransform(obj, "Badge");
		m_storeNotif			= new UI.Notif(badge.gameObject, 0, "notif");
		
		m_promoAccess			= new UI.PromoAccess();
		m_promoData				= new UI.PromoData();
		// Promotion data is requested at startup; m_promoData.update is ticked from Update
		// afterwards.
		m_promoData.PullFromServer();
		
		// Routes the popup list's events to this GameObject, where handlers such as
		// OnSocialWidget, OnLog and OnShop are found by name.
		utils.NGUIUtils.setTarget(popupList, gameObject);

		utils.NGUIUtils.setClick(m_hud, "Button Settings", onSettingsClicked);
		utils.NGUIUtils.setClick(m_hud, "CommandRank Button", onCommandRankClicked);
		utils.NGUIUtils.setClick(m_hud, "Button Rigs", onButtonRigsClicked);
		utils.NGUIUtils.setClick(m_hud, "Button Alliance", onAllianceClicked);
		utils.NGUIUtils.setClick(m_hud, "Button Leaderboards", onLeaderboardsClicked);
		utils.NGUIUtils.setClick(m_hud, "Button Levels", onButtonLevelsClicked);
		utils.NGUIUtils.setClick(m_hud, "Button SaveMap", onButtonSaveMapClicked);
		utils.NGUIUtils.setClick(m_hud, "Button Compaingn", onButtonCampaignClicked);

		// SaveMap, Levels and Campaign buttons start hidden. camBtn is kept so Update and
		// onRankUpgraded can show the campaign button later.
		GameObject gameObj = GameObject.Find("Button SaveMap");
		gameObj.SetActive(false);
		GameObject game = GameObject.Find("Button Levels");
		camBtn = GameObject.Find("Button Compaingn");
		camBtn.SetActive(false);
		game.SetActive(false);
		settings.TutorialSequences.worldInit();

		// The demo button and its label are always hidden in this scene.
		Transform DemoButton = utils.UnityUtils.getTransform(m_hud, "Button Demo");
		DemoButton.gameObject.SetActive(false);
		utils.UnityUtils.getTransform(m_hud, "Label Demo").gameObject.SetActive(false);

		// Each of these subscriptions is removed in OnDestroy, but only when teardown gets past
		// its m_socialNotifs check.
		UI.UIDispatcher.Instance.OnShowHud			+= onShowHUD;
		UI.UIDispatcher.Instance.OnHideHud			+= onHideHUD;
		UI.UIDispatcher.Instance.OnDisplayAlliance	+= onAlliance;
		UI.UIDispatcher.Instance.OnDisplayPromo		+= onDisplayPromo;
		UI.UIDispatcher.Instance.OnOpenMechbay		+= onButtonRigsClicked;
		UI.UIDispatcher.Instance.OnRestartLayers	+= onRestartLayers;
		world.WorldDispatcher.instance.OnSetStartingLayer		+= setStartingLayer;
		world.WorldDispatcher.instance.OnInvalidLocation		+= onInvalidLocation;
		world.WorldDispatcher.instance.OnValidLocation			+= onValidLocation;
		world.WorldDispatcher.instance.OnLeaveWorld				+= onLeaveWorld;
		world.WorldDispatcher.instance.OnCommandRankUpdated		+= onCommandRankUpdated;
		world.WorldDispatcher.instance.OnInboxUpdated			+= onInboxUpdated;
		world.WorldDispatcher.instance.OnResourcesUpdated		+= onResourcesUpdated;
		// Only needed while the world is being built: worldLoadComplete removes it, which freezes
		// m_startingPosition.
		units.UnitFactory.OnObjectCreated 						+= onObjectCreated;

		// given the splash screen we don't enable the camera here unless not using splash art.
		if (!UI.SplashScreenController.ACTIVE)
		{
			// When the splash screen is not active the UI camera is turned off here;
			// onLoadComplete turns it back on.
			UnityEngine.Camera uiCamera = utils.NGUIUtils.UiCam;
			uiCamera.enabled = false;
		}

		// Update stays off until onLoadComplete, because it uses mHud and
		// m_structureModifierManager, which do not exist before worldLoadComplete.
		enabled = false;	// disable Update
		utils.UnityUtils.pauseRendering(true);

		object worldBlob = world.UserSerialization.GetWorldBlob(world.UserSerialization.ELocation.Home);
		createExistingPlayerWorld(worldBlob);

		world.alliance.Alliance.readPlayerAlliance(null);
		ChatSystem.AllianceChatAdapter.Init(false);
		combat.CombatState.Location = 0;

		world.Player p = world.Player.getPlayer(world.UserSerialization.ELocation.Home);
		// If the chat config already holds the player's alliance id, a plain Connect is enough.
		// Otherwise the new id is stored first and Reconnect is used.
		if (string.Equals(daltezo.chat.ChatController.Instance.ChatConfig.AllianceId, p.Alliance))
		{
			daltezo.chat.ChatController.Instance.Connect();
		}
		else
		{
			daltezo.chat.ChatController.Instance.ChatConfig.AllianceId = p.Alliance;
			daltezo.chat.ChatController.Instance.Reconnect();
		}

		// Hooks the menu and back handling of the process manager to this scene; OnDestroy clears
		// both.
		Engine.ProcessManager.onMenu = onMenuButton;
		Engine.ProcessManager.setOnBack(Engine.ProcessManager.DefaultOnBack);

		// Invoke looks the method up by its name string, so renaming onButtonLevelsClicked breaks
		// this delayed 1-second call. The flag is cleared first so the levels screen opens only
		// once per return.
		if (Levelstate.IsBackFromLevelCombat)
		{
			Levelstate.IsBackFromLevelCombat = false;
			Invoke("onButtonLevelsClicked", 1);
		}
	}

	private void onChatLog(object _msg)
	{
	}

	private void OnApplicationPause(bool pauseStatus)
	{
		// pauseStatus false means the application resumed, so the base music is checked again.
		if (!pauseStatus)
		{
			Engine.audio.AudioManager.Instance.checkMusic("baseMusic");
		}
	}

	/// <summary>
	/// Called from onExistingWorldCreated once world data is loaded. It builds the HUD objects that
	/// need the world and refreshes every button and badge.
	/// </summary>
	private void worldLoadComplete()
	{
		mHud				= new UI.PlayerHud(null, true, true);
		m_fps				= new UI.FPSUI();

		Engine.ProcessManager.Loading = false;

		Transform objective		= utils.UnityUtils.getTransform(m_hud, "Objective");
		m_objectivesUI			= new world.ui.ObjectivesUI(objective.gameObject);
		m_commandRankButton		= new world.ui.CommandRankButton();
		m_structureModifierManager = new world.StructureModifierManager();
		// Builds m_socialNotifs and its badges; OnDestroy uses whether it exists to decide how far
		// teardown goes.
		onInboxUpdated();

		m_popupListVisible		= false;

		units.UnitFactory.OnObjectCreated -= onObjectCreated;

		updateAttackButton();
		updateBuildMenuButton();
		updateHangarButton();
		UI.PlayerInfoUI.updateAllianceButtons();

		world.Player player = world.Player.getPlayer(world.UserSerialization.ELocation.Home);
		// The player names an alliance whose data has not arrived yet, so the buttons are
		// refreshed again from onAllianceChanged, which unsubscribes itself once the alliance is
		// loaded.
		if (!string.IsNullOrEmpty(player.Alliance) && world.alliance.Alliance.PlayerAlliance == null)
		{
			world.alliance.Alliance.onAllianceChanged += onAllianceChanged;
		}

		updateStoreNotif();
		updateWallButton();

		// The completion handler is attached before the loader is told the scene exists, so a
		// completion raised from then on reaches onLoadComplete.
		loading.AsyncSceneLoader.OnLoadComplete += onLoadComplete;
		loading.AsyncSceneLoader.OnSceneCreated();

		zonewar.ZoneWarManager.Init();
	}

	private void onRestartLayers()
	{
		setStartingLayer();
	}

	/// <summary>
	/// Clears all layers, then tests its branches from top to bottom and acts on only the first one
	/// that holds. Popups pass onPopupFinished or close callbacks that call this method again, so
	/// pending tutorials, gifts and popups are shown one per call until the final branch adds the
	/// Idle layer.
	/// </summary>
	private void setStartingLayer()
	{
		m_layerManager.removeAll();

		world.Player p			= world.Player.getPlayer(world.UserSerialization.ELocation.Home);

		string mechname			= null;
		world.Mech levelupmech	        = null;
		string mechup			= null;
		// Tutorial steps come first. OpeningCine is a layer; the other steps run named sequences,
		// mostly started with -1 or with the step they complete.
		if (p.TutorialData.hasPending((int)settings.Tutorial.EStep.OpeningCine))
		{
			m_layerManager.addLayer(new world.tutorial.OpeningCine());
		}
		else if(!p.TutorialData.isDone((int) settings.Tutorial.EStep.BuildmenuUnlocked))
		{
			settings.TutorialSequences.SequenceTemplate sequence = settings.TutorialSequences.getSequence("BuildMenuUnlocked");
			settings.TutorialLog.currentStepStartRecord("004", "BuildMenuUnlocked");
			sequence.execute(-1);

		}
		else if (p.TutorialData.hasPending((int)settings.Tutorial.EStep.OrbUnlockedScreenPop))
		{
			// The meta data entry for the step is reset before the sequence that shows it starts.
			metaMap.MetaData md	= metaMap.MetaData.getMetaData(world.UserSerialization.ELocation.Home);
			md.reset((int)settings.Tutorial.EStep.OrbUnlockedScreenPop);

			settings.TutorialSequences.SequenceTemplate sequence = settings.TutorialSequences.getSequence("metaUnlocked");
			settings.TutorialLog.currentStepStartRecord("008", "The Orb");
			sequence.execute(-1);
		}
		else if (p.TutorialData.hasPending((int)settings.Tutorial.EStep.TheOrbFirstWinFromTheWorldPop))
		{
			metaMap.MetaData md	= metaMap.MetaData.getMetaData(world.UserSerialization.ELocation.Home);
			md.reset((int)settings.Tutorial.EStep.TheOrbFirstWinFromTheWorldPop);

			settings.TutorialSequences.SequenceTemplate sequence = settings.TutorialSequences.getSequence("metaFirstWinFromWorld");
			settings.TutorialLog.currentStepStartRecord("008", "The Orb");
			sequence.execute(-1);
		}
		else if (p.TutorialData.hasPending((int)settings.Tutorial.EStep.TheOrbSecondWinFromTheWorldPop))
		{
			metaMap.MetaData md	= metaMap.MetaData.getMetaData(world.UserSerialization.ELocation.Home);
			md.reset((int)settings.Tutorial.EStep.TheOrbSecondWinFromTheWorldPop);

			// The second-win step runs the same "metaFirstWinFromWorld" sequence as the first-win
			// step.
			settings.TutorialSequences.SequenceTemplate sequence = settings.TutorialSequences.getSequence("metaFirstWinFromWorld");
			settings.TutorialLog.currentStepStartRecord("008", "The Orb");
			sequence.execute(-1);
		}
		else if (p.TutorialData.hasPending((int) settings.Tutorial.EStep.InvausionFightNow))
		{
			settings.TutorialSequences.SequenceTemplate sequence = settings.TutorialSequences.getSequence("firstInvasion");
			sequence.execute((int)settings.Tutorial.EStep.InvausionFightNow);
		}
		else if (p.TutorialData.hasPending((int) settings.Tutorial.EStep.FirstWinCongratsPop))
		{
			settings.TutorialSequences.getFirstVictorySequence().execute((int) settings.Tutorial.EStep.FirstWinCongratsPop);
		}
		else if (settings.Tutorial.shouldShowCommandRankUpgradeIntro())
		{
			// Clears the current manager's layers and runs the battle-complete sequence for
			// scenario index 3, tied to the CommandRankIncrease step.
			Engine.LayerManager.Current.removeAll();
			int scenarioIndex= 3;
			settings.TutorialSequences.SequenceTemplate template = settings.TutorialSequences.getTutorialBattleCompleteSequence(scenarioIndex);
			settings.TutorialLog.currentStepStartRecord("006", "TUTORIAL_COMBAT_COMPLETE");
			template.execute((int) settings.Tutorial.EStep.CommandRankIncrease);
		}
		else if (!HaveDestroyedUnits && p.TutorialData.hasPending((int) settings.Tutorial.EStep.BaseDestroyedChoice))
		{
			settings.TutorialSequences.SequenceTemplate sequence = settings.TutorialSequences.getSequence("supportIntro");
			sequence.execute((int) settings.Tutorial.EStep.BaseDestroyedChoice);
		}
		else if (p.Gifts.anyPending(true))
		{
			showPendingGift();
		}
		else if (settings.Tutorial.shouldShowHangarUpgradeIntro(ref mechname, false))
		{
			settings.TutorialSequences.SequenceTemplate sequence = settings.TutorialSequences.getSequence(mechname);
			settings.TutorialLog.currentStepStartRecord("009", "HANGAR_UPGRADE");
			sequence.execute(-1);
		}
		else if (m_fistTimeStartup && p.CommandRank >= 3 && p.TutorialData.isDone((int) settings.Tutorial.EStep.TheOrbSecondWinFromTheWorldPop) && Platform.PromoManager.getNextPromotionWithPopup(false) != null)
		{
			world.ui.PromoIntroController.Create(Platform.PromoManager.getNextPromotionWithPopup(false), onPopupFinished);
		}
		else if(world.RateGameData.ShowScreen)
		{
			p.RateGame.rateGame(onPopupFinished);
		}
		else if (p.PendingInventory != null)
		{
			world.ui.FreeItemController.Create(p.PendingInventory);
		}
		else if (zonewar.ZoneWarCombatState.OpenScreen)
		{
			zonewar.ZoneWarCombatState.OpenScreen = false;
			zonewar.ZoneWarScreenController.Create();
		}
		else if ((levelupmech = world.ui.MechLevelupController.Show()) != null)
		{
			world.ui.MechLevelupController.Create(levelupmech);
		}
		else if ((mechup = world.ui.MechProgressController.Show()) != null)
		{
			world.ui.MechProgressController.Create(mechup);
		}
		else
		{
			// Nothing is pending: tutorial bubbles are refreshed, the generic base tutorial may
			// start, and the Idle layer is added.
			world.ui.bubble.BubbleManager.Instance.updateTutorials();

			if (settings.TutorialSequences.genericBaseTutorialValid())
			{
				settings.TutorialSequences.startGenericBaseTutorial();
			}

			m_layerManager.addLayer(new world.Idle());
		}

		// Cleared on every call, whichever branch ran.
		m_fistTimeStartup = false;
	}

	private void onPopupFinished()
	{
		// Raises OnSetStartingLayer, which Start wired to setStartingLayer, so the next pending
		// item gets its turn.
		world.WorldDispatcher.instance.OnSetStartingLayer();
	}

	/// <summary>
	/// Meta data, then player data, must be loaded before world.Creator runs. Creator receives this
	/// MonoBehaviour and the world blob, and calls onExistingWorldCreated with that blob when done.
	/// </summary>
	private void createExistingPlayerWorld(object worldBlob)
	{
		const world.UserSerialization.ELocation location = world.UserSerialization.ELocation.Home;

		{
			// bootstrap meta scripts and dependents (just player, not attack players!)
			object metaBlob = world.UserSerialization.GetMetaBlob(location);
			metaMap.MetaData.load(metaBlob, location);
		
			// bootstrap Player script for setting up vars in script state
			object playerBlob = world.UserSerialization.GetPlayerBlob(location);
			world.Player.load(playerBlob, location);
		}

		world.Creator.create(net.CYTATEC.instance.getUserId(), location, onExistingWorldCreated, worldBlob, this);
	}

	private void onExistingWorldCreated(object worldBlob)
	{
		// Deserializes the home world before anything reads the player's transactions.
		world.WorldSerializer.load(worldBlob, world.UserSerialization.ELocation.Home, true);

		world.Player player			= world.Player.getPlayer(world.UserSerialization.ELocation.Home);
		// Read once, before the timers update below. The same value decides both the server update
		// and the later transactions save.
		bool dirty					= player.Transactions.dirty();
		
		// if we rolled back for any reason above, or added entries, write to server immediately
		if (dirty)
		{
			// ask server for update
			rpc.User.update_from_inbox(null, utils.TimeUtils.getServerTime(), player.resources(), player.Tier.Points, player.TutorialData.save(), player.Rating);
		}

		updateMetaNotif();
		// Attached here and removed in OnDestroy.
		UI.UIDispatcher.Instance.OnUpdateNotif += updateMetaNotif;

		// store update times in scripts
		player.Boosts.updateTimers();
		player.PowersData.updateTimers();

		// Saved locally after the server update was requested and the timers were refreshed.
		if (dirty)
		{
			player.Transactions.save();
		}

		worldLoadComplete();
	}

	/// <summary>
	/// Unsubscribes itself so the scene finishes loading only once. It then unpauses rendering,
	/// turns on the camera and Update, and starts the first layer.
	/// </summary>
	private void onLoadComplete()
	{
		loading.AsyncSceneLoader.OnLoadComplete -= onLoadComplete;

		loading.AsyncSceneLoader.loadComplete(net.CYTATEC.instance.getUserId());
		TitleInstance.complete();

		// Frees assets left over from the loading phase before gameplay starts.
		Resources.UnloadUnusedAssets();

		Engine.audio.AudioManager.Instance.playMusic("baseMusic");

		utils.UnityUtils.pauseRendering(false);
		
		UnityEngine.Camera uiCamera = utils.NGUIUtils.UiCam;
		uiCamera.enabled			= true;

		// Update starts running from here.
		enabled						= true;

		world.ui.bubble.BubbleManager.Init();
		world.WorldDispatcher.instance.OnNewItemsUpdated 		+= updateStoreNotif;
		world.WorldDispatcher.instance.OnUpgradeRank 		+= onUpgradeRank;
		world.WorldCamera.Init();
		world.WorldCamera.instance.AdditionalHeight = 12;
		world.WorldCamera.instance.setPosition(m_startingPosition);

		// A stored url starts a replay instead of the normal startup: the battle id is the text
		// after the last '/'. For example, "x/battles/ab12" gives "ab12", and a url without '/'
		// gives the whole string, since LastIndexOf returns -1. The key is deleted so the replay
		// plays once, and setStartingLayer and the defense rewards are skipped on this path.
		if (PlayerPrefs.HasKey("url"))
		{
			string url = PlayerPrefs.GetString("url");
			string battle_id = url.Substring(url.LastIndexOf('/') + 1);
			PlayerPrefs.DeleteKey("url");
			combat.replay.Replay.play(battle_id, -1, "url");
		}
		else
		{
			setStartingLayer();
			addDefenseRewards();
		}

		// Mech repairs only matter while the orb unlock step is unfinished; onMechRepaired may
		// then re-run setStartingLayer.
		if (!world.Player.getPlayer(world.UserSerialization.ELocation.Home).TutorialData.isDone((int)settings.Tutorial.EStep.TheOrbUnlock))
		{
			world.WorldDispatcher.instance.OnMechRepaired	+= onMechRepaired;
		}

		m_tutorialClickHandler = new tutorial.TutorialClickHandler();

		rendering.FullScreenFade.FadeIn(0.4f, 0.2f, true);

		Platform.Achievements.report();
		Platform.PurchaseManager.init();
		
		showChat();
		updateStoreNotif();
		showSurvey();
	}

	/// <summary>
	/// Skips all teardown while the application quits. Otherwise it disposes the managers, UI
	/// objects and scene systems and removes every event handler.
	/// </summary>
	private void OnDestroy()
	{
		if (Engine.ProcessManager.ApplicationQuitting) return;

		Engine.audio.AudioManager.Halt();
		metaMap.MetaMapScript.Dispose();
		ChatSystem.AllianceChatAdapter.Dispose();

		m_layerManager.dispose();
		m_layerManager			= null;
		m_upgradeManager.dispose();
		m_upgradeManager = null;
		m_structureModifierManager.dispose();
		m_structureModifierManager = null;
		m_commandRankButton.dispose();
		m_commandRankButton = null;
		
		utils.TimeUtils.Reset();

		// the decal manager is scene specific, ensure we correctly clear all unity hooks on destroy.
		DecalManager.Reset();

		// Without m_socialNotifs the remaining teardown is skipped, including UI disposal, event
		// unsubscriptions and the scene systems' Dispose calls.
		if (m_socialNotifs == null) return;

		m_socialNotifs.dispose();
		m_socialNotifs			= null;
		m_promoAccess.dispose();
		m_promoAccess			= null;
		m_tutorialClickHandler.dispose();
		m_tutorialClickHandler	= null;
		world.ui.bubble.BubbleManager.Dispose();
		Engine.ObjectManager.instance.deinit();
		mHud.dispose();

		// Drops the static reference to the resource UI so it does not outlive the scene.
		PlayerStats.ResourceUI		= null;

		m_metaNotif.dispose();
		m_metaNotif				= null;
		m_storeNotif.dispose();
		m_storeNotif			= null;
		m_tip.dispose();
		m_tip					= null;
		m_objectivesUI.dispose();
		m_objectivesUI			= null;
		combat.Hints.Dispose();
		m_hud					= null;

		UI.UIDispatcher.Instance.OnShowHud			-= onShowHUD;
		UI.UIDispatcher.Instance.OnHideHud			-= onHideHUD;
		UI.UIDispatcher.Instance.OnDisplayAlliance	-= onAlliance;
		UI.UIDispatcher.Instance.OnUpdateNotif		-= updateMetaNotif;
		UI.UIDispatcher.Instance.OnDisplayPromo		-= onDisplayPromo;
		UI.UIDispatcher.Instance.OnOpenMechbay		-= onButtonRigsClicked;
		UI.UIDispatcher.Instance.OnRestartLayers	-= onRestartLayers;
		world.WorldDispatcher.instance.OnMechRepaired			-= onMechRepaired;
		world.WorldDispatcher.instance.OnSetStartingLayer		-= setStartingLayer;
		world.WorldDispatcher.instance.OnInvalidLocation		-= onInvalidLocation;
		world.WorldDispatcher.instance.OnValidLocation			-= onValidLocation;
		world.WorldDispatcher.instance.OnNewItemsUpdated		-= updateStoreNotif;
		world.WorldDispatcher.instance.OnUpgradeRank			-= onUpgradeRank;
		world.WorldDispatcher.instance.OnLeaveWorld				-= onLeaveWorld;
		world.WorldDispatcher.instance.OnCommandRankUpdated		-= onCommandRankUpdated;
		world.WorldDispatcher.instance.OnInboxUpdated			-= onInboxUpdated;
		world.WorldDispatcher.instance.OnResourcesUpdated		-= onResourcesUpdated;
		world.alliance.Alliance.onAllianceChanged				-= onAllianceChanged;

		utils.NGUIUtils.Dispose();
		utils.UnityUtils.SceneDispose();
		world.WallManager.Dispose();
		world.WorldInput.Dispose();
		world.WorldCamera.Dispose();
		world.WorldGrid.Dispose();
		world.BeamManager.Dispose();
		world.WorldDispatcher.Dispose();
		rendering.TerrainGridTexture.Dispose();
		Engine.ProcessManager.onMenu = null;
		Engine.ProcessManager.setOnBack(null);
		
		Platform.MemoryManager.ReleaseSceneAssets();
	}

	/// <summary>
	/// Runs each frame once onLoadComplete has enabled the component. The step returned by
	/// GlobalTime.update, not raw deltaTime, is passed to every subsystem.
	/// </summary>
	private void Update()
	{
		world.Player player = world.Player.getPlayer(world.UserSerialization.ELocation.Home);
		if(player != null &&
			UI.PromoData.blinkRig != null){
			// The campaign button is visible only while the blink rig is still locked and its
			// promotion is available.
			camBtn.SetActive(false == player.BlinkRigUnlocked && UI.PromoData.blinkRig.Available());
		}

		float time			= Engine.GlobalTime.Instance.update(Time.deltaTime);
		utils.FPS.update(time);

		// Checked before layers update, so a deferred setStartingLayer takes effect in the same
		// frame.
		updateTutorial();

		world.WorldInput.instance.update(time);
		m_layerManager.update(time);
		m_upgradeManager.update(time);
		m_structureModifierManager.update(time);
		world.WorldCamera.instance.update(time);
		updateMetaScripts(time);
		mHud.update(time);
		m_promoAccess.update(time);
		m_promoData.update(time);
		world.Player.getPlayer(world.UserSerialization.ELocation.Home).Objectives.update(time);
		world.ui.bubble.BubbleManager.Instance.update(time, 0);

		zonewar.ZoneWarManager.Update(time);
		Engine.NetworkLossLayer.Update(time);
	}

	private void LateUpdate()
	{
		GPUSkinManager.LateUpdate();
	}

	/// <summary>
	/// Marks the scene as exiting and records, for combat analytics, whether a "support01" building
	/// exists and is not being built and how long the support queue is. It then notifies the
	/// dispatcher, saves user data and lifts the camera.
	/// </summary>
	private void leaveWorld()
	{
		m_exiting = true;
		daltezo.chat.ChatLogger.OnChatLog -= onChatLog;
#region Power Destroyed Analytic Interstitial
		if(!string.IsNullOrEmpty("support01")) {
			combat.CombatState.HasPowerBuilding = utils.UpgradeUtils.HasTemplateBuild("support01") && !utils.UpgradeUtils.IsCurrentlyBuilding("support01");
			// Boxed 0 passed by ref. The result is unboxed as int, so any handler must leave an
			// int in it; with no handler the size stays 0.
			object queueSize = 0;
			if (units.states.StateDispatcher.instance != null && units.states.StateDispatcher.instance.OnGetSupportQueue != null)
				units.states.StateDispatcher.instance.OnGetSupportQueue(0, ref queueSize);
			combat.CombatState.PowerQueueSize = (int)queueSize;
		}
#endregion
		world.WorldDispatcher.leavingWorld();
		world.UserSerialization.save();
		world.WorldCamera.instance.AdditionalLift = 20;
	}
	
	private void onLeaveWorld()
	{
		leaveWorld();
	}
	
	private void onCommandRankUpdated()
	{
		updateMetaNotif();
	}

	/// <summary>
	/// Without a tutorial target the player goes to the meta map through a fade to "MetaScene2". In
	/// the tutorial the mechs decide: with none available, a notice and a pan to "hangar01" are
	/// shown. Below 75% total health (for example 0.6) a yes/no repair prompt appears. Otherwise
	/// the tutorial battle starts.
	/// </summary>
	private void OnAttack(GameObject button)
	{
		if (!m_exiting && enabled)
		{
			combat.CombatState.TutorialTarget			= null;
			world.Player player							= world.Player.getPlayer(world.UserSerialization.ELocation.Home);

			if (loadIntoMetaMap())
			{
				leaveWorld();
				rendering.FullScreenFade.FadeOut("MetaScene2", 0.4f, true);
			}
			else
			{
				// Repairs are brought up to date first so the available-mech count and health
				// reflect elapsed time.
				player.updateRepairs();
				int mechsAvailable						= player.MechData.getAvailableMechs(false).Count;
				if (mechsAvailable == 0)
				{
					Engine.LayerManager.Current.removeAll();
					Engine.LayerManager.Current.addLayer(new Engine.PopupLayer(Localizer.lookup("notices:illegalAttack_mechsDead"), Engine.PopupLayer.EType.Ok));
					GameObject mechbay							= Engine.ObjectManager.instance.getObject("hangar01", false);
					Engine.LayerManager.Current.addLayer(new world.tutorial.TutorialPanToStructure(mechbay, null, false));
				}
				else
				{
					float health							= player.MechData.getTotalHealthPercent();
					if (health < 0.75f)
					{
						Engine.PopupLayer layer				= new Engine.PopupLayer(Localizer.lookup("notices", "tutorialAttack_mechsDamaged"), Engine.PopupLayer.EType.YesNo, onDamagedMechQuery);
						layer.Header					= Localizer.lookup("notices", "tutorialAttack_mechsDamagedHeader");
						layer.Icon						= "ic_Repair";
						Engine.LayerManager.Current.addLayer(layer);
					}
					else
					{
						leaveWorld();
						setupTutorialBattle();
					}
				}
			}
		}
	}

	/// <summary>
	/// Yes points the player at the hangar with a repair hint; any other answer attacks anyway with
	/// damaged mechs.
	/// </summary>
	private void onDamagedMechQuery(Engine.PopupLayer.EResult result, object data)
	{
		if (result == Engine.PopupLayer.EResult.Yes)
		{
			GameObject mechbay							= Engine.ObjectManager.instance.getObject("hangar01", true);
			Engine.LayerManager.Current.addLayer(new world.ShowMe(mechbay, null, "ui:repairMechs"));
		}
		else
		{
			leaveWorld();
			setupTutorialBattle();
		}
	}

	// social elements
	private void OnSocial()
	{
		world.ui.MapMenuController.Create();
	}
	
	/// <summary>
	/// Opens the inbox only when no other screen is open; closing it rebuilds the social badges.
	/// </summary>
	private void OnLog()
	{
		if (enterScreen(false))
		{
			world.ui.InboxController.Create(m_socialNotifs, onLogClosed);
		}
	}
	
	private void onLogClosed()
	{
		exitScreen();
		onInboxUpdated();
	}
	
	/// <summary>
	/// Rebuilds the badges from the inbox data, disposing the previous instance. For example, 2
	/// defenses, 1 message, 0 system rewards and 1 settings notice give 4 on "0 Main" (0 while the
	/// popup list is open), 3 on "2 Log" and 1 on the settings button.
	/// </summary>
	private void onInboxUpdated()
	{
		if (m_socialNotifs != null)
		{
			m_socialNotifs.dispose();
		}
		m_socialNotifs					= new UI.SocialNotifs(world.UserSerialization.InboxData);
		m_socialNotifs.setNotif("0 Main", m_popupListVisible ? 0 : m_socialNotifs.Defenses + m_socialNotifs.Messages + m_socialNotifs.SysRewards +UI.SettingsController.SettingNotify);
		m_socialNotifs.setNotif("2 Log", m_socialNotifs.Defenses + m_socialNotifs.Messages + m_socialNotifs.SysRewards);
		m_socialNotifs.setNotif("Button Settings", 				UI.SettingsController.SettingNotify);

	}
	
	/// <summary>
	/// Hides the HUD and opens the store, optionally focused on one template; OnMainScreenClosed
	/// brings the HUD back.
	/// </summary>
	private void OnBuildMenu(settings.ObjectTemplate focusObject)
	{
		if (!m_exiting && enabled)
		{
			UI.UIDispatcher.onHideTextBoxes();
			enableHUD(false);
			world.StoreController.CreateStore(OnMainScreenClosed, focusObject);
		}
	}

	private void OnShop()
	{
		OnBuildMenu(null);
	}

	/// <summary>
	/// Keeps the widest object created during world building. Because the comparison is strict, the
	/// first of two equally wide colliders wins; for example, widths 4, 6 and 6 keep the first
	/// object of width 6.
	/// </summary>
	private void onObjectCreated(GameObject obj)
	{
		// find biggest structure size to be used as a starting position
		if (obj.collider != null)
		{
			if (obj.collider.bounds.size.x > m_largestBuilding)
			{
				m_largestBuilding	= obj.collider.bounds.size.x;
				m_startingPosition	= obj.transform.position;
			}
		}
	}
	
	// wait call invoked hud calls.
	private void onShowHUD()
	{
		enableHUD(true);
	}
	
	// wait call invoked hud calls.
	private void onHideHUD()
	{
		enableHUD(false);
	}
	
	/// <summary>
	/// Toggled by the popup list. Opening it zeroes the main badge, and closing it restores
	/// DisplayTotal plus the settings notices.
	/// </summary>
	private void OnSocialWidget()
	{
		m_popupListVisible			= !m_popupListVisible;
		m_socialNotifs.setNotif("0 Main", m_popupListVisible ? 0 : m_socialNotifs.DisplayTotal + UI.SettingsController.SettingNotify);
	}
	
	private void OnMainScreenClosed()
	{
		enableHUD(true);
		updateStoreNotif();
	}

	/// <summary>
	/// Loads the player's current tutorial target as the battle.
	/// </summary>
	private void setupTutorialBattle()
	{
		world.Player player		= world.Player.getPlayer(world.UserSerialization.ELocation.Home);
		settings.Tutorial.InitialTarget	target = settings.Tutorial.getTarget(player.InitialTargets);
		settings.Tutorial.loadTarget(target);
	}
#endregion
#region Utility functions
	/// <summary>
	/// A forced call skips the guard. Otherwise it refuses when a screen is already open or the
	/// scene is exiting. On success it hides the dynamic layer, ends idle, hides inbox and ranges,
	/// and closes chat.
	/// </summary>
	private bool enterScreen(bool force = false)
	{
		if (!force)
		{
			if (m_screenOpen || m_exiting) return false;
		}
		
		m_screenOpen						= true;
		
		utils.NGUIUtils.DynamicLayer.SetActive(false);
		world.WorldDispatcher.onScreenOpened();
		world.WorldDispatcher.idleEnded();

		if (world.WorldDispatcher.instance.OnHideInbox != null) world.WorldDispatcher.instance.OnHideInbox();
		if (world.WorldDispatcher.instance.OnHideRanges != null) world.WorldDispatcher.instance.OnHideRanges(true);
		UI.ChatUIController.Close();
		
		return true;
	}

	/// <summary>
	/// Undoes enterScreen: it shows the dynamic layer and chat again, refreshes hint visibility and
	/// releases inactive NGUI draw calls.
	/// </summary>
	private void exitScreen()
	{
		utils.NGUIUtils.DynamicLayer.SetActive(true);

		combat.Hints.Instance.updateVisibility();

		UIDrawCall.ReleaseInactive();
		showChat();

		m_screenOpen						= false;
	}

	/// <summary>
	/// Does nothing after OnDestroy nulls m_hud. Hiding calls the non-forced enterScreen, which
	/// does nothing when a screen is already marked open.
	/// </summary>
	private void enableHUD(bool active)
	{
		if (m_hud == null) return;

		foreach (GameObject go in m_hudElements)
		{
			go.SetActive(active);
		}
		
		utils.NGUIUtils.DynamicLayer.SetActive(active);
		if (active)	exitScreen();
		else enterScreen();
	}

	private void showSurvey()
	{
		world.Player player		= world.Player.getPlayer(world.UserSerialization.ELocation.Home);
		// The survey is offered from command rank 5 until it has been completed.
		if (player.CommandRank >= 5 && world.ui.SurveyController.SurveyDone == false)
		{
			world.ui.SurveyController.Create();
		}
	}
	
	private void showChat()
	{
		world.Player player						= world.Player.getPlayer(world.UserSerialization.ELocation.Home);
		// Chat appears only once command rank reaches the alliance unlock rank from settings.
		if (player.CommandRank >= settings.Settings.AllianceUnlockCR)
			UI.ChatUIController.Create();
	}

	private void updateMetaNotif()
	{
		world.Player player						= world.Player.getPlayer(world.UserSerialization.ELocation.Home);
		// The attack badge is only touched after the orb screen step. A notification count of
		// exactly 1 shows "!", and any other count sets the badge to 0.
		if (player.TutorialData.isDone((int)settings.Tutorial.EStep.OrbUnlockedScreenPop))
		{
			metaMap.MetaData md					= metaMap.MetaData.getMetaData(world.UserSerialization.ELocation.Home);
			int notifs							= md.getNotifs();
			if (notifs == 1) m_metaNotif.setValue("!");
			else m_metaNotif.setValue(0);
		}
	}
	
	private void updateStoreNotif()
	{
		world.Player player						= world.Player.getPlayer(world.UserSerialization.ELocation.Home);
		// The store badge is the sum of both news counts; for example, 2 new buildings and 1
		// more-of-a-building give 3.
		int notifNew							= player.NewsData.getCount(world.NewsCategory.NewBuilding);
		int notifReplicate						= player.NewsData.getCount(world.NewsCategory.MoreOfABuilding);
		m_storeNotif.setValue(notifNew + notifReplicate);
	}
	
	private void updateWallButton()
	{
		world.Player player						= world.Player.getPlayer(world.UserSerialization.ELocation.Home);

		// Shows the "1 Chat" HUD entry from command rank 3 and always hides its badge.
		Transform chat							= utils.UnityUtils.getTransform(m_hud, "1 Chat");
		chat.gameObject.SetActive(player.CommandRank >= 3);
		Transform badge							= utils.UnityUtils.getTransform(chat.gameObject, "Badge");
		badge.gameObject.SetActive(false);
	}

	private void updateMetaScripts(float time)
	{
		// Meta scripts stop updating once leaveWorld has run.
		if (m_exiting) return;
		metaMap.MetaMapScript.Update(time);
	}

	private void updateAttackButton()
	{
		GameObject obj							= GameObject.Find("Button Attack");
		Transform sprite						= utils.UnityUtils.getTransform(obj, "Sprite Icon");
		UISprite uiSprite						= sprite.GetComponent<UISprite>();
		// The attack button shows the map icon and label when the meta map is allowed, and the
		// attack icon otherwise.
		if (loadIntoMetaMap())
		{
			uiSprite.spriteName					= "ic_Map";
			utils.NGUIUtils.setLabel(obj, "Label", Localizer.lookup("ui:world_Map"));
		}
		else
		{
			uiSprite.spriteName					= "ic_Attack";
			utils.NGUIUtils.setLabel(obj, "Label", Localizer.lookup("ui:world_Attack"));


			// force list reset
			obj.SetActive(false);
			obj.SetActive(true);
		}
	}

	private void updateBuildMenuButton()
	{
		world.Player player						= world.Player.getPlayer(world.UserSerialization.ELocation.Home);
		// Until the build menu step is done, the shop button and the "0 Main" popup are hidden.
		if (!player.TutorialData.isDone((int)settings.Tutorial.EStep.BuildmenuUnlocked))
		{
			GameObject buttonShop				= GameObject.Find("Button Shop");
			buttonShop.SetActive(false);
			Transform HUD						= utils.UnityUtils.getTransform(utils.NGUIUtils.HUD, "0 Main");
			HUD.gameObject.SetActive(false);
		}
	}

	private void updateHangarButton()
	{
		world.Player player				        = world.Player.getPlayer(world.UserSerialization.ELocation.Home);
		// The rigs button stays hidden until the first-win popup step is done.
		if (!player.TutorialData.isDone((int)settings.Tutorial.EStep.FirstWinCongratsPop)) {
			Transform Button_Rig		= utils.UnityUtils.getTransform(utils.NGUIUtils.HUD, "Button Rigs");
			Button_Rig.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// True only when the player has no tutorial target left; it decides between the meta map and a
	/// tutorial battle.
	/// </summary>
	private bool loadIntoMetaMap()
	{
		world.Player player						= world.Player.getPlayer(world.UserSerialization.ELocation.Home);

		settings.Tutorial.InitialTarget	target = settings.Tutorial.getTarget(player.InitialTargets);
		if (target != null)
		{
			return false;										// in tutorial, not allowed
		}

		return true;												// allowed attack
	}

	private void onMenuButton(object data)
	{
		// The hardware menu opens settings only while the HUD root is showing.
		if (!(m_hud == null || m_hudElements == null) && m_hudElements[0].activeSelf)
		{
			onSettingsClicked();
		}
	}

	private void onSettingsClicked()
	{
		if (!m_exiting)
		{
			enableHUD(false);
			UI.SettingsController.create(onSettingsClosed);
		}
	}

	/// <summary>
	/// A null layer manager means the scene was destroyed while settings were open, so nothing is
	/// refreshed. Otherwise it brings back the HUD and the starting layer and refreshes the badges
	/// the settings may have changed.
	/// </summary>
	private void onSettingsClosed()
	{
		if (m_layerManager != null)
		{
			enableHUD(true);
			setStartingLayer();
			m_socialNotifs.setNotif("0 Main", m_popupListVisible ? 0 : m_socialNotifs.DisplayTotal +UI.SettingsController.SettingNotify);
			m_socialNotifs.setNotif("Button Settings", 				UI.SettingsController.SettingNotify);
		}
	}

	private void onCommandRankClicked()
	{
		// The rank upgrade screen opens only when LevelChooseController allows it.
		if (world.ui.LevelChooseController.allowPlayerToUpgradeCommandRank())
		{
			onUpgradeRank();
		}
	}
	
	private void onButtonRigsClicked()
	{
		world.WorldDispatcher.onScreenOpened();
		// Notifies the dispatcher that a screen opened, then opens the hangar, without going
		// through enterScreen.
		units.states.structure.HangarState.openHangar();
	}
	
	private void onButtonLevelsClicked()
	{
		// Both this and the campaign handler hide the HUD and replace all current layers;
		// onRankUpgraded restores the scene.
		if (!m_exiting && enabled)
		{
			enableHUD(false);
			Engine.LayerManager.Current.removeAll();
			Engine.LayerManager.Current.addLayer(new world.ui.LevelLayer(onRankUpgraded));
		}
	}
	
	private void onButtonSaveMapClicked()
	{
		world.UserSerialization.save();
	}

	private GameObject camBtn;
	private void onButtonCampaignClicked()
	{
		if(!m_exiting && enabled)
		{
			enableHUD(false);
			Engine.LayerManager.Current.removeAll();
			Engine.LayerManager.Current.addLayer(new world.ui.BlinkRigCampaingnLayer(onRankUpgraded));
		}
	}

	/// <summary>
	/// Opens the alliance screen only when the player info UI accepts the click and the screen is
	/// not already open.
	/// </summary>
	private void onAllianceClicked()
	{
		if (UI.PlayerInfoUI.allianceClicked())
		{
			if (!world.ui.AllianceScreenController.Opened)
			{
				onAlliance();
			}
		}
	}

	/// <summary>
	/// Forced, so it opens even while another screen is marked open. The layers are cleared and the
	/// dispatcher's data is passed to the screen.
	/// </summary>
	private void onAlliance(object data = null)
	{
		enterScreen(true);
		m_layerManager.removeAll();
		
		world.ui.AllianceScreenController.Create(onAllianceScreenClosed, data);
	}

	private void onLeaderboardsClicked()
	{
		if (enterScreen(false))
		{
			m_layerManager.removeAll();
			world.ui.LeaderboardsController.Create(onAllianceScreenClosed);
		}
	}

	private void onDisplayPromo(object data)
	{
		if (enterScreen(false))
		{
			m_layerManager.removeAll();
			world.ui.PromoIntroController.Create(data as Platform.Promotion, onGenericScreenClosed);
		}
	}
	
	/// <summary>
	/// Also the close callback for leaderboards. When the scene still exists it closes the screen,
	/// restarts the layers and refreshes the alliance buttons.
	/// </summary>
	private void onAllianceScreenClosed()
	{
		if (m_layerManager != null)
		{
			exitScreen();
			setStartingLayer();
			UI.PlayerInfoUI.updateAllianceButtons();
		}
	}
	
	private void onGenericScreenClosed()
	{
		if (m_layerManager != null)
		{
			exitScreen();
			setStartingLayer();
		}
	}
	
	private void showPendingGift()
	{
		// The HUD stays hidden while gifts show; the gifts controller is given no close callback
		// here.
		enableHUD(false);
		world.ui.ShowGiftsController.Create();
	}

	/// <summary>
	/// Called when the rank celebration closes: it restores the HUD and the starting layer and
	/// refreshes the store badge, since a new rank can unlock buildings.
	/// </summary>
	private void onLevelupPopupClosed()
	{
		enableHUD(true);
		setStartingLayer();
		updateStoreNotif();
	}
	
	private void onUpgradeRank()
	{
		if (!m_exiting && enabled)
		{
			enableHUD(false);
			Engine.LayerManager.Current.removeAll();
			Engine.LayerManager.Current.addLayer(new world.ui.UpgradeRankLayer(onRankUpgraded));
		}
	}
	
	/// <summary>
	/// During the orb unlock step, a repair re-runs setStartingLayer. If an object info layer is
	/// open it is deferred through WAIT_FOR_SCREEN_CLOSE, which updateTutorial checks every frame.
	/// With the HUD hidden, nothing happens.
	/// </summary>
	private void onMechRepaired(object id)
	{
		world.Player player						= world.Player.getPlayer(world.UserSerialization.ELocation.Home);
		if (player.TutorialData.hasPending((int)settings.Tutorial.EStep.TheOrbUnlock))
		{
			if (world.ui.ObjectTemplateInfoLayer.ACTIVE)
			{
				world.tutorial.TutorialManager.WAIT_FOR_SCREEN_CLOSE	= true;
			}
			else if (m_hudElements[0].activeSelf)
			{
				setStartingLayer();
			}
		}
	}

	/// <summary>
	/// A success shows the celebration for the new command rank and leaves the HUD to
	/// onLevelupPopupClosed. A failure restores the HUD and layers at once. Either way the campaign
	/// button is re-evaluated.
	/// </summary>
	private void onRankUpgraded(bool success)
	{
		// always on response from layers.
		if (success)
		{
			int commandRank				= world.Player.getPlayer(world.UserSerialization.ELocation.Home).CommandRank;
			world.ui.CommandRankCelebrationController.Create(commandRank, onLevelupPopupClosed);
		}
		else
		{
			enableHUD(true);
			setStartingLayer();
		}

		if (UI.PromoData.blinkRig != null)
			camBtn.SetActive(false == world.Player.getPlayer(world.UserSerialization.ELocation.Home).BlinkRigUnlocked 
						  && UI.PromoData.blinkRig.Available());
	}
	
	// Resources granted from the inbox: the player gets them up to the storage caps (the claim's
	// popup tells that what is over them is lost).
	private void onResourcesUpdated(object data)
	{
		// A cap of 0 or less means no limit. Otherwise the grant is cut to the room left: a cap of
		// 1000 with 900 stored and 300 granted adds 100, and 1000 stored adds 0, since Mathf.Max
		// keeps the room from going negative.
		int[] resources							= (int[])data;
		int[] caps								= settings.Settings.calculateResourceCaps();
		world.Player player						= world.Player.getPlayer(world.UserSerialization.ELocation.Home);
		for (int i = 0; i < resources.Length; i++)
		{
			int room							= caps[i] > 0 ? Mathf.Max(0, caps[i] - player.getResource(i)) : resources[i];
			player.updateResources(i, Mathf.Min(resources[i], room), world.Player.EUpdateResourcesContext.Gift, null);
		}
	}

	private void onInvalidLocation()
	{
		setObjectInvalidLocation(true);
	}
	
	private void onValidLocation()
	{
		setObjectInvalidLocation(false);
	}

	/// <summary>
	/// Disables or enables the listed buttons, looking each one up in the HUD first and then in
	/// Windows; names found in neither are skipped.
	/// </summary>
	private void setObjectInvalidLocation(bool invalid)
	{
		if (utils.NGUIUtils.HUD != null)
		{
			string[]	list	= new string[] {
				"Button Shop",
				"Button Attack",
				"0 Main",
				"CommandRank Button",
				"Button Leaderboards",
				"Button Alliance",
				"Button Rigs",
			};
			
			foreach (string component in list)
			{
				Transform grid	= utils.UnityUtils.getTransform(utils.NGUIUtils.HUD, component);
				if (grid == null)
				{
					grid		= utils.UnityUtils.getTransform(utils.NGUIUtils.Windows, component);
				}
				if (grid != null)
				{
					UIButton button	= grid.GetComponent<UIButton>();
					button.isEnabled= !invalid;
				}
			}
			
			// When disabling while the popup grid is open with "0 Main" toggled on, the toggle is
			// flipped and clicked so the list closes.
			if (invalid)			// reset popup toggle
			{
				Transform popup		= utils.UnityUtils.getTransform(utils.NGUIUtils.HUD, "Popup List");
				Transform popuplist	= utils.UnityUtils.getTransform(popup.gameObject, "Grid");
				if (popuplist.gameObject.activeSelf)
				{
					Transform toggle	= utils.UnityUtils.getTransform(popup.gameObject, "0 Main");
					if (toggle != null)
					{
						UIToggle btn	= toggle.gameObject.GetComponent<UIToggle>();
						if (btn != null)
						{
							if (btn.value)
							{
								btn.value	= !btn.value;
								utils.UnityUtils.clickButton(popup.gameObject, "0 Main");
							}
						}
					}
				}
			}
		}
	}

	private void addDefenseRewards()
	{
		world.Player player			= world.Player.getPlayer(world.UserSerialization.ELocation.Home);
		// Builds the UI for the player's pending defense rewards; only called on the normal
		// startup path, not on a url replay.
		player.Rewards.createUI();
	}

	private void updateTutorial()
	{
		// Completes the deferral set by onMechRepaired: once the info layer closes, the flag is
		// cleared and setStartingLayer runs.
		if (world.tutorial.TutorialManager.WAIT_FOR_SCREEN_CLOSE)
		{
			if (!world.ui.ObjectTemplateInfoLayer.ACTIVE)
			{
				world.tutorial.TutorialManager.WAIT_FOR_SCREEN_CLOSE	= false;
				setStartingLayer();
			}
		}
	}

	private void onAllianceChanged()
	{
		// Fires on every alliance change, but the handler only detaches once the player's alliance
		// has loaded.
		if (world.alliance.Alliance.PlayerAlliance != null)
		{
			world.alliance.Alliance.onAllianceChanged -= onAllianceChanged;
			UI.PlayerInfoUI.updateAllianceButtons();
		}
	}
#endregion
}
