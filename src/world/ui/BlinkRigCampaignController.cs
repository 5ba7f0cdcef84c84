  /*
   * Shows a purchase popup for a mech. It blurs the scene behind it, fills localized labels,
   * displays a 3D mech model and wires the close, cancel and confirm buttons. Confirm starts a
   * store purchase. On success it reads the user record again from the server, updates the home
   * player's unlock state, opens an unlock screen and closes. The global back-button handler is
   * replaced in Start and put back in OnDestroy, so popups opened on top of each other restore
   * their handlers in reverse order.
   */
  using System;
  using System.Collections.Generic;
  using UnityEngine;

  using units;
  using utils;
  using settings;
  using UI;

  namespace world.ui
  {
    /// <summary>
    /// Lives on the popup root that Create makes; Unity calls Awake, then Start, then OnDestroy
    /// when onClose destroys the object.
    /// </summary>
    public class BlinkRigCampaignController : MonoBehaviour
    {
      /// <summary>
      /// Blur object made in Awake and disposed in OnDestroy; it lives exactly as long as the
      /// popup.
      /// </summary>
      private GameObject m_blurredBackbuffer;

      private MechTemplate m_mechTemplate;
      private bool m_playSelected;

      /// <summary>
      /// Back handler that was active before Start took over; OnDestroy puts it back.
      /// </summary>
      private Engine.ProcessManager.Callback m_onBackFurther;
      /// <summary>
      /// Raised from onClose with m_success after the popup is scheduled for destruction.
      /// </summary>
      public LevelLayer.OnEvent OnClosed;
      private bool m_success = false;

      /// <summary>
      /// AddComponent runs Awake at once on an active object, so the blur exists before Create
      /// returns; Start runs before the next frame update.
      /// </summary>
      public static void Create()
      {
        GameObject blinkRigCampaignPopup = NGUIUtils.Create ("UI/Game/BlinkRigCampaignPopup", 1);
        BlinkRigCampaignController blinkRigCampaignController = blinkRigCampaignPopup.AddComponent<BlinkRigCampaignController> ();
      }

      private void Awake()
      {
        m_blurredBackbuffer = BlurredBackBufferDeferred.Create(MetaMapManager.NavigationRoot, new Camera[] { utils.NGUIUtils.UiCam });
        // Keeps x and y and sets only the local depth of the blur object to -600.
        m_blurredBackbuffer.transform.localPosition = new Vector3(m_blurredBackbuffer.transform.localPosition.x, m_blurredBackbuffer.transform.localPosition.y, -600);
        BlurredBackBufferDeferred BlurredBackbufferDeferred = m_blurredBackbuffer.GetComponent<BlurredBackBufferDeferred>();
        // The popup itself is left out of the blur so it stays sharp over the blurred scene;
        // adding the main camera blurs the world view as well as the UI.
        BlurredBackbufferDeferred.ExcludeFromBlur(gameObject);
        BlurredBackbufferDeferred.AddCamera(Camera.main);
      }

      private void Start()
      {
        UIWidget widget = gameObject.GetComponent<UIWidget>();
        widget.SetAnchor(NGUIUtils.UiCam.transform);
        useGUILayout = false;
        // With the component disabled, Unity stops calling Update, so the promotion check there
        // does not run unless something enables the component again.
        enabled = false;

        // init labels
        NGUIUtils.setLabel(gameObject, "Label Header", Localizer.lookup("challenges", "blinkRigAdTitle"));
        NGUIUtils.setLabel(gameObject, "Label Body", Localizer.lookup("challenges", "blinkRigAdDesc"));
        // The extra label exists in the prefab for every channel and is shown only for this one
        // channel; it is switched off explicitly in the other case.
        if (Platform.ChannelManager.IsChannel(Platform.ChannelName.jalnonia))
        {
          gameObject.getTransform("Label Jalnonia").gameObject.SetActive(true);
          NGUIUtils.setLabel(gameObject, "Label Jalnonia", Localizer.lookup("challenges", "blinkRigAdDescJalnonia"));
        }
        else
        {
          gameObject.getTransform("Label Jalnonia").gameObject.SetActive(false);
        }

        NGUIUtils.setLabel(gameObject, "Label Cancel", Localizer.lookup("challenges", "buttonCancel"));
        NGUIUtils.setLabel(gameObject, "Label Confirm", Localizer.lookup("challenges", "buttonConfirm"));

        // The close and cancel buttons both lead to onClose, so either way the popup closes with
        // the same cleanup.
        NGUIUtils.setClick(gameObject, "Button Close", onClose);

        Transform lockedLabel = gameObject.getTransform("Label Locked");
        lockedLabel.gameObject.SetActive(false);

        NGUIUtils.setClick(gameObject, "ButtonCancel", onClose);
        NGUIUtils.setClick(gameObject, "ButtonConfirm", onBuy);

        // The model shown is always this one fixed template, whatever the player owns.
        m_mechTemplate = settings.MechTemplate.Templates["mech06_01_03"];

        GameObject rig = createRig(gameObject, m_mechTemplate);

        m_playSelected = m_mechTemplate.SpecialAbility.StartsWith("Dash");

        metaMap.MetaMapDispatcher.sectorOptions ();

        // Saves the current back handler before replacing it; OnDestroy restores this saved value.
        m_onBackFurther = Engine.ProcessManager.onBack;
        Engine.ProcessManager.onBack = onBackButton;

        // Confirm is enabled only while the home player has not unlocked the rig, e.g. already
        // unlocked gives setButtonEnable(..., false).
        NGUIUtils.setButtonEnable(gameObject, "ButtonConfirm", !Player.getPlayer (UserSerialization.ELocation.Home).BlinkRigUnlocked);
      }

      private static void playAnim(object data)
      {
        GameObject playingObject = data as GameObject;

        if (playingObject != null)
        {
          playingObject.playAnimation("Idle02", false);
        }
      }

      private bool canStartChallenge(Player player)
      {
        if (player.CommandRank < 3)
        {
          return false;
        }

        return true;
      }

      /// <summary>
      /// Undoes what Start and onContinue set up: it clears the tutorial window marker, disposes
      /// the blur and restores the saved back handler.
      /// </summary>
      private void OnDestroy()
      {
        NGUIUtils.TUTORIAL_SINGULAR = null;
        BlurredBackBufferDeferred.Dispose(m_blurredBackbuffer);
        m_blurredBackbuffer = null;
        Engine.ProcessManager.onBack = m_onBackFurther;
      }

      private void onContinue()
      {
        if (m_playSelected)
        {
          Engine.ProcessManager.instance.addCallback(1.25f, startAttack);
        }
        else
        {
          Engine.ProcessManager.instance.addCallback(2.0f, startAttack);
        }
        Engine.audio.AudioManager.Instance.queue( "startRigChallenge");

        Transform but = gameObject.getTransform("Button");
        but.gameObject.SetActive(false);

        Engine.audio.AudioManager.Instance.queue( m_mechTemplate.SelectSFX ); 

        NGUIUtils.TUTORIAL_SINGULAR = NGUIUtils.Windows;
      }

      /// <summary>
      /// Destroy is deferred to the end of the frame, so OnDestroy runs after this method and its
      /// restore of m_onBackFurther replaces the default handler set here. OnClosed therefore still
      /// fires while the object exists.
      /// </summary>
      private void onClose()
      {
        Engine.ProcessManager.setOnBack (Engine.ProcessManager.DefaultOnBack);
        Destroy (gameObject);
        Platform.PurchaseManager.QuitBuy();
        if (OnClosed != null)
          OnClosed (m_success);
      }

      /// <summary>
      /// The confirm button is disabled first to block repeated taps. With no product id, or while
      /// a purchase is already in progress, no purchase is started.
      /// </summary>
      private void onBuy()
      {
        gameObject.getTransform("ButtonConfirm").GetComponent<UIButton>().isEnabled = false;
        string productId = Platform.PurchaseManager.MechProductId;
        if (string.IsNullOrEmpty(productId) || Platform.PurchaseManager.busy)
        {
          return;
        }

        // The completion callback is set before buy so that a purchase finishing right away still
        // reaches onBuyComplete.
        Platform.PurchaseManager.MechBuyComplete = onBuyComplete;
        Platform.PurchaseManager.buy(productId);
      }

      /// <summary>
      /// Confirm is re-enabled on every result. A failed purchase leaves the popup open. On success
      /// the button state is checked again from local data and a fresh user record is requested;
      /// onUpdateData handles the reply.
      /// </summary>
      private void onBuyComplete(bool success)
      {
        gameObject.getTransform("ButtonConfirm").GetComponent<UIButton>().isEnabled = true;
        if (success)
        {
          NGUIUtils.setButtonEnable(gameObject, "ButtonConfirm", !Player.getPlayer(UserSerialization.ELocation.Home).BlinkRigUnlocked);
          net.ResponsePromise p = rpc.User.read(net.CYTATEC.instance.getUserId());
          p.onSuccess = onUpdateData;
        }
      }

      /// <summary>
      /// Expects a reply shaped {"data": {"player": P}} and passes P on; a missing key makes the
      /// dictionary indexer throw, and a non-dictionary level makes the as-cast null.
      /// </summary>
      private void onUpdateData(object userData)
      {
        object playerData = (userData as Dictionary<string, object>)["data"] as Dictionary<string, object>;
        playerData = (playerData as Dictionary<string, object>)["player"];

        ((Player.getPlayer(UserSerialization.ELocation.Home) as HomePlayer) as HomePlayer).updateBlinkRigFromServer(playerData);

        // The unlock screen is requested before this popup closes, so onShowUnlock runs from that
        // screen after this controller may already be gone.
        metaMap.BlinkRigUnlockController.CreateScreen(0, onShowUnlock);
        onClose();
      }

      /// <summary>
      /// Opens the progress screen for the mech family, with no extra callbacks.
      /// </summary>
      private void onShowUnlock()
      {
        MechProgressController.Create("mech06_01", null, null);
      }

      /// <summary>
      /// The hardware back button acts the same as the close button.
      /// </summary>
      private void onBackButton(object data)
      {
        onClose();
      }

      private void startAttack(object data)
      {
      }

      /// <summary>
      /// Builds the display mech under the "RigObject" child and places it with a fixed local
      /// transform; the negative x scale mirrors the model. The loadout is applied before
      /// updateDisplayObject refreshes its appearance.
      /// </summary>
      public static GameObject createRig(GameObject gameObject, MechTemplate mechTemplate)
      {
        Vector3 rigScale = Vector3.one;
        Quaternion rigRot = Quaternion.identity;
        Vector3 rigPos = new Vector3(-15f, -248, 0);

        rigScale = new Vector3(-175, 175, 175);
        rigRot = Quaternion.Euler(-20, 160, 2.5f);
        rigPos = new Vector3(-55f, -350, 0);

        Transform rigObject = gameObject.getTransform("RigObject");
        GameObject unitObject = UnitFactory.createDisplayMech(mechTemplate, rigObject.gameObject, 120.0f);
        unitObject.SetLayer(NGUIUtils.LAYER_FOREGROUND);
        // The world position is zeroed, then overridden by the local position set on the next
        // line.
        unitObject.transform.position = Vector3.zero;
        unitObject.transform.localPosition = rigPos;
        unitObject.transform.localRotation = rigRot;
        unitObject.transform.localScale = rigScale;
        GameObject rig = unitObject;
        // Update the appearance with our loadout
        MechTemplate.applyLoadout(mechTemplate.Loadout, mechTemplate, unitObject);
        MechTemplate.updateDisplayObject(mechTemplate, unitObject);

        // Configure global spot light LUT based on the current blinkrig's special ability.
        SpecialAbilityTemplate sat = SpecialAbilityTemplate.getTemplate(mechTemplate.SpecialAbility);

        // The LUT index comes from the template of the mech's special ability, so the lighting of
        // the backdrop quad follows that ability.
        Transform quad = gameObject.getTransform("Quad");
        quad.gameObject.SetLUT(sat.LUTIndex);

        return rig;
      }

      /// <summary>
      /// Closes the popup as soon as the promotion reports that it is not available; this runs only
      /// while the component is enabled.
      /// </summary>
      private void Update()
      {
        if(!PromoData.blinkRig.Available()) {
          onClose();
        }
      }
    }
  }
