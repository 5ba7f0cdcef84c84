/*
 * Places a hologram marker for a recorded mech, and onMechMarkerClicked opens a stats screen built
 * from the marker's Data dictionary, with an optional replay button. Serialize and Deserialize
 * carry that dictionary under the key 'd'. Start reads the state and facing from it and gives the
 * marker its own material. Closing the screen, or a repair starting, calls remove, which sets a
 * half-second timeout. Update uses that timeout to fade the material and then destroy the object.
 */
using System;
using System.Collections.Generic;
using settings;
using UnityEngine;
using utils;
using net;
using world;
using combat.replay;
using units.states;

namespace units
{
	public class MechMarkerModule : MonoBehaviour
	{
		public const string CLICKED = "onMechMarkerClicked";
		public const string DATA = "d";
		public object Data;
		private const float FADE_TIME = 0.5f;
		private GameObject m_screen;
		private GameObject m_displayMech;
		private GameObject m_blurredBackground;
		private string m_replayKey;
		private float m_timeout;
		private bool m_clicked;
		private bool m_dead;
		private Material m_material;
		
		private void Serialize(Dictionary<string, object> data)
		{
			if (data == null)
			{
				Logger.Bomb("getting null data from MechMarkerModule");
			}
			data["d"] = this.Data;
		}
		
		protected void Deserialize(Dictionary<string, object> data)
		{
			if (data.ContainsKey("d"))
			{
				if (data["d"] == null)
				{
					Logger.Bomb("passing null data to MechMarkerModule");
				}
				this.Data = data["d"];
			}
		}
		
		private void Start()
		{
			this.m_replayKey = null;
			Dictionary<string, object> dictionary = (Dictionary<string, object>)this.Data;
			this.m_dead = SettingsReader.getPossibleBool(dictionary, "s");
			float possibleFloat = SettingsReader.getPossibleFloat(dictionary, "r");
			base.gameObject.transform.rotation = Quaternion.Euler(0f, possibleFloat, 0f);
			// The shared material is cloned so the fade and outline changes below affect only this
			// marker.
			this.m_material = (Material)UnityEngine.Object.Instantiate(MaterialCache.getMaterial("fx:materials/MechMarkerHologram"));
			UnityUtils.setMaterial(base.gameObject, this.m_material, null);
			// The outline colour depends only on the dead flag read from 's'.
			this.m_material.SetColor("_OutlineColor", (!this.m_dead) ? new Color(0.019607844f, 0.5137255f, 0.9254902f) : new Color(0.6862745f, 0f, 0f));
			WorldDispatcher.instance.OnStartRepair += this.onRepair;
			this.m_clicked = false;
		}
		
		private void OnDestroy()
		{
			if (WorldDispatcher.instance != null)
			{
				WorldDispatcher.instance.OnStartRepair -= this.onRepair;
			}
			this.m_screen = null;
			this.m_displayMech = null;
		}
		
		private void Update()
		{
			if (this.m_timeout > 0f)
			{
				this.m_timeout -= Time.deltaTime;
				if (this.m_timeout <= 0f)
				{
					UnityEngine.Object.Destroy(base.gameObject);
				}
				else
				{
					// The fade amount runs from -5 at the start of the half second toward 0: with
					// 0.25 seconds left it is -2.5.
					float fade = this.m_timeout / 0.5f;
					this.m_material.SetFloat("_FadeAmount", fade * -5f);
				}
			}
		}
		
