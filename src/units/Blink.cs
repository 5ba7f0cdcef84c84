/*
 * Teleports the owning unit to a chosen point and, when the arrival spot is occupied, sends it
 * back. execute records the owner's current position as the source and takes the second target as
 * the destination. update then steps through timed states that hide the owner, move it, and either
 * finish or bounce it back to the source. objectsAtLocation fills two shared lists: blockers
 * within the template Radius, and damage targets within the damage radius. In replay mode the
 * bounce decision is not recomputed. update waits for a BlinkReturn event, delivered through
 * CombatDispatcher, that was recorded by the live run.
 */
using combat;
using combat.replay;
using Engine;
using System.Collections.Generic;
using UnityEngine;
using utils;
using world;

namespace units
{
    public class Blink : SpecialAbility
    {
        /// <summary>
        /// States run in this order. The three RETURN states are used only when the destination
        /// overlaps something.
        /// </summary>
        private const int STATE_PRE_BLINK = 0;
        private const int STATE_BLINK = 1;
        private const int STATE_POST_BLINK = 2;
        private const int STATE_PRE_RETURN_BLINK = 3;
        private const int STATE_RETURN_BLINK = 4;
        private const int STATE_POST_RETURN_BLINK = 5;

        /// <summary>
        /// Replay outcome for the post-blink check. NONE means the recorded event has not arrived
        /// yet.
        /// </summary>
        private const int REPLAY_RETURN_STATE_NONE = 0;
        private const int REPLAY_RETURN_STATE_BOUNCE = 1;
        private const int REPLAY_RETURN_STATE_STAY = 2;

        private BlinkSpecialAbilityTemplate m_blinkTemplate;

        /// <summary>
        /// m_obstacles decides whether the blink bounces back, and m_damageTargets receives damage
        /// after the post-blink wait. objectsAtLocation clears and refills both lists on each call.
        /// </summary>
        private List<int> m_obstacles;
        private List<int> m_damageTargets;

        private Vector3 m_source;
        private Vector3 m_destination;

        private float m_timeout;
        private float m_damageRadius;

        private int m_state;

        private int m_replayReturnState;

        private int m_lutIndex;

        public Blink(int owner, Mech mech, string template)
            : base(owner, mech, template)
        {
            m_blinkTemplate = Template as BlinkSpecialAbilityTemplate;

            m_obstacles = new List<int>();
            m_damageTargets = new List<int>();

            Player player = Player.getPlayer(world.UserSerialization.ELocation.Home);
            // The damage radius is the template AOE radius plus a bonus from the player's mech
            // components.
            m_damageRadius = m_blinkTemplate.AOERadius;
            m_damageRadius += ComponentUtils.abilityRadiusAddition(mech, player.MechData);

            if (CombatState.Mode == CombatState.EMode.Replay)
            {
                m_replayReturnState = REPLAY_RETURN_STATE_NONE;
                // Only replay mode listens for the recorded return decision. Live mode records it
                // instead, in update.
                CombatDispatcher.instance.OnReplayBlinkReturn += onReplayBlinkReturn;
            }

            m_lutIndex = ComponentUtils.LUTIndex(mech, player.MechData, (int)ComponentLists.ECategory.Additions);
        }

        public override void dispose()
        {
            // Removing a handler that was never added is a no-op for C# events. Target validation
            // is switched back on here because the blink can end while the owner is hidden and not
            // yet re-enabled.
            CombatDispatcher.instance.OnReplayBlinkReturn -= onReplayBlinkReturn;

            ProjectileManager.SetValidateTarget(Owner, true);

            base.dispose();
        }

        public override DragSelector getSelector(Vector3 anchor)
        {
            return new BlinkDragSelector(Owner, m_mech, anchor, m_template, this);
        }

        /// <summary>
        /// Requires at least two entries in m_targets, because the destination is read from index
        /// 1.
        /// </summary>
        public override bool execute()
        {
            base.execute();

            Engine.ObjectManager.Store store = Engine.ObjectManager.instance.getStore(Owner);
            if (store != null)
            {
                m_source = store.position;
                // Only when the owner's store exists does it record m_source and signal OnIdle.
                // Otherwise m_source keeps its earlier value.
                CombatDispatcher.instance.OnIdle(Owner, null);
            }
            m_state = STATE_PRE_BLINK;
            m_timeout = m_blinkTemplate.PreTimeout;
            m_destination = m_targets[1].position;

            CombatInstance.EventQueue.addEvent(new StartBlinkFX(Owner, m_destination, m_blinkTemplate.LUTIndex));

            return true;
        }

        public override float decalRadius()
        {
            return 1.5f;
        }

        public override bool ClearStartOnActivate
        {
            get { return false; }
        }

