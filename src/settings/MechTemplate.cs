using System.Collections.Generic;
using UnityEngine;

namespace settings
{
	// Mechs from config["mechs"], keyed by id: the unit values of UnitTemplate plus health, the
	// default loadout (component ids), skin, special ability and shop product.
	public class MechTemplate : UnitTemplate
	{
		public static Dictionary<string, MechTemplate> Templates = new Dictionary<string, MechTemplate>();

		public float BaseHealth;
		public string BaseSkin;
		public float DisplayScale;
		public string[] Loadout;
		public string SelectSFX;
		public string SpecialAbility;

		private string m_productId;
		private int m_price;

		public static void Init(Dictionary<string, object> config)
		{
			Dictionary<string, object> section = getSection(config, "mechs");
			Templates = new Dictionary<string, MechTemplate>(section.Count);
			foreach (KeyValuePair<string, object> entry in section)
			{
				Dictionary<string, object> data = (Dictionary<string, object>)entry.Value;
				MechTemplate t = new MechTemplate();
				readUnit(t, entry.Key, data);
				t.BaseHealth = getPossibleFloat(data, "BaseHealth");
				t.BaseSkin = getPossibleString(data, "BaseSkin");
				t.DisplayScale = data.ContainsKey("DisplayScale") ? getPossibleFloat(data, "DisplayScale") : 1f;
				t.Loadout = getPossibleStringArray(data, "Loadout") ?? new string[0];
				t.SelectSFX = getPossibleString(data, "SelectSFX");
				t.SpecialAbility = getPossibleString(data, "SpecialAbility");
				t.m_productId = getPossibleString(data, "ProductId");
				t.m_price = getPossibleInt(data, "Price");
				Templates[entry.Key] = t;
			}
		}

		public static MechTemplate getTemplate(string id)
		{
			MechTemplate t;
			return id != null && Templates.TryGetValue(id, out t) ? t : null;
		}

		// Applies the promotion overrides (PromoSettings) keyed by mech id to its product and price.
		public static void promoOnReady()
		{
			if (PromoSettings.Templates == null) return;
			foreach (KeyValuePair<string, MechTemplate> entry in Templates)
			{
				PromoSettings promo;
				if (PromoSettings.Templates.TryGetValue(entry.Key, out promo))
				{
					if (promo.ProductId != null) entry.Value.m_productId = promo.ProductId;
					if (promo.Price > 0) entry.Value.m_price = promo.Price;
				}
			}
		}

		// Dresses a display mech: one child per component (named by the component id) holding the
		// component's prefab, replacing the children of an earlier loadout; allianceFlag, when
		// given, names the insignia child.
		public static void applyLoadout(string[] componentIds, MechTemplate template, GameObject mech, string allianceFlag = null)
		{
			Transform loadout = mech.transform.Find("Loadout");
			if (loadout != null)
			{
				Object.Destroy(loadout.gameObject);
				loadout.parent = null;
			}
			GameObject root = new GameObject("Loadout");
			root.transform.parent = mech.transform;
			foreach (string id in componentIds)
			{
				ComponentTemplate component = ComponentTemplate.getComponentTemplate(id);
				GameObject part = null;
				if (component != null && component.Template != null)
				{
					GameObject prefab = utils.TemplateCache.getTemplate(component.Template);
					if (prefab != null) part = (GameObject)Object.Instantiate(prefab);
				}
				if (part == null) part = new GameObject();
				part.name = id;
				part.transform.parent = root.transform;
			}
			if (!string.IsNullOrEmpty(allianceFlag))
			{
				new GameObject("Insignia " + allianceFlag).transform.parent = root.transform;
			}
		}

		// Scales the display mech to the template's DisplayScale and names it after the mech.
		public static void updateDisplayObject(MechTemplate template, GameObject mech)
		{
			mech.name = template.Id;
			mech.transform.localScale = mech.transform.localScale * template.DisplayScale;
		}
	}
}
