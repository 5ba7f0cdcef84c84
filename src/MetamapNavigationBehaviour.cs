/*
 * Runs the navigation overlay. Start reparents the navigation objects under the UI overlay widget,
 * points their shaders at the planet centre and gathers their FadeBehaviours. Camera events are
 * hooked lazily in Update once the map dispatcher exists. Pans rotate the planet model and update
 * the coordinate and altitude labels, while zooms resize the screen sprite and update the
 * altitude. Sector and zone transitions fade the navigation objects and play the overlay alpha
 * tween. SetActive does the same instantly.
 */
using UI;
using utils;
using UnityEngine;
using metaMap;

public class MetamapNavigationBehaviour : MonoBehaviour
{
	private const float MIN_SCREEN_SCALE = 15f;
	private const float MAX_SCREEN_SCALE = 275f;
	private const float MIN_ZOOM_ALTITUDE = 100f;
	private const float MAX_ZOOM_ALTITUDE = 10000f;
	private const float KM_TO_MILE = 0.621371f;
	
	private GameObject m_planet;
	
	private GameObject m_uiOverlay;
	private UISprite m_uiScreen;
	private UILabel m_labelCoord;
	private UILabel m_labelZoom;
	private TweenAlpha m_alphaTween;

	private float m_altitudeRandomOffset;
	
	private bool m_isInitialized = false;

	private FadeBehaviour[] m_fadeBehaviours;

	void Start()
 	{
        // Start expects the NavigationPlanet child, a "UI Root" holding NavigationOverlay and
        // NavigationScreen, and a "NavigationRoot" object; any that is missing throws here.
        m_planet = utils.UnityUtils.getTransform(gameObject, "NavigationPlanet").gameObject;

        GameObject uiRootGameObject = GameObject.Find("UI Root");
        m_uiOverlay = utils.UnityUtils.getTransform(uiRootGameObject, "NavigationOverlay").gameObject;
        m_uiScreen = utils.UnityUtils.getTransform(uiRootGameObject, "NavigationScreen").GetComponent<UISprite>();
        
		m_labelCoord = utils.UnityUtils.getTransform(m_uiOverlay.gameObject, "LabelCoordinate").GetComponent<UILabel>();
		m_labelZoom = utils.UnityUtils.getTransform(m_uiOverlay.gameObject, "LabelZoom").GetComponent<UILabel>();
		
		GameObject navigationStuff = GameObject.Find("NavigationRoot");
		Transform widget = UnityUtils.getTransform(m_uiOverlay, "Widget");
		navigationStuff.transform.parent = widget;
		navigationStuff.transform.localPosition = Vector3.zero;

		Renderer[] renderers = navigationStuff.GetComponentsInChildren<Renderer>();
		foreach(Renderer renderer in renderers)
		{
			renderer.material.SetVector("_Center", m_planet.transform.position);

			// Every material except the planet shader is moved to queue 1990, just before the
			// default geometry queue of 2000.
			if (renderer.material.shader.name != "Custom/NavigationPlanet")
			{
				renderer.material.renderQueue = 1990;
			}
		}

		m_alphaTween = m_uiOverlay.GetComponent<TweenAlpha>();

		// Collected after reparenting; the fade and SetActive handlers work only on this array.
		m_fadeBehaviours = navigationStuff.GetComponentsInChildren<FadeBehaviour>();

		UIDispatcher.Instance.OnHideHud += onHideHud;
		UIDispatcher.Instance.OnShowHud += onShowHud;
	}

	public void Init()
	{
		// Called separately from Start; it expects Start to have found m_planet already.
		m_planet.renderer.material.SetTexture("_MainTex", MetaMapManager.PlanetTexture);
	}
	
	public void Update()
	{
		// Subscribes on the first frame that the dispatcher exists, and only once, since the flag
		// then stays true.
		if (!m_isInitialized)
		{
			if (MetaMapDispatcher.Instance != null)
			{
				MetaMapDispatcher.Instance.OnPan += OnCameraPan;
				MetaMapDispatcher.Instance.OnZoom += OnCameraZoom;
				MetaMapDispatcher.Instance.OnSectorToZone += OnSectorToZone;
				MetaMapDispatcher.Instance.OnZoneToSector += OnZoneToSector;
				m_isInitialized = true;
			}
		}
	}

