using UnityEngine;

namespace units.states.structure
{
	/// <summary>
	/// A built structure of the home base at rest: a tap opens its menu (its level and the upgrade).
	/// </summary>
	public class StructureState : Engine.State
	{
		public StructureState(string success, string failure)
			: base(success, failure)
		{
		}

		public override EResult enter(object data)
		{
			StructureMarker.setStatus(Owner, string.Empty);
			return EResult.EContinue;
		}

		public override void click()
		{
			world.ui.StructureMenuController.Create(Owner);
		}

		protected int OwnerId
		{
			get { return Owner.GetInstanceID(); }
		}

		protected settings.ObjectTemplate OwnerTemplate
		{
			get { return settings.ObjectTemplate.getTemplate(Owner.GetComponent<StoredDataModule>().Template); }
		}
	}
}
