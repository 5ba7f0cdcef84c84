/*
 * Keeps a pad's delivery ship model and publishes the pad's collection multipliers. The Ship
 * property creates the ship on first use, and playAnim animates it. takeoff hands the ship to
 * killShip, which schedules its destruction and clears the field, so a later Ship access builds a
 * new one. Start and every upgrade event for this object call updateMultiplier. It copies the
 * template's multipliers into static fields shared by all pads, so the pad updated last decides
 * them.
 */
using UnityEngine;
using units.states;
using settings;
using utils;
using world;

public class HomePadComponent : MonoBehaviour
{
	public static bool LINK;
	private GameObject m_ship;
	/// <summary>
	/// Shared by all pads; it holds the first three entries of the current template's
	/// CollectionMultiplier, rewritten by updateMultiplier.
	/// </summary>
	public static float[] CurrentBonus = new float[3];
	public static ObjectTemplate CurrentTemplate = null;
	private float m_animTimeout;
	
	public HomePadComponent()
	{
		base.useGUILayout = false;
		this.m_animTimeout = 0f;
	}
	
	private void Start()
	{
		StateDispatcher.instance.OnUpgraded += onUpgraded;
		this.updateMultiplier();
	}
	
	private void OnDestroy()
	{
		StateDispatcher.instance.OnUpgraded -= onUpgraded;
		if (this.m_ship != null)
		{
			UnityEngine.Object.Destroy(this.m_ship);
			this.m_ship = null;
		}
	}
	
	public GameObject Ship
	{
		get
		{
			if (this.m_ship == null)
			{
				UnityEngine.Object template = TemplateCache.getTemplate("structures_Resource:Resource03/DeliveryShip01");
				this.m_ship = (GameObject)UnityEngine.Object.Instantiate(template);
				this.m_ship.transform.parent = base.gameObject.transform;
				this.m_ship.transform.position = Vector3.zero;
				this.m_ship.transform.rotation = Quaternion.identity;
				this.m_ship.transform.localPosition = Vector3.zero;
				this.m_ship.transform.localRotation = Quaternion.identity;
			}
			return this.m_ship;
		}
	}
	
	public void land(float seconds, ObjectTemplate template, object data)
	{
	}
	
	public void takeoff(float seconds)
	{
		this.playAnim("TakeOff", seconds);
		this.killShip(seconds);
	}
	
	protected void killShip(float seconds)
	{
		UnityEngine.Object.Destroy(this.m_ship, seconds);
		this.m_ship = null;
	}
	
	private void playAnim(string name, float seconds)
	{
		Animation componentInChildren = this.Ship.GetComponentInChildren<Animation>();
		// Scales playback so the clip lasts exactly the requested time: a 3 second clip over 1.5
		// seconds plays at speed 2. Reading Ship here creates the ship if none exists yet.
		componentInChildren[name].speed = componentInChildren[name].length / seconds;
		componentInChildren.Play(name);
	}
	
	private void onUpgraded(int id, object data)
	{
		// Upgrade events arrive for any object, so only those carrying this pad's instance id
		// refresh the multipliers.
		if (id == base.gameObject.GetInstanceID())
		{
			this.updateMultiplier();
		}
	}
	
	protected virtual void updateMultiplier()
	{
		StoredDataModule component = base.gameObject.GetComponent<StoredDataModule>();
		HomePadComponent.CurrentTemplate = ObjectTemplate.Templates[component.Template];
		for (int i = 0; i < 3; i++)
		{
			float multiplier = HomePadComponent.CurrentTemplate.CollectionMultiplier[i];
			HomePadComponent.CurrentBonus[i] = multiplier;
		}
	}
	
	private void Update()
	{
		if (this.m_animTimeout > 0f)
		{
			this.m_animTimeout -= Time.deltaTime;
			if (this.m_animTimeout <= 0f)
			{
				UnityUtils.playAnimation(base.gameObject, "Land", "Idle", 1f);
			}
		}
	}
	
	private void setResources(GameObject target, int[] resources)
	{
		Transform transform = UnityUtils.getTransform(target, "Credits");
		Transform transform2 = UnityUtils.getTransform(target, "Phazon");
		Transform transform3 = UnityUtils.getTransform(target, "PhazonCredits");
		transform.gameObject.SetActive(resources[1] != 0 && resources[0] == 0);
		transform2.gameObject.SetActive(resources[1] == 0 && resources[0] != 0);
		transform3.gameObject.SetActive(resources[1] != 0 && resources[0] != 0);
	}
}
