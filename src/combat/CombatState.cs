using System.Collections.Generic;
using utils;

namespace combat
{
	// What the next or current combat is about: the statics describe the target and the mode and
	// are set before the combat scene loads (CombatInstance.Attack*, LoadSceneInstance); instance
	// holds the state of one fought combat, from Init (the combat scene's start) to Dispose.
	public class CombatState
	{
		// Live is the fought attack; nothing sets Default, Normal or Attack, so they name it too, and
		// Authority: the fought battle is the authority its replay follows (its mechs supply the
		// damage that the replay syncs to).
		public enum EMode
		{
			Live,
			Replay,
			Scout,
			Visit,
			Authority = Live,
			Default = Live,
			Normal = Live,
			Attack = Live,
		}

		// Extra loot of the combat: ResourceType is a resource index (EResources), or -1 for
		// battle XP.
		public class AdditionalResource
		{
			public int ResourceType;
			public int Amount;
		}

		public enum EPhaseState { Frozen, Active }
		public enum EType { Normal, Arena, AllianceWar_Attack, AllianceWar_CounterAttack }
		// The revenge state of an inbox report ("irs"): FROM_ATTACK an attack that may be revenged,
		// FROM_REVENGE a revenge that may be answered once its cooldown is over, HAVE_REVENGE and
		// HAVE_ATTACK the same two once answered.
		public enum RevengeState { FROM_ATTACK, FROM_REVENGE, HAVE_REVENGE, HAVE_ATTACK }
		public enum AttackerWonState { Unknown, Won, Lost }

		// The targets that the unit's special abilities have already hit, so weapons that target
		// by ability history pick the same ones.
		public class History
		{
			private Dictionary<int, List<int>> m_hits = new Dictionary<int, List<int>>();

			public void addToHistory(int sourceId, int targetId)
			{
				List<int> hits;
				if (!m_hits.TryGetValue(sourceId, out hits))
				{
					hits = new List<int>();
					m_hits[sourceId] = hits;
				}
				if (!hits.Contains(targetId)) hits.Add(targetId);
			}

			public bool targetMatch(int targetId, int sourceId)
			{
				List<int> hits;
				return m_hits.TryGetValue(sourceId, out hits) && hits.Contains(targetId);
			}
		}

		public static CombatState instance = null;

		public static int TargetRating = 0;
		// Where the attack was started from (0: the invasion inbox).
		public static int Source = 0;
		public static int BattleFromRevenge = 0;
		public static int RevengeTransactionKey = 0;
		public static bool Restarting = false;
		public static bool IsAllianceDefenceTest = false;
		public static int ReplaySpeed = 1;
		public static combat.replay.Replay Replay = new combat.replay.Replay();
		public static EPhaseState PhaseState = EPhaseState.Frozen;
		public static EType Type = EType.Normal;
		public static AttackerWonState AttackerWon = AttackerWonState.Unknown;
		// A battle against a scripted base with no player behind it (tutorial, levels).
		public static bool Bot = false;
		public static settings.Tutorial.InitialTarget TutorialTarget = null;
		// The mechs the player took into the battle, their mech data before it (restored when the
		// battle is not kept), the reinforcement state of each (in the order of Mechs) and the
		// signature of the attack the server handed out.
		public static List<world.Mech> Mechs = new List<world.Mech>();
		public static object StartingMechData = null;
		public static List<object> ReinforcementState = new List<object>();
		public static string SigId = null;
		// The target's alliance, null when the target is in none.
		public static world.alliance.AllianceInfo TargetAllianceInfo = null;
		// Where the player is outside of battle: 0 the home base (set on entering the world).
		public static int Location = 0;
		// Saved on leaving the base, for the analytics of a battle that destroys the power building:
		// whether the power building (support01) stands built, and the size of its power queue.
		public static bool HasPowerBuilding = false;
		public static int PowerQueueSize = 0;

		public bool MainHullDestroyed = false;
		public bool AttackStarted = false;
		public History AbilityHistory = new History();
		// Mech id to the server time its deployment ends; negative when a power cell was used.
		public Dictionary<string, long> DeployTimes = new Dictionary<string, long>();
		public CombatResources CombatResources = new CombatResources();
		public float BattlePoints = 0.0f;
		public int MaxBattlePoints = 0;
		public List<string> PowersUsed = new List<string>();
		// The ids of the enemy structures destroyed, in order.
		public List<int> ObjectsKilled = new List<int>();
		public int UnitScore = 0;
		// The shared chance (times each drop's percent) that a destroyed structure drops a pickup.
		public float CreateChance = 1.0f;
		// A ready power (the magnetic rift) pushes units around, so units need collision modules.
		public bool RequiresCollision = false;

		public static EMode Mode = EMode.Live;
		public static int TargetUserId = 0;
		public static string TargetUserName = null;
		public static int TargetCommandRank = 0;
		// The meta map sector fought over; -1 when the combat is not a sector's.
		public static int MetaSectorId = -1;
		// Server time (seconds) at which the current combat started.
		public static long StartSeconds = 0;

