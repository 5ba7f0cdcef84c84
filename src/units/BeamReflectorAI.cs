/*
 * Lets a reflector take part in beam chains: other beam units aim at their best target, and damage
 * is redirected through this reflector. On world updates, or one second after combat starts,
 * updateChain asks OnGetBeams for every beam. It picks each beam's best target, cached per beam in
 * m_bests, and records the beams aiming straight at this reflector in m_beams. For each damaging
 * beam whose chain of best targets reaches here, it creates a Beam weapon. Update advances these
 * weapons each frame, and onBeamEnable fires the one for a source whose beam is enabled toward
 * this reflector. Killed, OnDestroy and dispose unhook the events, and upgrading stops chains
 * forming.
 */
using System.Collections.Generic;

using combat;
using settings;
using utils;

using Engine;
using units.states;
using world;

using UnityEngine;

namespace units
{
    public class BeamReflectorAI : StaticAI
    {
        private List<int> m_beams;
        private Dictionary<int, Weapon> m_weapons;
        private Dictionary<int, int> m_bests;
        private HashSet<int> m_visited;
        private int m_ownerId;
        private bool m_upgrading;
        private bool m_disabled;

        protected override void Start()
        {
            base.Start();
            m_ownerId = gameObject.GetInstanceID();
            m_beams = new List<int>();
            m_weapons = new Dictionary<int, Weapon>();
            m_bests = new Dictionary<int, int>();
            m_visited = new HashSet<int>();
            // Handlers added here are removed in dispose and in OnDestroy or Killed, which both
            // call it.
            StateDispatcher.instance.OnBeamEnable += onBeamEnable;
            WorldGrid.instance.OnUpdated += onWorldUpdated;
            CombatDispatcher.instance.OnCombatStart += onCombatStart;
        }

        protected override void OnDestroy()
        {
            dispose();
            CombatDispatcher.instance.OnCombatStart -= onCombatStart;
            base.OnDestroy();
        }

        public override void Killed()
        {
            // Sends invalid signal info to the feeding beams before the weapons are disposed.
            clearChain();
            dispose();
            CombatDispatcher.instance.OnCombatStart -= onCombatStart;
            // Cancels a pending updateChain scheduled by onCombatStart.
            CancelInvoke("updateChain");
            base.Killed();
        }

        public override void setDisabled(bool disable)
        {
            if (disable)
            {
                // Stops firing weapons at once; m_disabled also blocks new shots in onBeamEnable.
                foreach (KeyValuePair<int, Weapon> kvp in m_weapons)
                {
                    if (kvp.Value != null)
                    {
                        kvp.Value.stop();
                    }
                }
            }
            m_disabled = disable;
            base.setDisabled(disable);
        }

        public List<int> Beams
        {
            get
            {
                return m_beams;
            }
        }

        private void dispose()
        {
            if (WorldGrid.instance != null)
            {
                WorldGrid.instance.OnUpdated -= onWorldUpdated;
            }
            StateDispatcher.instance.OnBeamEnable -= onBeamEnable;
            if (m_weapons != null)
            {
                foreach (KeyValuePair<int, Weapon> kvp in m_weapons)
                {
                    if (kvp.Value != null)
                    {
                        kvp.Value.dispose();
                    }
                }
                // Nulling m_weapons makes Update skip the weapon loop.
                m_weapons = null;
            }
        }

        protected override void addStates(Statemachine stateMachine)
        {
            // findTarget moves to attackTarget, and attackTarget returns to findTarget on both of
            // its outcomes.
            stateMachine.addState("findTarget", new FindBeamTargetState("attackTarget"));
            stateMachine.addState("attackTarget", new SignalSourceState("findTarget", "findTarget", this));
        }

        protected override void Update()
        {
            base.Update();
            if (m_weapons != null)
            {
                float elapced = Time.deltaTime;
                foreach (KeyValuePair<int, Weapon> kvp in m_weapons)
                {
                    if (kvp.Value != null)
                    {
                        kvp.Value.update(elapced);
                    }
                }
            }
        }

