/*
 * Runs one combat scene from launch to teardown. Static Attack* methods fill CombatState with the
 * target and load a combat scene. Once the component exists, Start initialises subsystems with
 * rendering and Update turned off, then builds the map: world.Creator calls onWorldCreated, then
 * onMapCreationComplete, then the scene loader's completion calls onLoadComplete, which turns
 * Update on and enters the Init phase. Update drives the current Phase. Quit, timer expiry and
 * battleComplete all end in endScreen, which runs once behind m_exiting, reports the result and
 * sets a closing phase. OnDestroy tears everything down unless the application is quitting.
 */
using UnityEngine;

using Engine;
using Engine.audio;

using metaMap;

using settings;
using UI;

using utils;

using combat;
using combat.phase;

using loading;
using rendering;

using world;
using world.alliance;
using world.ui.bubble;

/// <summary>
/// One live instance is reachable through the static fields below; the static accessors read
/// through it.
/// </summary>
public class CombatInstance : MonoBehaviour
{
    /// <summary>
    /// Created only in onLoadComplete, so it stays null if the scene is destroyed before loading
    /// finishes.
    /// </summary>
    private FPSUI    m_fps            = null;
    private AIProcess m_aiProcess     = null;
    /// <summary>
    /// Built in the constructor, so it exists before Awake and Start run.
    /// </summary>
    private EventQueue m_eventQueue   = null;
    /// <summary>
    /// Null until onMapCreationComplete; updateBattle dereferences it without a check.
    /// </summary>
    private LayerManager m_layerManager = null;
    
    //game phases
    private Phase m_currentPhase      = null;
    /// <summary>
    /// Flipped by OnPauseClicked; it has no part in the pause that the exit popup applies.
    /// </summary>
    private bool m_playerPaused       = false;
    /// <summary>
    /// Set once by endScreen and never cleared; quit, timer and battleComplete paths all test it,
    /// so the result is reported at most once per scene.
    /// </summary>
    private bool m_exiting            = false;

    /// <summary>
    /// Read only by updatePauseButton, so a change takes effect the next time that method runs.
    /// </summary>
    public static bool SHOW_PAUSE = false;

    /// <summary>
    /// Null again after OnDestroy; the static accessors dereference it without a check, so they
    /// must not be called outside a live combat scene.
    /// </summary>
    static private CombatInstance instance = null;

    static private bool instanceActive = false;

    /// <summary>
    /// Unity calls this constructor when it creates the component, so the static instance and flag
    /// are set before Awake.
    /// </summary>
    public CombatInstance()
    {
        instance = this;
        instanceActive = true;
        m_eventQueue = new EventQueue();
    }

    static public void AttackLevel(int level)
    {
        // A level battle uses the home player's own name, rank and rating as the target, with
        // int.MaxValue as the target id.
        Player player = Player.getPlayer(UserSerialization.ELocation.Home);
        CombatState.TargetUserId = int.MaxValue;
        CombatState.TargetUserName = net.CYTATEC.instance.getUserName();
        CombatState.TargetCommandRank = player.CommandRank;
        CombatState.TargetRating = player.Rating;
        Levelstate.CombatLevel = level;
        Levelstate.IsLevelCombat = true;
        LoadSceneInstance.LoadScene(LoadSceneInstance.ESceneType.LevelCombat);
    }



    // This is called by the invasion replay notice as well as from a
    // a query of the server after the battle is complete.
    static public void AttackInvasion(int attackerId, int transId)
    {
        // Only the id is known here, so the id string doubles as the name and rank is 0;
        // TargetRating is not written and keeps its earlier value.
        CombatState.Source = 0;
        CombatState.TargetUserId = attackerId;
        CombatState.TargetUserName = attackerId.ToString();
        CombatState.TargetCommandRank = 0;
        CombatState.BattleFromRevenge = System.Convert.ToInt32(CombatState.RevengeState.FROM_REVENGE);
        CombatState.RevengeTransactionKey = transId;
        
        LoadSceneInstance.LoadScene(LoadSceneInstance.ESceneType.Combat);
    }

