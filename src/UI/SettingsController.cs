/*
 * Builds and runs an in-game settings panel: renaming, gift-code redemption, user ID display,
 * music and effect volume, community and privacy links, and an SDK user-center entry. create loads
 * the panel, adds the controller and stores a close callback. Unity then calls Start, which blurs
 * the scene behind the panel, fills each row and registers the back handler. Rename and gift
 * actions send RPCs whose responses arrive in callbacks; the busy flag blocks a second rename
 * until a response or a dismissed alert clears it. Closing destroys the object after a short
 * delay, and OnDestroy undoes Start's setup and calls the stored callback once.
 */
using Engine;
using Engine.audio;
using daltezo.chat;
using UI;
using rpc;
using BrivoRix.Unity3d;
using UnityEngine;
using System.Collections.Generic;
using net;
using settings;
using global;
using utils;
using world;
using Player = world.Player;


namespace UI {

/**
@ingroup Options
*/
public class SettingsController : MonoBehaviour {
	/// <summary>
	/// Evaluates to 259200.
	/// </summary>
	const int NEWBIE_TIMEFRAME = 3 * 24 * 60 * 60;	// 3 days
	
	private GameObject m_blurredBackBuffer = null;
	
	public delegate void Callback();
	private Callback m_onClosed = null;
	private string m_currentName = null;
	private Notif m_userNotif = null;
	private int m_updates = 0;
	/// <summary>
	/// Static, so a count set through UserNotify stays for later panels; setupAccountTransfer reads
	/// it only while Start is running.
	/// </summary>
	private static int m_userNotify = 0;

	public  static int UserNotify
	{
		set
		{
			m_userNotify = value;
		}
	}

	public static int SettingNotify
	{
		get { return m_userNotify; }
	}

	/// <summary>
	/// Set only when a rename is confirmed; cleared by both RPC outcomes and whenever an alert
	/// banner is dismissed.
	/// </summary>
	private bool m_busy = false;

	private bool m_gcActive = false;


	/// <summary>
	/// The callback is stored before Unity calls Start on the new component, so it is in place by
	/// the time the panel can close.
	/// </summary>
	public static SettingsController create(Callback onClosed) {
		GameObject go = NGUIUtils.Create("UI/Game/Settings");
		SettingsController controller = go.AddComponent<SettingsController>();
		controller.m_onClosed = onClosed;
		NGUIUtils.setTarget(go, go);
		UnityUtils.convertStrings(go);

		return controller;
	}

	/// <summary>
	/// A player can rename once the account is registered or tutorial step 14 is done; otherwise
	/// the rename button is disabled in setupName.
	/// </summary>
	private bool canChangeName() {
		if (CYTATEC.instance.isUserRegistered() == true)
			return true;

		if (Player.getPlayer(world.UserSerialization.ELocation.Home).TutorialData.isDone(14) == true)
			return true;

		return false;
	}

	private void Start() {
		// The blur is built from the main camera only; the tutorial objectives view, if present,
		// goes on the blur's disabled list.
		m_blurredBackBuffer = BlurredBackBufferDeferred.Create(null, new Camera[] { Camera.main });

		GameObject objectivesView = GameObject.Find("TutorialObjectives");
		if(objectivesView != null)
		{
			m_blurredBackBuffer.GetComponent<BlurredBackBufferDeferred>().AddToDisabledList(objectivesView);
		}

		NGUIUtils.setClick(gameObject, "Button Close", onClose);
		NGUIUtils.setLabel(gameObject, "Label Title", Localizer.lookup("ui", "settingsTitle", null));


		setupName();
		setupGift();
		setupUserID();
		setupGoogle();
		setupGameCenter();
		setupFacebook();
		setupAudio();
		setupSocial();

		setupAccountTransfer();

		
		// The setup calls above show and hide rows, so the table is asked to lay itself out again
		// afterwards.
		UITable table = UnityUtils.getTransform(gameObject, "Table").gameObject.GetComponent<UITable>();
		table.repositionNow = true;
        m_updates = 0;

		// Hands the device back button to this panel; OnDestroy restores the default handler.
		ProcessManager.setOnBack(onBackButton);
	}