        private void onBeamEnable(int id, int source, object data)
        {
            ObjectManager.Store ownerStore = ObjectManager.instance.getStore(OwnerId);
            if (ownerStore != null)
            {
                Beam.EnableInfo info = data as Beam.EnableInfo;
                // Only enabling events count; the distance is written back into the same info
                // object for the caller.
                if (info.Enabled)
                {
                    float distance = isChained(ownerStore, id);
                    if (distance >= 0)
                    {
                        info.Distance = distance;
                        // A weapon exists for a source only after updateChain found a chain from
                        // it to this reflector.
                        if (m_weapons.ContainsKey(source) && !m_disabled)
                        {
                            m_weapons[source].shoot(source);
                        }
                    }
                }
            }
        }

        private void onWorldUpdated()
        {
            // Rebuilding needs the OnGetBeams event, so without subscribers the chain is left as
            // it is.
            if (StateDispatcher.instance.OnGetBeams != null)
            {
                updateChain();
            }
        }

        /// <summary>
        /// Returns the distance from this reflector's edge to a beam that aims straight at it, or
        /// -1 for any other beam. Another reflector counts one unit farther. Example: centers 5
        /// apart, other a reflector, owner radius 2 gives 5 + 1 - 2 = 4.
        /// </summary>
        private float isChained(ObjectManager.Store ownerStore, int other)
        {
            if (m_beams.Contains(other))
            {
                ObjectManager.Store otherStore = ObjectManager.instance.getStore(other);
                if (otherStore != null)
                {
                    Vector3 pos = ownerStore.position;
                    pos -= otherStore.position;
                    float magnitude = pos.magnitude;
                    if (otherStore.unitAi as BeamReflectorAI != null)
                    {
                        ++magnitude;
                    }
                    return magnitude - ownerStore.radius;
                }
            }
            return -1;
        }

        private void onCombatStart()
        {
            if (!m_upgrading)
            {
                // Delayed one second, as an invoke by name, so it can be cancelled in Killed.
                Invoke("updateChain", 1);
            }
        }

        private void clearChain()
        {
            // Valid stays false, telling each feeding beam it no longer has a target in angle.
            SignalSourceState.SignalSourceInfo info = new SignalSourceState.SignalSourceInfo();
            info.Valid = false;
            foreach (int id in m_beams)
            {
                StateDispatcher.instance.OnBeamInAngle(id, info);
            }
        }

        /// <summary>
        /// Returns the distance when pos is nearer than bestDist and within the source's facing
        /// cone, else -1. A dot product of at least 0.99 between unit vectors keeps the cone to
        /// about 8 degrees either side.
        /// </summary>
        public static float getChainedDistance(Vector3 sourcePos, Vector3 sourceFacing, int sourceId, Vector3 pos, int id, float bestDist)
        {
            Vector3 direction = pos;
            direction -= sourcePos;
            float magnitude = direction.magnitude;
            if (magnitude < bestDist)
            {
                direction.Normalize();
                float product = Vector3.Dot(direction, sourceFacing);
                if (product >= 0.99f)
                {
                    return magnitude;
                }
            }
            return -1;
        }

        /// <summary>
        /// Picks the nearest beam, other than the source, in front of the source and in line of
        /// sight. It starts with the source weapon's max range plus the source radius and measures
        /// center distance plus the target's radius. Example: range 10 and radius 1 give 11; a
        /// target 6 away with radius 1 scores 7 and, if aligned and visible, becomes the new limit.
        /// Returns 0 when none qualifies. Every result, 0 included, is cached until updateChain
        /// clears m_bests.
        /// </summary>
        private int bestTarget(ObjectManager.Store sourceStore, int beamId, List<int> beams)
        {
            if (m_bests.ContainsKey(beamId))
            {
                return m_bests[beamId];
            }
            float bestDist = sourceStore.unitAi.Weapon.getMaxRange();
            bestDist += sourceStore.radius;
            int bestId = 0;
            Vector2 pos = new Vector2(sourceStore.position.x, sourceStore.position.z);
            foreach (int id in beams)
            {
                if (id != beamId)
                {
                    ObjectManager.Store otherStore = ObjectManager.instance.getStore(id);
                    if (otherStore != null)
                    {
                        Vector3 direction = otherStore.position;
                        direction -= sourceStore.position;
                        float distance = direction.magnitude;
                        distance += otherStore.radius;
                        if (distance < bestDist)
                        {
                            direction.Normalize();
                            float product = Vector3.Dot(direction, sourceStore.forward);
                            if (product >= 0.99f)
                            {
                                Vector2 otherPos = new Vector2(otherStore.position.x, otherStore.position.z);
                                if (pathing.PathManager.Instance.LOS(pos, otherPos, beamId, id, false, true, false))
                                {
                                    bestDist = distance;
                                    bestId = id;
                                }
                            }
                        }
                    }
                }
            }
            // Caching keeps isRoot, which calls this again along chains, from redoing the
            // line-of-sight checks.
            m_bests[beamId] = bestId;
            return bestId;
        }

