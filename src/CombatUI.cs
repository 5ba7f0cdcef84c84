/*
 * Drives the combat HUD for live and replayed battles. Start looks up named scene objects and
 * builds the sub-panels: target panel, timer, reinforcements, tips and support powers. It also
 * subscribes to combat and UI dispatcher events. Each frame, Update ticks the timer and support
 * powers unless the phase is Frozen, redraws the damage bar when its value changes, and applies
 * ability-button status flags when AbilitySpriteDirty is set. Loot events refresh the resource
 * labels and sliders against their caps. The static Instance lives from Start to OnDestroy, which
 * undoes every subscription and disposes the panels.
 */
using combat;
using utils;
using settings;
using System.Collections.Generic;
using System;
using UnityEngine;
using world;
using Engine;
using net;
using UI;

public class CombatUI : MonoBehaviour {
  /// <summary>
  /// Bit flags combined in AbilityButton.Status and decoded in Update. DEAD is checked first and
  /// overrides the other flags.
  /// </summary>
  public const int ACTIVE = 1 << 0;
  public const int COUNTDOWN = 1 << 1;
  public const int DISABLED = 1 << 2;
  public const int DEAD = 1 << 3;

  /// <summary>
  /// Keyed by ability id and filled through setAbilityButton.
  /// </summary>
  public Dictionary<int, combat.AbilityButton> AbilityButtonScripts;
  /// <summary>
  /// Set from outside; Update handles it once and clears it.
  /// </summary>
  public bool AbilitySpriteDirty;
  public UIGrid AbilityGrid;

  private combat.TargetPlayerPanel m_targetPanel;
  private combat.CombatTimer m_timer;
  private combat.ReinforcementUI m_reinforcementUI;
  private UILabel m_scoreLabel;
  private UIProgressBar m_damageSlider;
  private UILabel m_damageLabel;
  /// <summary>
  /// Starting at -1 makes the first Update draw the bar and label, unless DamagePercent is exactly
  /// -1.
  /// </summary>
  private float m_damage = -1;
  private UI.PlayerInfoUI m_playerInfo;

  /// <summary>
  /// Indexed by resource number: 0 is phazon, 1 is credits, and slot 2 is null. Resource 2
  /// therefore updates only the target panel.
  /// </summary>
  private UILabel[] m_resourceLabels;
  private UISlider[] m_resourceSliders;

  private zonewar.ZoneWarCombatUI m_zoneWarUI;
  private world.ui.Tip m_tips;
  private combat.MechSelection m_mechSelection;
  private combat.SupportPowersUI m_supportPowers;

  /// <summary>
  /// These stay null in replay, where the Resources panel is hidden and m_resourceLabels is never
  /// filled.
  /// </summary>
  private int[] m_startingResources = null;
  private int[] m_maxResources = null;

  private GameObject m_hud;
  private GameObject m_scoreText;
  private GameObject m_abilities;
  private GameObject[] m_hudElements;
  private int m_score;
  /// <summary>
  /// Once set, onShow no longer brings the HUD back.
  /// </summary>
  private bool m_uiHidden = false;
  /// <summary>
  /// Set when a tutorial hides the timer, so that charge-ups play before the phase becomes Active.
  /// It is cleared the first time a charge-up plays while Active.
  /// </summary>
  private bool m_abilityChargeupOverride = false;

  public static CombatUI Instance = null;
  public static Transform ScoreTransform {
    get {
      return null;
    }
  }

  /// <summary>
  /// Requested and applied visibility are kept apart. showAbilities only records the request, and
  /// Update touches the objects only when the two differ.
  /// </summary>
  private bool m_abilitiesActive = true;
  private bool m_abilitiesState = true;
  public void showAbilities(bool active) {
    m_abilitiesActive = active;
  }

