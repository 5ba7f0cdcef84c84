using UnityEngine;
using world;

/// <summary>
/// Loads the home base: the world scene builds it from the home user record (read at start-up by
/// InitUser). A reload reads the record again first, so the scene shows what the server holds now.
/// The combat scene lets the inbox go (CombatInstance.onWorldCreated): it is read again first, so
/// the world shows the reports of the battles.
/// </summary>
public class WorldLoader
{
	public const string SCENE = "WorldScene";

	public WorldLoader() : this(false)
	{
	}

	public WorldLoader(bool reload)
	{
		// LoadSceneInstance has read the mode of the combat left behind; back home there is none.
		combat.CombatState.Mode = combat.CombatState.EMode.Live;

		if (UserSerialization.InboxData == null)
		{
			net.ResponsePromise inbox = rpc.Transaction.inbox();
			inbox.onSuccess = delegate(object data)
			{
				UserSerialization.InboxData = data;
				load(reload);
			};
			inbox.onFailure = delegate(int code)
			{
				loadFailed("WorldLoader", code);
			};
			return;
		}
		load(reload);
	}

	private void load(bool reload)
	{
		if (!reload)
		{
			Application.LoadLevel(SCENE);
			return;
		}

		net.ResponsePromise promise = rpc.User.read(net.CYTATEC.instance.getUserId());
		promise.onSuccess = delegate(object data)
		{
			UserSerialization.load(data, UserSerialization.ELocation.Home);
			Application.LoadLevel(SCENE);
		};
		promise.onFailure = delegate(int code)
		{
			loadFailed("WorldLoader", code);
		};
	}

	/// <summary>
	/// Without the record the next scene has nothing to build: as at start-up, that is fatal.
	/// </summary>
	public static void loadFailed(string loader, int code)
	{
		Logger.Crash(loader + " failed: code=" + code);
		UI.Fatals.ClientDisabled();
	}
}
