/*
 * Extends a beam reflector's range decal with a second circle that is visible only while
 * BeamManager reports the reflector as linked. The object answers OnGetBeamReflectors queries by
 * adding its instance id, and asks BeamManager to update its link one second after Start.
 * m_showing records that the decal is shown, so setColor can reveal or hide the linked circle when
 * the link state changes later.
 */
using UnityEngine;
using System.Collections.Generic;
using world;
using utils;
namespace units {
public class BeamReflectorDecal : ShowDecalModule {

	private GameObject m_linkedDecal;
	private bool m_showing;

	public BeamReflectorDecal() {
	}

	private void Start() {
		WorldDispatcher.instance.OnGetBeamReflectors +=
			new WorldDispatcher.onTargetedDataCallback(onGetBeamReflectors);
		Invoke("setupLinks", 1.0f);
	}

	protected override void OnDestroy() {
		WorldDispatcher.instance.OnGetBeamReflectors -=
			new WorldDispatcher.onTargetedDataCallback(onGetBeamReflectors);
		base.OnDestroy();
	}

	private void setupLinks() {
		BeamManager.Instance.updateLink(gameObject.GetInstanceID());
	}

	/// <summary>
	/// data must be a List&lt;int&gt;; each reflector adds its own id to it.
	/// </summary>
	private void onGetBeamReflectors(int id, object data) {
		(data as List<int>).Add(gameObject.GetInstanceID());
	}

	protected override void createChildDecals(combat.WeaponTemplate weaponTemplate,
	                                          float range) {
		// The circle is created once, hidden, and reused when the decals are rebuilt.
		if (m_linkedDecal == null) {
			m_linkedDecal = GameUtils.CreateCircle(gameObject.transform,
			                                       2.0f,
			                                       0.5f,
			                                       0.0f,
			                                       1.0f,
			                                       64,
			                                       "UI/3D/Materials/GenericHintFixedHeight");
			m_linkedDecal.SetActive(false);
		}
		base.createChildDecals(weaponTemplate, range);
	}

	protected override void showDecalObject() {
		base.showDecalObject();
		// BuildGrid decides whether this reflector shows decals; the linked circle also needs a
		// current link.
		if (BuildGrid.ShowReflectorDecals(gameObject.GetInstanceID())) {
			m_showing = true;
			if (m_linkedDecal != null &&
			    BeamManager.Instance.isLinked(gameObject.GetInstanceID())) {
				m_linkedDecal.SetActive(true);
			}
		}
	}

	protected override void hideDecalObject() {
		base.hideDecalObject();
		m_showing = false;
		if (m_linkedDecal != null) {
			m_linkedDecal.SetActive(false);
		}
	}

	protected override void setColor(Color col) {
		base.setColor(col);
		if (m_linkedDecal != null) {
			int id = gameObject.GetInstanceID();
			if (BeamManager.Instance.isLinked(id)) {
				UnityUtils.setColor(m_linkedDecal, col);
				if (m_showing && !m_linkedDecal.activeSelf) {
					m_linkedDecal.SetActive(true);
				}
			} else if (m_linkedDecal.activeSelf) {
				m_linkedDecal.SetActive(false);
			}
		}
	}
}
}