    static public void AttackSelf(int source)
    {
        // The target is the local user's own id, with rank and rating taken from the home player.
        Player player = Player.getPlayer(UserSerialization.ELocation.Home);
        CombatState.TargetUserId = net.CYTATEC.instance.getUserId();
        CombatState.TargetUserName = net.CYTATEC.instance.getUserName();
        CombatState.TargetCommandRank = player.CommandRank;
        CombatState.TargetRating = player.Rating;
        CombatState.Source = source;
        LoadSceneInstance.LoadScene(LoadSceneInstance.ESceneType.Combat);
    }

    static public void AttackAllianceMember(int source, int memberId)
    {
        Alliance alliance = Alliance.PlayerAlliance;

        // With no alliance or an unlisted member, the method returns and no scene is loaded.
        if (alliance == null)
        {
            return;
        }


        MemberEntry entry = alliance.Members[memberId];

        if (entry == null)
        {
            // The requested member is unlisted. Ignore.
            return;
        }
        // Entering from a Visit mode scene also sets Restarting before the new combat scene loads.
        if (CombatState.Mode == CombatState.EMode.Visit)
        {
            CombatState.Restarting = true;
        }

        CombatState.TargetUserId = memberId;
        CombatState.TargetUserName = entry.Info.Name;
        CombatState.TargetCommandRank = entry.Info.CommandRank;
        CombatState.TargetRating = entry.Info.Rating;
        CombatState.Source = source;
        CombatState.IsAllianceDefenceTest = true;

        LoadSceneInstance.LoadScene(LoadSceneInstance.ESceneType.Combat);
    }

    /// <summary>
    /// Creates and initialises the AI process before Start runs, so OnDestroy can deinit it without
    /// a null check.
    /// </summary>
    private void Awake()
    {
        m_aiProcess = new AIProcess();
        m_aiProcess.init();
        NGUIUtils.Awake();
    }

    private void Start()
    {
        TimeUtils.Reset();
        GPUSkinManager.Initialize();
        // Subsystems are reset for this scene before the map is built; setLights follows these
        // steps and runs before the camera is set up.
        CombatState.Init();
        BarrelRecoils.Init();
        StructureCollapseManager.Init();
        GroupControl.Init();
        Hints.Init();
        NGUIUtils.SceneInit();
        UnityUtils.SceneInit();
        ObjectPool.Init();
        world.WorldGrid.Init();
        BubbleManager.Init();
        ObjectManager.instance.combatInit();
        Tutorial.combatInit();

        setLights();

        WorldCamera.Init();
        WorldInput.Init();
        WallManager.Init(UserSerialization.ELocation.Away);
        rendering.TerrainGridTexture.Init();

        // Rendering and the UI camera stay off until onLoadComplete turns them back on.
        UnityUtils.pauseRendering(true);

        NGUIUtils.UiCam.enabled = false;
        // Update calls m_currentPhase.update without a null check, so it stays disabled until
        // onLoadComplete has set a phase.
        enabled = false;

        LaserManager.Initialize();
        ProjectileManager.Initialize();

        useGUILayout = false;

        // Map creation finishes through callbacks, so Start returns before the map exists.
        createMap();
        updatePauseButton();
    }

	/// <summary>
	/// While the application is in the background, game time is paused; on resume, music is checked
	/// again, with the scout track used in scout mode.
	/// </summary>
	void OnApplicationPause(bool pauseStatus)
	{
        if (!pauseStatus)
        {
            AudioManager.Instance.checkMusic(CombatState.ScoutMode() ? "scoutMusic" : CombatState.getMusic());
        }

        if (pauseStatus)
        {
            TimeUtils.Pause(true);
        }
        else
        {
            TimeUtils.Pause(false);
        }
	}

    void LateUpdate()
    {
        GPUSkinManager.LateUpdate();
    }

