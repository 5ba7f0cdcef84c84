using System.Collections.Generic;
using UnityEngine;

// On a camera: the objects added are hidden while this camera draws, and only then, so the other
// cameras still show them.
public class HideObjectsPerCamera : MonoBehaviour
{
	private List<GameObject> m_objects = new List<GameObject>();
	private List<GameObject> m_hidden = new List<GameObject>();

	public void Add(GameObject obj)
	{
		if (obj != null && !m_objects.Contains(obj)) {
			m_objects.Add(obj);
		}
	}

	private void OnPreCull()
	{
		foreach (GameObject obj in m_objects) {
			if (obj != null && obj.activeSelf) {
				obj.SetActive(false);
				m_hidden.Add(obj);
			}
		}
	}

	private void OnPostRender()
	{
		foreach (GameObject obj in m_hidden) {
			if (obj != null) {
				obj.SetActive(true);
			}
		}
		m_hidden.Clear();
	}
}
