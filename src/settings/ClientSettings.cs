/*
 * Init fills static fields from the clientSettings section, building one LightSettings per combat
 * light through readLight and one FTUENode per list entry. isWideScreen then compares the live
 * screen against the aspect stored during Init. Because everything is static, a second Init
 * overwrites the values read by the first.
 */
using System.Collections.Generic;
using UnityEngine;

namespace settings
{
	// Client look-and-feel values from config["clientSettings"]; the upper-case switches further
	// down come from the session payload (InitCYTATEC) and keep their defaults until then.
	public class ClientSettings : SettingsReader
	{
		public class LightSettings
		{
			public Vector3 Angle;
			public Color Color;
			public float Intensity;
		}

		public class FTUENode
		{
			public string Locale;
			public string Icon;
		}

		public static Vector3 BUILDING_ICON_OFFSET;
		public static float CinematicBorderPercent;
		public static float CinematicBorderTimeout;
		public static float CinematicBorderWideScreenMultiplier;
		public static LightSettings CombatLight1;
		public static LightSettings CombatLight2;
		public static LightSettings CombatLight3;
		public static float HealthBarSegmentHealth;
		public static float RigHealthBarOffset;
		public static FTUENode[] FTUENodes;

		// Session payload values.
		public static bool POWER_CELLS;
		public static int POWER_CELL_RECHARGE_TIME;
		public static int DELIVERY_PORT_MATURE_TIME;
		public static bool ABILITY_BUTTON_DEBUG;
		public static bool ALLOW_ALLIANCE_SKINS;
		public static bool DisableAllianceTestDefense;
		public static string HintOfTheDayKey;
		public static bool ZoneWarsActive;
		/// <summary>
		/// Unlike the other payload values, this dictionary is created up front, so it is never
		/// null before the payload fills it.
		/// </summary>
		public static Dictionary<string, int> ReminderNotificationsRTVs = new Dictionary<string, int>();

		/// <summary>
		/// Kept private so callers go through isWideScreen, which treats a value of 0 or less as
		/// never wide.
		/// </summary>
		private static float s_wideScreenAspect;

		public static void Init(Dictionary<string, object> config)
		{
			Dictionary<string, object> section = getSection(config, "clientSettings");
			BUILDING_ICON_OFFSET = getPossibleVector3(section, "BuildingIconOffset");
			CinematicBorderPercent = getPossibleFloat(section, "CinematicBorderPercent");
			CinematicBorderTimeout = getPossibleFloat(section, "CinematicBorderTimeout");
			CinematicBorderWideScreenMultiplier = getPossibleFloat(section, "CinematicBorderWideScreenMultiplier");
			s_wideScreenAspect = getPossibleFloat(section, "WideScreenAspect");
			CombatLight1 = readLight(getDict(section, "CombatLight1"));
			CombatLight2 = readLight(getDict(section, "CombatLight2"));
			CombatLight3 = readLight(getDict(section, "CombatLight3"));
			HealthBarSegmentHealth = getPossibleFloat(section, "HealthBarSegmentHealth");
			RigHealthBarOffset = getPossibleFloat(section, "RigHealthBarOffset");
			// PowerCells is the one session switch that this section also sets, so whichever
			// source writes it last wins.
			POWER_CELLS = getPossibleBool(section, "PowerCells");
			// A missing key and a value that is not a List<object> both give null here. Either way
			// the result is an empty FTUENodes array rather than null.
			List<object> nodes = section.ContainsKey("FTUENodes") ? section["FTUENodes"] as List<object> : null;
			FTUENodes = new FTUENode[nodes == null ? 0 : nodes.Count];
			for (int i = 0; i < FTUENodes.Length; i++)
			{
				// Every node must be a dictionary. Anything else throws InvalidCastException
				// mid-loop and leaves the remaining slots null.
				Dictionary<string, object> data = (Dictionary<string, object>)nodes[i];
				FTUENodes[i] = new FTUENode();
				FTUENodes[i].Locale = getPossibleString(data, "Locale");
				FTUENodes[i].Icon = getPossibleString(data, "Icon");
			}
		}

		// True when the screen is at least as wide, for its height, as WideScreenAspect (e.g. 1.7).
		public static bool isWideScreen()
		{
			// These guards stop a division by zero and stop an unset aspect of 0 from marking
			// every screen wide.
			if (Screen.height <= 0 || s_wideScreenAspect <= 0f) return false;
			// For example, 1920x1080 gives 1.777, which passes an aspect of 1.7, while 1024x768
			// gives 1.333 and fails.
			return (float)Screen.width / Screen.height >= s_wideScreenAspect;
		}

		/// <summary>
		/// The three combat lights share this reader, and each gets its own LightSettings instance.
		/// </summary>
		private static LightSettings readLight(Dictionary<string, object> data)
		{
			LightSettings light = new LightSettings();
			light.Angle = getPossibleVector3(data, "Angle");
			light.Color = getPossibleColor(data, "Color");
			light.Intensity = getPossibleFloat(data, "Intensity");
			return light;
		}
	}
}