		private void onMechMarkerClicked()
		{
			// The screen is built at most once per marker; later calls return at once.
			if (this.m_clicked)
			{
				return;
			}
			this.m_clicked = true;
			object value = null;
			float health = 0f;
			float damage = 0f;
			Dictionary<string, object> dictionary = (Dictionary<string, object>)this.Data;
			string playerName = string.Empty;
			if (dictionary.TryGetValue("n", out value))
			{
				playerName = value.ToString();
			}
			Dictionary<string, object> loadout = null;
			if (dictionary.TryGetValue("l", out value))
			{
				loadout = (Dictionary<string, object>)value;
			}
			string mechName = string.Empty;
			int level = 1;
			MechTemplate mechTemplate = null;
			if (dictionary.TryGetValue("t", out value))
			{
				string key = value.ToString();
				// Key 't' names the mech template. The level comes from the upgrade matrix for
				// that same key, and the health starts at the template's base value.
				level = UpgradeMatrix.getLevel(key);
				mechTemplate = MechTemplate.Templates[key];
				mechName = mechTemplate.Name;
				health = mechTemplate.BaseHealth;
			}
			if (dictionary.TryGetValue("d", out value))
			{
				// Damage is a fraction, so 0.375 is later shown as 38 percent.
				damage = Convert.ToSingle(value);
			}
			if (dictionary.TryGetValue("rp", out value))
			{
				this.m_replayKey = value.ToString();
			}
			string aafValue = SettingsReader.getPossibleString(dictionary, "aaf");
			List<string> componentTypes = new List<string>
			{
				"Weapon",
				"Ability",
				"Frame",
				"Core"
			};
			Dictionary<string, string> componentNames = new Dictionary<string, string>();
			List<string> componentIds = new List<string>();
			bool hasCustom = false;
			Dictionary<string, ComponentTemplate> componentsBySlot = new Dictionary<string, ComponentTemplate>();
			if (loadout != null)
			{
				// The loadout maps slots to component template ids, and the health is adjusted
				// from it before the components are read.
				health = ComponentUtils.health(health, loadout);
				foreach (KeyValuePair<string, object> keyValuePair in loadout)
				{
					ComponentTemplate componentTemplate = ComponentTemplate.getComponentTemplate(keyValuePair.Value.ToString());
					// Names are keyed by component type, so when two slots hold the same type, the
					// later one's name is shown.
					componentNames[componentTemplate.Type] = componentTemplate.Name;
					componentsBySlot[keyValuePair.Key] = componentTemplate;
					componentIds.Add(componentTemplate.Id);
					if (componentTemplate.Type == "Custom")
					{
						hasCustom = true;
					}
				}
				if (!hasCustom)
				{
					// The template's base skin is added only when the loadout holds no component
					// of type Custom; without a loadout no ids are applied.
					componentIds.Add(mechTemplate.BaseSkin);
				}
			}
			// Clears the current layers before the stats screen is shown; onClose restores the
			// starting layer.
			Engine.LayerManager.Current.removeAll();
			Engine.audio.AudioManager.Instance.queue("selectRigMarker", 0);
			this.m_screen = NGUIUtils.Create("UI/Game/ReplayMechStats", 1);
			UnityUtils.SetLayer(this.m_screen, NGUIUtils.LAYER_FOREGROUND);
			UnityUtils.convertStrings(this.m_screen, "ui");
			this.m_blurredBackground = UI.BlurredBackBufferDeferred.Create(null);
			UI.BlurredBackBufferDeferred component = this.m_blurredBackground.GetComponent<UI.BlurredBackBufferDeferred>();
			if (component != null)
			{
				component.AddCamera(UnityEngine.Camera.main);
				component.AddCamera(NGUIUtils.UiCam);
			}
			// setText writes the value into the child named 'Label' under each entry, while the
			// setLabel calls that follow set the entry's own caption.
			this.setText("Label Health", Mathf.RoundToInt(health).ToString());
			this.setText("Label Damage", Localizer.lookup("ui:genericPercent", Localizer.sub("value", Mathf.RoundToInt(damage * 100f).ToString())));
			NGUIUtils.setLabel(this.m_screen, "Label Health", Localizer.lookup("ui:mechMarker_mechHealth", null));
			NGUIUtils.setLabel(this.m_screen, "Label Damage", Localizer.lookup("ui:mechMarker_damage", null));
			NGUIUtils.setLabel(this.m_screen, "Label Player", playerName);
			NGUIUtils.setLabel(this.m_screen, "Label Mech", mechName);
			NGUIUtils.setLabel(this.m_screen, "Label Level", Localizer.lookup("ui:mechMarker_mechLevel", Localizer.sub("value", level.ToString())));
			NGUIUtils.setClick(this.m_screen, "Button Close", new EventDelegate.Callback(this.onClose));
			string noneText = Localizer.lookup("components", "None", null);
			this.m_displayMech = UnitFactory.createDisplayMech(mechTemplate, this.m_screen, mechTemplate.DisplayScale);
			this.m_displayMech.transform.localPosition = new Vector3(180f, -100f, -60f);
			MechTemplate.applyLoadout(componentIds.ToArray(), mechTemplate, this.m_displayMech, aafValue);
			if (this.m_dead)
			{
				MechAnimController animController = this.m_displayMech.GetComponent<MechAnimController>();
				// A dead mech starts in the damaged pose; a living one gets its chosen and
				// selected animations 0.1 seconds later through onPlayAnim.
				animController.InitialMode = MechAnimController.EMode.Damaged;
			}
			else
			{
				Engine.ProcessManager.instance.addCallback(0.1f, new Engine.ProcessManager.Callback(this.onPlayAnim), null);
			}
			// Four rows, 'Label Component 1' to 4, follow the order Weapon, Ability, Frame, Core.
			// A type missing from the loadout shows the localized None in grey.
			for (int i = 0; i < 4; i++)
			{
				string type = componentTypes[i];
				string typeName = Localizer.lookup("components", type, null);
				string name = "Label Component " + (i + 1).ToString();
				Transform transform = UnityUtils.getTransform(this.m_screen, name);
				NGUIUtils.setLabel(this.m_screen, name, typeName + ":");
				if (componentNames.ContainsKey(type))
				{
					NGUIUtils.setLabel(transform.gameObject, "Label", componentNames[type]);
				}
				else
				{
					NGUIUtils.setLabel(transform.gameObject, "Label", noneText, new Color(0.4f, 0.4f, 0.4f));
				}
			}
			if (this.m_replayKey == null)
			{
				// Without an 'rp' key there is nothing to replay, so the button stays visible but
				// disabled.
				Transform buttonTransform = UnityUtils.getTransform(this.m_screen, "Button");
				UIButton button = buttonTransform.GetComponent<UIButton>();
				button.isEnabled = false;
			}
			else
			{
				NGUIUtils.setClick(this.m_screen, "Button", new EventDelegate.Callback(this.onReplay));
			}
		}
		
