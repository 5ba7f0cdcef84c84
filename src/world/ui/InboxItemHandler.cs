/*
 * Base for one inbox row. The constructor reads the message dictionary's "id" and builds the
 * time-ago text from "stamp", and subclasses then drive the display. A subclass's updateData
 * override calls this updateData first to cache the five rung children of the row, then calls
 * showChildsByTopic. That method shows the one rung matching the topic, hides the rest, stores it
 * in m_activeTransform and looks up the four buttons under it. Because showChildsByTopic uses the
 * cached rungs, updateData must run before it for each row. The sender helpers fall back to
 * "NoName" or -1 when their key is absent.
 */
using System.Collections.Generic;

using Engine;
using utils;

using UI;

namespace world.ui
{
	public class InboxItemHandler
	{
		/// <summary>
		/// Kept exactly as passed in, and may be null.
		/// </summary>
		protected object m_messageData;

		/// <summary>
		/// Cached by updateData from the bound row. m_rungSysReward is null-checked wherever it is
		/// hidden, so a row may lack that child.
		/// </summary>
		private UnityEngine.Transform m_rungLog;
		private UnityEngine.Transform m_rungMessage;
		private UnityEngine.Transform m_rungReward;
		private UnityEngine.Transform m_rungAlliance;
		private UnityEngine.Transform m_rungSysReward;

		/// <summary>
		/// The rung made visible by the last showChildsByTopic call; subclasses write labels and
		/// hook buttons under it. It stays null until then, and the default topic branch leaves the
		/// previous value in place.
		/// </summary>
		protected UnityEngine.Transform m_activeTransform;

		/// <summary>
		/// Set by setupButtonsFromParent from the children of m_activeTransform, each holding
		/// whatever UnityUtils.getTransform returned for its name.
		/// </summary>
		protected UnityEngine.Transform m_button01;
		protected UnityEngine.Transform m_button02;
		protected UnityEngine.Transform m_button03;
		protected UnityEngine.Transform m_button04;

		/// <summary>
		/// m_ago is built once at construction, so the text does not advance while the row stays on
		/// screen. m_message is filled by MessageInboxItemHandler.
		/// </summary>
		protected string m_message;
		protected string m_ago;
		/// <summary>
		/// Parsed from the message's "id"; int.Parse throws when the value is not integer text.
		/// </summary>
		protected int m_transactionId;

		public InboxItemHandler(object messageData)
		{
			m_messageData = messageData;
			// A null message skips parsing, which leaves m_ago null and the id 0.
			if (messageData != null)
			{
				// The cast throws InvalidCastException if messageData is any other type.
				Dictionary<string, object> objData = (Dictionary<string, object>)messageData;
				m_ago = getAgo(objData);
				m_transactionId = int.Parse(objData["id"].ToString());
			}
		}
		
		public int TransactionId { get { return m_transactionId; } }
		
		public virtual void dispose()
		{
		}
		
		/// <summary>
		/// By default no other handler supersedes this one; subclasses may override.
		/// </summary>
		public virtual bool removedBy(InboxItemHandler other)
		{
			return false;
		}

		/// <summary>
		/// Subtracts "stamp" from the server clock and wraps the formatted span in ui:time_timeAgo
		/// under the "value" key. For example, server time 1000 and stamp 940 pass a span of 60 to
		/// TimeUtils.format. Returns null when there is no stamp.
		/// </summary>
		protected string getAgo(Dictionary<string, object> objData)
		{
			if (objData.ContainsKey("stamp"))
			{
				long stamp = long.Parse(objData["stamp"].ToString());
				stamp = utils.TimeUtils.getServerTime() - stamp;
				return Localizer.lookup("ui:time_timeAgo", Localizer.sub("value", utils.TimeUtils.format(stamp)));
			}
			return null;
		}

