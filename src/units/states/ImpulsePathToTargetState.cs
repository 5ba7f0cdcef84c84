/*
 * enter takes the waypoints as its data and resets the node index; each update first succeeds when
 * the target is in range, in sight or no longer there, and otherwise pushes toward the current
 * waypoint through moveTo.
 */
using UnityEngine;
using Engine;

namespace units.states
{
	/// <summary>
	/// Works around obstructions toward the target, point by point over the grid's clear
	/// positions, until the target is in range or in sight.
	/// </summary>
	public class ImpulsePathToTargetState : AIState, IPathState
	{
		private Statemachine m_stateMachine;
		private Vector3[] m_points;
		private int m_currentNode;

		public ImpulsePathToTargetState(string success, GameObject owner)
			: base(success, success)
		{
		}

		public override EResult enter(object data)
		{
			// Data that is not a Vector3[] leaves no waypoints, and the unit heads for the range
			// point inRange gives.
			m_points = data as Vector3[];
			m_currentNode = 0;
			return EResult.EContinue;
		}

		public override EResult update(float time)
		{
			UnitAI ai = ownerAI();
			ObjectManager.Store store = ownerStore();
			ObjectManager.Store target = targetStore(ai);
			if (store == null || target == null)
			{
				return EResult.ESuccess;
			}
			Vector3 dest = store.position;
			if (inRange(ai, store, target, ref dest) || hasLOS(store, target, ai.Target))
			{
				return EResult.ESuccess;
			}
			if (m_points != null && m_currentNode < m_points.Length)
			{
				Vector3 delta = m_points[m_currentNode] - store.position;
				delta.y = 0.0f;
				// Within one unit on the ground plane the next waypoint becomes the goal; past the
				// last one, dest keeps the range point.
				if (delta.magnitude < 1.0f)
				{
					++m_currentNode;
				}
				if (m_currentNode < m_points.Length)
				{
					dest = m_points[m_currentNode];
				}
			}
			moveTo(store, ai, dest);
			return EResult.EContinue;
		}

		public Statemachine StateMachine
		{
			get { return m_stateMachine; }
		}

		public int CurrentNode
		{
			get { return m_currentNode; }
			set { m_currentNode = value; }
		}

		public Vector3[] Points
		{
			get { return m_points; }
			set { m_points = value; }
		}
	}
}