        private void OnEnemyStructureUpgrading()
        {
            // From now on onCombatStart schedules nothing and updateChain only clears.
            m_upgrading = true;
        }

        private void updateChain()
        {
            // Old targets are invalidated and the caches emptied before rebuilding, so stale best
            // targets are not reused.
            clearChain();
            m_bests.Clear();
            m_beams.Clear();
            ObjectManager.Store ownerStore = ObjectManager.instance.getStore(m_ownerId);
            if (!m_upgrading && ownerStore != null)
            {
                SignalSourceState.SignalSourceInfo info = new SignalSourceState.SignalSourceInfo();
                info.Valid = true;
                List<int> beams = new List<int>();
                StateDispatcher.instance.OnGetBeams(m_ownerId, beams);
                // The owner is added so other beams can pick this reflector as their best target.
                beams.Add(m_ownerId);
                foreach (int beam in beams)
                {
                    if (beam != m_ownerId)
                    {
                        ObjectManager.Store sourceStore = ObjectManager.instance.getStore(beam);
                        int target = bestTarget(sourceStore, beam, beams);
                        // m_beams keeps only direct feeders; longer chains are found by isRoot.
                        if (target == m_ownerId)
                        {
                            m_beams.Add(beam);
                        }
                        // Only damaging beams get a weapon, and weapons made in earlier rebuilds
                        // are kept, not recreated.
                        if (sourceStore.unitAi.Weapon.Template.Damage != 0 && !m_weapons.ContainsKey(beam))
                        {
                            // The visited set is reset per start beam so each chain walk is
                            // independent.
                            m_visited.Clear();
                            if (isRoot(beams, m_ownerId, beam))
                            {
                                m_weapons[beam] = createWeapon(ownerStore.unitAi, sourceStore.unitAi.Weapon.Template, beam);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Follows best-target links from id and returns true if they reach ownerId. A link of 0, a
        /// missing store or a revisited id ends the walk with false; the visited set also breaks
        /// cycles. Example: A aims at B and B aims at the owner, so isRoot(A) checks B and then
        /// returns true.
        /// </summary>
        private bool isRoot(List<int> beams, int ownerId, int id)
        {
            if (m_visited.Contains(id))
            {
                return false;
            }
            m_visited.Add(id);
            ObjectManager.Store store = ObjectManager.instance.getStore(id);
            if (store != null)
            {
                int target = bestTarget(store, id, beams);
                if (target != 0)
                {
                    if (target == ownerId)
                    {
                        return true;
                    }
                    else if (isRoot(beams, ownerId, target))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Builds the redirected beam: pre-shot time, range and type come from this reflector's own
        /// weapon. Shot time, radius and LUT index come from the incoming beam, and its damage and
        /// damage over time are scaled by the reflector template's Percent. Example: incoming
        /// damage 40 with Percent 0.5 gives 20.
        /// </summary>
        private Weapon createWeapon(UnitAI ownerAI, WeaponTemplate linkTemplate, int source)
        {
            WeaponTemplate template = ownerAI.Weapon.Template;
            WeaponTemplate weaponTemplate = new WeaponTemplate();
            ObjectTemplate ai = ObjectTemplate.getTemplate(ownerAI.Template.Id);
            float percent = (ai as BeamReflectorObjectTemplate).Percent;
            weaponTemplate.PreShotTime = template.PreShotTime;
            weaponTemplate.MaxRange = template.MaxRange;
            weaponTemplate.Type = template.Type;
            weaponTemplate.ShotTime = linkTemplate.ShotTime;
            weaponTemplate.Damage = linkTemplate.Damage * percent;
            weaponTemplate.DamageOverTime = linkTemplate.DamageOverTime * percent;
            weaponTemplate.Radius = linkTemplate.Radius;
            weaponTemplate.LUTIndex = linkTemplate.LUTIndex;
            Beam beam = new Beam(gameObject, weaponTemplate);
            beam.setSource(source);
            return beam;
        }
    }
}
