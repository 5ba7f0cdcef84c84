/*
 * Intro that plays a full-screen splash movie only on its first Play in a process and finishes
 * when the application resumes.
 */
using System;
using System.Collections;
using UnityEngine;

namespace loading
{
	public class SWIntro : Intro
	{
		private bool m_isPlaying;
		
		private const string INTRO_KEY = "swintro";

		private bool m_firstTime = false;

		private static bool skipIntro = false;

		void Start()
		{
			m_isPlaying = false;
			// Uses its own PlayerPrefs key, "swintro1804", separate from LogoController's; on the
			// first run the movie plays without cancel-on-input.
			m_firstTime = PlayerPrefs.GetInt(GetIntroKey(), 0) == 0;
			PlayerPrefs.SetInt(GetIntroKey(), 1);
			
			gameObject.SetActive(false);
		}

		private string GetIntroKey()
		{
			return INTRO_KEY + 1804;
		}

		override public void Play(Action finished)
		{
            // The callback is stored before the guard, so a repeat call replaces it without
            // restarting playback.
            base.Play(finished);
			if(m_isPlaying)
			{
				return;
			}
			
            m_isPlaying = true;
			gameObject.SetActive(true);

            if(skipIntro)
            {
                Finished();
            }
            else
            {
                skipIntro = true;
                StartCoroutine(PlaySWSplashVideo());
            }
		}
		
        private IEnumerator PlaySWSplashVideo()
        {
			FullScreenMovieControlMode controlMode = m_firstTime ? FullScreenMovieControlMode.Hidden : FullScreenMovieControlMode.CancelOnInput;
            Handheld.PlayFullScreenMovie("SuperweaponSplashScreen.mp4", Color.black, controlMode, FullScreenMovieScalingMode.AspectFill);

            yield return 0;
        }

		private void OnApplicationPause(bool pause)
		{
			// Finished runs on every resume; after the first call it has no callback left and does
			// nothing.
			if(pause == false)
			{
				Finished();
			}
		}
	}
}
