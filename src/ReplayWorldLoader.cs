using UnityEngine;
using combat;
using world;

/// <summary>
/// Loads the replay of a combat: data is the user record of the base the combat was fought on
/// (what LoadSceneInstance.LoadScene(Replay, data) was given); the combat scene plays the combat
/// again on it in replay mode.
/// </summary>
public class ReplayWorldLoader
{
	public ReplayWorldLoader(object data)
	{
		CombatState.Mode = CombatState.EMode.Replay;
		UserSerialization.load(data, UserSerialization.ELocation.Away);
		Application.LoadLevel(CombatWorldLoader.SCENE);
	}
}
