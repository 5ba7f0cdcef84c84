using UnityEngine;

/// <summary>
/// The game's text input: NGUI's UIInput that also tells listeners when it gains or loses the
/// focus (Select), as the chat needs to drop a pending reply when the player leaves the input.
/// </summary>
public class sw_UIInput : UIInput
{
	public delegate void OnSelectDelegate(bool isSelected);

	public OnSelectDelegate Select;

	// NGUI sends OnSelect on a change of the selected object.
	void OnSelect(bool isSelected)
	{
		if (Select != null) Select(isSelected);
	}

	// Sent to drop the focus (and the keyboard) from code.
	void OnDeselectEvent()
	{
		isSelected = false;
	}
}
