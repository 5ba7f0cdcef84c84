/*
 * Command ship shield that absorbs damage before the ship's own health and is also worn down as
 * combat progresses. The maximum comes from the template's Shield value in SetTemplateName, and a
 * zero shield starts breached with no FX. Its value falls in two ways: Update converts drops in
 * CombatState.DamagePercentForShieldStrength into shield loss, and onModifyDamage absorbs incoming
 * damage to this ship. When the shield reaches zero, the static FX is hidden and the initialize
 * animation plays in reverse before being destroyed.
 */
using combat;
using settings;
using utils;

using UnityEngine;

namespace units
{
	public class CommandShipShieldModule : MonoBehaviour
	{
		private HealthBar m_healthBar;

		private GameObject m_shieldStatic;
		private GameObject m_shieldAnimate;
		private bool m_shieldBreached;

		private int m_ownerId;
		private float m_percent;			// amount of HP left (as percent)
		private float m_maxHealth;
		private float m_currentHealth;

		private float m_healthPerPercent;
		private float m_percentPerObject;

		private void SetTemplateName(string templateName)
		{
			CommandShipObjectTemplate template = ObjectTemplate.Templates[templateName] as CommandShipObjectTemplate;
			m_maxHealth = template.Shield;
			m_currentHealth = m_maxHealth;
		}

		private void Start()
		{
			m_ownerId = gameObject.GetInstanceID();
			m_percent = 1f;
			
			m_healthBar = new HealthBar();
			m_healthBar.init(gameObject);
			m_healthBar.Value = m_percent;


			Transform fg = UnityUtils.getTransform(m_healthBar.Bar, "Foreground");
			UISprite image = fg.GetComponent<UISprite>();
			image.color = new Color(0.2196078f, 0.7529412f, 0.972549f);
			
			if (m_maxHealth != 0)
			{
				 // The static and animated FX both sit 1.4 units above the ship at 1.5 times
				 // scale.
				 m_shieldStatic = TemplateCache.getTemplate("fx:prefabs/misc/ShieldFXStatic") as GameObject;
				m_shieldStatic = (GameObject)GameObject.Instantiate(m_shieldStatic);
				m_shieldStatic.transform.position = gameObject.transform.position + (Vector3.up * 1.4f);
				m_shieldStatic.transform.localScale = Vector3.one * 1.5f;
				m_shieldStatic.SetActive(true);

				m_shieldAnimate = TemplateCache.getTemplate("fx:prefabs/misc/ShieldFXInitialize") as GameObject;
				m_shieldAnimate = (GameObject)GameObject.Instantiate(m_shieldAnimate);
				m_shieldAnimate.transform.localScale = Vector3.one * 1.5f;
				m_shieldAnimate.SetActive(false);	
				m_shieldAnimate.transform.position = gameObject.transform.position + (Vector3.up * 1.4f);
				m_shieldBreached = false;
			}
			else
			{
				m_shieldBreached = true;
			}
			// Both handlers are removed in OnDestroy.
			CombatDispatcher.instance.OnModifyDamage += onModifyDamage;
			CombatDispatcher.instance.OnCombatStart += onCombatStart;
			
		}
		
		private void OnDestroy()
		{
			CombatDispatcher.instance.OnModifyDamage -= onModifyDamage;
			CombatDispatcher.instance.OnCombatStart -= onCombatStart;
			m_healthBar.dispose();
			m_healthBar = null;
		}

		private void Update()
		{
			if (CombatState.instance != null)
			{
				if (m_currentHealth > 0f)
				{
					// Example with NumObjects 5: onCombatStart makes each object worth 0.25. A
					// drop from 1 to 0.75 is one object's worth, so the shield loses a quarter of
					// its maximum.
					float percent = 1f - CombatState.instance.DamagePercentForShieldStrength;
					if (percent != m_percent)
					{
						float delta = m_percent - percent;
						m_percent = percent;
						float num = delta / m_percentPerObject;
						updateHealth(-(num * m_healthPerPercent));
					}

					Vector3 pos = gameObject.transform.position;
					// The bar sits one unit above the ship and is moved only when the ship has
					// moved.
					pos.y++;
					if (pos != m_healthBar.ParentPosition)
					{
						m_healthBar.ParentPosition = pos;
						m_healthBar.Position = pos;
					}
				}
				else if (!m_shieldBreached)
				{
					// Runs once, since m_shieldBreached is set first.
					m_shieldBreached = !m_shieldBreached;
					m_shieldStatic.SetActive(false);
					float length = m_shieldAnimate.animation["Initialize"].length;
					m_shieldAnimate.SetActive(true);
					// Starting at the end with speed -2 plays the initialize clip backwards at
					// double speed; the object is destroyed after the clip's full length.
					m_shieldAnimate.animation["Initialize"].speed = -2;
					m_shieldAnimate.animation["Initialize"].time = length;
					m_shieldAnimate.animation.Play();
					Object.Destroy(m_shieldAnimate, length);
				}
			}
		}

		private void updateHealth(float delta)
		{
			m_currentHealth += delta;
			// A shield with no health left also disables its bar.
			float value = m_currentHealth / m_maxHealth;
			m_healthBar.Value = value;
			if (m_currentHealth <= 0) {
				m_healthBar.enable(false);
			}
		}

		private void onCombatStart()
		{
			// One object is left out of the count, so each of the rest is worth 1/(NumObjects - 1)
			// of the shield.
			float num = CombatState.instance.NumObjects;
			num--;
			m_percentPerObject = 1f / num;
			m_healthPerPercent = m_maxHealth * m_percentPerObject;
		}

		private void onModifyDamage(int id, BodyModule.DamageInfo damageInfo)
		{
			if (m_currentHealth > 0f && id == m_ownerId && damageInfo.Amount > 0f)
			{
				// The shield loses the full incoming amount, and only damage beyond the current
				// shield passes on. Example: shield 30 and damage 50 let 20 through and leave the
				// shield at -20, which ends it.
				float delta = -damageInfo.Amount;
				if (m_currentHealth > damageInfo.Amount)
				{
					damageInfo.Amount = 0f;
				}
				else
				{
					damageInfo.Amount -= m_currentHealth;
				}
				updateHealth(delta);
			}
		}

	}
}