  private void Start() {
    Instance = this;
    useGUILayout = false;

    // In replay, the player info panel is shown and support powers are built non-interactable. In
    // live combat the player panel is hidden and support powers are built later, in onCombatStart.
    bool replay = (CombatState.Mode == CombatState.EMode.Replay);
    this.AbilityButtonScripts = new Dictionary<int, AbilityButton>();
    m_mechSelection = new MechSelection();

    // Subscribed before the labels exist. The loop further down seeds all three resources by hand
    // once the labels and target panel are ready.
    CombatState.instance.CombatResources.OnResourceLootUpdate += onResourceLootUpdated;

    
    m_abilities = GameObject.Find("Abilities");
    AbilityGrid = m_abilities.GetComponentInChildren<UIGrid>();
    AbilityGrid.hideInactive = false;
    AbilityGrid.gameObject.SetActive(false);
  
    m_hud = GameObject.Find("HUD");
    GameObject tipsLabel = GameObject.Find("Label Tips");
    GameObject mechMisc = GameObject.Find("Mechs");
    Transform playerRoot = UnityUtils.getTransform(m_hud, "Player");
    if (replay) {
      m_playerInfo = new UI.PlayerInfoUI(playerRoot.gameObject);


      initSupportPowers(false);

    }
    else {
      playerRoot.gameObject.SetActive(false);
    }
    
    // enableHUD and onShowAbilities walk this array and find the abilities object by its name
    // "Abilities".
    List<GameObject> hudElements = new List<GameObject>();
    hudElements.Add(m_hud);
    hudElements.Add(GameObject.Find("Timer"));
    hudElements.Add(mechMisc);
    hudElements.Add(m_abilities);
    m_hudElements = hudElements.ToArray();

    Player player = Player.getPlayer(UserSerialization.ELocation.Home);
    // Tips are built only once tutorial step 1 is done; otherwise the tips label is hidden.
    if (player.TutorialData.isDone(1)) {
      m_tips = new world.ui.Tip(tipsLabel);
    }
    else {
      tipsLabel.SetActive(false);
    }
    GameObject resources = GameObject.Find("Resources");
    if (replay) {
      resources.SetActive(false);
    }
    else {
      Transform phazonLabel = UnityUtils.getTransform(resources, "Label PlayerPhazon");
      Transform creditsLabel = UnityUtils.getTransform(resources, "Label PlayerCredits");
      m_resourceLabels = new UILabel[] {
        phazonLabel.GetComponent<UILabel>(),
        creditsLabel.GetComponent<UILabel>(),
        null
      };
      Transform[] resourceBars = new Transform[] {
        UnityUtils.getTransform(resources, "Phazon"),
        UnityUtils.getTransform(resources, "Credits")
      };
      m_resourceSliders = new UISlider[] {
        resourceBars[0].GetComponentInChildren<UISlider>(),
        resourceBars[1].GetComponentInChildren<UISlider>(),
        null
      };

      // The post-increments read getResource(0) and then getResource(1). The third resource starts
      // at 0.
      int tmp = 0;
      m_startingResources = new int[] { player.getResource(tmp++), player.getResource(tmp++), 0 };
      m_maxResources = settings.Settings.calculateResourceCaps();
      // Ensure visual consistency when max is less than current due to immediate issuance of loot cap override
      for (int i = 0; i < 2; ++i) {
        // Example: with a cap of 1000 and a starting amount of 1200, the cap becomes 1200. The
        // label then shows 1200 rather than being cut to 1000.
        m_maxResources[i] = Mathf.Max(m_maxResources[i], m_startingResources[i]);
      }
    }


    // A replay watched by the defender's own account gets the InvadedPlayerPanel, which shows
    // losses. Everyone else gets the plain target panel.
    if (replay && net.CYTATEC.instance.getUserId().Equals(CombatState.TargetUserId)) {
      m_targetPanel = new combat.InvadedPlayerPanel(CombatState.AttackerWon == CombatState.AttackerWonState.Won);
    }
    else {
      m_targetPanel = new combat.TargetPlayerPanel();
    }
    // Must run before the resource loop below, which calls setResources on this panel.
    m_targetPanel.init();
    Transform reinforcementsRoot = UnityUtils.getTransform(m_hud, "Reinforcements");
    
    m_reinforcementUI = new combat.ReinforcementUI(reinforcementsRoot);
    
    GameObject scoreText = GameObject.Find("Label_HitsCounter");
    m_scoreText = GameObject.Find("Label_HitsText");
    m_scoreLabel = scoreText.GetComponent<UILabel>();
    m_scoreLabel.enabled = false;
    m_scoreText.SetActive(false);
    // Seeds labels and sliders for resources 0 to 2 with the current loot.
    for (int resource = 0; resource < 3; resource++) {
      onResourceLootUpdated(resource);
    }

    // Init timer
    GameObject label = GameObject.Find("Label Timer");
    GameObject header = GameObject.Find("Label TimerHeader");
    GameObject titleFlash = utils.UnityUtils.getTransform(NGUIUtils.HUD, "Screen Flash").gameObject;
    settings.Tutorial.InitialTarget target = Tutorial.getTarget(player.InitialTargets);
    // On this branch m_timer stays null, so CombatTime returns 0 and Update skips the timer.
    if (target != null && target.HideCombatTimer) {
      // Combat is going to last forever until they change the tutorial to show it and/or have a time mechanism.
      m_abilityChargeupOverride = true;
      label.SetActive(false);
      header.SetActive(false);
      titleFlash.SetActive(false);
    }
    else {
      this.m_timer = new combat.CombatTimer(label, titleFlash);
      // Don't use label as it might resize and override header
      NGUIUtils.setLabel(header.transform.parent.gameObject, "Label TimerHeader", Localizer.lookup("ui:combat_timer", null));
    }

    // Init Damage bar
    GameObject damageRoot = GameObject.Find("ScoreBar");
    m_damageSlider = damageRoot.GetComponent<UIProgressBar>();
    m_damageLabel = damageRoot.GetComponentInChildren<UILabel>();

    // The zone war UI exists only for alliance war attacks and counterattacks. Other battles hide
    // the combo meter instead.
    if (CombatState.Type == CombatState.EType.AllianceWar_Attack || CombatState.Type == CombatState.EType.AllianceWar_CounterAttack) {
      m_zoneWarUI = new zonewar.ZoneWarCombatUI();
    }
    else {
      GameObject comboMeter = GameObject.Find("ComboMeter");
      comboMeter.SetActive(false);
    }
    UnityUtils.getTransform(NGUIUtils.HUD, "Button Speed").gameObject.SetActive(CombatState.Mode == CombatState.EMode.Replay);

    // Runs the handler with a zero delta to start m_score through the MaxBattlePoints clamp before
    // live events arrive.
    onGainXP(null, 0);
    CombatDispatcher.instance.OnGainXP += onGainXP;

    bool showUI = true;
    if (target != null && target.HideUI) {
      showUI = false;
    }
    else if (replay) {
      // The defender watching their own replay gets the UI hidden.
      showUI = (CombatState.TargetUserId != net.CYTATEC.instance.getUserId());
    }
    // A hidden UI also sets m_uiHidden, so later OnShowHud events leave the HUD off.
    if (!showUI) {
      m_uiHidden = true;
      resources.SetActive(false);
    }
    // In live combat, the quit button is removed whenever the tutorial forbids leaving combat.
    if (!replay && !world.tutorial.TutorialManager.allowCombatExit()) {
      Transform quit = UnityUtils.getTransform(NGUIUtils.HUD, "Button Quit");
      quit.gameObject.SetActive(false);
    }
    UIDispatcher.Instance.OnHideHud += onHide;
    UIDispatcher.Instance.OnShowHud += onShow;

    UIDispatcher.Instance.OnShowAbilities += onShowAbilities;

    CombatDispatcher.instance.OnStart += onCombatStart;
  }