		private long m_endSeconds = 0;
		private List<AdditionalResource> m_additionalResources = new List<AdditionalResource>();

		public static void Init()
		{
			instance = new CombatState();
			Mechs = new List<world.Mech>();
			ReinforcementState = new List<object>();
			StartSeconds = TimeUtils.getServerTime();
			PhaseState = EPhaseState.Frozen;
			if (Mode != EMode.Replay)
			{
				Replay = new combat.replay.Replay();
			}
			world.Player player = world.Player.getPlayer(world.UserSerialization.ELocation.Home);
			instance.RequiresCollision = player != null && player.PowersData.requiresCollision();
			// The loot on offer: a bot's by the target's rank, a player's a share of what it holds.
			settings.BalanceSettings.Seed seed = new settings.BalanceSettings.Seed();
			Dictionary<string, object> target = world.UserSerialization.GetPlayerBlob(world.UserSerialization.ELocation.Away) as Dictionary<string, object>;
			seed.Resources = target != null ? settings.SettingsReader.getPossibleIntArray(target, "resources") : null;
			instance.CombatResources.Init(TargetCommandRank, seed, Bot, Type == EType.Arena);
			int[] caps;
			settings.Settings.getResourceCaps(out caps, out instance.MaxBattlePoints);
			CombatDispatcher.instance.OnUnitKilled += instance.onUnitKilled;
			CombatDispatcher.instance.OnGainXP += instance.onGainXP;
		}

		public static void Dispose()
		{
			if (instance != null)
			{
				CombatDispatcher.instance.OnUnitKilled -= instance.onUnitKilled;
				CombatDispatcher.instance.OnGainXP -= instance.onGainXP;
			}
			instance = null;
			Restarting = false;
			IsAllianceDefenceTest = false;
			BattleFromRevenge = 0;
			RevengeTransactionKey = 0;
			Bot = false;
		}

		public static bool ScoutMode()
		{
			return Mode == EMode.Scout;
		}

		public static string getMusic()
		{
			return Type == EType.Arena ? "arenaMusic" : "combatMusic";
		}

		// A lost tutorial battle is fought again.
		public static bool shouldRestartCombat()
		{
			return TutorialTarget != null;
		}

		// Attacks on the player's own base and alliance defence tests keep nothing of the battle.
		public static bool shouldStoreState()
		{
			return !IsAllianceDefenceTest && TargetUserId != net.CYTATEC.instance.getUserId();
		}

		public void attackStarted()
		{
			AttackStarted = true;
		}

		// The share of the enemy structures destroyed, 0 to 1.
		public float DamagePercent
		{
			get
			{
				int total = NumObjects;
				return total > 0 ? (float)ObjectsKilled.Count / total : 0.0f;
			}
		}

		public float DamagePercentForShieldStrength
		{
			get { return DamagePercent; }
		}

		// The enemy structures of the battle (walls aside): those destroyed and those standing.
		public int NumObjects
		{
			get
			{
				int n = ObjectsKilled.Count;
				foreach (UnityEngine.GameObject obj in Engine.ObjectManager.instance.CopyEnemyUnits())
				{
					int id = obj.GetInstanceID();
					Engine.ObjectManager.Entry entry = Engine.ObjectManager.instance.getEntry(id);
					if (entry != null && entry.unitAi is EnemyStructureAI && !(entry.unitAi is EnemyWallAI) && !ObjectsKilled.Contains(id))
					{
						n++;
					}
				}
				return n;
			}
		}

		private void onUnitKilled(object data)
		{
			CombatDispatcher.UnitKilledData killed = data as CombatDispatcher.UnitKilledData;
			if (killed != null) UnityEngine.Debug.Log("[combat] " + (killed.type ?? "mech") + " " + Engine.ObjectManager.instance.getGameId(killed.id) + " destroyed");
			// Walls are not among the structures the damage counts (NumObjects).
			Engine.ObjectManager.Entry entry = killed != null ? Engine.ObjectManager.instance.getEntry(killed.id) : null;
			if (killed == null || !killed.tally || (entry != null && entry.unitAi is EnemyWallAI))
			{
				return;
			}
			if (!ObjectsKilled.Contains(killed.id))
			{
				// Each structure that falls hands over its share of the loot.
				CombatResources.addAttackerLoot(1.0f / NumObjects);
				ObjectsKilled.Add(killed.id);
			}
			if (killed.type != null && killed.type.StartsWith("MainHull"))
			{
				MainHullDestroyed = true;
			}
		}

		private void onGainXP(string template, int xp)
		{
			BattlePoints += xp;
		}

		// The combat is over: its end time is what the session length is measured to.
		public void complete()
		{
			m_endSeconds = TimeUtils.getServerTime();
		}

		// Server time (seconds) at which the combat ended; the start time until it has.
		public long EndSeconds
		{
			get { return m_endSeconds > 0 ? m_endSeconds : StartSeconds; }
		}

		public List<AdditionalResource> AdditionalResources
		{
			get { return m_additionalResources; }
		}
	}
}
