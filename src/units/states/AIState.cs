using UnityEngine;
using combat;
using Engine;

namespace units.states
{
	/// <summary>
	/// Shared steps of the combat unit states: the owner's and target's stores of this AI step,
	/// pushes and turns through ImpulseTo events, and line of sight on the ground plane.
	/// </summary>
	public class AIState : State
	{
		public AIState(string success, string failure)
			: base(success, failure)
		{
		}

		protected int OwnerId
		{
			get { return Owner != null ? Owner.GetInstanceID() : 0; }
		}

		protected ObjectManager.Store ownerStore()
		{
			return ObjectManager.instance.getStore(OwnerId);
		}

		protected UnitAI ownerAI()
		{
			ObjectManager.Store store = ownerStore();
			return store != null ? store.unitAi : (Owner != null ? Owner.GetComponent<UnitAI>() : null);
		}

		protected static ObjectManager.Store targetStore(UnitAI ai)
		{
			if (ai == null || ai.Target == CombatUtils.INVALID_ID || ai.Target == 0)
			{
				return null;
			}
			return ObjectManager.instance.getStore(ai.Target);
		}

		// Picks the best player target for the owner; true when it has one.
		protected bool findPlayerTarget(UnitAI ai)
		{
			if (ai == null || ai.Weapon == null)
			{
				return false;
			}
			int target = CombatUtils.getTarget(OwnerId, ObjectManager.instance.CopyPlayerUnits());
			if (target == CombatUtils.INVALID_ID)
			{
				return false;
			}
			ai.Target = target;
			return true;
		}

		// Turns toward the target without moving; true once facing it.
		protected bool faceTarget(ObjectManager.Store store)
		{
			Quaternion facing = CombatUtils.getFacing(store);
			if (facing == Quaternion.identity)
			{
				return true;
			}
			CombatInstance.EventQueue.addEvent(new ImpulseTo(OwnerId, Vector3.zero, facing));
			return false;
		}

		// Pushes toward a point, around obstructions of the grid.
		protected void moveTo(ObjectManager.Store store, UnitAI ai, Vector3 dest)
		{
			Vector3 clear = world.WorldGrid.instance.getClearPos(store.position, dest, OwnerId, 0,
			                                                     store.locomotor.Hover, false, ai.Large);
			Vector3 force = CombatUtils.getForce(store, clear);
			Quaternion facing = Quaternion.identity;
			if (force != Vector3.zero)
			{
				Quaternion look = Quaternion.LookRotation(force);
				facing = Quaternion.RotateTowards(store.baseRotation, look, world.AIProcess.TimeDelta * store.locomotor.RotateSpeed);
			}
			CombatInstance.EventQueue.addEvent(new ImpulseTo(OwnerId, force, facing));
		}

		protected bool hasLOS(ObjectManager.Store store, ObjectManager.Store target, int targetId)
		{
			if (pathing.PathManager.Instance == null)
			{
				return true;
			}
			Vector2 from = new Vector2(store.position.x, store.position.z);
			Vector2 to = new Vector2(target.position.x, target.position.z);
			return pathing.PathManager.Instance.LOS(from, to, OwnerId, targetId, false, true, false);
		}

		// In weapon range edge to edge; dest is where to go when not.
		protected static bool inRange(UnitAI ai, ObjectManager.Store store, ObjectManager.Store target, ref Vector3 dest)
		{
			return ai.getRange(store.position, target.position, store.radius + target.radius, ref dest) == UnitAI.ERange.EInRange;
		}
	}
}
