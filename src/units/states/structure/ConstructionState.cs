using System;
using Engine;
using UnityEngine;
using settings;
using utils;
using world;

namespace units.states.structure
{
	/// <summary>
	/// A structure under construction (BuildingState) or going up a level (UpgradingState): it
	/// stands under a scaffold until the end time the server gave, then completes and moves on to
	/// its success state. Its marker shows the time left; a tap offers to finish it now for influence
	/// (one per SpeedUpSecondsPerInfluence seconds left), which the server confirms.
	/// </summary>
	public class ConstructionState : StructureState
	{
		private const string SCAFFOLD = "units:prefabs/structures/Scaffold";

		protected long m_end;
		private ScaffoldingModule m_scaffold;
		private bool m_speedingUp;

		public ConstructionState(string success, string failure)
			: base(success, failure)
		{
		}

		// Loaded from a saved state, the end time is the state's data; entered from another state,
		// it is the data passed.
		public override EResult enter(object data)
		{
			if (data != null)
			{
				m_end = Convert.ToInt64(data);
			}
			int size = Mathf.Max(1, Mathf.RoundToInt(OwnerTemplate.Size));
			GameObject prefab = TemplateCache.getTemplate(SCAFFOLD + size + "x" + size);
			GameObject scaffold = prefab != null ? (GameObject)UnityEngine.Object.Instantiate(prefab) : new GameObject();
			scaffold.transform.parent = Owner.transform;
			scaffold.transform.localPosition = Vector3.zero;
			m_scaffold = scaffold.GetComponent<ScaffoldingModule>() ?? scaffold.AddComponent<ScaffoldingModule>();
			m_scaffold.Type = "Scaffold";
			m_scaffold.Size = size;
			return EResult.EContinue;
		}

		public override EResult update(float time)
		{
			long left = m_end - TimeUtils.getServerTime();
			if (left > 0)
			{
				StructureMarker.setStatus(Owner, Localizer.lookup("ui", Label, Localizer.sub("time", TimeUtils.format(left))));
				return EResult.EContinue;
			}
			complete(Owner.GetComponent<StoredDataModule>());
			return EResult.ESuccess;
		}

		public override void exit(Statemachine.EExitState exitState)
		{
			if (m_scaffold != null)
			{
				m_scaffold.PackUp();
				m_scaffold = null;
			}
		}

		public override string serialize()
		{
			return m_end.ToString();
		}

		public override void deserialize(string[] data)
		{
			m_end = data != null && data.Length > 0 ? Convert.ToInt64(data[0]) : 0;
		}

		public override void click()
		{
			if (m_speedingUp)
			{
				return;
			}
			int cost = Settings.speedUpCost(m_end - TimeUtils.getServerTime());
			PopupLayer popup = new PopupLayer(Localizer.lookup("ui", "speedUp_body", Localizer.sub("value", cost.ToString())), PopupLayer.EType.YesNo, onSpeedUp, cost);
			popup.Header = Localizer.lookup("ui", "speedUp_header");
			LayerManager.Current.addLayer(popup);
		}

		protected virtual string Label
		{
			get { return "structure_building"; }
		}

		protected virtual void complete(StoredDataModule module)
		{
		}

		private void onSpeedUp(PopupLayer.EResult result, object data)
		{
			if (result != PopupLayer.EResult.Yes || Owner == null)
			{
				return;
			}
			int[] cost = { 0, 0, (int)data };
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			if (player.spend(cost, Player.EUpdateResourcesContext.Build) != Player.EBuyStatus.Success)
			{
				world.ui.PurchaseResourcesController.Create(cost, null, delegate(world.ui.PurchaseResourcesController.EResult bought, object unused)
				{
					if (bought == world.ui.PurchaseResourcesController.EResult.Success) onSpeedUp(result, data);
				}, null, "speedUp", null);
				return;
			}

			StoredDataModule module = Owner.GetComponent<StoredDataModule>();
			m_speedingUp = true;
			net.ResponsePromise promise = rpc.World.bypass(module.Id, cost, player.resources());
			promise.onSuccess = delegate(object reply)
			{
				m_speedingUp = false;
				m_end = 0;
				Debug.Log("[base] " + module.Template + " " + module.Id + " finished now for " + cost[2] + " influence");
			};
			promise.onFailure = delegate(int code)
			{
				m_speedingUp = false;
				player.updateResources(2, cost[2], Player.EUpdateResourcesContext.Sync, null);
				Debug.Log("[base] the server refused to finish " + module.Id + " now (" + code + ")");
			};
		}
	}

	/// <summary>
	/// A new structure under construction: once built, a resource building produces from then on.
	/// </summary>
	public class BuildingState : ConstructionState
	{
		public BuildingState(string success, string failure)
			: base(success, failure)
		{
		}

		protected override void complete(StoredDataModule module)
		{
			module.Collected = m_end > 0 ? m_end : TimeUtils.getServerTime();
			Debug.Log("[base] " + module.Template + " " + module.Id + " built");
			if (StateDispatcher.instance.OnBuilt != null)
			{
				StateDispatcher.instance.OnBuilt(OwnerId, module.Template);
			}
		}
	}

	/// <summary>
	/// A structure going up to the next template of its upgrade chain, which it takes once done; it
	/// makes nothing while it upgrades, and produces again from then on.
	/// </summary>
	public class UpgradingState : ConstructionState
	{
		public UpgradingState(string success, string failure)
			: base(success, failure)
		{
		}

		protected override string Label
		{
			get { return "structure_upgrading"; }
		}

		protected override void complete(StoredDataModule module)
		{
			string next = UpgradeMatrix.getNext(module.Template);
			module.Collected = m_end > 0 ? m_end : TimeUtils.getServerTime();
			Owner.SendMessage("SetTemplateName", next);
			Debug.Log("[base] " + module.Id + " upgraded to " + next);
			if (StateDispatcher.instance.OnUpgraded != null)
			{
				StateDispatcher.instance.OnUpgraded(OwnerId, next);
			}
		}
	}
}