  public void InitForCombat() {
    m_targetPanel.initForCombat();
  }

  /// <summary>
  /// Returns the elapsed time the timer records when combat completes. It returns 0 before
  /// completion or when no timer exists.
  /// </summary>
  public float CombatTime() {
    if (m_timer != null) {
      return m_timer.time();
    }
    return 0.0f;
  }

  public AbilityButton setAbilityButton(int id, GameObject button) {
    // Reuses an existing AbilityButton on the object or adds one, replacing any entry for that id.
    // Replays mute its sounds.
    this.AbilityButtonScripts[id] = button.GetComponent<AbilityButton>() ?? button.AddComponent<AbilityButton>();
    if (CombatState.Mode == CombatState.EMode.Replay) {
      this.AbilityButtonScripts[id].toggleSoundComponents(false);
    }
    return this.AbilityButtonScripts[id];
  }

  /// <summary>
  /// Turns on the button whose key equals id and turns off all the rest. An unknown id turns them
  /// all off.
  /// </summary>
  public void setAbilityToggle(int id) {
    foreach (var script in this.AbilityButtonScripts) {
      script.Value.toggleButton(script.Key == id);
    }
  }

  public void playAbilityChargeUp(int id) {
    bool inCombat = CombatState.PhaseState == CombatState.EPhaseState.Active;
    // Example: if the override is set and the phase is not Active, the charge-up plays and the
    // override stays. The first charge-up played while Active clears it.
    if (m_abilityChargeupOverride || inCombat) {
      this.AbilityButtonScripts[id].playChargeUp();
      if (m_abilityChargeupOverride && inCombat) {
        m_abilityChargeupOverride = false;
      }
    }
  }

