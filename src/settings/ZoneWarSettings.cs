/*
 * Loads zone war timing, scoring factors and the hex grid from the "zoneWar" config section into
 * static fields, and scores hexes from live zone war state. Init allocates a MapSize by MapSize
 * grid, then writes each configured victory point value to its hex and to the mirrored hex.
 * VictoryAmount and CounterAmount collect defensive scores for the relevant ids on a hex, pass
 * them to victoryPoints and floor the result.
 */
using utils;
using System;
using System.Collections.Generic;
using UnityEngine;
using world;
using rendering;

namespace settings
{
	public class ZoneWarSettings : SettingsReader
	{
		public class Hex
		{
			public int VictoryPoints;
		}

		public const string ATTACKER_ID = "zwid";
		public const string TARGET_ID = "zwtid";
	    public const string ATTACK_LOCATION = "zwcpos";
        public const string ATTACK_RESULT = "zw_r";
		public const string ZONE_WAR_MESSAGE_SIGNAL = "zw_signal";

		public static Hex[,] Hexes;
		public static int PlayerTurnsPerRound;
		public static int RoundsPerGame;
		public static int MapSize;
		public static int ScheduleDay;
		public static int ScheduleSeconds;
		public static int LobbySeconds;
		public static int ActiveSeconds;
		public static int PlacementSeconds;
		public static float CounterAttackPercent;
		public static float PointFactor;
		public static float FactorMultiplier;
		public static float CounterAttackMultiplier;

		public static void Init( Dictionary<string, object> config )
		{
			if (!config.ContainsKey("zoneWar"))
			{
				Logger.Crash("config does not contain zoneWar data");
			}
			// From here on, config refers only to the zoneWar section.
			config = config["zoneWar"] as Dictionary<string, object>;
			PlayerTurnsPerRound = getPossibleInt( config, "PlayerTurnsPerRound" );
			RoundsPerGame = getPossibleInt( config, "RoundsPerGame" );
			MapSize = getPossibleInt( config, "MapSize" );
			ScheduleDay = getPossibleInt( config, "ScheduleDay" );
			ScheduleSeconds = getPossibleInt( config, "ScheduleSeconds" );
			LobbySeconds = getPossibleInt( config, "LobbySeconds" );
			ActiveSeconds = getPossibleInt( config, "ActiveSeconds" );
			PlacementSeconds = getPossibleInt( config, "PlacementSeconds" );
			CounterAttackPercent = getPossibleFloat( config, "CounterAttackPercent" );
			PointFactor = getPossibleFloat( config, "PointFactor" );
			FactorMultiplier = getPossibleFloat( config, "FactorMultiplier" );
			CounterAttackMultiplier = getPossibleFloat( config, "CounterAttackMultiplier" );
			Hexes = new Hex[ MapSize, MapSize ];
			// Every hex starts with VictoryPoints 0, so a hex absent from the list scores nothing
			// unless a mirror writes to it.
			for (int y=0; y<MapSize; y++)
			{
				for (int x=0; x<MapSize; x++)
				{
					Hexes[ x, y ] = new Hex();
				}
			}
			List<object> hexes = config["Hexes"] as List<object>;
			foreach (object HexObject in hexes)
			{
				Dictionary<string, object> HexData = HexObject as Dictionary<string, object>;
				// Pos[0] is x and Pos[1] is y, matching Hexes[x, y].
				int[] Pos = getPossibleIntArray( HexData, "Pos" );
				int VictoryPoints = getPossibleInt( HexData, "VictoryPoints" );
				Hexes[ Pos[0], Pos[1] ].VictoryPoints = VictoryPoints;

				// Each configured hex also sets its mirror, so one half of the map is enough in
				// config; when entries overlap, the later one wins.
				Vector2 mirrorPos = zonewar.ZoneWarMap.getMirroredPosition(new Vector2(Pos[0], Pos[1]));
				Hexes[(int)mirrorPos.x, (int)mirrorPos.y].VictoryPoints = VictoryPoints;
			}
		}

		/// <summary>
		/// Indexed as [x, y]; coordinates outside 0 to MapSize-1 throw.
		/// </summary>
		public static Hex getHex(int x, int y)
		{
			return Hexes[x, y];
		}

		/// <summary>
		/// Zero when the hex has no owner; otherwise victoryPoints over the defensive scores of the
		/// ids that getAttackers lists for the owner, times CounterAttackMultiplier, floored.
		/// </summary>
		public static int CounterAmount(int x, int y)
		{
			float amount = 0f;

			zonewar.ZoneWarHexState hexState = zonewar.ZoneWarManager.Instance.State.HexStates(x, y);

			string owningAlliance = hexState.getOwningAlliance();
			if (owningAlliance != null)
			{
				List<int> defenses = new List<int>();
				List<int> attackerIds = hexState.getAttackers(owningAlliance);

				foreach (int id in attackerIds)
				{
					int defenseScore = zonewar.ZoneWarManager.Instance.State.getDefensiveScore(id);
					defenses.Add( defenseScore );
				}

				amount = victoryPoints( defenses );

				amount *= CounterAttackMultiplier;
			}

			return Mathf.FloorToInt(amount);
		}
		
		/// <summary>
		/// Same scoring as CounterAmount, but over the owning alliance's own members and without
		/// the multiplier.
		/// </summary>
		public static int VictoryAmount(int x, int y)
		{
			float amount = 0f;
			zonewar.ZoneWarHexState hexState = zonewar.ZoneWarManager.Instance.State.HexStates(x, y);

			string owningAlliance =  hexState.getOwningAlliance();
            if (owningAlliance != null)
            {
                List<int> defenses = new List<int>();
                foreach (int id in hexState.Members[ owningAlliance ])
                {
					int defenseScore = zonewar.ZoneWarManager.Instance.State.getDefensiveScore(id);
                    defenses.Add( defenseScore );
                }

                amount = victoryPoints( defenses );
            }
			
			return Mathf.FloorToInt(amount);
		}

		/// <summary>
		/// The count of scores times the lowest score times PointFactor and FactorMultiplier;
		/// scores 40, 25 and 60 with factors 0.5 and 2 give 3 × 25 × 0.5 × 2 = 75. An empty list
		/// gives 0 because the count is 0.
		/// </summary>
		static float victoryPoints(List<int> defenseScores)
		{
			int lowest = Int32.MaxValue;
			foreach(int element in defenseScores)
			{
				if(element < lowest)
				{
					lowest = element;
				}
			}

			float score = defenseScores.Count;
			score *= lowest;
			score *= PointFactor;
			score *= FactorMultiplier;

			return score;
		}
		
	}
}
