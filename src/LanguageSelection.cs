using UnityEngine;

/// <summary>
/// Language selection script is used to drive the UIPopupList with the list of available translations.
/// </summary>

[RequireComponent(typeof(UIPopupList))]
[AddComponentMenu("NGUI/Interaction/Language Selection")]
public class LanguageSelection : MonoBehaviour
{
	UIPopupList mList;

	void Awake () { mList = GetComponent<UIPopupList>(); Refresh(); }
	
	void Start ()
	{
		// Subscribed in Start, after Awake's Refresh has set the value, so that initial assignment
		// reaches no handler.
		EventDelegate.Add(mList.onChange, delegate ()
		{
			Localization.language = UIPopupList.current.value;
		});
	}

	/// <summary>
	/// Refresh the list of available languages.
	/// </summary>

	public void Refresh ()
	{
		// With no known languages, the list keeps its old items.
		if (mList != null && Localization.knownLanguages != null)
		{
			mList.Clear();

			for (int i = 0, imax = Localization.knownLanguages.Length; i < imax; ++i)
				mList.items.Add( Localization.knownLanguages[i] );

			mList.value = Localization.language;
		}
	}
}
