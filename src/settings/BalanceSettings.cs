using System.Collections.Generic;
using UnityEngine;

namespace settings
{
	// Loot and research balance from config["balance"]; the *_MULTIPLIER and *_TIMEOUT values come
	// from the session payload (InitCYTATEC).
	public class BalanceSettings : SettingsReader
	{
		public class Level
		{
			public long UpgradeTime;
		}

		// A component slot of a mech (Weapon, Ability, Frame, Core): unlock cost and time, then
		// one entry per upgrade level.
		public class LoadoutSlot
		{
			public string Name;
			public int RequiredXP;
			public long UpgradeTime;
			public Level[] Levels;
		}

		public class Certificate
		{
			public string CertType;
			public int RequiredXP;
		}

		public class MechSlot
		{
			public int RequiredXP;
		}

		// What a battle can loot: the defender's resources, or null for a computer base, whose loot
		// comes from LootByRank.
		public class Seed
		{
			public int[] Resources;
		}

		public static float PVP_LOOT_MULTIPLIER = 1f;
		public static float PVE_LOOT_MULTIPLIER = 1f;
		public static int ARENA_TIMEOUT;
		public static int ENEMY_TIMEOUT;

		public static MechSlot[] MechSlots;
		public static MechSlot[] ReinforcementSlots;

		private static Dictionary<string, LoadoutSlot> s_loadoutSlots;
		private static List<int[]> s_lootByRank;
		private static List<int[]> s_commandRankCost;
		private static float[] s_pvpLootPercent;
		private static float s_arenaLootMultiplier;
		private static float[] s_arenaXPMultipliers;

		public static void Init(Dictionary<string, object> config)
		{
			Dictionary<string, object> section = getSection(config, "balance");
			s_lootByRank = new List<int[]>();
			foreach (object o in (List<object>)section["LootByRank"])
			{
				Dictionary<string, object> wrap = new Dictionary<string, object>();
				wrap["r"] = o;
				s_lootByRank.Add(getPossibleResources(wrap, "r"));
			}
			s_commandRankCost = new List<int[]>();
			foreach (object o in (List<object>)section["CommandRankCost"])
			{
				Dictionary<string, object> wrap = new Dictionary<string, object>();
				wrap["r"] = o;
				s_commandRankCost.Add(getPossibleResources(wrap, "r"));
			}
			s_pvpLootPercent = getPossibleFloatArray(section, "PvpLootPercent") ?? new float[3];
			s_arenaLootMultiplier = getPossibleFloat(section, "ArenaLootMultiplier");
			s_arenaXPMultipliers = getPossibleFloatArray(section, "ArenaBattleXPMultiplierByRank") ?? new float[0];
			MechSlots = readMechSlots(section, "MechSlots");
			ReinforcementSlots = readMechSlots(section, "ReinforcementSlots");
			s_loadoutSlots = new Dictionary<string, LoadoutSlot>();
			Dictionary<string, object> slots = getDict(section, "LoadoutSlots");
			if (slots != null)
			{
				foreach (KeyValuePair<string, object> entry in slots)
				{
					Dictionary<string, object> data = (Dictionary<string, object>)entry.Value;
					LoadoutSlot slot = new LoadoutSlot();
					slot.Name = entry.Key;
					slot.RequiredXP = getPossibleInt(data, "RequiredXP");
					slot.UpgradeTime = getPossibleInt(data, "UpgradeTime");
					int[] times = getPossibleIntArray(data, "LevelUpgradeTimes") ?? new int[0];
					slot.Levels = new Level[times.Length];
					for (int i = 0; i < times.Length; i++)
					{
						slot.Levels[i] = new Level();
						slot.Levels[i].UpgradeTime = times[i];
					}
					s_loadoutSlots[entry.Key] = slot;
				}
			}
		}

		public static LoadoutSlot getLoadoutSlot(string name)
		{
			LoadoutSlot slot;
			return s_loadoutSlots != null && s_loadoutSlots.TryGetValue(name, out slot) ? slot : null;
		}

		// Loot on offer in a battle, per resource: a share (PvpLootPercent) of the defender's
		// resources times PVP_LOOT_MULTIPLIER, or for a bot or computer base the amount for the
		// target's command rank times PVE_LOOT_MULTIPLIER; arena battles scale by ArenaLootMultiplier.
		public static int[] calculateLoot(int targetCommandRank, Seed seed, bool bot, bool isArena)
		{
			int[] loot = new int[3];
			if (seed != null && seed.Resources != null && !bot)
			{
				for (int i = 0; i < 3 && i < seed.Resources.Length; i++)
				{
					float percent = i < s_pvpLootPercent.Length ? s_pvpLootPercent[i] : 0f;
					loot[i] = Mathf.FloorToInt(seed.Resources[i] * percent * PVP_LOOT_MULTIPLIER);
				}
			}
			else if (s_lootByRank != null && s_lootByRank.Count > 0)
			{
				int[] rankLoot = s_lootByRank[Mathf.Clamp(targetCommandRank - 1, 0, s_lootByRank.Count - 1)];
				for (int i = 0; i < 3; i++)
				{
					loot[i] = Mathf.FloorToInt(rankLoot[i] * PVE_LOOT_MULTIPLIER);
				}
			}
			if (isArena)
			{
				for (int i = 0; i < 3; i++)
				{
					loot[i] = Mathf.FloorToInt(loot[i] * s_arenaLootMultiplier);
				}
			}
			return loot;
		}

		// What raising the command rank from commandRank to the next costs (plasma, credit,
		// influence); null at the highest rank.
		public static int[] getCommandRankCost(int commandRank)
		{
			if (s_commandRankCost == null || commandRank < 1 || commandRank > s_commandRankCost.Count) return null;
			return (int[])s_commandRankCost[commandRank - 1].Clone();
		}

		// Battle XP multiplier of an arena battle for a player of this command rank (the last entry
		// for higher ranks; 1 with none).
		public static float getArenaBattleXPMultiplier(int commandRank, world.UserSerialization.ELocation location)
		{
			if (s_arenaXPMultipliers == null || s_arenaXPMultipliers.Length == 0) return 1f;
			return s_arenaXPMultipliers[Mathf.Clamp(commandRank - 1, 0, s_arenaXPMultipliers.Length - 1)];
		}

		private static MechSlot[] readMechSlots(Dictionary<string, object> section, string key)
		{
			List<object> list = section.ContainsKey(key) ? section[key] as List<object> : null;
			MechSlot[] slots = new MechSlot[list == null ? 0 : list.Count];
			for (int i = 0; i < slots.Length; i++)
			{
				slots[i] = new MechSlot();
				slots[i].RequiredXP = getPossibleInt((Dictionary<string, object>)list[i], "RequiredXP");
			}
			return slots;
		}
	}
}