		private void onPlayAnim(object data)
		{
			// The delayed callback may fire after the screen was closed, so it acts only while the
			// screen exists.
			if (this.m_screen != null)
			{
				int instanceID = this.m_displayMech.GetInstanceID();
				if (this.m_dead)
				{
					StateDispatcher.instance.OnSetAnimation(instanceID, MechAnimController.EMode.Damaged, true, false, -1f);
				}
				else
				{
					StateDispatcher.instance.OnSetAnimation(instanceID, MechAnimController.EMode.Chosen, true, true, -1f);
					StateDispatcher.instance.OnSetAnimation(instanceID, MechAnimController.EMode.Selected, true, false, -1f);
				}
			}
		}
		
		private void setText(string parent, string text)
		{
			Transform transform = UnityUtils.getTransform(this.m_screen, parent);
			NGUIUtils.setLabel(transform.gameObject, "Label", text);
		}
		
		private void onClose()
		{
			// Only the first close does the work, because m_screen is cleared and later calls
			// return. The marker then starts its fade and the user data is saved.
			if (this.m_screen != null)
			{
				WorldDispatcher.instance.OnSetStartingLayer();
				UnityEngine.Object.Destroy(this.m_screen);
				this.m_screen = null;
				this.disposeBackground();
				this.remove();
				UserSerialization.save();
			}
		}
		
		private void disposeBackground()
		{
			if (this.m_blurredBackground != null)
			{
				UI.BlurredBackBufferDeferred.Dispose(this.m_blurredBackground);
				this.m_blurredBackground = null;
			}
		}
		
		private void onReplay()
		{
			if (this.m_replayKey != null)
			{
				Replay.play(this.m_replayKey, CYTATEC.instance.getUserId(), "mm");
				// Clearing the key lets the replay start only once for this marker.
				this.m_replayKey = null;
			}
		}
		
		private void onRepair()
		{
			// A timeout of 0 means no fade is running, so an ongoing fade is not restarted.
			if (this.m_timeout == 0f)
			{
				this.remove();
			}
		}
		
		private void remove()
		{
			// Starts the fade that Update counts down and tells the object manager the marker is
			// gone, before the object is actually destroyed.
			this.m_timeout = 0.5f;
			Engine.ObjectManager.instance.RemoveMechMarker(base.gameObject);
		}
	}
}
