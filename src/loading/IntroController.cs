/*
 * Plays a queue of Intro components one after another, starting when a StartPlaySplash message
 * arrives. Once the queue is empty, it sends OnLogoControllerComplete to its own GameObject, where
 * a component such as LoadingInstance can handle it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace loading
{
	class IntroController : MonoBehaviour
	{
		private const float PLAY_DELAY = 0.1f;

		private static bool skipSplash = false;

		private Intro m_currentIntro;
		public GameObject m_ChannelSplashImage;

		void Start()
		{
			if (null != m_ChannelSplashImage)
			{
				m_ChannelSplashImage.gameObject.SetActive(false);
			}
		}

		void StartPlaySplash()
		{
			if(skipSplash)
			{
				PlayNextIntro();
				return;
			}

			skipSplash = true;

			PlayNextIntro();
		}

		void StartPlayZenvalorSplash()
		{
			if (null != m_ChannelSplashImage)
			{
				m_ChannelSplashImage.gameObject.SetActive(true);
			}
			// Shows the channel splash image for one second before the queued intros start.
			Invoke("StartPlayFlareIntro", 1);
		}

		void StartPlayFlareIntro()
		{
			if (null != m_ChannelSplashImage)
			{
				m_ChannelSplashImage.gameObject.SetActive(false);
			}
			PlayNextIntro();
		}

		void PlayNextIntro()
		{
			if (Intros == null || Intros.Count <= 0)
			{
				gameObject.SendMessage("OnLogoControllerComplete");
				return;
			}

			if (m_currentIntro != null)
			{
				m_currentIntro.gameObject.SetActive(false);
			}

			// Intros are taken from the front of the list, and each gets PlayNextIntro as its
			// callback, so its Finished call advances the queue; the list is empty after one full
			// run.
			m_currentIntro = Intros[0];
			Intros.RemoveAt(0);
			m_currentIntro.Play(PlayNextIntro);
		}

		public List<Intro> Intros = new List<Intro>();
	}
}
