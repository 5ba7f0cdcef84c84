/*
 * Fires one or more laser beams from the owner's firing bone and sweeps their end point along the
 * selected target points at a fixed speed. update counts down the total time, steps through the
 * target segments, and calls damageUnits each frame. That finds enemies near the beam end or along
 * the beam and applies damage scaled by frame time. execute must run before update, since it
 * creates the lasers, the plane and the effect throttle dictionary. dispose retires the lasers and
 * stops the looping sound. It removes the fire effect and queues a bonus event if any damage was
 * dealt.
 */
using combat;
using System.Collections.Generic;
using UnityEngine;
using utils;
using world;

namespace units
{
    public class CuttingLaser : SpecialAbility
    {
        /// <summary>
        /// Also used as a 0.1 upward offset for each laser's end point.
        /// </summary>
        private const float THROTTLE_TIME = 0.1f;

        private Laser[] m_lasers;

        /// <summary>
        /// Per-enemy countdown, so each enemy gets a hit effect at most about every THROTTLE_TIME
        /// seconds.
        /// </summary>
        private Dictionary<int, float> m_fxTimeouts;
        /// <summary>
        /// A vertical plane through the owner that contains the beam direction. Its distance to a
        /// point measures how far that point is to the side of the beam.
        /// </summary>
        private Plane m_plane;

        private GameObject m_fireFX;

        private int m_currentTarget;
        private int m_numLasers;

        private int m_lutIndex;

        private float m_totalTimeout;
        private float m_segmentTime;
        private float m_segmentTimeout;
        private float m_totalDamage;
        private float m_radius;

        /// <summary>
        /// 1 / total duration. Multiplied by frame time in hitTarget, this gives a target hit for
        /// the whole duration the full base damage in total.
        /// </summary>
        private float m_timeoutMultiplier;
        private float m_critMultiplier;
        private float m_scale = 1.0f;
        private float m_speed = 1.0f;

        public CuttingLaser(GameObject owner, Mech mech, string template)
            : base(owner.GetInstanceID(), mech, template)
        {
            Player player = Player.getPlayer(world.UserSerialization.ELocation.Home);
            m_radius = m_template.AOERadius;
            m_radius *= ComponentUtils.abilityAbilityRadiusMultiplier(mech, player.MechData);

            m_numLasers = m_template.NumLasers;
            m_numLasers += ComponentUtils.abilityNumLasersAddition(mech, player.MechData);

            m_scale = ComponentUtils.abilityLaserMultiplier(mech, player.MechData);
            m_speed = m_template.LaserSpeed;
            m_speed *= ComponentUtils.abilityLaserSpeedMultiplier(mech, player.MechData);

            m_totalTimeout = m_template.Timeout;
            float timeoutMultiplier = ComponentUtils.abilityTimeoutMultiplier(mech, player.MechData);
            m_totalTimeout *= timeoutMultiplier;
            // For example, a 2 s timeout gives 0.5. At 0.1 s per frame each hit deals 0.05 of the
            // scaled damage, which adds up to 1.0 over 20 frames.
            m_timeoutMultiplier = 1.0f / m_totalTimeout;
            calcCritMultiplier();

            m_lutIndex = ComponentUtils.LUTIndex(mech, player.MechData, (int)ComponentLists.ECategory.Additions);

            Object fireTemplate = TemplateCache.getTemplate("fx:prefabs/firefx/LaserFireFX");
            m_fireFX = (GameObject)Object.Instantiate(fireTemplate);
            Transform firingBone = UnityUtils.getTransform(owner, m_template.Bone);
            m_fireFX.transform.parent = firingBone;
            m_fireFX.transform.position = Vector3.zero;
            // Setting localPosition after parenting is what puts the effect exactly on the firing
            // bone. It is then scaled to three times its size.
            m_fireFX.transform.localPosition = Vector3.zero;
            m_fireFX.transform.localScale = Vector3.one * 3.0f;

            UnityUtils.SetLUT(m_fireFX, m_lutIndex);
        }

        public override DragSelector getSelector(Vector3 anchor)
        {
            return new PositionDragSelector(Owner, m_mech, anchor, m_template);
        }

