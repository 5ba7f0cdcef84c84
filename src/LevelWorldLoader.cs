using UnityEngine;
using MiniJSON;
using world;

/// <summary>
/// Loads a level combat (Levelstate.CombatLevel): the level's base is a user record in JSON,
/// given as levelData or, when that is empty, read from the resource Levels/level&lt;CombatLevel&gt;.
/// It goes to the away location, from which the combat scene builds the base.
/// </summary>
public class LevelWorldLoader
{
	public LevelWorldLoader(string levelData)
	{
		if (string.IsNullOrEmpty(levelData))
		{
			TextAsset level = Resources.Load<TextAsset>("Levels/level" + Levelstate.CombatLevel);
			levelData = level != null ? level.text : null;
		}

		object record = string.IsNullOrEmpty(levelData) ? null : Json.Deserialize(levelData);
		if (record == null)
		{
			Logger.Crash("LevelWorldLoader: no base for level " + Levelstate.CombatLevel);
		}
		UserSerialization.load(record, UserSerialization.ELocation.Away);
		Application.LoadLevel(CombatWorldLoader.SCENE);
	}
}