    public void updatePauseButton()
    {
        // Shows or hides the HUD child named "Button Pause" to match SHOW_PAUSE.
        UnityUtils.getTransform(NGUIUtils.HUD, "Button Pause").gameObject.SetActive(SHOW_PAUSE);
    }

	void onMapCreationComplete()
    {
        m_layerManager = new LayerManager();
        fx.FXManager.Init();
        WeaponTemplate.InitForCombat();
        MeritTemplate.InitForCombat();

        CombatUI.Instance.InitForCombat();
        // Both subscriptions are removed in OnDestroy.
        CombatDispatcher.instance.OnPlayerQuit += OnQuitClicked;
        CombatDispatcher.instance.OnTimerExpired += onTimerExpired;

        // The handler is attached before OnSceneCreated, so a completion raised during that call
        // still reaches it.
        AsyncSceneLoader.OnLoadComplete += onLoadComplete;
        AsyncSceneLoader.OnSceneCreated();
    }

    private void onLoadComplete()
    {
        // Detaches itself at once, so it runs only once per load.
        AsyncSceneLoader.OnLoadComplete -= onLoadComplete;
        AsyncSceneLoader.loadComplete(CombatState.TargetUserId);

        UnityUtils.pauseRendering(false);
        Resources.UnloadUnusedAssets();
        m_fps = new FPSUI();

        // Enable Update() for gameplay logic
        enabled = true;
        NGUIUtils.UiCam.enabled = true;

        //get started
        setPhase(new Init());

        // Fades in from the fade screen over 0.4 seconds.
        FullScreenFade.FadeIn(0.4f, true);
        
        if (CombatDispatcher.instance.OnCombatLoadComplete != null)
        {
            CombatDispatcher.instance.OnCombatLoadComplete();
        }
    }

    void OnDestroy()
    {
        // When the application is quitting, the teardown below is skipped entirely.
        if (ProcessManager.ApplicationQuitting)
        {
            return;
        }
        
        ProcessManager.setOnBack(null);
        TimeUtils.Reset();

        //wind down the current phase.
        if (m_currentPhase != null)
        {
            m_currentPhase.dispose();
            m_currentPhase = null;
        }

        Player player = Player.getPlayer(UserSerialization.ELocation.Home);
        player.combatEnded();

        DecalManager.Reset();
        PortraitCache.Reset(); 
        
        ObjectManager.instance.deinit();
        
        // m_layerManager is created only in onMapCreationComplete, so destroying the scene before
        // the map finishes loading leaves it null here.
        if (m_layerManager != null)
        {
            m_layerManager.dispose();
            m_layerManager = null;
        }

        // Assumes Awake ran, since m_aiProcess is not checked for null.
        m_aiProcess.deinit();
        m_aiProcess = null;

        m_eventQueue.dispose();
        m_eventQueue = null;

        if (m_fps != null)
        {
            m_fps.dispose();
            m_fps = null;
        }

        GroupControl.Dispose();
        pathing.PathManager.Dispose();
        WorldCamera.Dispose();
        WorldInput.Dispose();
        WorldGrid.Dispose();
        WallManager.Dispose();
        BubbleManager.Dispose();
        rendering.TerrainGridTexture.Dispose();
        CombatState.Dispose();
        BarrelRecoils.Dispose();
        StructureCollapseManager.Dispose();
        Hints.Dispose();

        // Removes the two subscriptions made in onMapCreationComplete.
        CombatDispatcher.instance.OnPlayerQuit -= OnQuitClicked;
        CombatDispatcher.instance.OnTimerExpired -= onTimerExpired;
        
        // From here on Active() returns false, and the static accessors fail because instance is
        // null.
        instance = null;
        instanceActive = false;

        AudioManager.Halt();
        NGUIUtils.Dispose();
        UnityUtils.SceneDispose();
        ObjectPool.Dispose();
        fx.FXManager.Dispose();
        ProjectileManager.Dispose();
        LaserManager.Dispose();
        Platform.MemoryManager.ReleaseSceneAssets();
    }

