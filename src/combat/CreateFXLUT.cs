/*
 * Stores an effect request when it is queued and hands it unchanged to the effect manager when
 * executed; if no manager instance exists, the request is dropped.
 */
using UnityEngine;

namespace combat
{
	// Spawns a pooled effect tinted with a colour table.
	public class CreateFXLUT : Event
	{
		private string m_template;
		private Vector3 m_position;
		private Quaternion m_rotation;
		private int m_lutIndex;

		public CreateFXLUT(string template, Vector3 position, Quaternion rotation, int lutIndex)
		{
			m_template = template;
			m_position = position;
			m_rotation = rotation;
			m_lutIndex = lutIndex;
		}

		public override void execute()
		{
			if (fx.FXManager.instance != null)
			{
				fx.FXManager.instance.create(m_template, m_position, m_rotation, m_lutIndex);
			}
		}
	}
}
