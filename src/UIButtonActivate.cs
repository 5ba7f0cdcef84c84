using UnityEngine;

/// <summary>
/// Simple script that can be used to activate or deactivate something when on click event occurs.
/// </summary>

[AddComponentMenu("NGUI/Interaction/Button Activate")]
public class UIButtonActivate : MonoBehaviour
{
	public GameObject target;
	public bool state = true;

	void OnClick()
	{
		// Every click applies the same state; it does not toggle.
		if (target != null) NGUITools.SetActive(target, state);
	}
}
