using System.Collections.Generic;

namespace settings
{
	// Promotion overrides applied once the promotions are ready (promoOnReady): by template id, or "settings" for Settings; config["promo"], keyed by id.
	public class PromoSettings : SettingsReader
	{
		public static Dictionary<string, PromoSettings> Templates;

		public string Id;
		public string ProductId;
		public int Price;
		public int RenameCost;

		public static void Init(Dictionary<string, object> config)
		{
			Dictionary<string, object> section = getSection(config, "promo");
			Templates = new Dictionary<string, PromoSettings>(section.Count);
			foreach (KeyValuePair<string, object> entry in section)
			{
				Dictionary<string, object> data = (Dictionary<string, object>)entry.Value;
				PromoSettings t = new PromoSettings();
				t.Id = entry.Key;
				t.ProductId = getPossibleString(data, "ProductId");
				t.Price = getPossibleInt(data, "Price");
				t.RenameCost = getPossibleInt(data, "RenameCost");
				Templates[entry.Key] = t;
			}
		}
	}
}
