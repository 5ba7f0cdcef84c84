/*
 * Builds and runs one chat room's view inside a parent GameObject: it finds the input field,
 * scroll views and tables by name and keeps a list of ChatEntry objects that mirrors the room's
 * messages. The wrap content recycles row objects and calls updateListItem, which fills each row
 * from the entry at its logical index. The constructor subscribes to chat controller, alliance,
 * player card and wrap events. When a message arrives, onMessage adds the new entries, rebuilds
 * the list, shifts the scroll position and may tween back to the top. destroy must be called to
 * remove those subscriptions.
 */
using UnityEngine;
using System.Collections.Generic;
using ChatSystem;
using utils;
using daltezo.chat;

namespace UI
{
	/// <summary>
	/// Helper class for ChatListView
	/// Creates and manages a "room chat" where the player can communicate within in.
	/// </summary>
	public class ChatConversationView
	{
		private GameObject m_parent;
		private ChatRoom m_chatRoom;
		/// <summary>
		/// One message object is reused for every send; sendMessage refills its fields each time
		/// before serializing it.
		/// </summary>
		private DosHumanReadableChatMessage m_messageBase;

		private UITable m_table;
		private UITable m_contentTable;
		private sw_UIInput m_inputLabel;
		private GameObject m_scrollView;
		private sw_UIWrapContent m_wrapContent;
		private bool m_isAlliance;
		private PlayerInfo m_playerInfo;
		/// <summary>
		/// Panel y position treated as the top of the list, derived from the height of the other
		/// active widgets in the content table.
		/// </summary>
		private float m_scrollViewOrigin;
		private UIScrollView m_scrollViewComp;
		/// <summary>
		/// Tween that slides the scroll panel back to m_scrollViewOrigin after new messages arrive.
		/// </summary>
		private ChatListScrollHelper m_positionTween;
		/// <summary>
		/// Entries sorted newest first, so an entry's index is the logical index the wrap content
		/// asks for.
		/// </summary>
		private List<ChatEntry> chatEntries;

		/// <summary>Indicates if the list should be completely reset</summary>
		private bool m_resetList = false;
		/// <summary>
		/// Starts true, so onMessage marks rooms read until the owner hides this view.
		/// </summary>
		private bool m_isVisible = true;

		/// <summary>
		/// The UI is found before the entries are built, and setupList runs last, once
		/// m_wrapContent, the entries and the item handler all exist.
		/// </summary>
		public ChatConversationView(GameObject parent, ChatRoom chatRoom, bool isAlliance)
		{
			this.m_parent = parent;
			this.m_chatRoom = chatRoom;
			this.m_isAlliance = isAlliance;

			this.m_messageBase = new DosHumanReadableChatMessage();
			chatEntries = new List<ChatEntry>();

			initUiElements();
			addNewChatMessages();

			ChatController.Instance.OnRoomStateDelegate += onRoomState;
			ChatController.Instance.ChatMessageManager.OnMessageInRoom += onMessage;
			m_wrapContent.OnUpdateItem += updateListItem;
			world.alliance.Alliance.onAllianceChanged += onAllianceChanged;
			UIDispatcher.Instance.OnPlayerCardReply += onPlayerCardReply;
			// Plain assignment, so this view replaces whatever handler onChatBanned held before.
			ChatController.Instance.onChatBanned = setInputLabelDefaultText;

			setupList();
		}

		public ChatRoom ChatRoom
		{
			get
			{
				return this.m_chatRoom;
			}
		}

		public bool IsVisible {
			get { return m_isVisible; }
			set {
				m_isVisible = value;
				// Becoming visible marks every message in the room as read.
				if (m_isVisible) m_chatRoom.SetAllRead();
			}
		}

		public string currentChatRoomName()
		{
			// m_chatRoom is null after destroy, so callers get null then.
			if (this.m_chatRoom == null) return null;

			return this.m_chatRoom.RoomName;
		}

