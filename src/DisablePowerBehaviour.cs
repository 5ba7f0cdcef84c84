using utils;
using UnityEngine;

/// <summary>
/// Behaviour for Disable Power (EMP) weapon
/// </summary>
public class DisablePowerBehaviour : MonoBehaviour {

	//state machine states
	private const int LASER_START = 1;
	private const int SPHERE_START = 2;
	private const int IDLE = 3;
	private const int SPHERE_END = 4;
	private const int LASER_END = 5;
	private const int DISPOSE = 6;

	private float m_timer;		//used to count animation time of each state
	private int m_currentState = LASER_START; 

	private GameObject m_laser;
	private GameObject m_flare;
	private Material m_sphere;
	private Material m_shockWave;

	public float WeaponRadius = 10;
	public float LaserAnimTime = 1;		//time of laser animation
	public float LaserIntensity = 0.5f;
	public float SphereAnimTime = 1;	//time of sphere animation
	public float SphereIntensity = 1;

	private static readonly Vector3 LASER_HEIGHT = new Vector3(0, 3, 0);

	void Start() {
		m_laser = UnityUtils.getTransform(gameObject, "DisablePowerLaser").gameObject;
		m_laser.renderer.material.SetFloat("_DepthOffset", -0.1f);	//reverse DepthOffset for alpha coord of lightning

		m_sphere = UnityUtils.getTransform(gameObject, "DisablePowerSphere").renderer.material;
		m_shockWave = UnityUtils.getTransform(gameObject, "DisablePowerShockWave").renderer.material;
		m_flare = UnityUtils.getTransform(gameObject, "Flare").gameObject;
		Transform flareA = UnityUtils.getTransform(m_flare, "A");
		flareA.renderer.material.SetFloat("_UVCoordMultipler", 0.0323f);

		//set Radius
		UnityUtils.getTransform(gameObject, "Radius").transform.localScale = Vector3.one * WeaponRadius;

		//Set initial effects
		SetSphereIntensity(0);
		m_laser.transform.localPosition = LASER_HEIGHT;
		m_laser.renderer.material.SetFloat("_Intensity", LaserIntensity);
		m_flare.SetActive(false);

		//set initial state
		m_currentState = LASER_START;
		m_timer = LaserAnimTime;
	}

	/// <summary>
	/// IDLE holds until FadeOut sets LASER_END, and LASER_END lasts a single frame before
	/// SPHERE_END.
	/// </summary>
	void Update() {
		switch (m_currentState) {

			//first phase
			case LASER_START:
				m_timer -= Time.deltaTime;
				// m_timer / LaserAnimTime runs from 1 to 0, so the laser drops from y=3 to the
				// origin, e.g. y=1.5 halfway.
				m_laser.transform.localPosition = (LASER_HEIGHT * (m_timer / LaserAnimTime));
				if (m_timer <= 0) {
					// Snap to zero, because on the last frame the timer can go below 0 and would
					// push the laser under the origin.
					m_laser.transform.localPosition = Vector3.zero;
					m_timer = SphereAnimTime;
					m_flare.SetActive(true);
					m_currentState = SPHERE_START; //move to second phase
				}
				break;

			//second phase
			case SPHERE_START:
				m_timer -= Time.deltaTime;
				float t = 1 - m_timer / SphereAnimTime;
				SetSphereIntensity(SphereIntensity * t);
				if (m_timer <= 0) {
					// Set the exact target, because on the last frame t can go past 1.
					SetSphereIntensity(SphereIntensity);
					m_currentState = IDLE; //move to idle phase
					m_timer = 1;
				}
				break;

			//idle phase
			case IDLE:
				break;

			//last phase
			case LASER_END:
				m_flare.SetActive(false);
				m_laser.renderer.material.SetFloat("_Intensity", 0);

				m_timer = SphereAnimTime;
				m_currentState = SPHERE_END; //move to sphere fade out phase
				break;
			//last phase
			case SPHERE_END:
				m_timer -= Time.deltaTime;
				t = m_timer / SphereAnimTime;
				SetSphereIntensity(SphereIntensity * t);
				if (m_timer <= 0) {
					SetSphereIntensity(0);
					m_currentState = DISPOSE; //move to dispose phase
					// Wait one more second after the fade before destroying.
					m_timer = 1;
				}
				break;

			//dispose phase
			case DISPOSE:
				m_timer -= Time.deltaTime;
				if (m_timer <= 0) {
					m_currentState = IDLE;
					Destroy(gameObject);
				}
				break;

		}

		//face flare to camera
		AlignFlare();
	}

	void SetSphereIntensity(float value) {
		// e.g. value 1 gives the sphere 3 and the shockwave 1. A value of 0 hides both.
		m_sphere.SetFloat("_Intensity", value * 3f);	//multiply sphere by 3 to intensify effect
		m_shockWave.SetFloat("_Intensity", value);
	}

	//face flare to camera
	void AlignFlare() {
		Quaternion look = Quaternion.LookRotation(Camera.main.transform.position - transform.position);
		// LookRotation points +Z at the camera, and the 180 degree turn about Y flips the flare to
		// face it.
		m_flare.transform.localRotation = look * Quaternion.AngleAxis(180, Vector3.up);
	}

	/********************************
	 * 
	 * Public methods
	 * 
	 *******************************/ 
	public void FadeOut() {
		// Can be called in any state. An early call skips the rest of the fade-in, and the
		// fade-out starts from full SphereIntensity.
		m_currentState = LASER_END;
	}

}