        public override bool execute()
        {
            base.execute();

            // Placeholder plane. doDamage resets its normal and position every frame.
            m_plane = new Plane(Vector3.right, Vector3.zero);
            m_fxTimeouts = new Dictionary<int, float>();
            Engine.ObjectManager.Store store = Engine.ObjectManager.instance.getStore(Owner);
            if (store != null)
            {
                calcSegmentTime();

                m_lasers = new Laser[m_numLasers];
                Vector3 lpos = getFiringPosition(store);
                for (int i = 0; i < m_numLasers; ++i)
                {
                    // All lasers start at the firing position, with their end 0.1 units above it,
                    // and last the full timeout.
                    m_lasers[i] = LaserManager.Create("fx:templates/GenericLaser",
                                                      lpos, lpos + (Vector3.up * THROTTLE_TIME), m_scale, m_totalTimeout, m_lutIndex);
                }

                // The sound uses LoopId so dispose can stop the same loop.
                CombatInstance.EventQueue.addEvent(new PlaySound("laserFire", LoopId));
                units.states.StateDispatcher.setAnimation(Owner, MechAnimController.EMode.Ability01, true);
            }

            return true;
        }

        public override void dispose()
        {
            if(m_lasers != null)
            {
                foreach (Laser laser in m_lasers)
                {
                    LaserManager.Retire(laser);
                }
            }

            // The bonus event is sent only when some damage was dealt.
            if (m_totalDamage > 0)
            {
                CombatInstance.EventQueue.addEvent(new SpecialAbilityBonus(Owner, this));
            }
            CombatInstance.EventQueue.addEvent(new StopSound(LoopId));
            CombatInstance.EventQueue.addEvent(new DestroyObject(m_fireFX));
            units.states.StateDispatcher.setAnimation(Owner, MechAnimController.EMode.Ability01, false);

            m_lasers = null;
            m_fxTimeouts = null;

            base.dispose();
        }


        public override bool update(float time)
        {
            base.update(time);

            if (m_targets != null)
            {
                // Once the total time is used up, update returns true. If the timeout starts at
                // zero or below, this check never ends the ability.
                if (m_totalTimeout > 0)
                {
                    m_totalTimeout -= time;
                    if (m_totalTimeout <= 0)
                    {
                        return true;
                    }
                }

                if (m_targets.Count > 0 && BipedController.OnBipedLook != null)
                {
                    BipedController.OnBipedLook(Owner, m_targets[m_currentTarget].position);
                }

                if (m_segmentTimeout > 0)
                {
                    m_segmentTimeout -= time;
                    if (m_segmentTimeout <= 0)
                    {
                        m_segmentTimeout = 0;
                        // The beam advances to the next segment only while at least two points
                        // remain after the current one. On the last segment the timeout stays at
                        // 0, so the beam holds at the final point.
                        if (m_currentTarget < (m_targets.Count - 2)) // two points for line
                        {
                            ++m_currentTarget;
                            calcSegmentTime();
                        }
                    }
                }

                Engine.ObjectManager.Store store = Engine.ObjectManager.instance.getStore(Owner);
                if (store != null)
                {
                    damageUnits(store, time);
                }
            }

            return false;
        }

        public override float decalRadius()
        {
            return Mathf.Max(1.0f, Template.AOERadius);
        }

        /// <summary>
        /// Sets how long the current segment takes: its length divided by m_speed, or 0.5 s when no
        /// next point exists.
        /// </summary>
        private void calcSegmentTime()
        {
            if (m_currentTarget < m_targets.Count - 1)
            {
                Vector3 start = m_targets[m_currentTarget].position;
                Vector3 end = m_targets[m_currentTarget + 1].position;

                // The length is clamped to at least 0.01 so the time is never zero. For example, a
                // distance of 10 at speed 5 gives 2 s.
                float distance = Mathf.Max(0.01f, Vector3.Distance(start, end));
                m_segmentTime = distance / m_speed;
            }
            else
            {
                m_segmentTime = 0.5f;
            }
            m_segmentTimeout = m_segmentTime;
        }

        private void damageUnits(Engine.ObjectManager.Store ownerStore, float time)
        {
            // Fraction of the current segment already swept. For example, with a segment time of 2
            // and 0.5 s left it is 0.75.
            float localPercent = 1.0f - (m_segmentTimeout / m_segmentTime);
            int sindex = m_currentTarget;
            int eindex = m_currentTarget + 1;

            // With fewer than two target points there is no segment, so nothing is damaged or
            // drawn.
            if (sindex >= m_targets.Count || eindex >= m_targets.Count)
            {
                return;
            }

            doDamage(ownerStore, m_targets[sindex].position, m_targets[eindex].position, 0, localPercent, time);
        }