    /// <summary>
    /// Lets callers test for a live combat scene before using the accessors below.
    /// </summary>
    static public bool Active()
    {
        return instanceActive;
    }

    static public AIProcess AIProcess
    {
        get { return instance.m_aiProcess; }
    }

    static public EventQueue EventQueue
    {
        get { return instance.m_eventQueue; }
    }

    /// <summary>
    /// Returns null until onMapCreationComplete has run.
    /// </summary>
    static public LayerManager LayerManager
    {
        get { return instance.m_layerManager; }
    }
    
    /// <summary>
    /// Public way to end the battle with a win or loss; once the exit has started, calls are
    /// ignored.
    /// </summary>
    public void battleComplete(bool enemyDefeated)
    {
        if (!m_exiting)
        {
            endScreen(enemyDefeated, false, false);
        }
    }
    
    /// <summary>
    /// The scene must contain three objects with these exact names, or setLight fails on a null
    /// object.
    /// </summary>
    private void setLights()
    {
        setLight(GameObject.Find("DirectionalLightFillA"), ClientSettings.CombatLight1);
        setLight(GameObject.Find("DirectionalLightFillB"), ClientSettings.CombatLight2);
        setLight(GameObject.Find("DirectionalLightMain"), ClientSettings.CombatLight3);
    }

    private void setLight(GameObject light, ClientSettings.LightSettings settings)
    {
        // Angle is read as Euler degrees; colour and intensity are copied straight from the
        // settings.
        light.light.transform.rotation = Quaternion.Euler(settings.Angle);
        light.light.color = settings.Color;
        light.light.intensity = settings.Intensity;
    }

    /// <summary>
    /// Advances the battle subsystems by the same time step in a fixed order; ObjectManager.store
    /// runs before m_aiProcess.update, so the AI step works on objects stored in this same tick.
    /// </summary>
    public void updateBattle(float time)
    {
        CombatState.Replay.updateTime(time);

        WorldCamera.instance.update(time);

        //potentially change game state.
        m_layerManager.update(time);

        //run through event queue to cause damage, etc.
        m_eventQueue.execute(time);
		
		//group control
        GroupControl.instance.update(time);

        //update barrel recoils
        BarrelRecoils.Update(time);

        //prepare objects for the server
        ObjectManager.instance.store();

        //let the server run AI.
        m_aiProcess.update(time);
    }

    void Update()
    {
        //update the overall time.
        float elapsedSeconds = GlobalTime.Instance.update(Time.deltaTime);

        //get BattleState updated with time.
        FPS.update(elapsedSeconds);

        //execute the current phase
        m_currentPhase.update(elapsedSeconds, this);
        ProjectileManager.Update(elapsedSeconds);
        StructureCollapseManager.Instance.update(elapsedSeconds);
        world.tutorial.TutorialManager.update(elapsedSeconds);
        Engine.NetworkLossLayer.Update(elapsedSeconds);
    }

    private void createMap()
    {
        // Combat always builds the Away location's world, player and metadata.
        UserSerialization.ELocation source = UserSerialization.ELocation.Away;

        object worldBlob = UserSerialization.GetWorldBlob(source);

        if (worldBlob != null)
        {
            // Player and metadata are loaded before world.Creator starts, so they are in place
            // when the world is created.
            Player.load(UserSerialization.GetPlayerBlob(source), source);
            MetaData.load(UserSerialization.GetMetaBlob(source), source);

            world.Creator.create(CombatState.TargetUserId, source, new world.Creator.OnEvent(onWorldCreated), worldBlob, this);
        } 
        else
        {
            // Without a world blob, no map is created and the load chain never reaches
            // onLoadComplete.
            Logger.Crash("null blob when instantiating combat");
        }
    }

