/*
 * Runs the inbox screen. Create builds the prefab and attaches the controller, Awake sets up the
 * blurred backdrop and dampens music, and Start wires the four topic tabs, parses the inbox data
 * into per-topic lists of item handlers, sets tab badges and opens a starting tab. The scrolling
 * table reuses a pool of row transforms, and onUpdateInProgressItem asks the handler at each
 * logical index of the current topic's list to fill a row. Handler events for delete or accept
 * remove entries, update transactions and social notifications, then redraw the current topic
 * after a short delay. Closing runs dispose and then OnDestroy, which undo the screen's global
 * changes.
 */
using ICSharpCode.SharpZipLib.Zip;
using settings;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using utils;

namespace world.ui {
	public class InboxController : AllianceRootController {

		private const InboxTopic DEFAULT_TOPIC = InboxTopic.Attack;

		private InboxTopic m_currentTopic;

		private UI.SocialNotifs m_socialNotifs;
		private Player m_player;

		private UITable m_table;
		private GameObject m_scrollView;
		private UIPanel m_tablePanel;
		private sw_UIWrapContent m_inProgressWrapContent;

		private UI.PlayerCardStateHandler m_playerCardStateHandler;
		private GameObject m_blurredBackground;
		private Action m_action;

		private Dictionary<InboxTopic, String> m_topicTabId;
		private Dictionary<InboxTopic, String> m_emptyTopicLoca;

		/// <summary>
		/// One list per topic, all four created in Start. Each list is sorted by descending
		/// TransactionId after parsing and is the source for both the rows and the badges.
		/// </summary>
		private Dictionary<InboxTopic, List<InboxItemHandler>> m_notifications;

		/// <summary>
		/// Unity may call Awake inside AddComponent, before the fields below are set, so Awake must
		/// not read them; Start runs later and sees them all. onClosed is invoked from dispose.
		/// </summary>
		public static void Create(UI.SocialNotifs socialNotifs, System.Action onClosed) {

			var prefab = NGUIUtils.Create("UI/Game/Log", UI_LAYOUT.STANDARD);
			InboxController controller = prefab.AddComponent<InboxController>();
			controller.m_socialNotifs = socialNotifs;
			controller.m_currentTopic = DEFAULT_TOPIC;
			controller.m_player = Player.getPlayer(UserSerialization.ELocation.Home); 
			controller.m_action = onClosed;    
		}

		/// <summary>
		/// Changes made here are undone at close: dispose re-enables DynamicLayer and OnDestroy
		/// undampens the music. The object stays inactive while the blurred backdrop is parented
		/// and configured, and the Main panel is excluded from the blur.
		/// </summary>
		protected void Awake() {

			gameObject.SetActive(false);

			m_blurredBackground = UI.BlurredBackBufferDeferred.Create(null, new Camera[]{ Camera.main });
			UI.BlurredBackBufferDeferred blurredBackgroundBuffer = m_blurredBackground.GetComponent<UI.BlurredBackBufferDeferred>();
			blurredBackgroundBuffer.Parent = gameObject.transform;
			blurredBackgroundBuffer.Depth = -50;
			blurredBackgroundBuffer.Position = 0f;

			blurredBackgroundBuffer.AddToDisabledList(GameObject.Find("HUD"));
			blurredBackgroundBuffer.AddToDisabledList(GameObject.Find("TutorialObjectives"));
			blurredBackgroundBuffer.ExcludeFromBlur(UnityUtils.getTransform(this.gameObject, "Main").gameObject);

			NGUIUtils.DynamicLayer.SetActive(false);

			gameObject.SetActive(true);

			Engine.audio.AudioManager.Instance.dampenMusic(true);
		}