        private void doDamage(Engine.ObjectManager.Store ownerStore, Vector3 p1, Vector3 p2, int index, float localPercent, float time)
        {
            Vector3 ownerPos = ownerStore.position;
            Vector3 currentPos = Vector3.Lerp(p1, p2, localPercent);

            Vector3 beamRay = currentPos;
            beamRay -= ownerPos;
            // Flattened to the ground plane, so distances along the beam ignore height.
            beamRay.y = 0;
            float beamLengthSqr = beamRay.sqrMagnitude;
            beamRay.Normalize();

            // The side direction, perpendicular to the beam and to up. It serves as the plane
            // normal and as the axis that spreads multiple lasers.
            Vector3 planeRay = Vector3.Cross(beamRay, Vector3.up);
            planeRay.Normalize();
            m_plane.SetNormalAndPosition(planeRay, ownerPos);

            // currentPos is passed by ref so a blocking wall can shorten the beam before the
            // lasers are drawn to it.
            Dictionary<int, Engine.ObjectManager.Store> inRange = objectsInLine(ownerPos, ref currentPos, beamRay, beamLengthSqr);
            foreach (KeyValuePair<int, Engine.ObjectManager.Store> kvp in inRange)
            {
                hitTarget(ownerStore, kvp.Key, kvp.Value, time);
            }

            // Multiple lasers are spread along planeRay. For example, 2 lasers start 1 unit to one
            // side and step 1 unit each, ending at -1 and 0 from the beam end. A single laser gets
            // no offset.
            float offset = m_numLasers > 1 ? 2 : 0;
            Vector3 firePos = getFiringPosition(ownerStore);
            currentPos -= (planeRay * (offset * 0.5f));
            float udpateScale = 1.0f / m_numLasers;
            foreach (Laser laser in m_lasers)
            {
                laser.Update(firePos, currentPos + (Vector3.up * THROTTLE_TIME));
                currentPos += (planeRay * (offset * udpateScale));
            }
        }

