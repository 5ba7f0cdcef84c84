/*
 * Shows a defensive reward as a screen icon tracking a world position. onIconClicked opens a
 * popup, and collecting it, or a repair starting, grants the reward and removes the marker. Start
 * decodes Data and Counts into the template id, source id and reward amount once, and both the
 * popup and the collect step reuse those values. The popup's character art arrives from two
 * asynchronous loads and is applied once both have finished.
 */
using System;
using System.Collections.Generic;
using settings;
using UI;
using UnityEngine;
using utils;
using world;

namespace units
{
	public class DefensiveRewardMarker : ObjectMarker
	{
		/// <summary>
		/// Holds one entry per reward occurrence; each value multiplies the per-count reward, and
		/// values other than 1 are treated as boosts.
		/// </summary>
		public List<float> Counts;
		public object Data;
		private GameObject m_blurredBackground;
		private GameObject m_popup;
		private Texture m_texture;
		private Material m_material;
		private int m_templateId;
		private int m_sourceId;
		private int m_reward;
		private int m_boostPercent;
		private float m_boost;
		private static int m_bubbleTextIndex = 1;
		
		protected override void Start()
		{
			base.Start();
			Dictionary<string, object> dictionary = (Dictionary<string, object>)this.Data;
			this.m_templateId = SettingsReader.getPossibleInt(dictionary, "t");
			this.m_sourceId = SettingsReader.getPossibleInt(dictionary, "s");
			int level = SettingsReader.getPossibleInt(dictionary, "l");
			if (level == 0 )
			{
				// A level of 0 is raised to 1 before the reward is computed from the template.
				level = 1;
			}
			MeritTemplate defenseTemplate = MeritTemplate.getDefenseTemplate(this.m_templateId);
			float rewardPerCount = defenseTemplate.calcReward(level);
			this.m_boost = 0f;
			float total = 0f;
			foreach (float count in this.Counts)
			{
				if (count != 1f)
				{
					this.m_boost = Mathf.Max(this.m_boost, count);
				}
				total += rewardPerCount * count;
			}
			// With Counts [1, 1.5] and 10 per count, the total is 25 and the reward 25; the boost
			// is 1.5, shown as 50 percent. With only 1s the boost stays 0 and the popup shows no
			// boost line.
			this.m_boostPercent = Mathf.RoundToInt((this.m_boost - 1f) * 100f);
			this.m_reward = Mathf.CeilToInt(total);
			this.m_screen = UnityUtils.createUIObject("UI/Game/ResourceBar");
			NGUIUtils.setClick(this.m_screen, new EventDelegate.Callback(this.onIconClicked), true);
			this.onViewChanged();
			WorldDispatcher.instance.OnStartRepair += this.onStartRapair;
		}

		protected override void OnDestroy()
		{
			if (WorldDispatcher.instance != null)
			{
				WorldDispatcher.instance.OnStartRepair -= this.onStartRapair;
			}
			if (this.m_popup != null)
			{
				UnityEngine.Object.Destroy(this.m_popup);
			}
			this.disposeScreen();
		}
		
		/// <summary>
		/// Turns off ObjectMarker's on-screen clamping, so this icon follows its world position
		/// even past the screen edges.
		/// </summary>
		protected override bool Clamp
		{
			get
			{
				return false;
			}
		}
		
		private void disposeScreen()
		{
			if (this.m_screen != null)
			{
				UnityEngine.Object.Destroy(this.m_screen);
				this.m_screen = null;
			}
			if (this.m_blurredBackground != null)
			{
				UI.BlurredBackBufferDeferred.Dispose(this.m_blurredBackground);
				this.m_blurredBackground = null;
			}
		}
		
