/*
 * Picks a combat target for a unit and records the outcome of a finished battle. getTarget filters
 * candidate GameObjects by range and by the unit AI's own validation, fills the shared static
 * Targets list, sorts it with a comparer chosen from the weapon template flags, and returns the
 * first id. Smaller helpers compute steering force, turning and a randomized hit point.
 * CombatComplete.save applies rewards, rating, tutorial and meta-map progress to the home player,
 * then sends a server batch whose completion sets Complete. Its static result fields keep their
 * values until dispose, which expects Merit to have been set by save, tutorialLose or noSave.
 */
using UnityEngine;
using System.Collections.Generic;
using Engine;

namespace combat
{
	public class CombatUtils
	{
        /// <summary>
        /// Sentinel returned by getTarget when the source store is missing or no candidate survives
        /// filtering; int.MinValue keeps it apart from ordinary instance ids.
        /// </summary>
        public const int INVALID_ID = int.MinValue;
		/// <summary>
		/// Scaling a vector component-wise by (1, 0, 1) zeroes its height and keeps x and z.
		/// </summary>
		public static Vector3 GROUND_CLAMP = new Vector3( 1.0f, 0.0f, 1.0f );
        
        /// <summary>
        /// Shared scratch list reused by every getTarget call and cleared at its start, so it only
        /// ever holds the candidates of the most recent call.
        /// </summary>
        private static List<Target> Targets = new List<Target>(64);

        /// <summary>
        /// Success outranks Acceptable under TargetBasicComparer; Failure candidates are never
        /// added to Targets.
        /// </summary>
        public enum ValidateResult { Success, Acceptable, Failure }
        public enum ValidateType { New, Existing }

        /// <summary>
        /// One candidate per valid unit. health is not always a real hit-point value: depending on
        /// the weapon flags, getTarget may fill it with a ranking key instead (float.MaxValue for
        /// non-players, or 1/0 for an ability-history match), and it stays 0 when no branch sets
        /// it.
        /// </summary>
        private class Target
        {
            public int id;
            public ValidateResult result;
            public float distance;
            public float angle;
            public float health;
            public bool hasWeapon;
            public bool isSpawner;
            public bool isWall;
            public bool isStructure;
        }

        /// <summary>
        /// Lowest health first, with ties broken by nearer distance. Because getTarget gives
        /// non-player units float.MaxValue health in the sniper/lowest-health path, player units
        /// sort ahead of them.
        /// </summary>
        private class TargetLowestHealthComparer : IComparer<Target>
        {
            public int Compare( Target t1, Target t2 )
            {
                if( t1.health < t2.health ) return -1;
                if( t1.health > t2.health ) return 1;
                if( t1.distance < t2.distance ) return -1;
                if( t1.distance > t2.distance ) return 1;
                return 0;
            }
        }

        /// <summary>
        /// Highest health first, then nearest. In the ability-history path health is 1 for targets
        /// matched by AbilityHistory.targetMatch and 0 otherwise, so matched targets come first.
        /// </summary>
        private class TargetAbilityHistoryComparer : IComparer<Target>
        {
            public int Compare( Target t1, Target t2 )
            {
                if( t1.health > t2.health ) return -1;
                if( t1.health < t2.health ) return 1;
                if( t1.distance < t2.distance ) return -1;
                if( t1.distance > t2.distance ) return 1;
                return 0;
            }
        }

        /// <summary>
        /// Success results come ahead of Acceptable ones; within the same result the nearer target
        /// wins.
        /// </summary>
        private class TargetBasicComparer : IComparer<Target>
        {
            public int Compare( Target t1, Target t2 )
            {
                if( t1.result != t2.result )
                {
                    if( t1.result == ValidateResult.Success ) return -1;
                    return 1;
                }
                if( t1.distance < t2.distance ) return -1;
                if( t1.distance > t2.distance ) return 1;
                return 0;
            }
        }

        /// <summary>
        /// Non-walls sort before walls. Otherwise the distance difference is rounded to an int: for
        /// 3.2 against 3.6 the result is RoundToInt(-0.4) = 0, so the two count as equal.
        /// </summary>
        private class TargetClosestNonWallComparer : IComparer<Target>
        {
            public int Compare( Target t1, Target t2 )
            {
                int rval = 0;

                if( compareWalls( t1, t2, ref rval ) ) return rval;
                return Mathf.RoundToInt( t1.distance - t2.distance );
            }
        }