	private void OnCameraPan()
	{
		// Rotates by phi about the right axis, then theta about the down axis, after a fixed 90
		// degree tilt about the right axis.
		m_planet.transform.rotation = 
				Quaternion.AngleAxis(MetaCamera.Instance.CurrentPhiAngle, Vector3.right) * 
				Quaternion.AngleAxis(MetaCamera.Instance.CurrentThetaAngle, Vector3.down) *
				Quaternion.AngleAxis(90f, Vector3.right);

		// The first line passes 180 minus theta and the second passes the negated phi.
		m_labelCoord.text = NGUIUtils.FormatPlanetCoord(180f - MetaCamera.Instance.CurrentThetaAngle, true);
		m_labelCoord.text += "\n";
		m_labelCoord.text += NGUIUtils.FormatPlanetCoord(-MetaCamera.Instance.CurrentPhiAngle, false);

		//add a small offset so the last digit / the angle and the one of the meter don't match
		m_altitudeRandomOffset = 0f;
		m_altitudeRandomOffset += Mathf.Sin(MetaCamera.Instance.CurrentThetaAngle);
		m_altitudeRandomOffset += Mathf.Cos(MetaCamera.Instance.CurrentPhiAngle);
		m_altitudeRandomOffset *= 0.25f; //range from -0.5 to 0.5

		UpdateZoomLabel();
	}

	private void OnCameraZoom()
	{
		// The screen height goes linearly from 15 to 275; for example, at a normalised zoom of 0.5
		// it is 145, and width is 145 times the main camera's aspect (about 257 at 16:9).
		float screenScale = Mathf.Lerp(MIN_SCREEN_SCALE, MAX_SCREEN_SCALE, MetaCamera.Instance.CurrentNormalizedZoom);
		m_uiScreen.height = (int)screenScale;
		m_uiScreen.width = (int)(screenScale * Camera.main.aspect);
		UpdateZoomLabel();
	}

	private void UpdateZoomLabel()
	{
		float zoomAltitude;
		// Altitude runs linearly from 100 to 10000; for example, at a normalised zoom of 0.5 it is
		// 5050 before the pan offset is added.
		zoomAltitude = Mathf.Lerp(MIN_ZOOM_ALTITUDE, MAX_ZOOM_ALTITUDE, MetaCamera.Instance.CurrentNormalizedZoom);
		zoomAltitude += m_altitudeRandomOffset;

		// Rounds to one decimal; for example, 5050.3 km becomes about 3138.1 miles.
		float kmAltitudeRounded = Mathf.Round(zoomAltitude * 10f) * 0.1f;
		float miAltitudeRounded = Mathf.Round((zoomAltitude * KM_TO_MILE) * 10f) * 0.1f;
		m_labelZoom.text = kmAltitudeRounded + " " + Localizer.lookup("meta", "navigation_kilometers") + 
							" (" + miAltitudeRounded + " " + Localizer.lookup("meta", "navigation_miles") + ")\n" + 
							Localizer.lookup("meta", "navigation_Distance");
	}
	
	private void OnSectorToZone()
	{
		foreach (FadeBehaviour fadeBehaviour in m_fadeBehaviours)
		{
			fadeBehaviour.FadeOut();
		}
		// Plays the overlay tween backwards alongside the fade-out; the zone-to-sector handler
		// below plays it forward.
		m_alphaTween.PlayReverse();
	}
	
	private void OnZoneToSector()
	{
		foreach (FadeBehaviour fadeBehaviour in m_fadeBehaviours)
		{
			fadeBehaviour.FadeIn();
		}
		m_alphaTween.PlayForward();
	}

	public void SetActive(bool enabled)
	{
		foreach (FadeBehaviour fadeBehaviour in m_fadeBehaviours)
		{
			fadeBehaviour.SetValue(enabled ? 1 : 0);
		}
        // Disabling the tween stops it from overriding the panel alpha set next.
        m_alphaTween.enabled = false;
		m_alphaTween.GetComponent<UIPanel>().alpha = enabled ? 1 : 0;
	}

	private void onHideHud()
	{
		m_uiOverlay.gameObject.SetActive(false);
	}
	
	private void onShowHud()
	{
		m_uiOverlay.gameObject.SetActive(true);
	}

	void OnDestroy()
	{
		if (MetaMapDispatcher.Instance != null)
		{
			MetaMapDispatcher.Instance.OnPan -= OnCameraPan;
			MetaMapDispatcher.Instance.OnZoom -= OnCameraZoom;
			MetaMapDispatcher.Instance.OnSectorToZone -= OnSectorToZone;
			MetaMapDispatcher.Instance.OnZoneToSector -= OnZoneToSector;
		}

		// Unsubscribed without a null check, unlike the map dispatcher above.
		UIDispatcher.Instance.OnHideHud -= onHideHud;
		UIDispatcher.Instance.OnShowHud -= onShowHud;
	}
}
