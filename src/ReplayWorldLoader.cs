using UnityEngine;
using combat;
using world;

/// <summary>
/// Loads the replay of a combat: data is the user record of the base the combat was fought on
/// (what LoadSceneInstance.LoadScene(Replay, data) was given); the combat scene plays the combat
/// again on it in replay mode, naming its target as CombatWorldLoader does.
/// </summary>
public class ReplayWorldLoader
{
	public ReplayWorldLoader(object data)
	{
		CombatState.Mode = CombatState.EMode.Replay;
		UserSerialization.load(data, UserSerialization.ELocation.Away);
		System.Collections.Generic.Dictionary<string, object> player = UserSerialization.GetPlayerBlob(UserSerialization.ELocation.Away) as System.Collections.Generic.Dictionary<string, object>;
		CombatState.TargetUserId = settings.SettingsReader.getPossibleInt((System.Collections.Generic.Dictionary<string, object>)data, "id");
		CombatState.TargetUserName = settings.SettingsReader.getPossibleString(player, "name");
		CombatState.TargetCommandRank = settings.SettingsReader.getPossibleInt(player, "command_rank");
		CombatState.TargetRating = settings.SettingsReader.getPossibleInt(player, "rating");
		Application.LoadLevel(CombatWorldLoader.SCENE);
	}
}