	private void Update()
	{
		++m_updates;

		// Runs once, on the second frame after Start, so the scroll view resets after the table
		// reposition requested in Start has had a frame to apply.
		if (m_updates == 2)
		{
			Transform scrollView = UnityUtils.getTransform(gameObject, "Account Settings");

			scrollView = UnityUtils.getTransform(scrollView.gameObject, "Scroll View");

			UIScrollView scroll = scrollView.GetComponent<UIScrollView>();
			scroll.ResetPosition();
		}
	}

	private void OnDestroy()
	{
		// During application quit the teardown and the close callback are both skipped.
		if (ProcessManager.ApplicationQuitting)
		{
			return;
		}

		BlurredBackBufferDeferred.Dispose(m_blurredBackBuffer);

		m_blurredBackBuffer = null;

		ProcessManager.setOnBack(ProcessManager.DefaultOnBack);
		
		// Runs once per panel, because the field is cleared straight after the call.
		m_onClosed();
		m_onClosed = null;
	}

	private void setupName() {
		// username settings
		Transform tableRow = UnityUtils.getTransform(gameObject, "Username Settings");
		Transform row = UnityUtils.getTransform(gameObject, "Username");
		m_currentName = PlayerPrefs.GetString("name");
		NGUIUtils.setLabel(row.gameObject, "Label Header", Localizer.lookup("ui", "settingsNameLabel", null));
		NGUIUtils.setLabel(row.gameObject, "Label Name", m_currentName);
		// A locked player still sees the current name, but the button's collider is off and its
		// icon hidden, so it takes no clicks.
		if (canChangeName() == false) {
			row = UnityUtils.getTransform(row.gameObject, "Button");
			row.collider.enabled = false;
			row = UnityUtils.getTransform(row.gameObject, "Sprite Icon");
			row.gameObject.SetActive(false);
		} else {
			NGUIUtils.setClick(tableRow.gameObject, "Button", onRename);
		}
		NGUIUtils.setLabel(tableRow.gameObject, "Label Title", Localizer.lookup("ui", "settingsNameTitle", null));
		row = UnityUtils.getTransform(UnityUtils.getTransform(tableRow.gameObject, "Username").gameObject, "Label Name");
		UIInput input = row.GetComponent<UIInput>();
		// The current name is shown as the input's placeholder, and the input is capped at the
		// same maximum length that onRename checks.
		input.defaultText = m_currentName;
		input.hideInput = false;
		input.characterLimit = Settings.MaxNameLength;

		row = UnityUtils.getTransform(tableRow.gameObject, "Button");
		NGUIUtils.setLabel(row.gameObject, "Label Header", Localizer.lookup("ui", "settingsRenameLabel", null));
		NGUIUtils.setLabel(row.gameObject, "Label Cost", Settings.RenameCost.ToString());
	}

	private void setupGift() {
		// gift settings
		Transform tableRow = UnityUtils.getTransform(gameObject, "Gift Get");
		Transform row = UnityUtils.getTransform(gameObject, "Gift");
		NGUIUtils.setLabel(row.gameObject, "Label Header", Localizer.lookup("ui", "giftRowLabel", null));
		NGUIUtils.setLabel(row.gameObject, "Label Name", string.Empty);
		NGUIUtils.setClick(tableRow.gameObject, "Button", onCheckGift);
		NGUIUtils.setLabel(tableRow.gameObject, "Label Title", Localizer.lookup("ui", "giftRowLabel", null));
		row = UnityUtils.getTransform(UnityUtils.getTransform(tableRow.gameObject, "Username").gameObject, "Label Name");
		UIInput input = row.GetComponent<UIInput>();
		input.defaultText = string.Empty;
		input.hideInput = false;
		row = UnityUtils.getTransform(tableRow.gameObject, "Button");
		NGUIUtils.setLabel(row.gameObject, "Label Header", Localizer.lookup("ui", "hintInputGiftCode", null));
		NGUIUtils.setLabel(row.gameObject, "Label Cost", Localizer.lookup("ui", "ok", null));
	}

	private void setupUserID() {
		Transform tableRow = UnityUtils.getTransform(gameObject, "UserID");
		NGUIUtils.setLabel(tableRow.gameObject, "Label Header", Localizer.lookup("ui", "settingsUserIdLabel", null));
		NGUIUtils.setLabel(tableRow.gameObject, "Label", CYTATEC.instance.getUserId().ToString());
	}
	