        private class TargetAngleComparer : IComparer<Target>
        {
            public int Compare( Target t1, Target t2 )
            {
                int rval = 0;

                // When both targets are walls, their health decides the order, lower first, and
                // none of the later keys are consulted.
                if( t1.isWall && t2.isWall ) return (int)(t1.health - t2.health );
                if( compareWalls( t1, t2, ref rval ) ) return rval;
                if( compareWeapons( t1, t2, ref rval ) ) return rval;
                if( compareSpawners( t1, t2, ref rval ) ) return rval;
                if( compareDistance( t1, t2, ref rval ) ) return rval;
                return 0;
            }
        }

        /// <summary>
        /// Structures and walls together come before ordinary units. After that, armed targets come
        /// before unarmed ones, then spawners, then nearer ones, then those more directly ahead.
        /// </summary>
        private class TargetStructureComparer : IComparer<Target>
        {
            public int Compare( Target t1, Target t2 )
            {
                int rval = 0;

                bool structureOrWall1 = t1.isStructure || t1.isWall;
                bool structureOrWall2 = t2.isStructure || t2.isWall;

                if( structureOrWall1 != structureOrWall2 )
                {
                    if( structureOrWall1 ) return -1;
                    return 1;
                }

                if( compareWeapons( t1, t2, ref rval ) ) return rval;
                if( compareSpawners( t1, t2, ref rval ) ) return rval;
                if( compareDistance( t1, t2, ref rval ) ) return rval;
                return 0;
            }
        }
        
        /// <summary>
        /// Order of keys: non-walls first, then units over structures (checked only when t1 has a
        /// weapon), then armed, then spawners, then distance and angle.
        /// </summary>
        private class TargetUnitComparer : IComparer<Target>
		{
			public int Compare( Target t1, Target t2 )
            {
                int rval = 0;

                if( compareWalls( t1, t2, ref rval ) ) return rval;
                if( compareUnitsOverStructures( t1, t2, ref rval ) ) return rval;
                if( compareWeapons( t1, t2, ref rval ) ) return rval;
                if( compareSpawners( t1, t2, ref rval ) ) return rval;
                if( compareDistance( t1, t2, ref rval ) ) return rval;
                return 0;
            }
		}

        private class TargetSniperComparer : IComparer<Target>
        {
            public int Compare( Target t1, Target t2 )
            {
                int rval = 0;

                if( compareWalls( t1, t2, ref rval ) ) return rval;
                if( compareUnitsOverStructures( t1, t2, ref rval ) ) return rval;
                // Between two non-structures with different health, the one with more health sorts
                // first.
                if( !t1.isStructure && !t2.isStructure && t1.health != t2.health ) return (int)(t2.health - t1.health);
                if( compareWeapons( t1, t2, ref rval ) ) return rval;
                if( compareSpawners( t1, t2, ref rval ) ) return rval;
                if( compareDistance( t1, t2, ref rval ) ) return rval;
                return 0;
            }
        }

