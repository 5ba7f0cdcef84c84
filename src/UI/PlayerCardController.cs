using UnityEngine;
using utils;
using combat;
using world;

namespace UI
{
	/// <summary>
	/// The small card of a player that opens beside a name: rank, alliance, and the buttons to
	/// visit the player's base or reply to them in chat. One card is open at a time.
	/// </summary>
	public class PlayerCardController : MonoBehaviour
	{
		public enum AnchorPosition { Center, Left, Right }
		public enum ArrowPosition { Left, Right }

		public delegate void OnCardEvent(PlayerCardController card);
		public static OnCardEvent OnCardOpened;
		public static OnCardEvent OnCardClosed;

		private const string PREFAB = "UI/Game/PlayerCard";
		private const float ANCHOR_OFFSET = 0.25f;

		private static PlayerCardController s_current = null;

		private PlayerInfo m_info;
		private GameObject m_anchor;
		private AnchorPosition m_anchorPosition;
		private ArrowPosition m_arrowPosition;

		public static PlayerCardController Current { get { return s_current; } }
		public PlayerInfo Info { get { return m_info; } }

		public static PlayerCardController Create(GameObject anchor, PlayerInfo info, AnchorPosition anchorPosition, ArrowPosition arrowPosition)
		{
			close();
			GameObject go = NGUIUtils.Create(PREFAB, UI_LAYOUT.STANDARD + 1);
			PlayerCardController card = go.AddComponent<PlayerCardController>();
			card.m_info = info;
			card.m_anchor = anchor;
			card.m_anchorPosition = anchorPosition;
			card.m_arrowPosition = arrowPosition;
			s_current = card;
			if (OnCardOpened != null)
			{
				OnCardOpened(card);
			}
			return card;
		}

		/// <summary>
		/// Closes the open card, if any.
		/// </summary>
		public static void close()
		{
			if (s_current != null)
			{
				s_current.onClose();
			}
		}

		/// <summary>
		/// Leaves the world (WorldInstance saves it, as for an attack) for the base of the player, to
		/// look at it; one's own base is not visited.
		/// </summary>
		public static void visitPlayer(int playerId)
		{
			if (playerId == net.CYTATEC.instance.getUserId())
			{
				return;
			}
			close();
			CombatState.TargetUserId = playerId;
			CombatState.TargetUserName = playerId.ToString();
			CombatState.TargetCommandRank = 0;
			WorldDispatcher.leaveWorld();
			LoadSceneInstance.LoadScene(LoadSceneInstance.ESceneType.Visit);
		}

		void Start()
		{
			placeAtAnchor();

			NGUIUtils.setLabel(gameObject, "Label Name", m_info.PlayerName);
			NGUIUtils.setLabel(gameObject, "Label Rank", m_info.CommandRank.ToString());
			bool inAlliance = !string.IsNullOrEmpty(m_info.AllianceId);
			NGUIUtils.setEnabled(gameObject, "Label Alliance", inAlliance);
			if (inAlliance)
			{
				world.alliance.Alliance.read(m_info.AllianceId, onAllianceRead);
			}

			bool self = m_info.PlayerId == net.CYTATEC.instance.getUserId();
			NGUIUtils.setEnabled(gameObject, "Button Visit", !self);
			NGUIUtils.setEnabled(gameObject, "Button Reply", !self);
			NGUIUtils.setClick(gameObject, "Button Visit", onVisit);
			NGUIUtils.setClick(gameObject, "Button Reply", onReply);
			NGUIUtils.setClick(gameObject, "Button Close", onClose);
		}

		// The card sits on the anchor's side named by the anchor position, its arrow on the side
		// that points back at the anchor.
		void placeAtAnchor()
		{
			if (m_anchor == null)
			{
				return;
			}
			Vector3 position = m_anchor.transform.position;
			if (m_anchorPosition == AnchorPosition.Left)
			{
				position.x -= ANCHOR_OFFSET;
			}
			else if (m_anchorPosition == AnchorPosition.Right)
			{
				position.x += ANCHOR_OFFSET;
			}
			transform.position = position;
			NGUIUtils.setEnabled(gameObject, "Sprite ArrowLeft", m_arrowPosition == ArrowPosition.Left);
			NGUIUtils.setEnabled(gameObject, "Sprite ArrowRight", m_arrowPosition == ArrowPosition.Right);
		}

		// The card knows the alliance's id: its name is read.
		void onAllianceRead(world.alliance.Alliance alliance)
		{
			if (this != null && alliance != null)
			{
				NGUIUtils.setLabel(gameObject, "Label Alliance", alliance.Info.Name);
			}
		}

		void onVisit()
		{
			visitPlayer(m_info.PlayerId);
		}

		void onReply()
		{
			PlayerInfo info = m_info;
			onClose();
			if (UIDispatcher.Instance.OnPlayerCardReply != null)
			{
				UIDispatcher.Instance.OnPlayerCardReply(info);
			}
		}

		void onClose()
		{
			if (s_current == this)
			{
				s_current = null;
			}
			if (OnCardClosed != null)
			{
				OnCardClosed(this);
			}
			Destroy(gameObject);
		}
	}
}
