using Engine;

namespace units.states
{
	/// <summary>
	/// A unit knocked out (by an EMP): its weapon stops until enterDisabledState releases it.
	/// </summary>
	public class DisabledState : State
	{
		private int m_ownerId;

		public DisabledState(int ownerId)
			: base(null, null)
		{
			m_ownerId = ownerId;
		}

		public override EResult enter(object data)
		{
			ObjectManager.Store store = ObjectManager.instance.getStore(m_ownerId);
			if (store != null && store.unitAi != null && store.unitAi.Weapon != null)
			{
				store.unitAi.Weapon.stop();
			}
			return EResult.EContinue;
		}
	}
}
