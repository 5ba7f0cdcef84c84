/*
 * Flies a builder model from where it spawned to a structure under repair, waits a random repair
 * time there, then completes the repair and destroys itself. setRepair must supply the structure
 * before Start, which measures the flight against it. Update runs three phases in order: a random
 * start pause, the flight, then the repair countdown. While alive, the module answers repair
 * queries for its structure.
 */
using UnityEngine;
using world;
using world.repair;

namespace units
{
	public class BuilderModule : MonoBehaviour
	{
		private RepairingStructure m_repairingStructure;
		private Vector3 m_source;
		private float m_moveTimeout;
		private float m_repairTimeout;
		private float m_time;
		private float m_pause;
		
		public void setRepair(RepairingStructure structure)
		{
			this.m_repairingStructure = structure;
		}
		
		private void Start()
		{
			this.m_source = base.gameObject.transform.position;
			this.m_pause = UnityEngine.Random.Range(0.1f, 0.5f);
			this.m_time = Vector3.Distance(this.m_source, this.m_repairingStructure.Position);
			// Flight time is 0.05 seconds per unit of distance, so a structure 40 units away takes
			// 2 seconds; at distance 0 the flight phase is skipped entirely.
			this.m_time *= 0.05f;
			this.m_moveTimeout = this.m_time;
			this.m_repairTimeout = UnityEngine.Random.Range(1.5f, 2.5f);
			WorldDispatcher.instance.OnObjectRepairing += this.onObjectRepairing;
		}
		
		private void OnDestroy()
		{
			if (WorldDispatcher.instance != null)
			{
				WorldDispatcher.instance.OnObjectRepairing -= this.onObjectRepairing;
			}
			this.m_repairingStructure = null;
		}
		
		private void Update()
		{
			float deltaTime = Time.deltaTime;
			if (this.m_pause > 0f)
			{
				this.m_pause -= deltaTime;
			}
			else if (this.m_moveTimeout > 0f)
			{
				this.m_moveTimeout -= deltaTime;
				if (this.m_moveTimeout <= 0f)
				{
					MeshRenderer[] componentsInChildren = base.gameObject.GetComponentsInChildren<MeshRenderer>();
					foreach (MeshRenderer meshRenderer in componentsInChildren)
					{
						meshRenderer.enabled = false;
					}
				}
				// After arrival the timeout is negative and progress exceeds 1, but SmoothStep
				// clamps it, so the model rests on the target.
				float progress = 1f - this.m_moveTimeout / this.m_time;
				progress = Mathf.SmoothStep(0f, 1f, progress);
				Vector3 forward = this.m_repairingStructure.Position;
				forward -= this.m_source;
				Vector3 position = this.m_repairingStructure.Position;
				Vector3 current = Vector3.Lerp(this.m_source, position, progress);
				// The height ignores the endpoints' y and arcs from 2 up to a peak of 6 at
				// mid-flight.
				current.y = 2f + Mathf.Sin(progress * 3.14159274f) * 4f;
				Quaternion to = Quaternion.LookRotation(forward);
				base.gameObject.transform.position = current;
				base.gameObject.transform.rotation = Quaternion.RotateTowards(base.gameObject.transform.rotation, to, deltaTime * 360f);
			}
			else if (this.m_repairTimeout > 0f)
			{
				this.m_repairTimeout -= deltaTime;
				if (this.m_repairTimeout <= 0f)
				{
					this.m_repairingStructure.Complete(false);
					UnityEngine.Object.Destroy(base.gameObject);
				}
			}
		}
		
		private void onObjectRepairing(int id, ref bool result)
		{
			// Sets the flag only for this module's structure and never clears it, so a single
			// builder on that structure makes the answer true.
			if (!result && this.m_repairingStructure.Id == id)
			{
				result = true;
			}
		}
	}
}
