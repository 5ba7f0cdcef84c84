/*
 * Marks an object as a beam source: it disables its own per-frame updates, adds its instance id to
 * any OnGetBeamSources query list, and asks BeamManager to update its link one second after Start.
 */
using System.Collections.Generic;
using UnityEngine;
using world;
namespace units {
public class BeamSource : MonoBehaviour {

	public BeamSource() : base() {
	}

	private void Start() {
		enabled = false;
		this.useGUILayout = false;//prevents errors when destroyed in OnGUI
		WorldDispatcher.instance.OnGetBeamSources +=
			new WorldDispatcher.onTargetedDataCallback(onGetBeamSources);
		Invoke("setupLinks", 1);
	}

	private void OnDestroy() {
		WorldDispatcher.instance.OnGetBeamSources -=
			new WorldDispatcher.onTargetedDataCallback(onGetBeamSources);
	}

	private void setupLinks() {
		BeamManager.Instance.updateLink(gameObject.GetInstanceID());
	}

	private void onGetBeamSources(int id, object data) {
		(data as List<int>).Add(gameObject.GetInstanceID());
	}

}
}