	private void setupMap() {
		Transform tableRow = UnityUtils.getTransform(gameObject, "Map");
		NGUIUtils.setClick(tableRow.gameObject, "Button", onMapClicked);
		tableRow = UnityUtils.getTransform(tableRow.gameObject, "Button");
		NGUIUtils.setLabel(tableRow.gameObject, "Label", Localizer.lookup("ui", "settingsMapLabel", null));
	}
	
	private void setupGameCenter() {
		Transform tableRow = UnityUtils.getTransform(gameObject, "GameCenter");
		tableRow.gameObject.SetActive(false);
	}

	private void setupGoogle() {
		Transform tableRow = UnityUtils.getTransform(gameObject, "Google");
		Transform playTable = UnityUtils.getTransform(gameObject, "GPlay");
		tableRow.gameObject.SetActive(false);
		playTable.gameObject.SetActive(false);
	}

	private void setupFacebook() {
		Transform tableRow = UnityUtils.getTransform(gameObject, "Facebook");
		tableRow.gameObject.SetActive(false);
	}

	private void setupAudio() {
		// music volume
		Transform tableRow = UnityUtils.getTransform(gameObject, "Music");
		NGUIUtils.setLabel(tableRow.gameObject, "Label", Localizer.lookup("ui", "settingsMusic", null));
		UISlider slider = tableRow.GetComponentInChildren<UISlider>();
		slider.value = Options.MusicVolume;
		EventDelegate.Add(slider.onChange, onMusicVolume);

		// sfx volume
		Transform bottom = UnityUtils.getTransform(gameObject, "SFX");
		NGUIUtils.setLabel(bottom.gameObject, "Label", Localizer.lookup("ui", "settingsSfx", null));
		slider = bottom.GetComponentInChildren<UISlider>();
		slider.value = Options.SFXVolume;
		// Music uses onChange and is applied while the slider moves, but effects volume is saved
		// only when a drag ends.
		slider.onDragFinished += onSFXVolume;
	}

	private void setupSocial() {
		// support
		Transform row = UnityUtils.getTransform(gameObject, "Support");
		NGUIUtils.setLabel(row.gameObject, "Label", Localizer.lookup("ui", "settingsSupportButtonLabel", null));
		NGUIUtils.setClick(row.gameObject, "Button", onTechnicalSupportClicked);
		// Support and Forum get labels and handlers but are hidden; Community is shown and Privacy
		// keeps the prefab's own visibility.
		row.gameObject.SetActive(false);

		// GM
		row = UnityUtils.getTransform(gameObject, "Community");
		NGUIUtils.setLabel(row.gameObject, "Label", Localizer.lookup("ui", "customerServiceArea", null));
		NGUIUtils.setClick(row.gameObject, "Button", onCommunityClicked);
		row.gameObject.SetActive(true);

		// forum
		row = UnityUtils.getTransform(gameObject, "Forum");
		NGUIUtils.setLabel(row.gameObject, "Label", Localizer.lookup("ui", "settingsForumButtonLabel", null));
		NGUIUtils.setClick(row.gameObject, "Button", onForumClicked);
		row.gameObject.SetActive(false);

		// privacy
		row = UnityUtils.getTransform(gameObject, "Privacy");
		NGUIUtils.setLabel(row.gameObject, "Label", Localizer.lookup("ui", "settingsPrivacyButtonLabel", null));
		NGUIUtils.setClick(row.gameObject, "Button", onPrivacyClicked);
	}

	/// <summary>
	/// Reads and writes the text of the rename input in the Username Settings row, not the stored
	/// name.
	/// </summary>
	public string newName {
		get {
			Transform tableRow = UnityUtils.getTransform(gameObject, "Username Settings");
			Transform row = UnityUtils.getTransform(tableRow.gameObject, "Username");
			row = UnityUtils.getTransform(row.gameObject,"Label Name");
			UIInput input = row.GetComponent<UIInput>();
			return input.value;
		}
		set {
			Transform tableRow = UnityUtils.getTransform(gameObject, "Username Settings");
			Transform row = UnityUtils.getTransform(tableRow.gameObject, "Username");
			row = UnityUtils.getTransform(row.gameObject,"Label Name");
			UIInput input = row.GetComponent<UIInput>();
			input.value = value;
		}
	}

	private bool busy {
		get {
			return m_busy;
		}
		set {
			m_busy = value;
		}
	}

