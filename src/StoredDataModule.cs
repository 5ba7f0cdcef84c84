using UnityEngine;

/// <summary>
/// Keeps the object template id a base structure was created from (sent as SetTemplateName).
/// </summary>
public class StoredDataModule : MonoBehaviour
{
	public string Template;

	// message passing
	private void SetTemplateName(string templateName)
	{
		Template = templateName;
	}
}
