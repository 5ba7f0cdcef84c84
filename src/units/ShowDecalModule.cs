/*
 * Messages sent by name drive the ring: SetTemplateName has to arrive before the first
 * ShowDecal(true), which looks up the object template and builds the ring at its weapon's
 * MaxRange. Show, hide and colour are virtual so a subclass can replace the child objects, and
 * each does nothing while no ring exists, so a colour sent before the first show is not kept.
 */
using UnityEngine;
using settings;
using utils;

namespace units
{
	/// <summary>
	/// The weapon range ring of a base structure, made the first time it is shown (ShowDecal
	/// message) and tinted by SetDecalColor.
	/// </summary>
	public class ShowDecalModule : MonoBehaviour
	{
		private string m_templateName;
		private GameObject m_decal;

		// message passing
		private void SetTemplateName(string templateName)
		{
			m_templateName = templateName;
		}

		private void ShowDecal(bool show)
		{
			if (show)
			{
				if (m_decal == null)
				{
					ObjectTemplate template = ObjectTemplate.getTemplate(m_templateName);
					// Nothing is built and m_decal stays null, so a later ShowDecal(true) tries
					// again.
					if (template == null || template.Weapon == null)
					{
						return;
					}
					createChildDecals(template.Weapon, template.Weapon.MaxRange);
				}
				showDecalObject();
			}
			else
			{
				hideDecalObject();
			}
		}

		private void SetDecalColor(Color color)
		{
			setColor(color);
		}

		protected virtual void createChildDecals(combat.WeaponTemplate weaponTemplate, float range)
		{
			m_decal = GameUtils.CreateCircle(gameObject.transform, range);
			m_decal.SetActive(false);
		}

		protected virtual void showDecalObject()
		{
			if (m_decal != null)
			{
				m_decal.SetActive(true);
			}
		}

		protected virtual void hideDecalObject()
		{
			if (m_decal != null)
			{
				m_decal.SetActive(false);
			}
		}

		protected virtual void setColor(Color color)
		{
			if (m_decal != null)
			{
				UnityUtils.setColor(m_decal, color);
			}
		}

		protected virtual void OnDestroy()
		{
			if (m_decal != null)
			{
				Destroy(m_decal);
				m_decal = null;
			}
		}
	}
}
