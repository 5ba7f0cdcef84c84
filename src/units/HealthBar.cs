/*
 * Places a screen-space UI progress bar above a world object. init creates the bar once and
 * subscribes to view changes. Each view change moves the bar to ParentPosition plus a vertical
 * offset, and the owner must keep ParentPosition current. dispose removes the subscription and
 * destroys the bar.
 */
using UnityEngine;
using settings;
using Engine;
using utils;
using UI;
using combat;
namespace units {
public class HealthBar {

	public Vector3 ParentPosition;

	private GameObject m_healthbar;
	private UIProgressBar m_slider;
	private bool m_enabled = true;
	private Vector3 m_offset;


	public HealthBar() {

	}

	public virtual void init(GameObject parent) {
		if (m_healthbar == null) {
			UIDispatcher.Instance.OnViewChanged +=
				new UIDispatcher.onCallback(onViewChanged);

			initAssets(parent);

			// Applies any enable call made before init.
			enable(m_enabled);
		}
	}

	public virtual float Value {
		get {
			return m_slider.value;
		}
		set {
			m_slider.value = value;
		}
	}

	/// <summary>
	/// Converts the world point plus m_offset to screen coordinates; ignored before init.
	/// </summary>
	public Vector3 Position {
		set {
			if (m_healthbar != null) {
				m_healthbar.transform.localPosition =
					NGUIUtils.convertToScreen(value + m_offset);
			}
		}
	}

	public bool Enabled {
		get {
			return m_enabled;
		}
	}

	public void enable(bool val) {
		if(m_healthbar != null) {
			m_healthbar.SetActive(val);
		}
		m_enabled = val;
	}

	public virtual void dispose() {
		UIDispatcher.Instance.OnViewChanged -=
			new UIDispatcher.onCallback(onViewChanged);
		if (m_healthbar != null) {
			GameObject.Destroy(m_healthbar);
			m_healthbar = null;
		}
		m_slider = null;
	}

	protected virtual void initAssets(GameObject parent) {
		m_healthbar = UnityUtils.createUIObject(Asset);
		m_slider = m_healthbar.GetComponent<UIProgressBar>();
		setOffset(Offset(parent), parent);
	}

	public void setOffset(float offset, GameObject parent) {
		m_offset = Vector3.up * offset;
		Position = parent.transform.position;
	}

	/// <summary>
	/// The offset is the collider height plus the template's HealthBarOffset: a height of 2 and an
	/// offset of 0.5 place the bar 2.5 units up.
	/// </summary>
	protected virtual float Offset(GameObject parent) {
		float offset = parent.collider.bounds.size.y;
		ObjectManager.Entry entry = ObjectManager.instance.getEntry(parent.GetInstanceID());
		if (entry != null && entry.unitAi != null) {
			if (ObjectTemplate.Templates.ContainsKey(entry.unitAi.Template.Id)) {
				ObjectTemplate template = ObjectTemplate.Templates[entry.unitAi.Template.Id];
				offset += template.HealthBarOffset;
			}
		}
		return offset;
	}

	protected virtual string Asset {
		get {
			return "UI/HealthBar";
		}
	}

	protected virtual void updatePosition() {
		Position = ParentPosition;
	}

	public virtual void update() {
	}

	public GameObject Bar {
		get {
			return m_healthbar;
		}
	}

	private void onViewChanged() {
		updatePosition();
	}
}
}
