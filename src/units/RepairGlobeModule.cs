using Engine;
using Engine.audio;
using combat;
using UnityEngine;
using utils;

namespace units
{
	/// <summary>
	/// Floating pickup that bobs and spins each frame and repairs the first player mech that comes
	/// within two units, then destroys itself.
	/// </summary>
	public class RepairGlobeModule : MonoBehaviour
	{
		public float RepairAmount  = 0.0f;
		
		private Quaternion m_spin;
		private float m_height = 0.0f;

		private void Start()
		{
			m_spin = Quaternion.identity;
		}

		private void Update()
		{
			var dt = Time.deltaTime;

			var pos = gameObject.transform.position;

			m_spin *= Quaternion.Euler(0.0f, dt * 45.0f, 0.0f);

			m_height += dt * 3.0f;
			// Height bobs between 0.5 and 1.5 around y = 1; the phase advances 3 radians per
			// second, so one bob cycle takes about 2.1 seconds.
			pos.y = 1.0f + Mathf.Sin(m_height) * 0.5f;

			gameObject.transform.rotation = m_spin;
			gameObject.transform.position = pos;

			// Flatten to ground level so the pickup range is measured against mech positions at y
			// = 0 rather than the bobbing height.
			pos.y = 0.0f;

			var objManager = ObjectManager.instance;

			foreach (var mech in objManager.PlayerMechs)
			{
				if (Vector3.Distance(mech.transform.position, pos) >= 2.0f)
				{
					continue;
				}

				// globe was close to a mech lets try to collect it 
				var dispatcher = CombatDispatcher.instance;
				if (dispatcher.OnCanCollectRepair != null)
				{
					var amount = 0.0f;

					// A handler that writes a non-zero amount vetoes the pickup for this mech;
					// with no handler, any mech in range may collect.
					dispatcher.OnCanCollectRepair(mech.GetInstanceID(), ref amount);
					if (amount != 0.0f)
					{
						// in this world the globe is not for us
						continue;
					}
				}

				// globe was close to us and we are allowed to pick it up

				repairMech(mech);
				Destroy(gameObject);
				// Stop here: the globe is already queued for destruction and must not heal a
				// second mech.
				break; //we have destroyed the globe we are done. no need to check others
			}
		}

		private void repairMech(GameObject mech)
		{
			var pos = mech.transform.position;

			AudioManager.Instance.queue("globeRepair");
			NGUIUtils.FloatingText("+" + RepairAmount.ToString(), null, 0, Color.white, pos, NGUIUtils.FloatingTextType.HealthPickup);

			mech.SendMessage("OnMechRepair", RepairAmount);
		}
	}
}
