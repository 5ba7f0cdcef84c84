using UnityEngine;

/// <summary>
/// An upper body that locks the unit in place while it fires: aiming at a target sends the
/// "lock" state event (the unit stops where it is), losing it sends "unlock".
/// </summary>
public class LockingUpperBodyAI : UpperBodyAI
{
	public LockingUpperBodyAI(GameObject owner, UnitAI ai)
		: base(owner, ai)
	{
	}

	protected override void onAim(bool aiming)
	{
		units.states.StateDispatcher.stateEvent(m_ai.OwnerId, aiming ? "lock" : "unlock");
	}
}