  public GameObject HUD {
    get { return this.m_hud; }
  }

  public GameObject Abilities {
    get { return this.m_abilities; }
  }

  void initSupportPowers(bool interactable) {
    Transform supportPowers = UnityUtils.getTransform(m_hud, "SupportPowers");
    m_supportPowers = new combat.SupportPowersUI(supportPowers.gameObject, interactable);
    Transform grid = UnityUtils.getTransform(supportPowers.gameObject, "Grid");
    UITable table = grid.GetComponent<UITable>();
    // Asks the table to lay out its children again after the support powers panel has filled it.
    table.repositionNow = true;
  }
  /// <summary>
  /// Only live combat makes support powers interactable. It also re-reads the player's resources at
  /// the moment combat starts and redraws them. Reinforcements are initialised in every mode.
  /// </summary>
  private void onCombatStart() {
    if (CombatState.Mode == CombatState.EMode.Normal) {
      initSupportPowers(true);
      if (m_startingResources != null) {
        Player player = Player.getPlayer(UserSerialization.ELocation.Home);
        m_startingResources[0] = player.getResource(0);
        m_startingResources[1] = player.getResource(1);
        for (int resource = 0; resource < 3; resource++) {
          onResourceLootUpdated(resource);
        }
      }
    }
    m_reinforcementUI.init();
  }
  /// <summary>
  /// Skips the whole frame when no CombatState exists. A Frozen phase pauses only the timer and
  /// support powers; the damage bar and abilities still refresh.
  /// </summary>
  private void Update() {
    if (combat.CombatState.instance == null) {
      return;
    }
    float time = UnityEngine.Time.deltaTime;
    if (CombatState.PhaseState != CombatState.EPhaseState.Frozen) {
      if (m_timer != null) {
        m_timer.update(time);
      }
      if (m_supportPowers != null) {
        m_supportPowers.update(time);
      }
    }

    float damage = CombatState.instance.DamagePercent;
    if (damage != m_damage) {
      m_damageSlider.value = damage;
      // Example: a damage value of 0.456 gives (int)45.6 = 45, so the label reads "45%".
      m_damageLabel.text = ((int)(damage * 100)).ToString() + "%";
      m_damage = damage;
    }

    // Example: status ACTIVE|COUNTDOWN (3) leads to setIsDisabled(false) and
    // setInteractable(false, true). Any status with DEAD set leads to setDead and
    // non-interactable, whatever else is set.
    if (AbilitySpriteDirty) {
      AbilitySpriteDirty = false;
      foreach (var script in AbilityButtonScripts) {
        int status = script.Value.Status;
        bool dead = (status & DEAD) != 0;
        bool disabled = (status & DISABLED) != 0;
        bool countdown = (status & COUNTDOWN) != 0;
        bool active = (status & ACTIVE) != 0;
        AbilityButton button = script.Value;

        if (dead) {
          button.setDead();
          button.setInteractable(false, false);
        }
        else {
          button.setIsDisabled(disabled);
          // Countdown or disabled buttons are not interactable; the negated flags are passed to
          // setInteractable.
          button.setInteractable(!(countdown || disabled), active);
        }
      }
    }

    // Applies the pending abilities visibility to the abilities object, mech selection and
    // reinforcements, then records it as applied.
    if (m_abilitiesActive != m_abilitiesState) {
      m_abilities.SetActive(m_abilitiesActive);
      m_mechSelection.active(m_abilitiesActive);
      m_reinforcementUI.active(m_abilitiesActive);
      m_abilitiesState = m_abilitiesActive;
    }
  }

