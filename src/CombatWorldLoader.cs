using UnityEngine;
using combat;
using world;

/// <summary>
/// Loads a combat against CombatState.TargetUserId: the target's user record goes to the away
/// location, from which the combat scene (CombatInstance) builds the base. Without readTarget the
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
			Application.LoadLevel(SCENE);
		};
		promise.onFailure = delegate(int code)
		{
			WorldLoader.loadFailed("CombatWorldLoader", code);
		};
	}
}