		/// <summary>
		/// Re-reads the rungs by name each time the handler is bound, so the cached transforms
		/// always belong to the latest row. RungSysReward is hidden here before any topic is
		/// chosen.
		/// </summary>
		public virtual void updateData(UnityEngine.Transform item)
		{
			m_rungLog = UnityUtils.getTransform(item.gameObject, "RungLog");
			m_rungMessage = UnityUtils.getTransform(item.gameObject, "RungMessage");
			m_rungReward = UnityUtils.getTransform(item.gameObject, "RungReward");
			m_rungAlliance = UnityUtils.getTransform(item.gameObject, "RungAlliance");
			m_rungSysReward = UnityUtils.getTransform(item.gameObject, "RungSysReward");
            if (m_rungSysReward != null)
            {
                m_rungSysReward.gameObject.SetActive(false);
            }
		}

		/// <summary>
		/// A missing key gives "NoName" here and -1 in getSenderId, while a present but non-numeric
		/// id makes int.Parse throw.
		/// </summary>
		protected string getSenderName(Dictionary<string, object> objData)
		{
			if (objData.ContainsKey("from_user_name"))
			{
				return objData["from_user_name"].ToString();
			}
			return "NoName";
		}
		
		protected int getSenderId(Dictionary<string, object> objData)
		{
			if (objData.ContainsKey("from_user_id"))
			{
				return int.Parse(objData["from_user_id"].ToString());
			}
			return -1;
		}

		/// <summary>
		/// Invasion and Attack share the log rung, and every other listed topic has its own. The
		/// default branch changes no visibility, so buttons are re-read from the earlier
		/// m_activeTransform.
		/// </summary>
		protected void showChildsByTopic(InboxTopic topic)
		{
			switch (topic)
			{
			case InboxTopic.Invasion:
			case InboxTopic.Attack:
				m_rungLog.gameObject.SetActive(true);
				m_activeTransform = m_rungLog;
				m_rungMessage.gameObject.SetActive(false);
				m_rungReward.gameObject.SetActive(false);
				m_rungAlliance.gameObject.SetActive(false);
				if (m_rungSysReward != null) m_rungSysReward.gameObject.SetActive(false);
				break;
			case InboxTopic.Message:
				m_rungMessage.gameObject.SetActive(true);
				m_activeTransform = m_rungMessage;
				m_rungLog.gameObject.SetActive(false);
				m_rungReward.gameObject.SetActive(false);
				m_rungAlliance.gameObject.SetActive(false);
				if (m_rungSysReward != null) m_rungSysReward.gameObject.SetActive(false);
				break;
			case InboxTopic.Reward:
				m_rungReward.gameObject.SetActive(true);
				m_activeTransform = m_rungReward;
				m_rungLog.gameObject.SetActive(false);
				m_rungMessage.gameObject.SetActive(false);
				m_rungAlliance.gameObject.SetActive(false);
				if (m_rungSysReward != null) m_rungSysReward.gameObject.SetActive(false);
				break;
			case InboxTopic.Alliance:
				m_rungAlliance.gameObject.SetActive(true);
				m_activeTransform = m_rungAlliance;
				m_rungLog.gameObject.SetActive(false);
				m_rungMessage.gameObject.SetActive(false);
				m_rungReward.gameObject.SetActive(false);
				if (m_rungSysReward != null) m_rungSysReward.gameObject.SetActive(false);
				break;
			case InboxTopic.SysReward:
				m_rungSysReward.gameObject.SetActive(true);
				m_activeTransform = m_rungSysReward;
				m_rungAlliance.gameObject.SetActive(false);
				m_rungLog.gameObject.SetActive(false);
				m_rungMessage.gameObject.SetActive(false);
				m_rungReward.gameObject.SetActive(false);
				break;
			default:
				break;
			}
			// Runs after the switch so the button fields point into the rung just shown.
			setupButtonsFromParent(m_activeTransform);
		}

		/// <summary>
		/// Returns without touching the button fields when no rung is active, so they keep earlier
		/// values or stay null.
		/// </summary>
		private void setupButtonsFromParent(UnityEngine.Transform parent)
		{
			if (parent == null)
			{
				return;
			}
			m_button01 = UnityUtils.getTransform(parent.gameObject, "Button01");
			m_button02 = UnityUtils.getTransform(parent.gameObject, "Button02");
			m_button03 = UnityUtils.getTransform(parent.gameObject, "Button03");
			m_button04 = UnityUtils.getTransform(parent.gameObject, "Button04");
		}
	}
}
