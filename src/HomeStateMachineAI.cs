/*
 * Runs a home object's state machine from its template's HomeStateMachine entry. It adds that
 * template's hourly resource rate to world-wide per-hour totals while the object is neither
 * upgrading nor building.
 */
using settings;
using units;
using units.states;
using utils;
using world;

public class HomeStateMachineAI : StateMachineAI
{
	public static bool LINK_CHILD;
	
	protected override void Start()
	{
		base.Start();
		WorldDispatcher.instance.OnGetResourcesPerHour += this.onGetResourcesPerHour;
		WorldDispatcher.worldUpdated();
	}
	
	protected override void OnDestroy()
	{
		base.OnDestroy();
		WorldDispatcher.instance.OnGetResourcesPerHour -= this.onGetResourcesPerHour;
	}
	
	protected override string getStateMachineName(ObjectTemplate template)
	{
		return template.HomeStateMachine;
	}
	
	private void onGetResourcesPerHour(int id, ref object data)
	{
		ObjectTemplate objectTemplate = ObjectTemplate.getTemplate(this.TemplateName);
		float perHour = objectTemplate.resourcesPerHour(id);
		if (perHour != 0f)
		{
			int instanceID = this.gameObject.GetInstanceID();
			if (!StateDispatcher.isUpgrading(instanceID) && !StateDispatcher.isBuilding(instanceID))
			{
				// Accumulates into the running total, so 120 plus a rate of 30 becomes 150; the
				// data must already hold a float for the cast to succeed.
				data = (float)data + perHour;
			}
		}
	}
}
