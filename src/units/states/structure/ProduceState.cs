using System.Collections.Generic;
using UnityEngine;
using settings;
using utils;
using world;

namespace units.states.structure
{
	/// <summary>
	/// A resource building at work: from its last collection it makes its template's resources per
	/// hour, up to what it holds (Capacity). Its fill is told each second (OnMatureAmount) and shown
	/// on its marker; a tap collects what it made up to the player's storage caps, or opens its menu
	/// when it holds nothing yet or the stores are full.
	/// </summary>
	public class ProduceState : StructureState
	{
		private const float REFRESH = 1f;

		private float m_refresh;

		public ProduceState(string success, string failure)
			: base(success, failure)
		{
		}

		public override EResult enter(object data)
		{
			m_refresh = 0f;
			return EResult.EContinue;
		}

		public override EResult update(float time)
		{
			m_refresh -= time;
			if (m_refresh <= 0f)
			{
				m_refresh = REFRESH;
				int[] made = produced(TimeUtils.getServerTime());
				if (StateDispatcher.instance.OnMatureAmount != null)
				{
					StateDispatcher.instance.OnMatureAmount(OwnerId, fill(made));
				}
				StructureMarker.setStatus(Owner, CostUtils.numCosts(made) == 0 ? string.Empty : Localizer.lookup("ui", "structure_ready", Localizer.sub("value", amounts(made))));
			}
			return EResult.EContinue;
		}

		public override void click()
		{
			long now = TimeUtils.getServerTime();
			int[] made = produced(now);
			// the stores take it up to their caps; a full one (CanCollect) takes nothing
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			int[] caps = Settings.calculateResourceCaps();
			for (int i = 0; i < made.Length; ++i)
			{
				made[i] = PlayerStats.ResourceUI.CanCollect(i) ? Mathf.Min(made[i], caps[i] - player.getResource(i)) : 0;
			}
			if (CostUtils.numCosts(made) == 0)
			{
				base.click();
				return;
			}

			StoredDataModule module = Owner.GetComponent<StoredDataModule>();
			float percent = fill(made);
			module.Collected = now;
			for (int i = 0; i < made.Length; ++i)
			{
				player.updateResources(i, made[i], Player.EUpdateResourcesContext.Collect, module.Template);
			}
			if (StateDispatcher.instance.OnMatureAmount != null)
			{
				StateDispatcher.instance.OnMatureAmount(OwnerId, 0f);
			}
			m_refresh = 0f;
			TextUtils.floatingText(made, Color.white, Owner.transform.position);
			Debug.Log("[base] " + module.Template + " " + module.Id + " collected " + string.Join(",", made));

			net.ResponsePromise promise = rpc.World.collect(module.Id, made, player.resources(), percent);
			promise.onFailure = delegate(int code)
			{
				Debug.Log("[base] the server refused the collection of " + module.Id + " (" + code + ")");
				for (int i = 0; i < made.Length; ++i)
				{
					player.updateResources(i, -made[i], Player.EUpdateResourcesContext.Sync, null);
				}
			};
		}

		// What the building made from its last collection to now, each resource up to its capacity.
		private int[] produced(long now)
		{
			ObjectTemplate template = OwnerTemplate;
			long seconds = System.Math.Max(0, now - Owner.GetComponent<StoredDataModule>().Collected);
			int[] made = CostUtils.createCosts(0);
			for (int i = 0; i < made.Length; ++i)
			{
				made[i] = (int)System.Math.Min(template.Capacity, System.Math.Floor(template.resourcesPerHour(i) * (double)seconds / 3600.0));
			}
			return made;
		}

		// How full the building is: the largest share of its capacity that one resource reached.
		private float fill(int[] made)
		{
			int capacity = OwnerTemplate.Capacity;
			int most = Mathf.Max(made[0], Mathf.Max(made[1], made[2]));
			return capacity > 0 ? Mathf.Clamp01((float)most / capacity) : 0f;
		}

		private static string amounts(int[] made)
		{
			List<string> parts = new List<string>();
			for (int i = 0; i < made.Length; ++i)
			{
				if (made[i] != 0)
				{
					parts.Add(TextUtils.getResourceString(i, made[i]) + " " + TextUtils.getResourceName(i));
				}
			}
			return string.Join(", ", parts.ToArray());
		}
	}
}