        /// <summary>
        /// Acts only when t1 has a weapon and exactly one of the pair is a structure. The
        /// non-structure then sorts first; in every other case the helper reports no decision.
        /// </summary>
        private static bool compareUnitsOverStructures( Target t1, Target t2, ref int result )
        {
            if( t1.hasWeapon && t1.isStructure != t2.isStructure )
            {
                if( t1.isStructure && !t2.isStructure )
                {
                    result = 1;
                    return true;
                }
                else
                {
                    result = -1;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Each compare helper returns true when it has settled the order, writing -1 or 1 into
        /// result; false means the caller should move on to its next key. Here, non-walls come
        /// before walls.
        /// </summary>
        private static bool compareWalls( Target t1, Target t2, ref int result )
        {
            if( t1.isWall != t2.isWall )
            {
                if( !t1.isWall && t2.isWall )
                {
                    result = -1;
                    return true;
                }
                else
                {
                    result = 1;
                    return true;
                }
            }

            return false;
        }
        
        /// <summary>
        /// Spawners come before non-spawners.
        /// </summary>
        private static bool compareSpawners( Target t1, Target t2, ref int result )
        {
            if( t1.isSpawner != t2.isSpawner )
            {
                if( t1.isSpawner && !t2.isSpawner )
                {
                    result = -1;
                    return true;
                }
                else
                {
                    result = 1;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Armed targets come before unarmed ones; the armed test comes from hasWeapon.
        /// </summary>
        private static bool compareWeapons( Target t1, Target t2, ref int result )
        {
            if( t1.hasWeapon != t2.hasWeapon )
            {
                if( t1.hasWeapon && !t2.hasWeapon )
                {
                    result = -1;
                    return true;
                }
                else
                {
                    result = 1;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Nearer first. At equal distance, the larger angle comes first; the angle is a dot
        /// product with the source's forward vector, so a target straight ahead (1) beats one
        /// behind (-1).
        /// </summary>
        private static bool compareDistance( Target t1, Target t2, ref int result )
        {
            if( t1.distance < t2.distance ) { result = -1; return true; }
            if( t1.distance > t2.distance ) { result = 1; return true; }
            if( t1.angle > t2.angle ) { result = -1; return true; }
            if( t1.angle < t2.angle ) { result = 1; return true; }
            return false;
        }

        /// <summary>
        /// Returns the instance id of the best target among units for the unit sourceId, or
        /// INVALID_ID. Candidates must be alive, have a store, lie within TargetAquireRange
        /// measured edge to edge from the search position, and pass validateTarget. Targets is
        /// static, so calls must not overlap.
        /// </summary>
        public static int getTarget( int sourceId, List<GameObject> units ) 
		{
			ObjectManager.Store src = ObjectManager.instance.getStore ( sourceId );

            if( src != null )
            {
                Targets.Clear();

                WeaponTemplate weaponTemplate = src.unitAi.Weapon.Template;
                float targetAquireRange = src.unitAi.TargetAquireRange;
                bool useAngle = src.unitAi.UseAngleForTargeting;

                // TargetLowestHealth shares the sniper health-filling path below, even though it
                // is sorted with its own comparer.
                bool sniper = (weaponTemplate.TargetSniper || weaponTemplate.TargetLowestHealth);

                bool abilityHistory = weaponTemplate.TargetAbilityHistory;

                bool wallTarget = weaponTemplate.CanTargetWalls;

                bool playerTurret = false;
                
                // True only when the source is the player. It gates both the wall filter and the
                // health-key branches further down.
                bool useAngleForTargeting = ( src.unitAi is PlayerAI ); // only matters for player

                // The search position can differ from src.position. The ref argument lets the AI
                // report that the source is a player turret, which changes the distance used for
                // sorting below.
                Vector3 targetSearchPosition = src.unitAi.TargetAquirePosition( src, ref playerTurret );
                Vector3 weaponStartPosition = src.position;

                // The current target is remembered so that, in the angle path, it can be pinned to
                // the front of the distance ordering.
                int srcTargetId = src.unitAi.Target;

                foreach ( GameObject aUnit in units )
                {
                    int iid = aUnit.GetInstanceID();

                    if( ObjectManager.instance.destroyed( iid ) ) 
                        continue;
                    
                    ObjectManager.Store iuStore = ObjectManager.instance.getStore( iid );

                    if( iuStore != null )
                    {
                        bool isWall = iuStore.unitAi is EnemyWallAI;

                        // Walls are dropped only for a player source whose weapon cannot target
                        // walls; other sources keep them as candidates.
                        if( isWall && useAngleForTargeting && !wallTarget ) continue;

                        Vector3 ipos = iuStore.position;
                        ipos -= targetSearchPosition;
					    ipos.y = 0.0f;
					    float dist = ipos.magnitude;

                        // Subtracting both radii makes dist the gap between the two edges; it
                        // becomes negative when the bodies overlap, and such a unit still passes
                        // the range check.
                        float radiusDist = src.radius + iuStore.radius;
                        dist -= radiusDist;

					    if( dist < targetAquireRange )
					    {
                            ValidateResult result = src.unitAi.validateTarget( targetSearchPosition, iid, src, iuStore, ValidateType.New );

                            if( result != ValidateResult.Failure )
                            {
                                Target target = new Target();
                                target.id = iid;
                                target.result = result;
                                target.hasWeapon = hasWeapon( iuStore, iid );
                                target.isWall = isWall;
                                target.isStructure = iuStore.unitAi is EnemyStructureAI;

                                if( useAngle )
                                {
                                    // Compresses distances beyond 5 into coarse bands so that
                                    // nearby units compete mainly on the later keys. For example,
                                    // 17 becomes 5 + 3 = 8 and 6 becomes 5 + 1 = 6.
                                    if( dist > 5.0f ) dist = 5 + (int)(dist / 5.0f );                                
                    
                                    if( isWall || sniper )
                                        target.health = iuStore.unitAi.CurrentHealth;
							
								    ipos.Normalize();
								    // ipos is already flattened, so this measures only horizontal
								    // alignment with the facing.
								    target.angle = Vector3.Dot( ipos, src.forward );
                                    target.isSpawner = iuStore.unitAi is SpawnerAI;

                                    // Forcing distance 0 keeps the current target at the front of
                                    // distance-based sorts unless one of the earlier keys (wall,
                                    // weapon, spawner) overrules it.
                                    if( srcTargetId == iid ) 
                                    { 
                                        dist = 0; 
                                        target.angle = 0; 
                                    }
                                }
                                else if( playerTurret )
                                {
                                    // For a turret, the range check still used the search
                                    // position, but the sort distance is re-measured from the
                                    // source's own position, again edge to edge.
                                    ipos = iuStore.position;
							        ipos -= weaponStartPosition;
							        ipos.y = 0.0f;
							        dist = ipos.magnitude;	

                                    dist -= radiusDist;
                                }

                                if( !useAngleForTargeting )
                                {
                                    if( sniper )
                                    {
                                        if( iuStore.unitAi is PlayerAI )
                                            target.health = iuStore.unitAi.CurrentHealth;
                                        else
                                            target.health = float.MaxValue;
                                    }
                                    else if( abilityHistory )
                                    {
                                        if( CombatState.instance.AbilityHistory.targetMatch( iid, sourceId )  )
                                            target.health = 1;
                                        else 
                                            target.health = 0;
                                    }
                                }

                                target.distance = dist;

                                Targets.Add( target );
                            }
					    }
				    }
                }

                int cnt = Targets.Count;

                if( cnt > 0 )
                {
                    // A single candidate needs no sort. Otherwise the first matching flag in this
                    // chain wins, so, for example, TargetStructure takes precedence over
                    // TargetSniper.
                    if( cnt > 1 )
                    {
                        if( src.unitAi.Weapon.Template.TargetStructure )
                        {
                            Targets.Sort( new TargetStructureComparer() );
                        }
                        else if( src.unitAi.Weapon.Template.TargetUnit )
                        {
                            Targets.Sort( new TargetUnitComparer() );
                        }
                        else if( src.unitAi.Weapon.Template.TargetSniper )
                        {
                            Targets.Sort( new TargetSniperComparer() );
                        }
                        else if( src.unitAi.Weapon.Template.TargetClosestNonWall )
                        {
                            Targets.Sort( new TargetClosestNonWallComparer() );
                        }
                        else if( src.unitAi.Weapon.Template.TargetLowestHealth )
                        {
                            Targets.Sort( new TargetLowestHealthComparer() );
                        }
                        else if( src.unitAi.Weapon.Template.TargetAbilityHistory )
                        {
                            Targets.Sort( new TargetAbilityHistoryComparer() );
                        }
                        else if( src.unitAi.UseAngleForTargeting )
                        {
                            Targets.Sort( new TargetAngleComparer() );
                        }
                        else
                        {
                            Targets.Sort( new TargetBasicComparer() );
                        }
                    }

                    return Targets[0].id;
                }
            }

            return INVALID_ID;
        }

        /// <summary>
        /// A unit counts as armed when its AI has a weapon and ObjectManager does not report it as
        /// inactive.
        /// </summary>
        private static bool hasWeapon( ObjectManager.Store store, int id )
        {
            if( store.unitAi.Weapon != null && !ObjectManager.instance.isInactive( id ) )
                return true;

            return false;
        }

		/// <summary>
		/// Horizontal steering force toward dest with magnitude 2 × Acceleration. Within 0.1 units
		/// of dest it returns zero, which avoids normalizing a near-zero vector.
		/// </summary>
		public static Vector3 getForce( ObjectManager.Store store, Vector3 dest ) 
		{			
			Vector3 force = dest;
			force -= store.position;
			force.y = 0.0f;

			if( Mathf.Abs( force.magnitude ) > 0.1f ) 
			{
				force.Normalize();
				force *= store.locomotor.Acceleration * 2.0f;
				return force;
			}
			return Vector3.zero;
		}

        /// <summary>
        /// Turns the base rotation toward the current target by at most TimeDelta × RotateSpeed
        /// degrees; with speed 180 and a delta of 0.05 that is 9 degrees. It returns
        /// Quaternion.identity when there is no target store or the remaining angle is 0.01 degrees
        /// or less.
        /// </summary>
        public static Quaternion getFacing( ObjectManager.Store store )
        {
            ObjectManager.Store target = ObjectManager.instance.getStore( store.unitAi.Target );

            if( target != null )
            {
                Vector3 delta = target.position;
                delta -= store.position;
                Quaternion baseRotation = store.baseRotation;
                Quaternion dest = Quaternion.LookRotation( delta );

                if( Mathf.Abs( Quaternion.Angle( baseRotation, dest ) ) > 0.01f )
                {
                    float speed = store.locomotor.RotateSpeed;
                    return Quaternion.RotateTowards( baseRotation, dest, world.AIProcess.TimeDelta * speed );
                }
            }

            return Quaternion.identity;
        }

        public static Vector3 getPointOnTarget( ObjectManager.Entry owner, ObjectManager.Entry target )
		{
			// get the direction
			Vector3 pos = target.transform.position;
			// The direction keeps its vertical component, so it is a 3D unit vector from owner to
			// target.
			pos -= owner.transform.position;
			pos.Normalize();
			
			// get the bounds of the unit
			float yBounds = target.unitAi.Bounds.y;
			// The smaller horizontal extent is used so the spread stays inside thin units.
			float xzBounds = Mathf.Min( target.unitAi.Bounds.x, target.unitAi.Bounds.z );
			
			// get the perpendicular pos offset
			Vector3 offset = Vector3.Cross( pos, Vector3.up );
			// Cross with up gives a horizontal vector perpendicular to the line of fire, scaled by
			// a random amount up to a quarter of that extent either way.
			offset *= UnityEngine.Random.Range(xzBounds * -0.25f, xzBounds * 0.25f);
			
			// set the hit point at the "top" of the unit
			Vector3 point = target.unitAi.BoundsCenter;
			// The height is jittered by up to 40% of the bound height above or below the bounds
			// center.
			point.y += UnityEngine.Random.Range(yBounds * -0.4f, yBounds * 0.4f);
			
			// tweak the position to handle units trying to shoot their rear
			point.x -= pos.x * xzBounds * 0.25f;
			point.z -= pos.z * xzBounds * 0.25f;
			
			// add perp offset
			point += offset;
			
			return point;
		}
	}

	// Handles updating any saved data based on performance in combat I.E. deployed units, damaged units, etc...
	public class CombatComplete 
	{
		/// <summary>
		/// Display string marking the doubled-production bonus.
		/// </summary>
		public const string ProdDoubleStr = "[-][ffc125]x2";

		/// <summary>
		/// Static battle results. save writes them, screens can read them afterwards, and dispose
		/// resets most of them.
		/// </summary>
		public static Dictionary<string, int> Rewards;		
		public static float TotalMerit;
		public static float Percent;
		public static int   Xp;
		public static int   AdditionalBattlePoints;
		public static int   Rating;
		public static bool  Win;
		public static bool  Hidden;
		/// <summary>
		/// Reset to false by save and set to true by onBatchComplete once the server batch has
		/// finished.
		/// </summary>
		public static bool Complete;

		public static bool ProdDouble;

		public static Dictionary<string, float> Merit = null;

		/// <summary>
		/// Applies the result of the battle to the home (attacker) player and then sends it to the
		/// server. hidden skips resources, merit, XP, rating and powers but still runs the
		/// win/loss, tutorial, save and dispatch steps.
		/// </summary>
		public static void save( bool win, bool hidden ) 
		{
			Win = win;
			Hidden = hidden;
			Complete = false;
			Merit = new Dictionary<string, float> ();
			Rating = 0;
			
			world.Player attacker 	= world.Player.getPlayer( world.UserSerialization.ELocation.Home );
			world.Player defender	= world.Player.getPlayer( world.UserSerialization.ELocation.Away );
			
			metaMap.MetaData data   = metaMap.MetaData.getMetaData( world.UserSerialization.ELocation.Home );

			// The pre-battle rating, captured before it is updated below, so the invasion job
			// receives the old value.
			int prevRating = attacker.Rating;

            long sessionLength = CombatState.instance.EndSeconds - CombatState.StartSeconds;
			// Keeps one decimal of the percentage by truncating: 0.4567 → 45.67 → 456.7 → 456 →
			// 45.6.
			Percent  = CombatState.instance.DamagePercent;
			Percent *= 100.0f;
			Percent *= 10.0f;
			Percent  = (int)Percent;
			Percent /= 10.0f;
			
			if( CombatState.instance.DeployTimes != null )
			{
				int useGoldCell = 0;

				foreach( var mech in CombatState.Mechs )
				{
					if( CombatState.instance.DeployTimes.ContainsKey( mech.Id ) )
					{
						long endTime = CombatState.instance.DeployTimes[ mech.Id ];

						// A negative end time means the mech spent its cell: one powerCell is
						// removed and its gold charges are counted. Otherwise the mech's recharge
						// starts at the battle end time.
						if( endTime < 0 )
						{
							attacker.removeFromInventory( "powerCell", 1 );
							int num = attacker.MechData.numGoldCharges( mech.Id );
							useGoldCell += num;
						}
						else
						{
							attacker.MechData.startPowerCellRecharge( mech.Id, CombatState.instance.EndSeconds );
						}
					}
				}

				if(useGoldCell > 0 )
				{
					int currBal = attacker.inventoryCount("goldCharge");
					// Removes no more than the player holds, so the goldCharge count cannot go
					// below zero.
					int used = Mathf.Min( useGoldCell, currBal );
					attacker.removeFromInventory( "goldCharge", used );
				}
			}
			
			if( Levelstate.IsLevelCombat )
			{
				int[] resources;
				
				if( win  )
				{
					resources = defender.resources();
				}
				else
				{
					// A loss loots nothing. In both cases the third resource slot is zeroed before
					// the result is recorded.
					resources = new int[ 3 ];
				}

				resources[2] = 0;
				
				CombatState.instance.CombatResources.setLevelLooted( resources );
			}

			if( !hidden )
			{
				meta.SessionStatus.LastResourcesStolen = utils.CostUtils.createCosts( 0 );
				int[] caps = settings.Settings.calculateResourceCaps();
				int[] looted = CombatState.instance.CombatResources.LootedByAttacker;
				
				// Handles the first three resource slots: each non-zero amount is doubled under
				// ProdDouble, capped against the settings caps, shown as stolen and added to the
				// attacker.
				for( int i = 0; i < 3; ++i )
				{
					int amt = looted[ i ];
					
					if( ProdDouble ) amt *= 2;

					if( amt != 0 )
					{
                        amt = settings.Settings.capGainedResource(i, amt, caps);
                        
						meta.SessionStatus.LastResourcesStolen[ i ] = amt;

						attacker.updateResources( i, amt, world.Player.EUpdateResourcesContext.Victory, null );	
					}
				}
				
				TotalMerit = settings.MeritTemplate.awardAttackMerit( attacker, defender.CommandRank, win, Merit );

                float xp = CombatState.instance.BattlePoints;
                float multiplier = data.getBattlePointsMultiplier();

                if (CombatState.Type == CombatState.EType.Arena)
                {
                    multiplier *= settings.BalanceSettings.getArenaBattleXPMultiplier(attacker.CommandRank, world.UserSerialization.ELocation.Home);
                }

                // The cap is set in base points, so that after the multiplier is applied the total
                // cannot exceed MaxBattlePoints.
                float maxXp = CombatState.instance.MaxBattlePoints/multiplier;

                xp = Mathf.Clamp( xp, 0.0f, maxXp );
                
                int mechXp = Mathf.RoundToInt( xp ); 
                // Example: xp 100, multiplier 1.5 and MaxBattlePoints 300 give maxXp 200. Xp is
                // then 100 and the bonus is ceil(150 - 100) = 50; the award is 150, or 300 under
                // ProdDouble.
                AdditionalBattlePoints = Mathf.CeilToInt( (xp * multiplier) - xp );
                Xp = mechXp;

				if( Xp != 0 )
				{
                    int val = Xp + AdditionalBattlePoints;

                    if( ProdDouble ) val *= 2;

                    attacker.Points += val;
                    
                    attacker.Tier.Points += val;
				}
				
				// Rating changes only against non-bot opponents. The Rating field holds the
				// change: going from 1000 to 1015 stores 15.
				if( !CombatState.Bot )
				{
                    int r1 = attacker.Rating;
                    int val = settings.Settings.calcAttackerRating( attacker.Rating, defender.Rating, win );
					attacker.Rating = val;
                    Rating = val - r1;
				}

                updatePowers( attacker );
            }

            if (win)
            {
                int streak = attacker.StatsData.win();
                achievements(sessionLength);

                // The pending tutorial step is added only when StatsData.win returns a streak of
                // exactly 2.
                if (streak == 2)
                {
                    attacker.TutorialData.addPending(6, true);
                }

                if (attacker.TutorialData.isDone(14))
                {
                    attacker.RateGame.win(CombatState.Bot);
                    utils.MATEventDOSTracking.TrackTutorialFinished();
                }

                if (CombatState.MetaSectorId >= 0)
                {
                    data.pendingWin(CombatState.MetaSectorId);
                    settings.MetaMap.win(CombatState.MetaSectorId, CombatState.TargetUserId, attacker);

                    if (!attacker.TutorialData.isDone(8))
                    {
                        attacker.TutorialData.complete(8, true);
                    }
                    else if (attacker.TutorialData.hasPending(13))
                    {
                        attacker.TutorialData.complete(13, true);
                    }

                    // addPending returning false causes the next step to be queued instead.
                    if (!attacker.TutorialData.addPending(13, true))
                    {
                        attacker.TutorialData.addPending(14, true);
                    }
                }

                settings.Tutorial.win(CombatState.TargetUserId, CombatState.Bot, CombatState.TutorialTarget);
            }
            else
            {
                if (CombatState.MetaSectorId >= 0)
                {
                    data.pendingLoss(CombatState.MetaSectorId);
                }

                settings.Tutorial.lose(CombatState.TutorialTarget);
                attacker.StatsData.loss();
                attacker.RateGame.lose();
            }

            if( settings.ClientSettings.POWER_CELLS )
            {
                attacker.MechData.restoreHealth();
            }

            world.UserSerialization.savePlayerForCache();

            // Only logs the validity of each of the seven ThreeStar conditions; nothing is stored.
            check3Stars();
			
			// Runs after the local cache save, so the server batch reflects the updated player.
			dispatchTransactions( sessionLength, prevRating, win, hidden );
            attacker.MechData.updateAutoRepairs( false );
		}

        public static void check3Stars()
        {
            for (int i = 0; i < 7; ++i)
            {
                UnityEngine.Debug.Log( ( (ThreeStar.Conds)i ).ToString() + ":\t" + ThreeStar.StarValid( (ThreeStar.Conds)i ) );
            }
        }
		
        /// <summary>
        /// Reports each achievement once, guarded by hasAchievement. minute_combat needs a session
        /// of 60 or less (EndSeconds - StartSeconds) against a non-bot; full_health needs every
        /// deployed mech at 0 damage, and the check stops at the first damaged one.
        /// </summary>
        public static void achievements(long sessionLength)
        {
            if (sessionLength <= 60 && !CombatState.Bot && !Platform.Achievements.hasAchievement("minute_combat"))
            {
                Platform.Achievements.reportAchievement("minute_combat");
            }

            if (CombatState.Type == CombatState.EType.Arena && !Platform.Achievements.hasAchievement("arena_victory"))
            {
                Platform.Achievements.reportAchievement("arena_victory");
            }

            if (!CombatState.Bot && !Platform.Achievements.hasAchievement("full_health"))
            {
                bool full = true;
                world.Player player = world.Player.getPlayer(world.UserSerialization.ELocation.Home);

                foreach (var mech in CombatState.Mechs)
                {
                    if (player.MechData.getDamagePercent(mech.Id) > 0.0f)
                    {
                        full = false;
                        break;
                    }
                }

                if (full)
                {
                    Platform.Achievements.reportAchievement("full_health");
                }
            }
        }

		/// <summary>
		/// Restores the mech data captured at combat start, discarding in-battle changes, then
		/// sends a self-attack job. That job uses whatever Percent currently holds, since this path
		/// does not compute it.
		/// </summary>
		public static void nonStoreSave( bool win ) 
		{
			world.Player attacker 	= world.Player.getPlayer( world.UserSerialization.ELocation.Home );

			attacker.MechData.load( CombatState.StartingMechData );
            dispatchAttackSelf(win);
            world.UserSerialization.savePlayerForCache();
		}

        /// <summary>
        /// Marks a hidden loss without saving. Without power cells, each deployed mech is repaired
        /// on the client only.
        /// </summary>
        public static void tutorialLose()
        {
            Merit = new Dictionary<string, float>();
            Win = false;
            Hidden = true;

            if( !settings.ClientSettings.POWER_CELLS )
            {
                world.Player attacker = world.Player.getPlayer(world.UserSerialization.ELocation.Home);

                foreach (var mech in CombatState.Mechs)
                {
                    attacker.MechData.repairComplete(mech.Id, world.MechData.ECompleteType.ClientOnly, "tutorial");
                }
            }

            settings.Tutorial.lose(CombatState.TutorialTarget);
        }

		public static void noSave() 
		{
            // An empty Merit is set so that dispose can call Clear on it.
            Merit = new Dictionary<string, float>();

            utils.StatsManager.quit_combat( Mathf.RoundToInt( CombatUI.Instance.CombatTime() ) );
		}

        /// <summary>
        /// Merit must be non-null here because Clear is called before it is nulled; save,
        /// tutorialLose and noSave all set it.
        /// </summary>
        public static void dispose()
        {
            Platform.RecordVideoManager.Plugin.stopRecording();

            Merit.Clear();
            Rewards			= null;
            Win             = false;
            Hidden          = false;
            Merit			= null;
            TotalMerit      = 0;
            Percent         = 0;
            Rating          = 0;
            AdditionalBattlePoints = 0;
            Xp = 0;
            ProdDouble      = false;
        }

        private static void updatePowers( world.Player player)
        {
            foreach( string powerId in CombatState.instance.PowersUsed )
            {
                player.PowersData.used( powerId);
            }
        }

        /// <summary>
        /// Reports whether mechId belongs to one of the mechs deployed in this combat.
        /// </summary>
        private static bool used( string mechId )
        {
            foreach( var m in CombatState.Mechs )
            {
                if( m.Id == mechId )
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Builds the combat_complete batch: one attack job and, for a real opponent outside level
        /// combat, an invasion job that references the attack job. onBatchComplete then sets
        /// Complete.
        /// </summary>
        private static void dispatchTransactions(long sessionLength, int attackerRating, bool win, bool hidden)
        {
            string killed = serializeObjectsKilled();
            world.Player attacker = world.Player.getPlayer(world.UserSerialization.ELocation.Home);
            //save to server
            utils.Batch batch = new utils.Batch("combat_complete");
            batch.onComplete += onBatchComplete;

            // The same total as awarded in save, doubled again under ProdDouble.
            int attackerXp = Xp + AdditionalBattlePoints;

            if (ProdDouble) attackerXp *= 2;

            Dictionary<string, object> us = new Dictionary<string, object>();

            if (!settings.MetaMap.isMechChallenge(CombatState.MetaSectorId))
            {
                Dictionary<string, object> mechData = attacker.MechData.save(true);

                // Mechs and ReinforcementState are paired by index, so the two must list mechs in
                // the same order. Each mech's saved dictionary gains an "us" entry holding its
                // reinforcement state.
                int ii = 0;

                foreach (var mech in CombatState.Mechs)
                {
                    us[mech.Id] = mechData[mech.Id];
					(us[mech.Id] as Dictionary<string, object>)["us"] = CombatState.ReinforcementState[ ii ];
					ii += 1;
                }
            }

            DispatchAttack attackerJob = new DispatchAttack( CombatState.Replay.serialize(), CombatState.SigId, killed, TotalMerit, Percent, win, attackerXp, Rating, us, hidden);
            batch.AddJob(attackerJob );
            // The signature id is cleared once handed to the job, so it is not reused by a later
            // combat.
            CombatState.SigId = null;

            if (CombatState.TargetUserId >= 0 && !Levelstate.IsLevelCombat)
            {
                batch.AddJob(new DispatchInvasion(attackerJob, attacker.CommandRank, attackerRating, killed, Percent, win));
            }

            UnityEngine.PlayerPrefs.SetInt("UNLOCKEDLVL", Levelstate.CombatLevel);
            batch.Start();
        }

        private static void onBatchComplete(long durationMs)
        {
            Complete = true;
        }

		/// <summary>
		/// Joins the killed object values with commas, for example [3, 7, 9] → "3,7,9". As a side
		/// effect it ORs the kill count, shifted 16 bits, into UnitScore: 3 kills set 3 &lt;&lt; 16
		/// = 196608.
		/// </summary>
		private static string serializeObjectsKilled()
		{
			string serObjs = string.Empty;

            int cnt = CombatState.instance.ObjectsKilled.Count;

			for( int i = 0; i < cnt; ++i )
			{
				serObjs += CombatState.instance.ObjectsKilled[ i ].ToString();

				if(i < cnt - 1 )
					serObjs += ",";
			}

            CombatState.instance.UnitScore |= cnt << 16;

			return serObjs;
		}

        /// <summary>
        /// Sends only the replay, Percent, the win flag and the current mech data. No completion
        /// handler is attached, so Complete is not set by this path.
        /// </summary>
        public static void dispatchAttackSelf( bool win )
        {
            utils.Batch batch = new utils.Batch("combat_complete");

            world.Player attacker = world.Player.getPlayer( world.UserSerialization.ELocation.Home );

            DispatchAttackSelf attackerJob = new DispatchAttackSelf( CombatState.Replay.serialize(), Percent, win, attacker.MechData.save( true ));
            batch.AddJob( attackerJob );

            batch.Start();
        }
    }
}
