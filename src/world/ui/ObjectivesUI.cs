/*
 * Builds the HUD objective panel once, in the constructor. first() picks the objective whose
 * template id sorts lowest, and the panel is shown only when there is one. Its localized text goes
 * on the label and its nonzero rewards on the details, which start hidden and flip on each tap.
 * dispose only drops the references.
 */
using System.Collections.Generic;
using UnityEngine;
using settings;
using utils;

namespace world.ui
{
	/// <summary>
	/// The objective panel of the HUD: the first objective (by template id) with its reward; a tap
	/// shows or hides the details. Hidden when there is no objective.
	/// </summary>
	public class ObjectivesUI
	{
		private GameObject m_panel;
		private GameObject m_details;

		public ObjectivesUI(GameObject panel)
		{
			m_panel = panel;
			m_details = UnityUtils.getTransform(panel, "Details").gameObject;
			m_details.SetActive(false);

			ObjectivesTemplate objective = first();
			m_panel.SetActive(objective != null);
			if (objective != null)
			{
				NGUIUtils.setLabel(m_panel, "Label", Localizer.lookup(objective.Locale));
				if (objective.Reward != null)
				{
					List<string> reward = new List<string>();
					for (int i = 0; i < objective.Reward.Length; ++i)
					{
						// Only positive amounts are listed, and i is the resource index: a reward
						// of {0, 50} shows only the second resource.
						if (objective.Reward[i] > 0)
						{
							reward.Add(TextUtils.getResourceString(i, objective.Reward[i]));
						}
					}
					NGUIUtils.setLabel(m_details, "Label Reward", string.Join(" ", reward.ToArray()));
				}
				NGUIUtils.setClick(m_panel, onClick, true);
			}
		}

		public void dispose()
		{
			m_panel = null;
			m_details = null;
		}

		private static ObjectivesTemplate first()
		{
			if (ObjectivesTemplate.Templates == null || ObjectivesTemplate.Templates.Count == 0)
			{
				return null;
			}
			List<string> ids = new List<string>(ObjectivesTemplate.Templates.Keys);
			// Ids sort as strings, so "10" comes before "2".
			ids.Sort();
			return ObjectivesTemplate.Templates[ids[0]];
		}

		private void onClick()
		{
			if (m_details != null)
			{
				m_details.SetActive(!m_details.activeSelf);
			}
		}
	}
}
