using UnityEngine;
using utils;
using world;

namespace world.ui.mechbay
{
	/// <summary>
	/// The mech bay screen: one open at a time, with the grid of the player's mechs.
	/// </summary>
	public class MechBayController : MonoBehaviour
	{
		public static MechBayController Instance = null;

		public MechGrid MechGrid;

		void Awake()
		{
			Instance = this;
			MechGrid = new MechGrid( UnityUtils.getTransform( gameObject, "Grid" ) );
		}

		void OnDestroy()
		{
			if (Instance == this)
			{
				Instance = null;
			}
		}
	}

	/// <summary>
	/// The scrolling row of mech cards in the mech bay; each card is named by its mech's id.
	/// </summary>
	public class MechGrid
	{
		private const float SCROLL_SECONDS = 0.3f;

		private Transform m_grid;

		public MechGrid(Transform grid)
		{
			m_grid = grid;
		}

		/// <summary>
		/// Scrolls the row so that the mech's card sits in the middle; does nothing when the mech
		/// has no card.
		/// </summary>
		public void centerOn(Mech mech, bool animate)
		{
			Transform card = null;
			foreach (Transform child in m_grid)
			{
				if (child.name == mech.Id)
				{
					card = child;
					break;
				}
			}
			if (card == null)
			{
				return;
			}
			Vector3 position = m_grid.localPosition;
			position.x = -card.localPosition.x;
			if (animate)
			{
				TweenPosition tween = m_grid.gameObject.GetComponent<TweenPosition>();
				if (tween == null)
				{
					tween = m_grid.gameObject.AddComponent<TweenPosition>();
				}
				tween.from = m_grid.localPosition;
				tween.to = position;
				tween.duration = SCROLL_SECONDS;
				tween.ResetToBeginning();
				tween.PlayForward();
			}
			else
			{
				m_grid.localPosition = position;
			}
		}
	}
}
