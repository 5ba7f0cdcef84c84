using System.Collections.Generic;
using UnityEngine;
using combat;
using world;

/// <summary>
/// Loads a combat against CombatState.TargetUserId: the target's user record goes to the away
/// location, from which the combat scene (CombatInstance) builds the base, and names the target
/// (name, command rank, rating) in CombatState. Without readTarget the
/// away record already held is fought again.
/// </summary>
public class CombatWorldLoader
{
	public const string SCENE = "CombatScene";

	public CombatWorldLoader(bool readTarget)
	{
		if (!readTarget)
		{
			Application.LoadLevel(SCENE);
			return;
		}

		net.ResponsePromise promise = rpc.User.read(CombatState.TargetUserId);
		promise.onSuccess = delegate(object data)
		{
			UserSerialization.load(data, UserSerialization.ELocation.Away);
			// The target as its record names it.
			Dictionary<string, object> player = UserSerialization.GetPlayerBlob(UserSerialization.ELocation.Away) as Dictionary<string, object>;
			if (player != null)
			{
				CombatState.TargetUserName = settings.SettingsReader.getPossibleString(player, "name") ?? CombatState.TargetUserName;
				CombatState.TargetCommandRank = settings.SettingsReader.getPossibleInt(player, "command_rank");
				CombatState.TargetRating = settings.SettingsReader.getPossibleInt(player, "rating");
			}
			Application.LoadLevel(SCENE);
		};
		promise.onFailure = delegate(int code)
		{
			WorldLoader.loadFailed("CombatWorldLoader", code);
		};
	}
}