    /// <summary>
    /// Callback from world.Creator.
    /// </summary>
    void onWorldCreated(System.Object worldBlob)
    {
        // Path data is initialised before the world is deserialised; the final argument is false
        // only in Replay mode.
        pathing.PathManager.Init();
        world.WorldSerializer.load(worldBlob, world.UserSerialization.ELocation.Away, !(CombatState.Mode == CombatState.EMode.Replay));
        // Clears the inbox data once the world is loaded, then continues the load chain.
        UserSerialization.InboxData = null;
        onMapCreationComplete();
    }

	/// <summary>
	/// Back-button handler that ignores its data and takes the same path as the quit button.
	/// </summary>
	public void OnBackButton(System.Object data)
	{
        OnQuitClicked();
	}

    private void OnQuitClicked()
    {
        if (!m_exiting)
        {
            // A replay quits at once; any other mode pauses time and asks first, and onExitQuery
            // resumes time if the answer is No.
            if (CombatState.Mode == CombatState.EMode.Replay)
            {
                quitGame();
            }
            else
            {
                TimeUtils.Pause(true);
                PopupLayer popup = new PopupLayer(Localizer.lookup("notices","combat_exitQuery"),
                    PopupLayer.EType.DestructiveYesNo, onExitQuery);
                popup.Header = Localizer.lookup("notices","combat_exitQueryHeader");
                popup.Icon = "ic_DroneUnit";
                // Adds the UI camera to the popup's cameras.
                popup.AdditionalCameras.Add(NGUIUtils.UiCam);
                LayerManager.Current.addLayer(popup);
            }
        }
    }

    /// <summary>
    /// Cycles the replay speed 1, 2, 4, 1; any other value is left unchanged. Time.timeScale is set
    /// to the speed either way, so at speed 2 Unity time runs twice as fast.
    /// </summary>
    private void OnChangeSpeed()
    {
        switch (CombatState.ReplaySpeed)
        {
            case 1:
                CombatState.ReplaySpeed = 2;
                break;
            case 2:
                CombatState.ReplaySpeed = 4;
                break;
            case 4:
                CombatState.ReplaySpeed = 1;
                break;
            default:
                break;
        }

        UnityUtils.getTransform(NGUIUtils.HUD, "Button Speed Label").GetComponent<UILabel>().text = "X" + CombatState.ReplaySpeed;
        Time.timeScale = CombatState.ReplaySpeed;
    }

    /// <summary>
    /// A Yes answer ends the battle as a quit; any other answer unpauses the time paused in
    /// OnQuitClicked.
    /// </summary>
    private void onExitQuery(PopupLayer.EResult result, System.Object data)
    {
        if (result == PopupLayer.EResult.Yes)
        {
            quitGame();
        }
        else
        {
            TimeUtils.Pause(false);
        }
    }

    private void quitGame()
    {
        if (!m_exiting)
        {
            if (CombatDispatcher.instance.OnEnd != null)
            {
                // OnEnd is called with (playerQuit true, timerExpired false) before the result is
                // worked out.
                CombatDispatcher.instance.OnEnd.Invoke(true, false);
            }
            // A quit passes enemyDefeated false, but endScreen still counts a destroyed main hull
            // as success.
            endScreen(false, false, true);
        }
    }

    private void onTimerExpired()
    {
        if (!m_exiting)
        {
            if (CombatDispatcher.instance.OnEnd != null)
            {
                // OnEnd is called with (playerQuit false, timerExpired true).
                CombatDispatcher.instance.OnEnd.Invoke(false, true);
            }
            bool success = false;
            bool attacked = true;

            // With CombatTimer.DEBUG_CHEAT_WIN set, the result becomes success, and outOfTime is
            // passed as false, so the out-of-time sequence is skipped.
            if (CombatTimer.DEBUG_CHEAT_WIN)
            {
                success = true;
                attacked = false;
            }

            endScreen(success, attacked, false);
        }
    }

