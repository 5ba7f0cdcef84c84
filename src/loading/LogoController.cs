/*
 * Intro that animates a logo through a timed state machine driven from Update. The states run
 * through a delay, a white-matte fade-out with the LogoNew animation, 3.5 seconds of material
 * fades, a black-matte fade-in and then completion. Nothing advances until InitialDelay has passed
 * after Play, and only while Timeout is positive. After one completion, a static flag makes later
 * instances jump straight to completion.
 */
using System;
using UnityEngine;

namespace loading
{
	public class LogoController : Intro
	{
		private const string SWINTRO_KEY = "swintro";
		public float Timeout = 5f;
		public float InitialDelay = 1f; // delay to start play logo-related animations
		public float MatteInitialDelay = 1f; // start showing the black matte
		public float MatteFadeTime = 2f; // time to show the black matte
		public float ShadowFadeTime = 2f; // animate the shadow-only object
		public float AOIntensity = 1f;
		public float AOInitialDelay = 1f; // start showing AO shadows
		public float AOFadeInTime = 2f; // time to show AO shadows
		public float LogoTypeInitialDelay = 1f; // start showing the second logo
		public float LogoTypeFadeInTime = 2f; // time to show the second logo
	
		public LanralioIntro LanralioIntro;
		public AudioClip LogoAudioClip;
		public float AudioInitialDelay;
		public Material ShadowMaterial;
		public Material AOMaterial;		
		public Color TypeStartColor;
		public Color TypeEndColor;
		
		private float m_initTime;
		private float m_materialTimer;
		private Material m_typeMaterial;
		private bool m_isAudioPlaying;
		private int m_currentState;
		private float m_timer;
		private FadeBehaviour m_matteBlackFadeBehaviour;
		private FadeBehaviour m_matteWhiteFadeBehaviour;
		
		private const int INITIAL_DELAY = 0;
		private const int START_FADE_IN = 1;
		private const int FADING_IN = 2;
		private const int PLAY_ANIM = 3;
		private const int START_FADE_OUT = 4;
		private const int FADING_OUT = 5;
		private const int COMPLETE = 6;

		private bool m_tapped = false;
		private bool m_firstTime = false;

		private static bool skipLogo = false;
		
		void Awake()
		{
			Transform logoNewTransform = utils.UnityUtils.getTransform(gameObject, "LogoNewType");
			// Takes the renderer's material instance, so the colour change affects only this logo.
			m_typeMaterial = logoNewTransform.GetComponent<MeshRenderer>().material;
			m_typeMaterial.SetColor("_Color", TypeStartColor);
			AOMaterial.SetFloat("_TextureMultiplier", 0.0f);
			AOMaterial.SetFloat("_TextureMultiplier", 0.0f);
			
			GameObject blackMatte = GameObject.Find("BlackMatte");
			m_matteBlackFadeBehaviour = blackMatte.GetComponent<FadeBehaviour>();
			// The black matte starts hidden; objects named BlackMatte and WhiteMatte must exist in
			// the scene for Awake to succeed.
			blackMatte.SetActive(false);

			GameObject whiteMatte = GameObject.Find("WhiteMatte");
			m_matteWhiteFadeBehaviour = whiteMatte.GetComponent<FadeBehaviour>();
		}

		void Start()
		{
			// First run is detected through the "swintro" PlayerPrefs flag, which is then set, so
			// tapping to skip works only from the second launch.
			m_firstTime = PlayerPrefs.GetInt(SWINTRO_KEY, 0) == 0;
			PlayerPrefs.SetInt(SWINTRO_KEY, 1);

			gameObject.SetActive(false);
			
			if (skipLogo)
			{
				m_currentState = COMPLETE;
			}
		}
		
		override public void Play(Action finishedCallback)
		{
			base.Play(finishedCallback);
			// m_timer starts at 1 (the value of START_FADE_IN), so INITIAL_DELAY lasts about one
			// second once InitialDelay has passed.
			m_initTime = Time.fixedTime + InitialDelay;
			m_timer = START_FADE_IN;
			m_materialTimer = 0;
			gameObject.SetActive(true);
		}

