using System.Collections.Generic;
using UnityEngine;

namespace settings
{
	// Game rules from config["settings"]; the RATING_* values come from the session payload
	// (InitCYTATEC).
	public class Settings : SettingsReader
	{
		public class HealthBarState
		{
			public float Value;
			public Color Color;
		}

		public static int AllianceUnlockCR;
		// What founding an alliance costs (plasma, credit, influence).
		public static int[] AllianceCreateCost;
		public static float CombatTimerSeconds;
		public static float CreateChanceModifier;
		public static int MaxNameLength;
		public static int RenameCost;
		// A speed-up costs one influence per this many seconds left (at least one).
		public static int SpeedUpSecondsPerInfluence;
		// Highest threshold first: the first state a value reaches sets the colour.
		public static List<HealthBarState> HealthBarStates = new List<HealthBarState>();

		public static float RATING_K_FACTOR_WIN;
		public static float RATING_K_FACTOR_LOSE;
		public static float RATING_K_FACTOR_DIV;
		public static int RATING_BRACKET;

		private static int[] s_resourceCaps;
		private static int[] s_resourcesPerInfluence;
		private static int s_battleXPCap;

		public static void Init(Dictionary<string, object> config)
		{
			Dictionary<string, object> section = getSection(config, "settings");
			AllianceUnlockCR = getPossibleInt(section, "AllianceUnlockCR");
			AllianceCreateCost = getPossibleResources(section, "AllianceCreateCost");
			CombatTimerSeconds = getPossibleFloat(section, "CombatTimerSeconds");
			CreateChanceModifier = getPossibleFloat(section, "CreateChanceModifier");
			MaxNameLength = getPossibleInt(section, "MaxNameLength");
			RenameCost = getPossibleInt(section, "RenameCost");
			SpeedUpSecondsPerInfluence = Mathf.Max(1, getPossibleInt(section, "SpeedUpSecondsPerInfluence"));
			s_resourceCaps = getPossibleResources(section, "ResourceCaps");
			s_resourcesPerInfluence = getPossibleResources(section, "ResourcesPerInfluence");
			s_battleXPCap = getPossibleInt(section, "BattleXPCap");
			HealthBarStates = new List<HealthBarState>();
			List<object> states = section.ContainsKey("HealthBarStates") ? section["HealthBarStates"] as List<object> : null;
			if (states != null)
			{
				foreach (object o in states)
				{
					Dictionary<string, object> data = (Dictionary<string, object>)o;
					HealthBarState s = new HealthBarState();
					s.Value = getPossibleFloat(data, "Value");
					s.Color = getPossibleColor(data, "Color");
					HealthBarStates.Add(s);
				}
			}
		}

		// Applies the "settings" entry of the promotion overrides (PromoSettings), if any.
		public static void promoOnReady()
		{
			if (PromoSettings.Templates == null || !PromoSettings.Templates.ContainsKey("settings")) return;
			PromoSettings promo = PromoSettings.Templates["settings"];
			if (promo.RenameCost > 0) RenameCost = promo.RenameCost;
		}

		public static void getResourceCaps(out int[] caps, out int battleXPCap)
		{
			caps = calculateResourceCaps();
			battleXPCap = s_battleXPCap;
		}

		// A copy of the caps per resource (plasma, credit, influence); 0 means no cap.
		public static int[] calculateResourceCaps()
		{
			return s_resourceCaps == null ? new int[3] : (int[])s_resourceCaps.Clone();
		}

		// Clamps a gain of resource i to its cap (no cap when the cap is 0 or not given).
		public static int capGainedResource(int i, int amount, int[] caps)
		{
			if (caps == null || i < 0 || i >= caps.Length || caps[i] <= 0) return amount;
			return Mathf.Min(amount, caps[i]);
		}

		// The influence that buys the plasma and credits of resources (ResourcesPerInfluence: how
		// much of each one influence buys).
		public static int resourcesCost(int[] resources)
		{
			int cost = 0;
			for (int i = 0; i < 2; i++) cost += (resources[i] + Mathf.Max(1, s_resourcesPerInfluence[i]) - 1) / Mathf.Max(1, s_resourcesPerInfluence[i]);
			return cost;
		}

		public static int speedUpCost(long seconds)
		{
			return Mathf.Max(1, (int)((seconds + SpeedUpSecondsPerInfluence - 1) / SpeedUpSecondsPerInfluence));
		}

		// Elo: the attacker's new rating after a battle against the defender.
		public static int calcAttackerRating(int attackerRating, int defenderRating, bool win)
		{
			float div = RATING_K_FACTOR_DIV > 0f ? RATING_K_FACTOR_DIV : 400f;
			float expected = 1f / (1f + Mathf.Pow(10f, (defenderRating - attackerRating) / div));
			float delta = win ? RATING_K_FACTOR_WIN * (1f - expected) : -RATING_K_FACTOR_LOSE * expected;
			return Mathf.Max(0, attackerRating + Mathf.RoundToInt(delta));
		}
	}
}