    /// <summary>
    /// Single exit path. Success is enemyDefeated or MainHullDestroyed, so a battle that times out
    /// or is quit still counts as success if the main hull was destroyed.
    /// </summary>
    private void endScreen(bool enemyDefeated, bool outOfTime, bool quit)
    {
        if (!m_exiting)
        {
            m_exiting = true;
            // Marks the grid as disposing before the result is computed and the layers are
            // removed.
            WorldGrid.instance.Disposing = true;

            TimeUtils.Reset();

            Player player = Player.getPlayer(UserSerialization.ELocation.Home);

            CombatState.instance.complete();

            bool success = ((enemyDefeated) || (CombatState.instance.MainHullDestroyed));

            Debug.Log("-----------------" + enemyDefeated + " " + CombatState.instance.MainHullDestroyed);

            if (CombatDispatcher.instance.OnCombatComplete != null)
            {
                CombatDispatcher.instance.OnCombatComplete();
            }


            player.combatEnded();

            if (m_eventQueue != null)
            {
                // Runs the queue's final execution before merits are settled and layers are
                // removed.
                m_eventQueue.executeFinal();
            }

            MeritTemplate.combatComplete(success);

            // Clears all UI layers, including any open exit popup, before the closing phase is
            // set.
            Engine.LayerManager.Current.removeAll();

            //report the result of the battle

            bool tutorialLoss = false;

            if (CombatState.Mode == CombatState.EMode.Attack)
            {
                // In Attack mode, if tutorial step 1 is unfinished, the battle counts as a
                // tutorial loss. Otherwise, when the battle was not quit and shouldRestartCombat
                // holds, a failure counts as a tutorial loss.
                if (!player.TutorialData.isDone(1))
                {
                    tutorialLoss = true;
                } 
                else if (!quit && CombatState.shouldRestartCombat())
                {
                    tutorialLoss = !success;
                }

                // Picks one report. A tutorial loss that failed gets tutorialLose; a battle whose
                // attack never started gets noSave; otherwise save or nonStoreSave, depending on
                // shouldStoreState. Example: an unfinished tutorial that succeeds has tutorialLoss
                // true but success true, so it reaches save(true, true).
                if (tutorialLoss && !success)
                {
                    combat.CombatComplete.tutorialLose();
                }
                else if (!CombatState.instance.AttackStarted)
                {
                    CombatComplete.noSave();
                }
                else if (CombatState.shouldStoreState())
                {
                    CombatComplete.save(success, tutorialLoss);
                }
                else
                {
                    CombatComplete.nonStoreSave(success);
                }

                Platform.ClientPLog.PVPLog(success ? 1 : 0);
            }

            // True only when DamagePercent equals exactly 1.0.
            bool victory100 = (CombatState.instance.DamagePercent == 1.0f);
            // The TimerExpired phase is used only for a failed, out-of-time battle that the
            // tutorial wants to show. Any tutorial loss, even a successful one, goes to Victory;
            // everything else goes to Complete.
            if (outOfTime && !success && Tutorial.shouldShowOutOfTimeSequence())
            {
                setPhase(new TimerExpired(success, victory100, tutorialLoss));
            }
            else if (tutorialLoss)
            {
                setPhase(new Victory(null));
            }
            else
            {
                setPhase(new Complete(success, victory100));
            }
        }
    }

    private void OnPauseClicked()
    {
        // Each click flips the pause state, so two clicks return to running time.
        m_playerPaused = !m_playerPaused;

        if (m_playerPaused)
        {
            TimeUtils.Pause(true);
        }
        else
        {
            TimeUtils.Pause(false);
        }
    }

    /// <summary>
    /// The old phase is disposed before the new one is initialised; newPhase must not be null,
    /// because init is called on it.
    /// </summary>
    public void setPhase(Phase newPhase)
    {
        //wind down the existing phase
        if (m_currentPhase != null)
        {
            m_currentPhase.dispose();
        }

        //establish the new phase
        m_currentPhase = newPhase;

        //init the new phase
        m_currentPhase.init();
    }
}