	public void onRename() {
		if (busy == true)
			return;

		// The entered text is kept in the component's name, which Unity shares with the
		// GameObject, and every check below reads it from there.
		this.name = newName;

		// Checks run in a fixed order: empty or whitespace only, then the nickname rule, then
		// length, then unchanged; each failure shows one alert and stops.
		if (this.name == null || this.name.Trim().Length == 0) {
			alert(Localizer.lookup("notices", "nameEntryEmptyError", null));
			return;
		}

		if (!TextRegexManager.nickNamePass(this.name))
		{
			alert(Localizer.lookup("notices", "nameEntryillegal", null));
			return;
		}

		if (this.name.Length > Settings.MaxNameLength) {
			alert(Localizer.lookup("notices", "nameEntryLengthError", Localizer.sub("length", Settings.MaxNameLength.ToString())));
			return;
		}

		if (m_currentName != null && this.name == m_currentName)
		{
			alert(Localizer.lookup("notices", "nameEntryNoDifference", null));
			return;	
		}
     
		// Only the third resource slot is charged, with the rename cost; for example, a cost of
		// 100 gives {0, 0, 100}.
		var resources = new int[]{0,0,Settings.RenameCost};
		var player = Player.getPlayer(world.UserSerialization.ELocation.Home);
		if (player.canBuy(resources) == Player.EBuyStatus.Success)
		{
			var substitutions = new Dictionary<string, string>
			{
				{ "cost", Settings.RenameCost.ToString() },
				{ "name", this.name }
			};
			var prompt = new PopupLayer(Localizer.lookup("notices", "settingsRenamePrompt", substitutions), PopupLayer.EType.YesNo, onRenameConfirm);
			prompt.Header = Localizer.lookup("ui", "genericPopupHeader", null);
			prompt.Icon = "ic_Settings";
			prompt.AdditionalCameras.Add(NGUIUtils.UiCam);
			LayerManager.Current.addLayer(prompt);
		}
		else
		{
			// When the player cannot afford it, the purchase flow opens instead; after a
			// successful purchase, onPurchasedResources calls onRename again and repeats every
			// check.
			world.ui.PurchaseResourcesController.Create(resources, null , onPurchasedResources, null, "rename", gameObject);
		}
	}

	private void onRenameConfirm(PopupLayer.EResult result, object obj) {
		if (result == PopupLayer.EResult.Yes) {
			// Set before the RPC so taps on rename are ignored until the response arrives.
			busy = true;

			ResponsePromise renameResponse = rpc.User.rename(newName);
			renameResponse.onSuccess = onRenameSuccess;
			renameResponse.onFailure = onRenameFailure;
		}
	}

	private void onRenameSuccess(object data) {
		// update resources
		var player = Player.getPlayer(world.UserSerialization.ELocation.Home);
		var resources = new int[]{0,0,Settings.RenameCost};
		// The cost is deducted on the client only after the server accepts; the stored name and
		// m_currentName change only if that spend succeeds.
		if (player.spend(resources, Player.EUpdateResourcesContext.Rename) == Player.EBuyStatus.Success)
		{
			var dict = data as Dictionary<string, object>;
			// The name is taken from the server response, not the typed text, and written back
			// into the input and PlayerPrefs.
			newName = dict["name"] as string;
			PlayerPrefs.SetString("name", newName);
			m_currentName = newName;
			
			if (UIDispatcher.Instance.OnNameChanged != null)
			{
				UIDispatcher.Instance.OnNameChanged();
			}
		}

		// The chat reconnects with a fresh user name and session token whether or not the local
		// spend above succeeded.
		ChatConfig chatConfig = ChatController.Instance.ChatConfig;
        chatConfig.UserName = CYTATEC.instance.getUserName();
        chatConfig.Password = CYTATEC.instance.getSessionToken();
		ChatController.Instance.Reconnect();

		busy = false;
		// Closing destroys the panel, which also fires the close callback through OnDestroy.
		onClose();
	}

	private void onRenameFailure(int code) {
		busy = false;
		// Two server codes get specific messages: 207 is shown as name in use and 210 as the
		// length error; every other code shows the generic error.
		if (code == 207) {
			alert(Localizer.lookup("notices", "nameEntryInUseError", null));
		} else if (code == 210) {
			alert(Localizer.lookup("notices", "nameEntryLengthError", Localizer.sub("length", Settings.MaxNameLength.ToString())));
		} else {
			alert(Localizer.lookup("notices", "nameEntryError", null));
		}
	}

