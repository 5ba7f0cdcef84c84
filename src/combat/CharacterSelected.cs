namespace combat
{
	/// <summary>
	/// The combat input layer while one of the player's units is selected, by its instance id: the
	/// selection is announced when the layer is added and the deselection when it is removed.
	/// </summary>
	public class CharacterSelected : Engine.Layer
	{
		private int m_instanceId;

		public CharacterSelected(int instanceId)
		{
			m_instanceId = instanceId;
		}

		public override void init()
		{
			if (CombatDispatcher.instance.OnCharacterSelected != null)
			{
				CombatDispatcher.instance.OnCharacterSelected(m_instanceId);
			}
		}

		public override void deinit()
		{
			if (CombatDispatcher.instance.OnCharacterDeselected != null)
			{
				CombatDispatcher.instance.OnCharacterDeselected(m_instanceId);
			}
		}
	}
}
