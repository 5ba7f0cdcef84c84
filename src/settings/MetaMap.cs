using System.Collections.Generic;
using UnityEngine;

namespace settings
{
	// The campaign map from config["metaMap"]: sectors (hex Position), the attack cost per command
	// rank, and the rig challenges. A challenge sector's id is (challenge id << 16) | index, e.g.
	// 65537 is index 1 of challenge 1.
	public class MetaMap : SettingsReader
	{
		public class Sector
		{
			public int Id;
			public Vector2 Position;
		}

		public class Challenge
		{
			public int Id;
			public string Mech;
			public string[] IntroTutorialSequences;
		}

		private static Dictionary<int, Sector> s_sectors = new Dictionary<int, Sector>();
		private static Dictionary<int, Challenge> s_challenges = new Dictionary<int, Challenge>();
		private static List<int[]> s_attackCosts = new List<int[]>();
		private static List<string> s_wonIntros = new List<string>();

		public static void Init(Dictionary<string, object> config)
		{
			Dictionary<string, object> section = getSection(config, "metaMap");
			s_sectors = new Dictionary<int, Sector>();
			foreach (KeyValuePair<string, object> entry in getDict(section, "Sectors"))
			{
				Sector s = new Sector();
				s.Id = int.Parse(entry.Key);
				Vector3 p = getPossibleVector3(pad((Dictionary<string, object>)entry.Value), "Position");
				s.Position = new Vector2(p.x, p.y);
				s_sectors[s.Id] = s;
			}
			s_challenges = new Dictionary<int, Challenge>();
			Dictionary<string, object> challenges = getDict(section, "Challenges");
			if (challenges != null)
			{
				foreach (KeyValuePair<string, object> entry in challenges)
				{
					Dictionary<string, object> data = (Dictionary<string, object>)entry.Value;
					Challenge c = new Challenge();
					c.Id = int.Parse(entry.Key);
					c.Mech = getPossibleString(data, "Mech");
					c.IntroTutorialSequences = getPossibleStringArray(data, "IntroTutorialSequences");
					s_challenges[c.Id] = c;
				}
			}
			s_attackCosts = new List<int[]>();
			foreach (object o in (List<object>)section["AttackCostByRank"])
			{
				Dictionary<string, object> wrap = new Dictionary<string, object>();
				wrap["c"] = o;
				s_attackCosts.Add(getPossibleResources(wrap, "c"));
			}
		}

		public static List<Sector> Sectors
		{
			get { return new List<Sector>(s_sectors.Values); }
		}

		public static Sector getSector(int id)
		{
			Sector s;
			return s_sectors.TryGetValue(id, out s) ? s : null;
		}

		// Cost of an attack at this command rank (the last entry for higher ranks); a copy.
		public static int[] getAttackCost(int commandRank)
		{
			if (s_attackCosts.Count == 0) return new int[3];
			return (int[])s_attackCosts[Mathf.Clamp(commandRank - 1, 0, s_attackCosts.Count - 1)].Clone();
		}

		// The challenge a challenge sector belongs to; null for an ordinary sector.
		public static Challenge activeChallenge(int sectorId)
		{
			Challenge c;
			return sectorId > 0 && s_challenges.TryGetValue(sectorId >> 16, out c) ? c : null;
		}

		public static bool isMechChallenge(int sectorId)
		{
			Challenge c = activeChallenge(sectorId);
			return c != null && !string.IsNullOrEmpty(c.Mech);
		}

		// A sector won in battle: a won rig challenge sector queues its intro sequence (the
		// challenge's IntroTutorialSequences entry of the sector's index), shown back at the base.
		public static void win(int sectorId, int targetUserId, world.Player attacker)
		{
			// A sector won is the tutorial's completed attack.
			attacker.TutorialData.complete((int)Tutorial.eStep.CompleteAttack, true);
			Challenge c = activeChallenge(sectorId);
			if (c == null || c.IntroTutorialSequences == null)
			{
				return;
			}
			int index = (sectorId & 0xFFFF) - 1;
			if (index >= 0 && index < c.IntroTutorialSequences.Length && !string.IsNullOrEmpty(c.IntroTutorialSequences[index]) &&
				!s_wonIntros.Contains(c.IntroTutorialSequences[index]))
			{
				s_wonIntros.Add(c.IntroTutorialSequences[index]);
			}
		}

		// The first intro sequence queued by a challenge win, null if none; taken unless peek.
		public static string wonChallengeIntro(bool peek)
		{
			if (s_wonIntros.Count == 0) return null;
			string sequence = s_wonIntros[0];
			if (!peek) s_wonIntros.RemoveAt(0);
			return sequence;
		}

		// Position is [x, y]: padded to three values for the reader.
		private static Dictionary<string, object> pad(Dictionary<string, object> data)
		{
			Dictionary<string, object> copy = new Dictionary<string, object>(data);
			List<object> p = data.ContainsKey("Position") ? data["Position"] as List<object> : null;
			if (p != null && p.Count == 2) copy["Position"] = new List<object> { p[0], p[1], 0.0 };
			return copy;
		}
	}
}