	public void onCheckGift() {
		Transform tableRow = UnityUtils.getTransform(gameObject, "Gift Get");
		Transform row = UnityUtils.getTransform(tableRow.gameObject, "Username");
		row = UnityUtils.getTransform(row.gameObject,"Label Name");
		UIInput input = row.GetComponent<UIInput>();
		var giftCode = input.value;
		// The code is rejected before any request when it is null, blank after trimming, or longer
		// than 200 characters.
		if (giftCode == null || giftCode.Trim().Length == 0 || giftCode.Length > 200) {
			alert(Localizer.lookup("notices", "giftCodeWrongFormat", null));
		}
		else
		{
			ResponsePromise giftCheckResponse = rpc.User.redeemGift(giftCode);
			// Uses onResponse, so onConfirmGift receives the reply and decides success from its
			// result field.
			giftCheckResponse.onResponse = onConfirmGift;
		}
	}

	public void onConfirmGift(object data) {
		Dictionary<string, object> dict = data as Dictionary<string, object>;
		// Expects a dictionary with a boolean "result" entry.
		bool result = (bool)dict["result"];

		if (result)
		{
			PopupLayer popupOk = new PopupLayer(Localizer.lookup("notices", "gotGiftPackage", null), PopupLayer.EType.Ok, onRenameConfirm);
			popupOk.Header = string.Empty;
			popupOk.AdditionalCameras.Add(NGUIUtils.UiCam);
			LayerManager.Current.addLayer(popupOk);	

			// After a successful gift, the inbox for the current user ID is fetched again so the
			// new item can appear.
			ResponsePromise inboxResponse = rpc.Transaction.inbox(CYTATEC.instance.getUserId());
			inboxResponse.onSuccess = OnInboxReloadSuccess;
		}
		else
		{
			PopupLayer popupCorrectCode = new PopupLayer(Localizer.lookup("notices", "wrongGiftCode", null), PopupLayer.EType.Ok, onRenameConfirm);
			popupCorrectCode.Header = string.Empty;
			popupCorrectCode.AdditionalCameras.Add(NGUIUtils.UiCam);
			LayerManager.Current.addLayer(popupCorrectCode);
		}
	}

	private void OnInboxReloadSuccess(object inboxData) {
		// Stores the fresh inbox data, then tells the object named "Instance" through SendMessage
		// to refresh.
		UserSerialization.InboxData = inboxData;
		GameObject instance = GameObject.Find(@"Instance");
		instance.SendMessage("onInboxUpdated");
	}

	private void onPurchasedResources(world.ui.PurchaseResourcesController.EResult result, object data) {
		if (result == world.ui.PurchaseResourcesController.EResult.Success) {
			onRename();
		}
	}

	private void onPlatformLink() {
	}

	private void onPlatformInitComplete() {
	}

	private void onPlatformInitFailure(string message) {
	}

	private void onPlatformLinkSuccess(object data) {
	}

	private void onPlatformLinkFailure(int code) {
	}

	private void toggleGameCenter(bool active) {
		Transform tableRow = UnityUtils.getTransform(gameObject, "GameCenter");
		// The switch is enabled only while the feature is inactive, and the tween plays only when
		// the state actually changes.
		NGUIUtils.setEnabled(tableRow.gameObject, "Switch", !active);
		if (m_gcActive != active) {
			UIPlayTween anim = tableRow.GetComponentInChildren<UIPlayTween>();
			anim.Play(true);
		}
		m_gcActive = active;
		gameCenterEnable(active);
	}

	/// <summary>
	/// A true argument shows the "Disabled" child of the GameCenter row.
	/// </summary>
	private void gameCenterEnable(bool disable) {
		Transform tableRow = UnityUtils.getTransform(gameObject, "GameCenter");
		Transform disabled = UnityUtils.getTransform(tableRow.gameObject, "Disabled");
		disabled.gameObject.SetActive(disable);
	}

	private void toggleGoogle(bool active) {
		
	}

	public void onBackButton(object data) {
		onClose();
	}

	public void onClose() {
		// The 0.15 second delay keeps the panel alive briefly before OnDestroy runs its teardown.
		Destroy(gameObject, 0.15f);
	}