		protected override void Start() {
			base.Start();

			NGUIUtils.setClick(gameObject, "Button Close", onClose);
			NGUIUtils.setLabel(gameObject, "Label Title", Localizer.lookup("ui", "log_Title"));

			m_topicTabId = new Dictionary<InboxTopic, string> {
				{ InboxTopic.Attack, "Tab 1" },
				{ InboxTopic.Invasion, "Tab 2" },
				{ InboxTopic.Message, "Tab 3" },
				{ InboxTopic.Reward, "Tab 4" }
			};
				
			m_emptyTopicLoca = new Dictionary<InboxTopic, string> {
				{ InboxTopic.Attack, Localizer.lookup("ui", "log_EmptyAttack") },
				{ InboxTopic.Invasion, Localizer.lookup("ui", "log_EmptyInvasion") },
				{ InboxTopic.Message, Localizer.lookup("ui", "log_EmptyMessage") }
			};				
						
			NGUIUtils.setClick(gameObject, m_topicTabId[InboxTopic.Attack], () => { onSelectTopic(InboxTopic.Attack); });
			NGUIUtils.setClick(gameObject, m_topicTabId[InboxTopic.Invasion], () => { onSelectTopic(InboxTopic.Invasion); });
			NGUIUtils.setClick(gameObject, m_topicTabId[InboxTopic.Message], () => { onSelectTopic(InboxTopic.Message); });
			NGUIUtils.setClick(gameObject, m_topicTabId[InboxTopic.Reward], () => { onSelectTopic(InboxTopic.Reward); });

			NGUIUtils.setLabel(gameObject, m_topicTabId[InboxTopic.Attack], Localizer.lookup("meta", "attack"));
			NGUIUtils.setLabel(gameObject, m_topicTabId[InboxTopic.Invasion], Localizer.lookup("meta", "invasion"));
			NGUIUtils.setLabel(gameObject, m_topicTabId[InboxTopic.Message], Localizer.lookup("meta", "message"));
			NGUIUtils.setLabel(gameObject, m_topicTabId[InboxTopic.Reward], Localizer.lookup("meta", "reward"));

			m_scrollView = GameObject.Find("Scroll View");
			m_table = m_scrollView.GetComponentInChildren<UITable>();
			m_inProgressWrapContent = m_table.GetComponentInChildren<sw_UIWrapContent>();
			m_inProgressWrapContent.OnUpdateItem += onUpdateInProgressItem;
			m_inProgressWrapContent.enabled = true;

			m_notifications = new Dictionary<InboxTopic, List<InboxItemHandler>>();
			m_notifications.Add(InboxTopic.Invasion, new List<InboxItemHandler>());
			m_notifications.Add(InboxTopic.Message, new List<InboxItemHandler>());
			m_notifications.Add(InboxTopic.Attack, new List<InboxItemHandler>());
			m_notifications.Add(InboxTopic.Reward, new List<InboxItemHandler>());

			setupInboxData(m_socialNotifs.InboxData);

			initTabBadge(UnityUtils.getTransform(gameObject, m_topicTabId[InboxTopic.Attack]), InboxTopic.Attack);
			initTabBadge(UnityUtils.getTransform(gameObject, m_topicTabId[InboxTopic.Invasion]), InboxTopic.Invasion);
			initTabBadge(UnityUtils.getTransform(gameObject, m_topicTabId[InboxTopic.Message]), InboxTopic.Message);
			initTabBadge(UnityUtils.getTransform(gameObject, m_topicTabId[InboxTopic.Reward]), InboxTopic.Reward);

			m_playerCardStateHandler = new UI.PlayerCardStateHandler(this.gameObject, true);

			// The hardware back action closes the inbox until OnDestroy restores the default
			// handler.
			Engine.ProcessManager.onBack = onBackButton;

			var maskTransform = UnityUtils.getTransform(gameObject, "Mask");
			maskTransform.gameObject.SetLayer(NGUIUtils.LAYER_FOREGROUND);

			var topic = DEFAULT_TOPIC;
			// Chooses the starting tab: pending messages win over defenses, which win over system
			// rewards; with none pending it opens Attack.
			if(m_socialNotifs.Messages != 0) {
				topic = InboxTopic.Message;
			} else if(m_socialNotifs.Defenses != 0) {
				topic = InboxTopic.Invasion;
			} else if(m_socialNotifs.SysRewards != 0) {
				topic = InboxTopic.Reward;
			}

			var toggleTransform = UnityUtils.getTransform(gameObject, m_topicTabId[topic]);
			var toggle = toggleTransform.GetComponent<UIToggle>();
			// Cleared so the simulated click below starts from the off state and runs
			// onSelectTopic for the chosen tab.
			toggle.value = false;
			UnityUtils.clickButton(gameObject, m_topicTabId[topic]);				
			var toggleLabel = UnityUtils.getTransform(toggleTransform.gameObject, "Label Tab");
			UnityUtils.startToggled(toggleLabel);							
		}

