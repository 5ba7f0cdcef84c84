/*
 * Intro that plays no video. Start sets the flareintro preference and hides the object; Play shows
 * it once and reports finished at once, and resuming the application also reports finished.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using loading;

namespace loading
{
	public class LanralioIntro : Intro
	{
		const string FLAREINTRO_KEY = "flareintro";

		bool m_isPlaying = false;

		void Start()
		{
			m_isPlaying = false;

			PlayerPrefs.SetInt(FLAREINTRO_KEY, 1);
			gameObject.SetActive(false);
		}

		public override void Play(System.Action finished)
		{
			base.Play(finished);

			// base.Play runs on every call, but the object is activated only on the first.
			if (m_isPlaying)
			{
				return;
			}

			m_isPlaying = true;

			gameObject.SetActive(true);
		
			Finished();
		}
		
		IEnumerator PlayLanralioSplashVideo()
		{
			yield return 0;
		}
		
		void OnApplicationPause(bool pause)
		{
			if (!pause)
			{
				Finished();
			}
		}
	}
}
