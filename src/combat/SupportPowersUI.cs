using System.Collections.Generic;
using UnityEngine;
using settings;
using utils;
using world;

namespace combat
{
	/// <summary>
	/// The support powers of the combat HUD: a button per power the player has ready. A tap uses
	/// the power ("Power ID"; UIDispatcher.OnPowerStarted with its index; the battle counts it used,
	/// and the decoy rig takes the field); the button counts down the power's active time, then
	/// OnPowerComplete. The replay records each use, and a replay plays it (replay.Power); in
	/// replays the buttons only show.
	/// </summary>
	public class SupportPowersUI
	{
		private class Power
		{
			public PowerTemplate Template;
			public GameObject Button;
			public float Remaining = -1f;
		}

		private List<Power> m_powers = new List<Power>();

		public SupportPowersUI(GameObject root, bool interactable)
		{
			Transform grid = UnityUtils.getTransform(root, "Grid");
			GameObject template = UnityUtils.getTransform(grid.gameObject, "Power").gameObject;
			template.SetActive(false);
			List<PowerTemplate> ready = Player.getPlayer(UserSerialization.ELocation.Home).PowersData.getReadyTemplates(interactable);
			for (int i = 0; i < ready.Count; ++i)
			{
				Power power = new Power();
				power.Template = ready[i];
				power.Button = UnityUtils.copy(template);
				power.Button.name = "Power " + ready[i].Id;
				power.Button.SetActive(true);
				NGUIUtils.getWidget<UISprite>(power.Button, "Icon").spriteName = ready[i].Icon;
				NGUIUtils.setLabel(power.Button, "Label", Localizer.lookup(ready[i].Name));
				NGUIUtils.setEnabled(power.Button, "Label Timer", false);
				if (interactable)
				{
					int index = i;
					NGUIUtils.setClick(power.Button, () => use(index), true);
				}
				m_powers.Add(power);
			}
		}

		public void update(float time)
		{
			for (int i = 0; i < m_powers.Count; ++i)
			{
				Power power = m_powers[i];
				if (power.Remaining < 0f)
				{
					continue;
				}
				power.Remaining -= time;
				if (power.Remaining <= 0f)
				{
					power.Remaining = -1f;
					power.Button.SetActive(false);
					if (UI.UIDispatcher.Instance.OnPowerComplete != null)
					{
						UI.UIDispatcher.Instance.OnPowerComplete(i);
					}
				}
				else
				{
					NGUIUtils.setLabel(power.Button, "Label Timer", TimeUtils.asString(power.Remaining));
				}
			}
		}

		// The decoy rig stands beside the player's mechs (in a replay, where the battle placed it),
		// draws the defences' fire and wears down over the power's active time.
		public static Vector3 decoy(PowerTemplate template, Vector3? at = null)
		{
			Vector3 pos = Vector3.zero;
			List<GameObject> mechs = Engine.ObjectManager.instance.PlayerMechs;
			foreach (GameObject mech in mechs)
			{
				pos += mech.transform.position / mechs.Count;
			}
			GameObject prefab = TemplateCache.getTemplate("units:prefabs/powers/DecoyRig");
			GameObject obj = prefab != null ? (GameObject)Object.Instantiate(prefab) : new GameObject();
			obj.name = "DecoyRig";
			obj.transform.position = at ?? pos + Vector3.forward * 2.0f;
			BodyModule body = obj.AddComponent<BodyModule>();
			body.setBaseHealth((int)SettingsReader.getPossibleFloat(template.DecoyRig, "Health"));
			units.DecoyRigAI ai = obj.AddComponent<units.DecoyRigAI>();
			ai.setStats(template);
			ai.Template = new UnitTemplate();
			ai.Template.Id = template.Id;
			ai.Template.Name = template.Name;
			Debug.Log("[combat] decoy rig at " + obj.transform.position);
			return obj.transform.position;
		}

		public void dispose()
		{
			m_powers.Clear();
		}

		private void use(int index)
		{
			Power power = m_powers[index];
			if (power.Remaining >= 0f || !power.Button.activeSelf)
			{
				return;
			}
			power.Remaining = power.Template.ActiveTime;
			UIButton button = power.Button.GetComponent<UIButton>();
			if (button != null)
			{
				button.isEnabled = false;
			}
			NGUIUtils.setEnabled(power.Button, "Label Timer", true);
			CombatState.instance.PowersUsed.Add(power.Template.Id);
			Vector3 at = power.Template.DecoyRig != null ? decoy(power.Template) : Vector3.zero;
			CombatState.Replay.addEvent(new combat.replay.Power(power.Template.Id, at));
			Debug.Log("[combat] power " + power.Template.Id + " used");
			if (UI.UIDispatcher.Instance.OnPowerStarted != null)
			{
				UI.UIDispatcher.Instance.OnPowerStarted(index);
			}
		}
	}
}