		/// <summary>
		/// The Attack and Reward tabs never show a badge. The other tabs count handlers whose
		/// transaction the player has not seen: 3 unseen messages show "3", and zero hides the
		/// badge. It must run after setupInboxData so the lists are already filled.
		/// </summary>
		private void initTabBadge(Transform tabTransform, InboxTopic topic) {
			Transform badgeTransform = UnityUtils.getTransform(tabTransform.gameObject, "Badge");
			if(topic == InboxTopic.Reward || topic == InboxTopic.Attack) {
				badgeTransform.gameObject.SetActive(false);
				return;
			}
			int counter = 0;
			List<InboxItemHandler> handlers = m_notifications[topic];
			foreach(InboxItemHandler itemHandler in handlers) {
				if(!m_player.Transactions.hasSeen(itemHandler.TransactionId) ) {
					counter ++;
				}
			}

			if(counter > 0) {
				badgeTransform.gameObject.SetActive(true);
				NGUIUtils.setLabel(badgeTransform.gameObject, "Label", counter.ToString("F0"));
			} else {
				badgeTransform.gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// Puts the higher TransactionId first. For ids 5 and 9 the result is 9 - 5 = 4, which is
		/// positive, so id 5 sorts after id 9.
		/// </summary>
		private int sortItems(InboxItemHandler item1, InboxItemHandler item2) {
			return item2.TransactionId - item1.TransactionId;
		}

		/// <summary>
		/// During parse, each serializer event appends a handler to its topic's list, and alliance
		/// kicks reuse the alliance-message handler. Defense merit templates are then added to
		/// Reward, and every list is sorted. Nothing is loaded when the table is missing.
		/// </summary>
		private void setupInboxData(object inboxData) {

			if(m_table != null) {
				var serializer = new InboxSerializer(inboxData, UserSerialization.ELocation.Home);
				serializer.OnInvasion += onInvasion;
				serializer.OnMessage += onMessage;
				serializer.OnAttack += onAttack;
				serializer.OnAllianceInvite += onAllianceInvite;
				serializer.OnAllianceApplication += onAllianceApplication;
				serializer.OnAllianceMessage += onAllianceMessage;
				serializer.OnAllianceKick += onAllianceMessage;
				serializer.OnAddResource += OnAddResMsg;
				serializer.parse();

				foreach(var template in MeritTemplate.DefenseTemplates) {
					onDefenseReward(template);
				}

				foreach(var handlers in m_notifications.Values) {
					handlers.Sort(sortItems);
				}
			}

		}

		/// <summary>
		/// Turns off culling, activates only the first size row children and sets the wrap's index
		/// range to -max(1, size-1)..0. Five items give -4..0, while zero or one item give -1..0.
		/// </summary>
		private void setupWrap(int size) {
			m_inProgressWrapContent.cullContent = false;
			for(int i = 0; i < m_table.transform.childCount; i++) {
				m_table.transform.GetChild(i).gameObject.SetActive(i < size);
			}
			if(m_table.transform.childCount > 0) {
				m_inProgressWrapContent.minIndex = -Mathf.Max(1, size - 1);
				m_inProgressWrapContent.maxIndex = 0;
			}
		}

		/// <summary>
		/// An index past the end of the current topic's list hides the row: with 3 items, index 3
		/// is hidden. Otherwise the handler redraws into the reused row transform.
		/// </summary>
		private void onUpdateInProgressItem(Transform item, int panelIndex, int logicalIndex) {
			List<InboxItemHandler> currentList = m_notifications[m_currentTopic];
			if(logicalIndex > currentList.Count - 1) {
				item.gameObject.SetActive(false);
				return;
			}
			item.gameObject.SetActive(true);
			InboxItemHandler itemHandler = currentList[logicalIndex];
			itemHandler.updateData(item);
		}

		private void onInvasion(object messageData, bool applicable) {
			var handler = new InvasionInboxItemHandler(messageData);
			m_notifications[InboxTopic.Invasion].Add(handler);
		}

		private void onMessage(object messageData) {
			var handler = new MessageInboxItemHandler(messageData, m_socialNotifs);
			handler.OnMessageDeleted += onMessageDeleted;
			m_notifications[InboxTopic.Message].Add(handler);						
		}

		private void OnAddResMsg(object messageData) {
			var handler = new AddResInboxItemHandler(messageData, m_socialNotifs);
			handler.OnAddResMsgDeleted += onAddResMsgDeleted;
			m_notifications[InboxTopic.Reward].Add(handler);
		}			

		private void onAttack(object messageData) {
			var handler = new AttackInboxItemHandler(messageData);
			m_notifications[InboxTopic.Attack].Add(handler);			
		}

		private void onAllianceInvite(object messageData) {
			var handler = new AllianceInviteInboxItemHandler(messageData, m_socialNotifs);
			handler.OnAllianceInviteAccepted += onAllianceInviteAccepted;
			handler.OnMessageDeleted += onMessageDeleted;
			m_notifications[InboxTopic.Message].Add(handler);
		}

		private void onAllianceApplication(object messageData) {
			var handler = new AllianceApplicationInboxItemHandler(messageData, m_socialNotifs);
			handler.OnAllianceApplicationAccepted += onAllianceApplicationAccepted;
			handler.OnMessageDeleted += onMessageDeleted;
			m_notifications[InboxTopic.Message].Add(handler);
		}

		private void onAllianceMessage(object messageData) {
			var handler = new AllianceMessageInboxItemHandler(messageData, m_socialNotifs);
			handler.OnMessageDeleted += onMessageDeleted;
			m_notifications[InboxTopic.Message].Add(handler);
		}

		/// <summary>
		/// Reward handlers built from merit templates get no message data.
		/// </summary>
		private void onDefenseReward(MeritTemplate _template) {
			m_notifications[InboxTopic.Reward].Add(new RewardInboxItemHandler(null, _template));
		}

		/// <summary>
		/// Marks each unseen transaction of the topic as seen. It sends the whole saved transaction
		/// state to the server once per newly seen item.
		/// </summary>
		private void markNotificationForTopicAsRead(InboxTopic topic) {
			
			List<InboxItemHandler> handlers = m_notifications[topic];
			foreach(InboxItemHandler itemHandler in handlers) {
				if(!m_player.Transactions.hasSeen(itemHandler.TransactionId)) {
					m_player.Transactions.seen(itemHandler.TransactionId);
					rpc.Player.set_transactions(m_player.Transactions.save());
				}
			}
		}

		/// <summary>
		/// Asks every handler in all topics whether the given one removes it. Matches are collected
		/// first, so no list changes while it is being enumerated. Each match is deleted locally
		/// and on the server, disposed and dropped from its list. The ids go to the social
		/// notifications in one call, and the current topic is redrawn after 0.1 s.
		/// </summary>
		private void removeAllMessagesAndUpdate(InboxItemHandler handler) {
			Dictionary<InboxTopic, List<InboxItemHandler>> removedHandlers = new Dictionary<InboxTopic, List<InboxItemHandler>>();
			foreach(KeyValuePair<InboxTopic, List<InboxItemHandler>> kvp in m_notifications) {
				foreach(InboxItemHandler currentHandler in kvp.Value) {
					if(currentHandler.removedBy(handler)) {
						if(!removedHandlers.ContainsKey(kvp.Key)) {
							removedHandlers[kvp.Key] = new List<InboxItemHandler>();
						}
						removedHandlers[kvp.Key].Add(currentHandler);
					}
				}
			}

			if(removedHandlers.Count > 0) {
				var player = Player.getPlayer(UserSerialization.ELocation.Home);
				var removedIds = new List<int>();
				foreach(KeyValuePair<InboxTopic, List<InboxItemHandler>> pair in removedHandlers) {
					foreach(InboxItemHandler currentHandler in pair.Value) {
						player.Transactions.delete(currentHandler.TransactionId);
						rpc.Transaction.destroy(currentHandler.TransactionId);
						removedIds.Add(currentHandler.TransactionId);
						currentHandler.dispose();
						m_notifications[pair.Key].Remove(currentHandler);							
					}
				}
				m_socialNotifs.remove(removedIds);
				Engine.ProcessManager.instance.addCallback(0.1f, refreshCurrentList, null);
			}
		}

		/// <summary>
		/// Acts only on the Message list. A handler not found there is left undisposed, but the
		/// redraw is still scheduled.
		/// </summary>
		private void removeMessageHandlerAndUpdate(InboxItemHandler handler) {
			List<InboxItemHandler> handlers = m_notifications[InboxTopic.Message];
			if(handlers.Contains(handler)) {
				handler.dispose();
				handlers.Remove(handler);
			}
			Engine.ProcessManager.instance.addCallback(0.1f, refreshCurrentList, null);
		}

		/// <summary>
		/// Same steps as removeMessageHandlerAndUpdate, applied to the Reward list.
		/// </summary>
		private void removeRewardHandlerAndUpdate(InboxItemHandler handler) {
			List<InboxItemHandler> handlers = m_notifications[InboxTopic.Reward];
			if(handlers.Contains(handler)) {
				handler.dispose();
				handlers.Remove(handler);
			}
			Engine.ProcessManager.instance.addCallback(0.1f, refreshCurrentList, null);
		}

		/// <summary>
		/// Target of the delayed redraw; it re-selects whatever topic is current when it fires.
		/// </summary>
		private void refreshCurrentList(object data) {
			onSelectTopic(m_currentTopic);
		}

		private void onAllianceApplicationAccepted(AllianceApplicationInboxItemHandler handler) {
			removeAllMessagesAndUpdate(handler);
		}

		private void onAllianceInviteAccepted(AllianceInviteInboxItemHandler handler) {
			removeAllMessagesAndUpdate(handler);
		}

		private void onAllianceApplicationMessageDeleted(AllianceApplicationInboxItemHandler handler) {
			handler.OnAllianceApplicationAccepted = null;
			removeMessageHandlerAndUpdate(handler);
		}

		/// <summary>
		/// The callback is cleared before removal, so this handler cannot report the deletion a
		/// second time.
		/// </summary>
		private void onMessageDeleted(MessageInboxItemHandler handler) {
			handler.OnMessageDeleted = null;		
			removeMessageHandlerAndUpdate(handler);
		}

		private void onAddResMsgDeleted(AddResInboxItemHandler handler) {
			handler.OnAddResMsgDeleted = null;
			removeRewardHandlerAndUpdate(handler);
		}

		/// <summary>
		/// m_currentTopic is set first because the wrap's row callback reads it while rows are
		/// repopulated and resized. Opening a topic marks all its items as seen. The empty-label
		/// text changes only for topics with an entry in m_emptyTopicLoca, and the label shows only
		/// when the list is empty.
		/// </summary>
		private void onSelectTopic(InboxTopic newTopic, bool hideBadge = true) {
			m_currentTopic = newTopic;

			m_inProgressWrapContent.PopulateChildren(m_table.transform);

			m_playerCardStateHandler.closeCard();

			resetScroll();

			setupWrap(m_notifications[m_currentTopic].Count);

			markNotificationForTopicAsRead(newTopic);

			if(m_notifications.ContainsKey(newTopic)) {
				if(m_emptyTopicLoca.ContainsKey(newTopic)) {
					NGUIUtils.setLabel(gameObject, "Label Empty", m_emptyTopicLoca[newTopic]);
				}

				NGUIUtils.setEnabled(gameObject, "Label Empty", (m_notifications[newTopic].Count <= 0));
			}

			if(hideBadge && m_topicTabId.ContainsKey(newTopic) ) {
				hideTabBadge(newTopic);
			}
		}

		private void hideTabBadge(InboxTopic topic) {
			Transform tabButtonTransform = UnityUtils.getTransform(gameObject, m_topicTabId[topic]);
			if(tabButtonTransform == null) {
				return;
			}

			Transform badgeTransform = UnityUtils.getTransform(tabButtonTransform.gameObject, "Badge");
			if(badgeTransform == null) {
				return;
			}

			badgeTransform.gameObject.SetActive(false);
		}

		/// <summary>
		/// Resets the scroll now and again after 0.1 s. Invoke finds the method by its name string,
		/// so renaming resetScrollCompPosition silently drops the second call.
		/// </summary>
		private void resetScroll() {
			resetScrollCompPosition();
			Invoke("resetScrollCompPosition", 0.1f);
		}

		private void resetScrollCompPosition() {
			if(m_inProgressWrapContent != null) {
				m_inProgressWrapContent.SortBasedOnScrollMovement();
			}

			UIScrollView scroll = m_scrollView.GetComponent<UIScrollView>();
			if(scroll != null) {
				scroll.ResetPosition();
				scroll.currentMomentum = Vector3.zero;
			}
		}

		private void onBackButton(object data) {
			onClose();
		}

		/// <summary>
		/// dispose runs first and fires the onClosed callback; Destroy then leads to OnDestroy.
		/// </summary>
		private void onClose() {
			dispose();
			Destroy(gameObject);
		}

		/// <summary>
		/// Restores the default back handler that Start replaced, disposes every remaining handler
		/// and undampens the music that Awake dampened. The null check skips undampening when no
		/// AudioManager instance exists.
		/// </summary>
		protected override void OnDestroy() {

			Engine.ProcessManager.onBack = Engine.ProcessManager.DefaultOnBack;

			foreach(KeyValuePair<InboxTopic, List<InboxItemHandler>> pair in m_notifications) {
				foreach(InboxItemHandler currentHandler in pair.Value) {
					currentHandler.dispose();
				}
			}

			if(Engine.audio.AudioManager.Instance != null)  {
				Engine.audio.AudioManager.Instance.undampenMusic();
			}
			
			m_playerCardStateHandler.dispose();
			m_playerCardStateHandler = null;
			m_notifications = null;
			
			base.OnDestroy();
		}

		/// <summary>
		/// Removes the blurred backdrop and invokes the onClosed callback passed to Create. It then
		/// re-enables the DynamicLayer that Awake hid.
		/// </summary>
		protected override void dispose() {
			base.dispose();
			
			if(m_blurredBackground != null) {
				UI.BlurredBackBufferDeferred.Dispose(m_blurredBackground);
				m_blurredBackground = null;
			}

			if(m_action != null) {
				m_action();
			}

			NGUIUtils.DynamicLayer.SetActive(true);
		}

	}
}
