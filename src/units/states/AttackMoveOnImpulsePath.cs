using UnityEngine;
using Engine;

namespace units.states
{
	/// <summary>
	/// Walks the unit to the AI's Position (a formation slot or an ordered point); succeeds on
	/// arrival and fails when it has been stuck too long.
	/// </summary>
	public class AttackMoveOnImpulsePath : AIState
	{
		private const float ARRIVE_DISTANCE = 1.0f;
		private const int MAX_STUCK_FRAMES = 30;

		private UnitAI m_ai;
		private Vector3 m_lastPos;

		public AttackMoveOnImpulsePath(string success, string failure, GameObject owner, UnitAI ai)
			: base(success, failure)
		{
			m_ai = ai;
		}

		public override EResult enter(object data)
		{
			m_lastPos = Owner.transform.position;
			return EResult.EContinue;
		}

		public override EResult update(float time)
		{
			ObjectManager.Store store = ownerStore();
			if (store == null)
			{
				return EResult.EContinue;
			}
			// A point that a structure stands on is reached at the free cell nearest to it.
			Vector3 delta = world.WorldGrid.instance.getClearPos(store.position, m_ai.Position, OwnerId, 0, store.locomotor.Hover, false, m_ai.Large) - store.position;
			delta.y = 0.0f;
			if (delta.magnitude <= ARRIVE_DISTANCE)
			{
				return EResult.ESuccess;
			}
			Vector3 moved = store.position - m_lastPos;
			m_lastPos = store.position;
			if (moved.magnitude < 0.01f)
			{
				if (m_ai.incStuckFrames() > MAX_STUCK_FRAMES)
				{
					return EResult.EFailure;
				}
			}
			else
			{
				m_ai.decStuckFrames();
			}
			moveTo(store, m_ai, m_ai.Position);
			return EResult.EContinue;
		}

		public override void exit(Statemachine.EExitState exitState)
		{
			// The collision exception for the parent only lasts the formation move.
			m_ai.IgnoreCollision = int.MinValue;
		}
	}
}