		void Update()
		{
			if (Timeout > 0)
			{
				if(Time.fixedTime > m_initTime)
				{
					switch(m_currentState)
					{
						case INITIAL_DELAY: // wait for gray matte to become black
							m_timer -= Time.deltaTime;
							// Holds the black matte clear and the white matte opaque while
							// waiting.
							m_matteBlackFadeBehaviour.SetValue(0);
							m_matteWhiteFadeBehaviour.SetValue(1);
													
							if (m_timer < 0)
							{
								m_currentState = START_FADE_IN;
							}
							break;
						case START_FADE_IN:
							gameObject.animation.Play("LogoNew");
							m_matteWhiteFadeBehaviour.FadeOut();
							
							m_currentState = FADING_IN;
							m_timer = 0.5f;
							break;
						case FADING_IN:
							m_timer -= Time.deltaTime;
							m_materialTimer += Time.deltaTime;
							UpdateAOMaterial();
							UpdateShadowMaterial();
							UpdateTypeMaterial();
							
							if(m_timer < 0)
							{
								m_currentState = PLAY_ANIM;
								m_timer = 3f; // setup 'loading' animation time
							}
							break;
						case PLAY_ANIM:
							m_timer -= Time.deltaTime;
							m_materialTimer += Time.deltaTime;
							UpdateAOMaterial();
							UpdateShadowMaterial();
							UpdateTypeMaterial();
							
							if(m_timer < 0)
							{
								m_currentState = START_FADE_OUT;
							}
							break;
							
						case START_FADE_OUT:
							m_timer = 0.5f;
							m_matteBlackFadeBehaviour.FadeIn();
							m_currentState = FADING_OUT;
							break;
						case FADING_OUT:
							m_timer -= Time.deltaTime;
							if(m_timer < 0)
							{
								m_currentState = COMPLETE;
							}
							break;
						case COMPLETE:
							// Finished clears the callback, so staying in COMPLETE on later frames
							// triggers nothing further.
							skipLogo = true;
							Finished();
							break;
					}
				}
			}
		}

		private void UpdateAOMaterial()
		{
			// With AOFadeInTime at 2, AO reaches half of AOIntensity after one second and full
			// intensity after two.
			float progress = Mathf.Clamp01(m_materialTimer / AOFadeInTime);
			AOMaterial.SetFloat("_TextureMultiplier", Mathf.Lerp(0,AOIntensity, progress));
		}

		private void UpdateShadowMaterial()
		{
			// The shadow grey starts at 1/ShadowFadeTime and falls to black at one second; with
			// ShadowFadeTime at 2 it goes from 0.5 to 0.
			float progress = Mathf.Clamp01((1f - m_materialTimer) / ShadowFadeTime);
			Color color = new Color(progress, progress, progress, 1);
			ShadowMaterial.SetColor("_Color", color);
		}

		private void UpdateTypeMaterial()
		{
			// With the default values, the type colour starts changing at one second and reaches
			// TypeEndColor at three, inside the 3.5-second fade window.
			float progress = Mathf.Clamp01((m_materialTimer - LogoTypeInitialDelay) / LogoTypeFadeInTime);
			Color color = Color.Lerp(TypeStartColor, TypeEndColor, progress);
			m_typeMaterial.SetColor("_Color", color);
		}

		private void OnMouseDown()
		{
			// Taps are ignored on the first run and after the first tap; otherwise a tap skips
			// ahead to the black fade-out.
			if (m_firstTime || m_tapped)
			{
				return;
			}

			m_tapped = true;
			m_currentState = START_FADE_OUT;
		}

		private void PlayAudioClip()
		{
			if(m_isAudioPlaying == false)
			{
				AudioSource.PlayClipAtPoint(LogoAudioClip, Camera.main.transform.position);
				m_isAudioPlaying = true;
			}
		}
	}
}
