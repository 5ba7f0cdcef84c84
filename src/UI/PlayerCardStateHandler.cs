namespace UI
{
	/// <summary>
	/// Ties the player cards opened from a screen to that screen: while a card is open, the back
	/// button closes the card rather than the screen (when asked for), and the card goes with the
	/// screen.
	/// </summary>
	public class PlayerCardStateHandler
	{
		private UnityEngine.GameObject m_screen;
		private bool m_backClosesCard;
		private Engine.ProcessManager.Callback m_screenOnBack;

		public PlayerCardStateHandler(UnityEngine.GameObject screen, bool backClosesCard)
		{
			m_screen = screen;
			m_backClosesCard = backClosesCard;
			PlayerCardController.OnCardOpened += onCardOpened;
			PlayerCardController.OnCardClosed += onCardClosed;
		}

		public void closeCard()
		{
			PlayerCardController.close();
		}

		public void dispose()
		{
			PlayerCardController.OnCardOpened -= onCardOpened;
			PlayerCardController.OnCardClosed -= onCardClosed;
			closeCard();
			m_screen = null;
		}

		private void onCardOpened(PlayerCardController card)
		{
			if (m_backClosesCard && m_screen != null && m_screen.activeInHierarchy && m_screenOnBack == null)
			{
				m_screenOnBack = Engine.ProcessManager.onBack;
				Engine.ProcessManager.onBack = onBack;
			}
		}

		private void onCardClosed(PlayerCardController card)
		{
			if (m_screenOnBack != null)
			{
				Engine.ProcessManager.onBack = m_screenOnBack;
				m_screenOnBack = null;
			}
		}

		private void onBack(object data)
		{
			closeCard();
		}
	}
}