		/// <summary>
		/// Appends entries for room messages past the current entry count and returns how many were
		/// added; onMessage scrolls by that number of rows.
		/// </summary>
		private int addNewChatMessages()
		{
			if (m_resetList)
			{
				m_resetList = false;
				clearChatEntries();
			}

			List<SimpleChatMessage> roomChats = m_chatRoom.GetMessages();
			int missingEntries =  roomChats.Count - chatEntries.Count;
			// Equals chatEntries.Count, e.g. 12 room messages and 10 entries start at index 10; if
			// entries outnumber messages the loop does not run.
			int startAtIdx = roomChats.Count - missingEntries;
			int addedEntries = 0;
			for (var i = startAtIdx; i < roomChats.Count; i++)
			{
				var simpleChatMessage = roomChats[i];
				var chatMessage = ChatController.Instance.ChatMessageManager.GetMessage(simpleChatMessage.Id, m_chatRoom.RoomName);
				// Messages the manager cannot resolve, whose DuplicateId matches an existing entry
				// id, or that ignoreEntry filters are skipped and add no entry.
				if (chatMessage == null
					|| hasChatEntry(chatMessage.DuplicateId)
					|| ignoreEntry(chatMessage))
					continue;

				var entry = new ChatEntry(roomChats[i], chatMessage,m_isAlliance);
				chatEntries.Add(entry);
				addedEntries++;
			}

			// An empty result flags a reset, so the next call clears the list before rebuilding.
			m_resetList = chatEntries.Count == 0;
			chatEntries.Sort(sortChatEntries);
			return addedEntries;
		}

		private bool hasChatEntry(string id)
		{
			foreach(ChatEntry chatEntry in chatEntries)
				if (string.Equals(id,chatEntry.Id))
					return true;
			return false;
		}

		private bool ignoreEntry(DosChatMessage message)
		{
			if (message is AllianceSystemMessage && (message as AllianceSystemMessage).MessageLocaKey == "zw_signal")
				return true;
			return false;
		}

		private void clearChatEntries()
		{
			foreach(ChatEntry chatEntry in chatEntries)
				chatEntry.destroy();
			chatEntries.Clear();
		}

		/// <summary>
		/// Larger UnixTs sorts first: a=100, b=105 gives 5, placing b before a; equal timestamps
		/// fall back to ascending Id.
		/// </summary>
		private int sortChatEntries(ChatEntry a, ChatEntry b)
		{
			if (b.UnixTs == a.UnixTs)
				return a.Id.CompareTo(b.Id);
			return (int)(b.UnixTs - a.UnixTs);
		}

		/// <summary>Initializes the UI elements of this ChatRoom</summary>
		private void initUiElements()
		{
			// Looked up by child name under m_parent, so the prefab must keep these object names.
			this.m_inputLabel = UnityUtils.getTransform(m_parent, "Chat Input").GetComponent<sw_UIInput>();

			setInputLabelDefaultText();
			this.m_inputLabel.Select += onInputFocusLost;

			GameObject bigScroll = UnityUtils.getTransform(m_parent, "Scroll View Chat Big").gameObject;
			GameObject smallScroll = UnityUtils.getTransform(m_parent, "Scroll View Chat Small").gameObject;
			// Non-alliance rooms use the big scroll view; alliance rooms use the small one and
			// also get the message of the day widget.
			if (!this.m_isAlliance)
			{
				this.m_scrollView = bigScroll;
				smallScroll.SetActive(false);
				bigScroll.SetActive(true);
			}
			else
			{
				this.m_scrollView = smallScroll;
				bigScroll.SetActive(false);
				smallScroll.SetActive(true);
			}
			this.m_contentTable = UnityUtils.getTransform(m_parent, "Chatroom Content").GetComponent<UITable>();

			this.m_scrollViewComp = m_scrollView.GetComponent<UIScrollView>();
			// NGUI stops dragging when the content fits inside the panel.
			this.m_scrollViewComp.disableDragIfFits = true;
			this.m_table = m_scrollView.GetComponentInChildren<UITable>();
			this.m_wrapContent = m_table.GetComponentInChildren<sw_UIWrapContent>();
			this.m_wrapContent.enabled = true;


			NGUIUtils.setClick(m_inputLabel.gameObject, hidePlayercard, true);
			EventDelegate.Add(m_inputLabel.onSubmit, sendMessage);

			initMessageOfTheDay(this.m_isAlliance);

			//Scrollview reposition helper
			m_positionTween = m_scrollView.GetComponent<ChatListScrollHelper>()
			                  ?? m_scrollView.AddComponent<ChatListScrollHelper>();
			m_positionTween.enabled = false;
			m_positionTween.duration = 0.25f;
			// Computed after initMessageOfTheDay, so an inserted MOTD widget's height counts
			// toward the origin.
			m_scrollViewOrigin = getScrollViewOrigin();
			m_positionTween.To = m_scrollViewOrigin;
			m_positionTween.Target = m_scrollViewComp;
			// Linear curve from 0 to 1, so the 0.25 second slide moves at a constant speed.
			m_positionTween.animationCurve =
				new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));

