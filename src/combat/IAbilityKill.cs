/*
 * Callback contract for an ability kill, given a position and an xp amount.
 */
using UnityEngine;using System;

namespace combat
{
	public interface IAbilityKill
	{
		void kill (Vector3 position, int xp);
	}
}