        public override bool update(float time)
        {
            // Each phase relies on a positive timeout. The state changes only on the frame
            // m_timeout drops from above zero to zero or below.
            if (m_timeout > 0.0f)
            {
                m_timeout -= time;

                if (m_timeout <= 0)
                {
                    if (m_state == STATE_PRE_BLINK)
                    {
                        ProjectileManager.SetValidateTarget(Owner, false);
                        // While hidden, the owner is not a valid projectile target and is moved to
                        // the fixed point (999, 999, 999) until the next state places it at the
                        // destination.
                        CombatInstance.EventQueue.addEvent(new SetPosition(Owner, Vector3.one * 999f));
                        m_state = STATE_BLINK;
                        m_timeout = m_blinkTemplate.BlinkTimeout;
                    }
                    else if (m_state == STATE_BLINK)
                    {
                        CombatInstance.EventQueue.addEvent(new SetPosition(Owner, m_destination));
                        CombatInstance.EventQueue.addEvent(new EndBlinkFX(Owner));

                        m_state = STATE_POST_BLINK;
                        m_timeout = m_blinkTemplate.PostTimeout;
                    }
                    else if (m_state == STATE_POST_BLINK)
                    {
                        // In live play the decision rests on whatever the last objectsAtLocation
                        // call left in m_obstacles.
                        bool overlap = m_obstacles.Count > 0;

                        if (CombatState.Mode == CombatState.EMode.Replay)
                        {
                            switch (m_replayReturnState)
                            {
                            case REPLAY_RETURN_STATE_NONE:
                                // Setting the timeout to float.Epsilon makes the next update drop
                                // it to zero or below again, so this state is re-checked every
                                // frame until onReplayBlinkReturn sets an outcome.
                                m_timeout = float.Epsilon;
                                return false;
                            case REPLAY_RETURN_STATE_BOUNCE:
                                overlap = true;
                                break;
                            case REPLAY_RETURN_STATE_STAY:
                                overlap = false;
                                break;
                            }

                            // When replay calls for a bounce, both lists are rebuilt at the
                            // owner's current position before damage is applied.
                            if (overlap)
                            {
                                Engine.ObjectManager.Store store = Engine.ObjectManager.instance.getStore(Owner);
                                if (store != null)
                                {
                                    objectsAtLocation(store.position);
                                }
                            }
                        }
                        else
                        {
                            // Live play records its decision so a replay reproduces the same
                            // bounce or stay.
                            CombatState.Replay.addEvent<BlinkReturn>(new BlinkReturn(Owner, overlap));
                        }

                        if (overlap)
                        {
                            if (m_blinkTemplate.SelfDamage != 0)
                            {
                                CombatInstance.EventQueue.addEvent(new DoDamage(Owner, Owner, m_blinkTemplate.SelfDamage));
                            }
                            // The destination effect is created with LUT index 0, unlike the
                            // return start effect, which uses the template LUTIndex.
                            CombatInstance.EventQueue.addEvent(new CreateFXLUT(m_blinkTemplate.DestFX, m_destination, Quaternion.identity, 0));

                            m_state = STATE_PRE_RETURN_BLINK;
                            m_timeout = m_blinkTemplate.BlinkTimeout;
                        }

                        // Damage is applied in both outcomes, after the bounce state has been
                        // chosen.
                        doDamageToTargets();

                        if (!overlap)
                        {
                            // With no overlap the ability ends here. Target validation stays off
                            // until dispose switches it back on.
                            return true;
                        }
                    }
                    else if (m_state == STATE_PRE_RETURN_BLINK)
                    {
                        CombatInstance.EventQueue.addEvent(new StartBlinkFX(Owner, m_source, m_blinkTemplate.LUTIndex));
                        // The return phase lasts 1.5 times the blink timeout. For example, a
                        // BlinkTimeout of 0.4 gives 0.6 s.
                        m_timeout = m_blinkTemplate.BlinkTimeout * 1.5f;

                        m_state = STATE_RETURN_BLINK;
                    }
                    else if (m_state == STATE_RETURN_BLINK)
                    {
                        CombatInstance.EventQueue.addEvent(new SetPosition(Owner, m_source));
                        CombatInstance.EventQueue.addEvent(new PlaySound("blinkTeleport"));
                        CombatInstance.EventQueue.addEvent(new EndBlinkFX(Owner));

                        m_state = STATE_POST_RETURN_BLINK;
                        m_timeout = m_blinkTemplate.PostTimeout;
                    }
                    else if (m_state == STATE_POST_RETURN_BLINK)
                    {
                        // Only the bounce path re-enables target validation inside update.
                        ProjectileManager.SetValidateTarget(Owner, true);

                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Scans grid cells in a square around pos and adds obstruction cells and units to the two
        /// lists. It returns the m_obstacles list itself, which the next call clears.
        /// </summary>
        public List<int> objectsAtLocation(Vector3 pos)
        {
            m_obstacles.Clear();
            m_damageTargets.Clear();

            Vector2 p = new Vector2(pos.x, pos.z);
            float checkRadius = Mathf.Max(m_blinkTemplate.Radius, m_damageRadius);
            // The scan reaches the whole-number part of the larger radius. For example, Radius 1.5
            // and damage radius 2.7 give bounds 2, which is a 5 by 5 block of cells.
            int checkBounds = (int)checkRadius;
            WorldGrid grid = WorldGrid.instance;
            Vector2 tmp = Vector2.zero;
            for (int j = -checkBounds; j <= checkBounds; ++j)
            {
                for (int i = -checkBounds; i <= checkBounds; ++i)
                {
                    tmp.Set(pos.x + i, pos.z + j);

                    // Cells outside the grid are skipped. Index 0 is never treated as an
                    // obstruction.
                    if (tmp.x >= 0 && tmp.x < grid.Size.x
                        && tmp.y >= 0 && tmp.y < grid.Size.y)
                    {
                        int index = grid.getAt((int)tmp.x, (int)tmp.y);
                        if (index != 0 && grid.isObstruction(index))
                        {
                            // The distance here is a plain distance, not a squared one. A cell can
                            // land in both lists, and Contains keeps each index only once per
                            // list.
                            float distSqr = Vector2.Distance(tmp, p);
                            if (distSqr <= m_damageRadius)
                            {
                                if (!m_damageTargets.Contains(index))
                                {
                                    m_damageTargets.Add(index);
                                }
                            }

                            if (distSqr <= m_blinkTemplate.Radius)
                            {
                                if (!m_obstacles.Contains(index))
                                {
                                    m_obstacles.Add(index);
                                }
                            }
                        }
                    }
                }
            }

            // Add from units
            addUnits(pos, m_blinkTemplate.Radius, m_obstacles);
            // Units are added after the grid cells. Blockers use the template Radius and damage
            // targets use the boosted damage radius.
            addUnits(pos, m_damageRadius, m_damageTargets);

            return m_obstacles;
        }

        private void addUnits(Vector3 pos, float radius, List<int> list)
        {
            // Adds each object in the circle once. Objects without a store and any unit whose AI
            // is EnemyStructureAI are left out.
            List<int> inArea = Engine.ObjectManager.instance.getObjectsInCircle(pos, radius, false);
            foreach (int id in inArea)
            {
                if (!list.Contains(id))
                {
                    Engine.ObjectManager.Store store = Engine.ObjectManager.instance.getStore(id);
                    if (store != null && !(store.unitAi is EnemyStructureAI))
                    {
                        list.Add(id);
                    }
                }
            }
        }

        private void onReplayBlinkReturn(int id, object data)
        {
            // Ignores return events for other owners.
            if (id == Owner)
            {
                bool overlap = (bool)data;
                m_replayReturnState = overlap ? REPLAY_RETURN_STATE_BOUNCE : REPLAY_RETURN_STATE_STAY;
            }
        }

        /// <summary>
        /// Two passes over the targets. The first queues a damage event for each target with a
        /// store, using the template damage for that target's unit template and this ability's
        /// crit. The second adds hit effects only while the event queue is not full.
        /// </summary>
        private void doDamageToTargets()
        {
            foreach (int id in m_damageTargets)
            {
                Engine.ObjectManager.Store store = Engine.ObjectManager.instance.getStore(id);
                if (store != null)
                {
                    float damage = Template.getDamage(store.unitAi.Template.Id);
                    DoDamage dd = new DoDamage(Owner, id, damage);
                    dd.Crit = m_crit;
                    CombatInstance.EventQueue.addEvent(dd);
                }
            }
            foreach (int id in m_damageTargets)
            {
                if (!CombatInstance.EventQueue.full())
                {
                    Engine.ObjectManager.Store store = Engine.ObjectManager.instance.getStore(id);
                    if (store != null)
                    {
                        // Walls and plain units get the small hit effect; all other targets get
                        // the large one. Both use the LUT index taken from the mech's components.
                        if (store.unitAi is EnemyWallAI || store.unitAi is UnitAI)
                        {
                            CombatInstance.EventQueue.addEvent(new CreateFXLUT(m_blinkTemplate.SmallTargetHitFX, store.position + Vector3.up, Quaternion.identity, m_lutIndex));
                        }
                        else
                        {
                            CombatInstance.EventQueue.addEvent(new CreateFXLUT(m_blinkTemplate.LargeTargetHitFX, store.position + Vector3.up, Quaternion.identity, m_lutIndex));
                        }
                    }
                }
            }
        }
    }
}
