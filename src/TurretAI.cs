using UnityEngine;

/// <summary>
/// Turret helpers: the bone that turns with the gun.
/// </summary>
public class TurretAI
{
	private static readonly string[] TURRET_BONES = { "Turret", "UpperBody", "Body" };

	// The child of a turret bone's name, else the first child whose name holds one (tried in that
	// order), or null.
	public static Transform getTurretBone(GameObject obj)
	{
		foreach (string name in TURRET_BONES)
		{
			Transform bone = obj.transform.Find(name);
			if (bone != null)
			{
				return bone;
			}
		}
		Transform[] children = obj.GetComponentsInChildren<Transform>(true);
		foreach (string name in TURRET_BONES)
		{
			foreach (Transform child in children)
			{
				if (child != obj.transform && child.name.Contains(name))
				{
					return child;
				}
			}
		}
		return null;
	}
}
