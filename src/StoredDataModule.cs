using UnityEngine;

/// <summary>
/// Keeps what the world blob stores of a base structure: the object template id it was created from
/// (sent as SetTemplateName, again on an upgrade), the id the server knows it by, and when a
/// resource building was last collected (server time).
/// </summary>
public class StoredDataModule : MonoBehaviour
{
	public string Template;
	public int Id;
	public long Collected;

	// message passing
	private void SetTemplateName(string templateName)
	{
		Template = templateName;
	}
}