	private void alert(string message, string header = null) {
		// Dismissing any alert clears busy, so an alert shown during a pending rename also
		// unblocks the button.
		BannerLayer layer = new BannerLayer(message, delegate(PopupLayer.EResult result, object obj) {
			busy = false;
		});
		layer.AdditionalCameras.Add(NGUIUtils.UiCam);
		LayerManager.Current.addLayer(layer);
	}

	private void openFacebookPage(string fbid) {
	}

	private void onMusicVolume() {
        float vol = getSliderValue("Music");
        Options.SetOption("options_music", vol);
		AudioManager.Instance.updateMusicVolume();
	}

	private void onSFXVolume() {
        float vol = getSliderValue("SFX");
        Options.SetOption("options_sfx", vol);
	}

	/// <summary>
	/// Looks up the row by name and returns the first slider under it, the same lookup setupAudio
	/// uses to attach the handlers.
	/// </summary>
	private float getSliderValue(string name) {
		Transform row = UnityUtils.getTransform(gameObject, name);
		UISlider slider = row.GetComponentInChildren<UISlider>();
		return slider.value;
	}

	private void onMapClicked() {
		// The panel is hidden, not destroyed, while the map menu is open; onEditMapClosed shows it
		// again and takes back the back button.
		gameObject.SetActive(false);
		world.ui.MapMenuController.Create();
	}

	private void onEditMapClosed() {
		ProcessManager.setOnBack(onBackButton);
		gameObject.SetActive(true);
	}

	private void onTechnicalSupportClicked() {
	}

	private void onCommunityClicked()
	{
		GmBridge.OpenGMPage();
	}

	private void onForumClicked() {
	}

	public static void onPrivacyClicked() {
		SdkU3d.ntShowCompactView (true);
	}

	#region USER CENTER

	private void setupAccountTransfer()
	{
		Transform tableRow = UnityUtils.getTransform(gameObject, "Transfer");

		// Without the SDK manager feature the whole Transfer row is hidden and gets no click
		// handler.
		if (SdkU3d.hasFeature("FEATURE_HAS_MANAGER"))
		{
			NGUIUtils.setClick(tableRow.gameObject, "Button", openUserCenter);

			// The badge and label appear only for a positive notification count; zero or a
			// negative count leaves the prefab as is.
			if( m_userNotify > 0 )
			{
				Transform tableRow_badge = UnityUtils.getTransform(tableRow.gameObject, "Badge");
				tableRow_badge.gameObject.SetActive(true);
				NGUIUtils.setLabel(tableRow.gameObject, "Label", m_userNotify.ToString());
			}
		}
		else
		{
			tableRow.gameObject.SetActive(false);
		}
	}

	private void openUserCenter()
	{
		// With pending notifications, the SDK is told about the click and the badge is hidden, but
		// the static count keeps its value, so a panel opened later shows the badge again.
		if( m_userNotify > 0 )
		{
			SdkU3dManager.ClickNotify();

			Transform tableRow = UnityUtils.getTransform(gameObject, "Transfer");
			Transform tableRow_badge = UnityUtils.getTransform(tableRow.gameObject, "Badge");
			tableRow_badge.gameObject.SetActive(false);
		}

		SdkU3dManager.ManagerView();
	}

	private void onTransferCode()
	{
	}

	private void onTransferCodeRedeem()
	{
	}

	private void onTransferCodeLookupSuccess(object data)
	{
	}

	private void onTransferCodeLookupFailure(int code)
	{
	}

	private void onTransferCodeRedeemSuccess(object data)
	{
	}

	private void showNotify(Transform trans,int notifyValue)
	{
		// The label is always updated, but the badge is visible only for counts above zero.
		Transform tableRow_badge = UnityUtils.getTransform(trans.gameObject, "Badge");
		NGUIUtils.setLabel(tableRow_badge.gameObject, "Label", notifyValue.ToString());
		tableRow_badge.gameObject.SetActive( notifyValue > 0);
	}

	private void HideNotify(Transform trans)
	{
		Transform tableRow_badge = UnityUtils.getTransform(trans.gameObject, "Badge");
		tableRow_badge.gameObject.SetActive(false);
	}

	public void DestroyImmediate() {
		// Resolves to Unity's static DestroyImmediate, so the panel is removed at once and
		// OnDestroy runs during this call.
		DestroyImmediate(gameObject);
	}

	private void onTransferCodeRedeemFailure(int code)
	{
	}
	#endregion
}

}
