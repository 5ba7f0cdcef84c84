/*
 * Holds static level-combat state: the current level, starting at 1, and two flags.
 */
using System;

public class Levelstate
{
	[NonSerialized] public static int CombatLevel = 1;
	[NonSerialized] public static bool IsLevelCombat = false;
	[NonSerialized] public static bool IsBackFromLevelCombat = false;

	public Levelstate ()
	{
	}
}
