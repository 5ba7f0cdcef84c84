using UnityEngine;
using utils;

namespace combat
{
	/// <summary>
	/// The button of one ability in the combat HUD. Status holds CombatUI's flags (ACTIVE,
	/// COUNTDOWN, DISABLED, DEAD); CombatUI turns them into the button's look (a dead one no
	/// longer takes taps). In replays the button keeps quiet (toggleSoundComponents).
	/// </summary>
	public class AbilityButton : MonoBehaviour
	{
		private const string CHARGE_UP_SOUND = "abilityChargeUp";
		private const string SELECT_SOUND = "abilitySelect";

		public int Status;

		private bool m_sounds = true;
		private bool m_selected = false;
		private bool m_active = false;

		// CombatUI follows this with setInteractable(false, false), which refuses further taps.
		public void setDead()
		{
			Debug.Log("[combat] " + name + ": dead");
			NGUIUtils.setEnabled(gameObject, "Sprite Dead", true);
			NGUIUtils.setEnabled(gameObject, "Sprite Disabled", false);
			NGUIUtils.setEnabled(gameObject, "Sprite Active", false);
		}

		// A button counting down, disabled or dead takes no taps; an active one shows its ability
		// running.
		public void setInteractable(bool interactable, bool active)
		{
			UIButton button = GetComponent<UIButton>();
			if (button != null)
			{
				button.isEnabled = interactable;
			}
			if (active != m_active)
			{
				Debug.Log("[combat] " + name + (active ? ": active" : ": ready"));
			}
			m_active = active;
			NGUIUtils.setEnabled(gameObject, "Sprite Active", active);
		}

		public void setIsDisabled(bool disabled)
		{
			NGUIUtils.setEnabled(gameObject, "Sprite Dead", false);
			NGUIUtils.setEnabled(gameObject, "Sprite Disabled", disabled);
		}

		// The charge-up animation, once the ability is ready again.
		public void playChargeUp()
		{
			NGUIUtils.getWidget<UISpriteAnimation>(gameObject, "Sprite ChargeUp").ResetToBeginning();
			if (m_sounds)
			{
				Engine.audio.AudioManager.Instance.queue(CHARGE_UP_SOUND);
			}
		}

		// Marks the button as the selected ability, or not.
		public void toggleButton(bool selected)
		{
			if (selected && !m_selected && m_sounds)
			{
				Engine.audio.AudioManager.Instance.queue(SELECT_SOUND);
			}
			m_selected = selected;
			NGUIUtils.setEnabled(gameObject, "Sprite Selected", selected);
		}

		public void toggleSoundComponents(bool on)
		{
			m_sounds = on;
		}
	}
}