			m_scrollViewComp.ResetPosition();
			m_contentTable.repositionNow = true;
		}

		/// <summary>Determines where the top of the scrollview should be, based
		/// on the other widgets in the view</summary>
		private float getScrollViewOrigin()
		{
			// Sums the heights of active siblings other than the scroll view and negates the sum;
			// one 120-unit MOTD gives an origin of -120.
			float topConstraintsHeight = 0;
			foreach (Transform t in m_contentTable.transform)
			{
                if (!t.gameObject.activeSelf) continue;
				if (t == m_scrollViewComp.transform) continue;
				Bounds bounds = NGUIMath.CalculateRelativeWidgetBounds(t);
				topConstraintsHeight += bounds.size.y;
			}

			return -topConstraintsHeight;
		}

		private void setInputLabelDefaultText(string overrideText = null)
		{
			// An override text always wins; otherwise banned users get the fixed text and others
			// the localized prompt.
			if ( ChatController.Instance.IsChatBanned())
				m_inputLabel.defaultText = overrideText ?? "you are forbidded to speak";
			else
				m_inputLabel.defaultText = overrideText ?? Localizer.lookup( "ui", "chat_enter_message");
		}

		private bool isChatListOnTop()
		{
			float currentPos = m_scrollViewComp.panel.transform.localPosition.y;
			// Within 5 units of the origin counts as being at the top.
			return (Mathf.Abs(currentPos-m_scrollViewOrigin) < 5.0f);
		}

		/// <summary>
		/// The data argument is unused; the null checks let delayed callbacks run harmlessly after
		/// destroy has cleared the fields.
		/// </summary>
		private void resetScrollCompPosition(object data)
		{
			if (m_wrapContent != null)
			{
				m_wrapContent.SortBasedOnScrollMovement();
			}
			if (m_scrollViewComp != null)
			{
				m_scrollViewComp.ResetPosition();
				m_scrollViewComp.currentMomentum = Vector3.zero;
			}
		}

		/// <summary>
		/// Triggers the reset of the scroll component position, but only if the scrollview is smaller
		/// than its panel. This resolves jank issues with chatlist scrolling, where the
		/// list would scroll more down than it was allowed by the boundaries of the
		/// panel.
		/// </summary>
		private void triggerResetScrollCompPosition()
		{
			// Only when content fits: 6 active rows of itemSize 50 give 300, under a clip height
			// (baseClipRegion.w) of 400, so two resets are scheduled at 0.25 and 0.5 seconds.
			UIPanel panel = m_scrollView.GetComponent<UIPanel>();
			if (panel == null) return;
			float listMaxHeight = panel.baseClipRegion.w;
			float contentHeight = getContentHeight(m_wrapContent.itemSize);
			if (contentHeight > listMaxHeight) return;
			Engine.ProcessManager.instance.addCallback(0.25f, resetScrollCompPosition);
			Engine.ProcessManager.instance.addCallback(0.5f, resetScrollCompPosition);
		}

		private float getContentHeight(float itemSize)
		{
			// Counts active rows times a fixed item size rather than measuring real row heights.
			float count = 0;
			foreach (Transform t in m_table.transform)
			{
				if (!t.gameObject.activeSelf) continue;
				count += itemSize;
			}
			return count;
		}

		private Transform getMessageOfTheDayWidget()
		{
			// NGUIUtils.Create leaves the "(Clone)" suffix on the widget, so it is found by that
			// name.
			return UnityUtils.getTransform(m_contentTable.gameObject, "Alliance MOTD(Clone)");
		}

		private void initMessageOfTheDay(bool enabled)
		{
			// Disabled rooms remove any MOTD left over from another view sharing this content
			// table.
			if (!enabled)
			{
				Transform motd = getMessageOfTheDayWidget();
				if (motd != null)
				{
					GameObject.DestroyImmediate(motd.gameObject);
				}
				return;
			}

			Transform widget = getMessageOfTheDayWidget();
			if (widget == null) {
				widget = NGUIUtils.Create("UI/Game/Alliance MOTD", 1).transform;
				widget.gameObject.AddComponent<MessageOfTheDayView>();
			}
			// Made the first child of the content table so it sits above the scroll view.
			widget.SetParent(m_contentTable.transform);
			widget.SetAsFirstSibling();
		}

		private void onAllianceChanged()
		{
			// The MOTD is refreshed only when the player has an alliance and the widget exists.
			world.alliance.Alliance alliance = world.alliance.Alliance.PlayerAlliance;
			if (alliance == null)
				return;
			Transform motdWidget = getMessageOfTheDayWidget();
			if (motdWidget == null) return;
			motdWidget.GetComponent<MessageOfTheDayView>().init();
		}

		private void onPlayerCardReply(object data)
		{
			// Stores the reply target, focuses the input and shows a placeholder with the target's
			// name; sendMessage uses the target for the next message.
			PlayerInfo playerCard = data as PlayerInfo;
			if (playerCard == null) return;
			m_playerInfo = playerCard;
			m_inputLabel.isSelected = true;
			setInputLabelDefaultText(
				Localizer.lookup("ui",
					"chat_reply_default_input_text",
					new Dictionary<string, string> { {"name", m_playerInfo.PlayerName} })
			);
		}

		private Dictionary<string,string> getReplySubs()
		{
			Dictionary<string,string> subs = new Dictionary<string,string>();
			subs.Add("name", m_playerInfo.PlayerName);
			return subs;
		}

		private void updateListItem(Transform item, int panelIndex, int logicalIndex)
		{
			List<SimpleChatMessage> roomChats = m_chatRoom.GetMessages();
			// Rows past the room's message count, or past the entries built so far (skipped
			// messages make this shorter), are hidden instead of filled.
			if (logicalIndex > roomChats.Count-1)
			{
				item.gameObject.SetActive(false);
				return;
			}

			if (chatEntries.Count > logicalIndex)
			{
				ChatEntry entry = chatEntries[logicalIndex];
				entry.updateContent(item.gameObject);
				item.gameObject.SetActive(true);
				return;
			}

			item.gameObject.SetActive(false);
		}

		/// <summary>Sets up the entries.</summary>
		private void setupList()
		{
			List<SimpleChatMessage> roomChats = m_chatRoom.GetMessages();
			// Read before setupWrap runs, to tell an empty table (populate) from one with existing
			// rows (update).
			int count = m_table.transform.childCount;

			setupWrap(roomChats.Count);

			if (count == 0 && roomChats.Count > 0)
			{
				m_wrapContent.PopulateChildren(m_table.transform);
			}
			else
			{
				m_wrapContent.UpdateChildren(m_table.transform);
			}


			triggerResetScrollCompPosition();
		}

		/// <summary>
		/// Occurs when a message arrives in any room.
		/// </summary>
		protected virtual void onMessage(ChatRoom chatRoom)
		{
			if (chatRoom.RoomJid.Equals(m_chatRoom.RoomJid))
			{
				if (IsVisible) chatRoom.SetAllRead();
				m_chatRoom = chatRoom;
				int addedMsgs = addNewChatMessages();
				setupList();
				bool listOnPanelTop = isChatListOnTop();
				// Moves the panel by one row height per added message, so 3 new messages at
				// itemSize 40 shift it by 120.
				m_scrollViewComp.MoveRelative(new Vector3(0, m_wrapContent.itemSize * addedMsgs));
				List<SimpleChatMessage> messages = chatRoom.GetMessages();
				// Tweens back to the origin if the list was at the top before the shift or the
				// room's last message is the player's own.
				if (listOnPanelTop || messages[messages.Count-1].OwnMessage)
				{
					m_positionTween.From = m_scrollViewComp.panel.transform.localPosition.y;
					m_positionTween.ResetToBeginning();
					m_positionTween.PlayForward();
				}
			}
		}

		protected virtual void onRoomState(ChatRoom chatRoom)
		{
			// Only flags a reset; the entries are rebuilt on the next addNewChatMessages call.
			if (m_chatRoom != null && chatRoom.RoomJid.Equals(m_chatRoom.RoomJid))
			{
				m_chatRoom = chatRoom;
				m_resetList = true;
			}
		}

		private void hidePlayercard()
		{
			UIDispatcher.playerCardClose();
			updateCurrentListEnries();
		}

		/// <summary>Sends the message.</summary>
		private void sendMessage()
		{
			string input = m_inputLabel != null ? m_inputLabel.value : null;
			if (input != null)
			{
				m_inputLabel.value = input;
			}

			// Empty or all-whitespace input sends nothing and keeps the reply target.
			if (string.IsNullOrEmpty(input)) return;

			if (TextUtils.isAllWhiteSpace(input)) return;

			// The flag passed tells UpdateValues whether this is the global room.
			m_messageBase.UpdateValues((m_chatRoom.RoomType==EChatRoom.GLOBAL));
			m_messageBase.HumanReadableMessage = m_inputLabel.value;
			// Reply fields are cleared when there is no target, so a previous reply's data is not
			// carried into the reused message object.
			if (m_playerInfo != null)
			{
				m_messageBase.ReplySubs = getReplySubs();
				m_messageBase.ReplyTo = m_playerInfo.PlayerId;
			}
			else
			{
				m_messageBase.ReplySubs = null;
				m_messageBase.ReplyTo = null;
			}

			// When banned, nothing is sent, but stats are still dispatched and the input and reply
			// target are cleared.
			if ( !ChatController.Instance.IsChatBanned())
				ChatController.Instance.ChatMessageManager.SendMessage(
					Newtonsoft.Json.JsonConvert.SerializeObject(m_messageBase),
				      m_chatRoom.RoomJid, m_chatRoom.RoomName );

			dispatchStats();

			m_inputLabel.value = null;
			m_playerInfo = null;
		}

		private void onInputFocusLost(bool isSelected)
		{
			// Losing focus drops any pending reply target and restores the normal placeholder.
			if (!isSelected)
			{
				m_playerInfo = null;
				setInputLabelDefaultText();
			}
		}

		/// <summary>Fills the wrap.</summary>
		/// <param name="size">Size.</param>
		private void setupWrap(int size)
		{
			// Activates the first size children and hides the rest.
			m_wrapContent.cullContent = false;
			for (int i = 0; i < m_table.transform.childCount; i++)
			{
				m_table.transform.GetChild(i).gameObject.SetActive(i < size);
			}

			if (m_table.transform.childCount > 0)
			{
				// Index range runs from -(size-1) to 0, at least -1: 20 messages give -19..0,
				// while 0 or 1 message gives -1..0.
				m_wrapContent.minIndex = -Mathf.Max(1, size - 1);
				m_wrapContent.maxIndex = 0;
			}

		}

		private void dispatchStats()
		{
			string eventName = null;
			// Only alliance and global rooms send a tracking event.
			if (m_chatRoom.RoomType == EChatRoom.ALLIANCE)
			{
				eventName = "guild_message_sent";
			}
			else if (m_chatRoom.RoomType == EChatRoom.GLOBAL)
			{
				eventName = "global_message_sent";
			}
			if (eventName != null) Platform.FlareTracking.track_event(eventName);
		}

		public void hideKeyboard()
		{
			if (m_inputLabel != null && m_inputLabel.gameObject != null)
			{
				// DontRequireReceiver avoids an error when no component handles OnDeselectEvent.
				m_inputLabel.gameObject.SendMessage("OnDeselectEvent", SendMessageOptions.DontRequireReceiver);
			}
		}

		public void updateCurrentListEnries()
		{
			// Safe to call after destroy, which nulls both fields.
			if (m_wrapContent == null || m_table == null) return;
			m_wrapContent.UpdateChildren(m_table.transform);

		}

		public void onBeforeBackButtonTween()
		{
			resetScrollCompPosition(null);
		}

		public void destroy()
		{
			// During application quit the method returns at once and leaves everything attached.
			if (Engine.ProcessManager.ApplicationQuitting) return;
			// Each removal checks that the delegate has handlers first.
			if (ChatController.Instance.ChatMessageManager.OnMessageInRoom != null)
				ChatController.Instance.ChatMessageManager.OnMessageInRoom -= onMessage;
			if (ChatController.Instance.OnRoomStateDelegate != null)
				ChatController.Instance.OnRoomStateDelegate -= onRoomState;
			if (m_wrapContent != null && m_wrapContent.OnUpdateItem != null)
				m_wrapContent.OnUpdateItem -= updateListItem;
			if (world.alliance.Alliance.onAllianceChanged != null)
				world.alliance.Alliance.onAllianceChanged -= onAllianceChanged;
			if (UIDispatcher.Instance.OnPlayerCardReply != null)
				UIDispatcher.Instance.OnPlayerCardReply -= onPlayerCardReply;
			ChatController.Instance.onChatBanned -= setInputLabelDefaultText;
			if (m_inputLabel != null && m_inputLabel.Select != null)
				m_inputLabel.Select -= onInputFocusLost;

			// Cleared references make later calls to the public methods and scheduled reset
			// callbacks return early through their null checks.
			m_messageBase = null;
			m_chatRoom = null;
			m_parent = null;
			m_scrollView = null;
			m_table = null;
			m_wrapContent = null;
			m_inputLabel = null;

			//Destroy chat entries
			foreach (ChatEntry chatEntry in chatEntries)
				chatEntry.destroy();
			clearChatEntries();
			chatEntries = null;
		}
	}
}