		private void openPopup()
		{
			// The icon is destroyed before the popup is built, so the marker shows only the popup
			// from here until it is collected.
			this.disposeScreen();
			this.m_blurredBackground = UI.BlurredBackBufferDeferred.Create(null, new [] { UnityEngine.Camera.main });
			BlurredBackBufferDeferred component = this.m_blurredBackground.GetComponent<UI.BlurredBackBufferDeferred>();
			component.Position = 0f;
			component.AddToDisabledList(NGUIUtils.GetDefensiveRewards());
			MeritTemplate defenseTemplate = MeritTemplate.getDefenseTemplate(this.m_templateId);
			this.m_popup = NGUIUtils.Create("UI/Game/DefensiveReward", 1);
			this.m_popup.transform.position = UnityEngine.Vector3.zero;
			this.m_popup.transform.localPosition = new UnityEngine.Vector3(0f, 0f, -10f);
			// The header gives the number of occurrences, such as '3x ', before the template's
			// localized name.
			NGUIUtils.setLabel(this.m_popup, "Label Header", this.Counts.Count.ToString() + "x " + defenseTemplate.Locale);
			NGUIUtils.setLabel(this.m_popup, "Label Desc", defenseTemplate.Desc);
			NGUIUtils.setLabel(this.m_popup, "Label Title", Localizer.lookup("merit", "defensive_rewardTitle", null));
			NGUIUtils.setLabel(this.m_popup, "Label", Localizer.lookup("ui", "collect", Localizer.sub("value", this.m_reward.ToString())));
			Transform transform = UnityUtils.getTransform(this.m_popup, "Bubble");
			NGUIUtils.setLabel(transform.gameObject, "Label Body", this.getBubbleText());
			transform = UnityUtils.getTransform(this.m_popup, "Button Close");
			// Hides the close button, leaving the popup with the collect button wired below.
			transform.gameObject.SetActive(false);
			NGUIUtils.setClick(this.m_popup, "Button", new EventDelegate.Callback(this.onClick));
			TextureCache.getTexture(new ResourceLoader.LoadData<UnityEngine.Texture>
			{
				Url = "ftue:Commander_01_Perfect",
				onAssetLoaded = new ResourceLoader.OnAssetLoaded<UnityEngine.Texture>(this.onTextureLoaded)
			});
			MaterialCache.getMaterial(new ResourceLoader.LoadData<UnityEngine.Material>
			{
				Url = "ftue:HologramCommander_01_Perfect",
				onAssetLoaded = new ResourceLoader.OnAssetLoaded<UnityEngine.Material>(this.onMaterialLoaded)
			});
			int bonusIndex = 0;
			if (this.m_boost != 0f)
			{
				NGUIUtils.setLabel(this.m_popup, this.getBonusItem(ref bonusIndex), Localizer.lookup("merit", "boostAmount", Localizer.sub("value", this.m_boostPercent.ToString())));
			}
			// getBonusItem hands out label names in order and advances the index, and
			// clearBonusItems blanks the rest. With a boost, 'Label Bonus 2' is cleared; without
			// one, both are.
			this.clearBonusItems(bonusIndex);
		}
		
		private string getBonusItem(ref int index)
		{
			string[] array = this.labelTransforms();
			return array[index++];
		}
		
		private void clearBonusItems(int index)
		{
			string[] array = this.labelTransforms();
			while (index < array.Length)
			{
				NGUIUtils.setLabel(this.m_popup, array[index], string.Empty);
				index++;
			}
		}
		
		private string[] labelTransforms()
		{
			return new string[]
			{
				"Label Bonus 1",
				"Label Bonus 2"
			};
		}
		
		private void onClick()
		{
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			// Removes the stored reward and adds the amount to resource slot 2 locally, then
			// reports the claim with the resulting resources. The floating text shows the amount
			// in the same third slot.
			player.Rewards.removeReward(this.m_templateId, this.m_sourceId);
			player.updateResources(2, this.m_reward, Player.EUpdateResourcesContext.DefenseReward, this.m_templateId.ToString());
			rpc.Rewards.claimDefensive(this.m_templateId, this.m_sourceId, this.m_reward, player.resources());
			TextUtils.floatingText(new int[]
			{
				0,
				0,
				this.m_reward
			}, UnityEngine.Color.white, base.gameObject.transform.position);
			UnityEngine.Object.Destroy(base.gameObject);
		}
		
		private void onStartRapair()
		{
			this.onClick();
		}
		
		private void onIconClicked()
		{
			this.openPopup();
		}
		
		private string getBubbleText()
		{
			// Cycles through numbered bubble lines shared by all markers. After reading the
			// current line it moves on, wrapping to 1 when the next key is missing, so with three
			// lines the order is 1, 2, 3, 1.
			string result = Localizer.lookup("merit", "defensive_rewardWharton0" + DefensiveRewardMarker.m_bubbleTextIndex, null);
			DefensiveRewardMarker.m_bubbleTextIndex++;
			if (!Localizer.exists("merit", "defensive_rewardWharton0" + DefensiveRewardMarker.m_bubbleTextIndex))
			{
				DefensiveRewardMarker.m_bubbleTextIndex = 1;
			}
			return result;
		}
		
		private void onTextureLoaded(UnityEngine.Texture asset, object data)
		{
			this.m_texture = asset;
			this.tryAddCharacter();
		}
		
		private void onMaterialLoaded(UnityEngine.Material asset, object data)
		{
			this.m_material = asset;
			this.tryAddCharacter();
		}
		
		private void tryAddCharacter()
		{
			// Runs after each load and does nothing until both the texture and the material have
			// arrived, so the order in which they arrive does not matter.
			if (this.m_popup != null && this.m_texture != null && this.m_material != null)
			{
				Transform transform = UnityUtils.getTransform(this.m_popup, "Sprite Colonel");
				UITexture component = transform.GetComponent<UITexture>();
				component.mainTexture = this.m_texture;
				component.material = this.m_material;
			}
		}
	}
}