  private Component getComponent(Type type, string name) {
    Component[] components = NGUIUtils.UiCam.gameObject.GetComponentsInChildren(type);
    if (components != null) {
      foreach (Component component in components) {
        if (component.name == name) {
          return component;
        }
      }
    }
    return null;
  }

  /// <summary>
  /// Undoes the subscriptions made in Start. The CombatState guard covers combat state that is
  /// already gone at teardown.
  /// </summary>
  private void OnDestroy() {
    CombatDispatcher.instance.OnGainXP -= onGainXP;
    if (combat.CombatState.instance != null) {
      combat.CombatState.instance.CombatResources.OnResourceLootUpdate -= onResourceLootUpdated;
    }

    m_mechSelection.dispose();
    m_mechSelection = null;

    if (m_zoneWarUI != null) {
      m_zoneWarUI.dispose();
      m_zoneWarUI = null;
    }

    UIDispatcher.Instance.OnHideHud -= onHide;
    UIDispatcher.Instance.OnShowHud -= onShow;

    UIDispatcher.Instance.OnShowAbilities -= onShowAbilities;

    CombatDispatcher.instance.OnStart -= onCombatStart;

    AbilityButtonScripts.Clear();
    AbilityButtonScripts = null;

    AbilityGrid = null;

    m_targetPanel.dispose();
    m_targetPanel = null;
    if (m_supportPowers != null) {
      m_supportPowers.dispose();
    }
    m_supportPowers = null;
    m_reinforcementUI.dispose();
    m_reinforcementUI = null;
    if (m_playerInfo != null) {
      m_playerInfo.dispose();
      m_playerInfo = null;
    }
    if (m_tips != null) {
      m_tips.dispose();
      m_tips = null;
    }

    m_abilities = null;
    m_resourceLabels = null;
    m_resourceSliders = null;
    Instance = null;
  }

  /// <summary>
  /// The target panel is always told. The player's own label and slider update only when that slot
  /// exists.
  /// </summary>
  private void onResourceLootUpdated(int resource) {
    int lootedByAttacker = CombatState.instance.CombatResources.LootedByAttacker[resource];
    m_targetPanel.setResources(resource);
    if (m_resourceLabels != null && m_resourceLabels[resource] != null) {
      // Example: cap 1000, start 800 and 300 looted give Min(1000, 1100) = 1000, so the slider
      // reads 1.0.
      int adjustedTotal = Mathf.Min(m_maxResources[resource], m_startingResources[resource] + lootedByAttacker);
      string capacity = TextUtils.getResourceString(resource, adjustedTotal);
      m_resourceLabels[resource].text = capacity;
      m_resourceSliders[resource].value = Mathf.Clamp01((float)adjustedTotal / (float)m_maxResources[resource]);
    }
  }

  /// <summary>
  /// Adds scoreDelta and caps the total at MaxBattlePoints. Example: max 100, score 95 and +10 give
  /// 100.
  /// </summary>
  private void onGainXP(string template, int scoreDelta) {
    int max = CombatState.instance.MaxBattlePoints;
    m_score = Mathf.Min(max, m_score + scoreDelta);
  }

  private void onHide() {
    enableHUD(false);
  }
  private void onShow() {
    if (!m_uiHidden) {
      enableHUD(true);
    }
  }

  /// <summary>
  /// Shows only the first HUD element named "Abilities".
  /// </summary>
  private void onShowAbilities() {
    foreach (GameObject element in m_hudElements) {
      if (element.name == "Abilities") {
        element.SetActive(true);
        break;
      }
    }
  }

  /// <summary>
  /// While PlayerAI.TOGGLE_ABILITIES is false, the abilities element is forced off even when the
  /// rest of the HUD is shown.
  /// </summary>
  private void enableHUD(bool active) {
    foreach (GameObject element in m_hudElements) {
      if (!PlayerAI.TOGGLE_ABILITIES && element.name == "Abilities") {
        element.SetActive(false);
      }
      else {
        element.SetActive(active);
      }
    }
  }

}
