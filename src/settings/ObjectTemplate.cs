using System.Collections.Generic;

namespace settings
{
	// Buildings and other placed objects from config["objects"], keyed by id: prefab, state
	// machines, weapon, costs and, for shop items, the product.
	public class ObjectTemplate : SettingsReader
	{
		public class CreationTemplate
		{
			public float Percent;
			public string Template;
		}

		public static Dictionary<string, ObjectTemplate> Templates = new Dictionary<string, ObjectTemplate>();

		public string Id;
		public string Name;
		public string Template;
		public string DeathFX;
		public string DeathSFX;
		public string HomeStateMachine;
		public string AwayStateMachine;
		public int XP;
		// A structure's health in battle.
		public int Health;
		public int RequiredCommandRank;
		public int RequiredCommandShipLevel;
		public int PathType;
		public bool NeedsLOS;
		public bool DevOnly;
		public float Size;
		public float DisplayScale;
		public float HealthBarOffset;
		public float RepairAmount;
		public float[] CollectionMultiplier;
		public List<CreationTemplate> CreateOnDeath;
		// The spawn wave (config "spawnWaves") a structure sends out in battle (SpawnerAI).
		public string SpawnWave;
		public combat.WeaponTemplate Weapon;
		public string ProductId;
		public string ProductType;
		public string InitName;
		public int Price;
		public int[] Amounts;
		// Structures built from the build menu or reached by an upgrade: what building (or upgrading
		// to) this template costs, how long it takes (seconds), and what a resource building holds
		// at most before it is collected.
		public int[] Cost;
		public int BuildTime;
		public int Capacity;

		private float[] m_resourcesPerHour;
		private string m_displayTemplate;
		private bool m_displayPristine;

		public static void Init(Dictionary<string, object> config)
		{
			Dictionary<string, object> section = getSection(config, "objects");
			Templates = new Dictionary<string, ObjectTemplate>(section.Count);
			foreach (KeyValuePair<string, object> entry in section)
			{
				Dictionary<string, object> data = (Dictionary<string, object>)entry.Value;
				string cls = getPossibleString(data, "Class");
				System.Type type = cls == null ? typeof(ObjectTemplate) : System.Type.GetType("settings." + cls);
				if (type == null || !typeof(ObjectTemplate).IsAssignableFrom(type))
				{
					throw new System.ArgumentException("unknown object class " + cls + " for " + entry.Key);
				}
				ObjectTemplate t = (ObjectTemplate)System.Activator.CreateInstance(type);
				t.Id = entry.Key;
				t.init(data);
				Templates[entry.Key] = t;
			}
		}

		// Reads the entry; a subclass ("Class") reads its own fields after these.
		protected virtual void init(Dictionary<string, object> data)
		{
			Name = getPossibleString(data, "Name");
			Template = getPossibleString(data, "Template");
			DeathFX = getPossibleString(data, "DeathFX");
			DeathSFX = getPossibleString(data, "DeathSFX");
			HomeStateMachine = getPossibleString(data, "HomeStateMachine");
			AwayStateMachine = getPossibleString(data, "AwayStateMachine");
			XP = getPossibleInt(data, "XP");
			Health = getPossibleInt(data, "Health");
			RequiredCommandRank = getPossibleInt(data, "RequiredCommandRank");
			RequiredCommandShipLevel = getPossibleInt(data, "RequiredCommandShipLevel");
			PathType = getPossibleInt(data, "PathType");
			NeedsLOS = getPossibleBool(data, "NeedsLOS");
			DevOnly = getPossibleBool(data, "DevOnly");
			Size = getPossibleFloat(data, "Size");
			DisplayScale = data.ContainsKey("DisplayScale") ? getPossibleFloat(data, "DisplayScale") : 1f;
			HealthBarOffset = getPossibleFloat(data, "HealthBarOffset");
			RepairAmount = getPossibleFloat(data, "RepairAmount");
			SpawnWave = getPossibleString(data, "SpawnWave");
			CollectionMultiplier = getPossibleFloatArray(data, "CollectionMultiplier");
			Weapon = combat.WeaponTemplate.get(getPossibleString(data, "Weapon"));
			ProductId = getPossibleString(data, "ProductId");
			ProductType = getPossibleString(data, "ProductType");
			InitName = getPossibleString(data, "InitName");
			Price = getPossibleInt(data, "Price");
			Amounts = data.ContainsKey("Amounts") ? getPossibleResources(data, "Amounts") : null;
			Cost = data.ContainsKey("Cost") ? getPossibleResources(data, "Cost") : null;
			BuildTime = getPossibleInt(data, "BuildTime");
			Capacity = getPossibleInt(data, "Capacity");
			m_resourcesPerHour = getPossibleFloatArray(data, "ResourcesPerHour");
			m_displayTemplate = getPossibleString(data, "DisplayTemplate");
			m_displayPristine = getPossibleBool(data, "DisplayPristine");
			List<object> drops = data.ContainsKey("CreateOnDeath") ? data["CreateOnDeath"] as List<object> : null;
			if (drops != null)
			{
				CreateOnDeath = new List<CreationTemplate>(drops.Count);
				foreach (object o in drops)
				{
					CreationTemplate c = new CreationTemplate();
					c.Percent = getPossibleFloat((Dictionary<string, object>)o, "Percent");
					c.Template = getPossibleString((Dictionary<string, object>)o, "Template");
					CreateOnDeath.Add(c);
				}
			}
		}

		public static ObjectTemplate getTemplate(string id)
		{
			ObjectTemplate t;
			return id != null && Templates.TryGetValue(id, out t) ? t : null;
		}

		// The prefab to show for a template in menus (DisplayTemplate, else Template), with its
		// display name and whether it is shown in its pristine (unbuilt) look; null if none.
		public static string getTemplateDisplayName(ObjectTemplate template, ref string name, ref bool setPristine)
		{
			name = template.Name;
			setPristine = template.m_displayPristine;
			return template.m_displayTemplate ?? template.Template;
		}

		// Applies the promotion overrides (PromoSettings) for shop items: product id and price.
		public static void promoOnReady()
		{
			if (PromoSettings.Templates == null) return;
			foreach (KeyValuePair<string, ObjectTemplate> entry in Templates)
			{
				PromoSettings promo;
				if (PromoSettings.Templates.TryGetValue(entry.Key, out promo))
				{
					if (promo.ProductId != null) entry.Value.ProductId = promo.ProductId;
					if (promo.Price > 0) entry.Value.Price = promo.Price;
				}
			}
		}

		// Production per hour of resource type (0 plasma, 1 credit, 2 influence); 0 if none.
		public float resourcesPerHour(int resourceType)
		{
			if (m_resourcesPerHour == null || resourceType < 0 || resourceType >= m_resourcesPerHour.Length) return 0f;
			return m_resourcesPerHour[resourceType];
		}
	}
}