        private bool validForDamage(Engine.ObjectManager.Store enemyStore)
        {
            if (enemyStore.invulnerable())
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the enemies hit this frame, keyed by instance ID so each is hit at most once per
        /// call. Invulnerable enemies are skipped.
        /// </summary>
        Dictionary<int, Engine.ObjectManager.Store> objectsInLine(Vector3 ownerPos, ref Vector3 currentPos, Vector3 beamRay, float beamLengthSqr)
        {
            float radSqr = m_radius * m_radius;

            List<GameObject> enemies = Engine.ObjectManager.instance.CopyEnemyUnits();
            float distance = getWallDistance(ownerPos, beamRay, enemies, Mathf.Sqrt(beamLengthSqr));
            if (distance < float.MaxValue)
            {
                // Rebuilds the beam end from ownerPos along the flat beamRay at the returned
                // distance. That is the nearest blocking wall when walls block, otherwise the flat
                // beam length.
                currentPos = ownerPos + (beamRay * distance);
                beamLengthSqr = distance * distance;
            }

            Dictionary<int, Engine.ObjectManager.Store> inRange = new Dictionary<int, Engine.ObjectManager.Store>(enemies.Count);
            foreach (GameObject go in enemies)
            {
                int instanceID = go.GetInstanceID();
                Engine.ObjectManager.Store enemyStore = Engine.ObjectManager.instance.getStore(instanceID);

                if (enemyStore != null)
                {
                    if (!validForDamage(enemyStore))
                    {
                        continue;
                    }

                    // Each enemy's radius is padded by 0.25 for both tests.
                    float enemyRadius = enemyStore.radius + 0.25f;

                    Vector3 dist = enemyStore.position;
                    dist -= currentPos;
                    float distsqr = dist.sqrMagnitude;
                    // First test: near the beam end. The threshold is the padded radius squared
                    // plus the AOE radius squared.
                    if (distsqr < (enemyRadius * enemyRadius) + radSqr)
                    {
                        inRange[instanceID] = enemyStore;
                        continue;
                    }

                    dist = enemyStore.position;
                    dist -= ownerPos;
                    dist.y = 0;
                    float cursqr = dist.sqrMagnitude;
                    // Second test: within the beam length, in front of the owner (positive dot),
                    // and no farther to the side of the beam plane than the padded radius.
                    if (cursqr <= beamLengthSqr)
                    {
                        float dotsqr = Vector3.Dot(beamRay, dist);
                        if (dotsqr > 0)
                        {
                            float planeDist = Mathf.Abs(m_plane.GetDistanceToPoint(enemyStore.position));
                            if (planeDist <= enemyRadius)
                            {
                                inRange[instanceID] = enemyStore;
                            }
                        }
                    }
                }
            }

            return inRange;
        }

        private float getWallDistance(Vector3 ownerPos, Vector3 beamRay, List<GameObject> enemies, float distance)
        {
            // Only applies when the template sets BlockedByWalls. Otherwise the given distance
            // comes back unchanged.
            if (m_template.BlockedByWalls)
            {
                foreach (GameObject go in enemies)
                {
                    int instanceID = go.GetInstanceID();
                    Engine.ObjectManager.Store enemyStore = Engine.ObjectManager.instance.getStore(instanceID);

                    if (enemyStore != null)
                    {
                        if (enemyStore.unitAi is EnemyWallAI)
                        {
                            Vector3 dist = enemyStore.position;
                            dist -= ownerPos;
                            dist.y = 0;
                            float currentMag = dist.magnitude;
                            if (currentMag <= distance)
                            {
                                float dot = Vector3.Dot(beamRay, dist);
                                if (dot > 0)
                                {
                                    float planeDist = Mathf.Abs(m_plane.GetDistanceToPoint(enemyStore.position));
                                    if (planeDist <= enemyStore.radius)
                                    {
                                        // Each match shrinks the distance used by later checks, so
                                        // the result is the nearest wall in front of the owner
                                        // that lies across the beam.
                                        distance = currentMag;
                                    }
                                } 
                            }
                        }
                    }
                }
            }

            return distance;
        }

        private void hitTarget(Engine.ObjectManager.Store ownerStore, int enemyId, Engine.ObjectManager.Store enemyStore, float time)
        {
            // Damage is the base plus the addition, then multiplied by the per-target multiplier,
            // the crit multiplier, 1/duration and the frame time.
            float baseDamage = m_template.getDamage();
            float damage = baseDamage + m_damageAddition;
            damage *= DamageMultiplier(enemyStore.unitAi.Template.Id);
            damage *= m_critMultiplier;
            damage *= m_timeoutMultiplier;
            damage *= time;
            CombatState.instance.AbilityHistory.addToHistory(Owner, enemyId);
            DoDamage dd = new DoDamage(Owner, enemyId, damage);
            CombatInstance.EventQueue.addEvent(dd);

            // The crit event fires only on the first hit that deals damage, since m_totalDamage is
            // still zero then.
            if(m_critMultiplier != 1.0f && m_totalDamage == 0)
            {
                CombatInstance.EventQueue.addEvent(new CriticalHit(Owner, enemyId));
            }

            m_totalDamage += damage;

            // Points the owner's AI at the most recently hit enemy.
            ownerStore.unitAi.Target = enemyId;
            doHitFX(ownerStore, enemyId, enemyStore, time);
        }

        private void doHitFX(Engine.ObjectManager.Store ownerStore, int enemyId, Engine.ObjectManager.Store enemyStore, float time)
        {
            if (m_fxTimeouts != null)
            {
                if (!m_fxTimeouts.ContainsKey(enemyId))
                {
                    // A new enemy starts with a full countdown, so its first effect appears about
                    // THROTTLE_TIME after the first hit. For example, at 0.05 s per frame the
                    // effect appears on the second hit.
                    m_fxTimeouts[enemyId] = THROTTLE_TIME;
                }

                m_fxTimeouts[enemyId] -= time;
                if (m_fxTimeouts[enemyId] <= 0)
                {
                    // The effect height is set from the enemy radius rather than its position
                    // height. It is pulled back toward the owner by half the radius.
                    Vector3 firingPosition = new Vector3(enemyStore.position.x, enemyStore.radius * 0.75f, enemyStore.position.z);
                    Vector3 direction = enemyStore.position;
                    direction -= ownerStore.position;
                    direction.Normalize();
                    firingPosition -= (direction * enemyStore.radius * 0.5f);

                    m_fxTimeouts[enemyId] = THROTTLE_TIME;
                    CombatInstance.EventQueue.addEvent(new CreateFXLUT("fx:prefabs/hitfx/LaserHitFXContinuous",
                                                                       firingPosition, Quaternion.LookRotation(direction), Template.LUTIndex));
                }
            }
        }

        private Vector3 getFiringPosition(Engine.ObjectManager.Store ownerStore)
        {
            return ownerStore.bonePosition;
        }

        private int LoopId
        {
            // Owner shifted left by two bits. For example, owner 5 gives 20.
            get { return (Owner << 2); }
        }

        /// <summary>
        /// Rolls once, in the constructor. CritTemplate.random() is compared against the first crit
        /// entry's Percent, and when it is lower that entry's Multiplier applies for the whole
        /// ability.
        /// </summary>
        private void calcCritMultiplier()
        {
            m_critMultiplier = 1.0f;
            if (m_crit != null)
            {
                settings.CritTemplate template = settings.CritTemplate.getTemplate(m_crit);
                float value = settings.CritTemplate.random();
                if (value < template.Crits[0].Percent)
                {
                    m_critMultiplier = template.Crits[0].Multiplier;
                }
            }
        }
    }
}
