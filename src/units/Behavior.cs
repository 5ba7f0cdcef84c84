/*
 * Holds unit movement behaviours and drop-pod effects. Each behaviour's update computes a sideways
 * steering point, clears it against the world grid, and queues an ImpulseTo event for the owner.
 * DropPod components run a timed fall, impact and unpack sequence on a target GameObject, and
 * their subclasses change what impact and completion do to that target.
 */
using Engine;//from Assembly-CSharp
using UnityEngine;
using System;

namespace units
{
    public class Behavior
    {
        public Behavior()
        {
        }

        /// <summary>
        /// The base behaviour does nothing. Subclasses override update to queue movement.
        /// </summary>
        public virtual void update(float time, int ownerId, int targetId, Engine.ObjectManager.Store store, Engine.ObjectManager.Store targetStore)
        {
        }
    }

    public class EncircleBehavior : Behavior
    {
        /// <summary>
        /// Set to -1 by the constructor, and nothing here changes it.
        /// </summary>
        private float m_direction; // << 1 = CCW, -1 = CW

        public EncircleBehavior()
        {
            m_direction = -1;
        }

        /// <summary>
        /// Steers one unit sideways relative to the line toward the target. For example, owner at
        /// the origin and target at (0,0,1): Cross((0,0,1), up) gives (-1,0,0), and ×-1 gives an
        /// aim point at owner+(1,0,0). If the two positions coincide, the normalized direction is
        /// zero and the aim point is the owner's own position.
        /// </summary>
        public override void update(float time, int ownerId, int targetId, Engine.ObjectManager.Store ownerStore, Engine.ObjectManager.Store targetStore)
        {
            // calc a directional offset
            Vector3 direction = targetStore.position;
            direction -= ownerStore.position;
            direction.Normalize();
            Vector3 circleOffset = Vector3.Cross(direction, Vector3.up);
            circleOffset *= m_direction;
            circleOffset += ownerStore.position;

            // move towards offset
            circleOffset = world.WorldGrid.instance.getClearPos(ownerStore.position, circleOffset, ownerId, 0, ownerStore.locomotor.Hover, false, ownerStore.unitAi.Large);
            Vector3 impulse = combat.CombatUtils.getForce(ownerStore, circleOffset);
            Quaternion facing = combat.CombatUtils.getFacing(ownerStore);
            CombatInstance.EventQueue.addEvent(new combat.ImpulseTo(ownerId, impulse, facing));
        }
    }

    public class SplitBehavior : Behavior
    {
        private Vector3 m_startingPos;
        private float m_direction;

        /// <summary>
        /// true maps to -1 and false to 1.
        /// </summary>
        public SplitBehavior(Vector3 pos, bool direction)
        {
            m_startingPos = pos;
            m_direction = direction ? -1 : 1;
        }

        /// <summary>
        /// splitPoint lies one unit beside the target, perpendicular to the line from the starting
        /// position to the target. The owner is pushed only while its bearing from the target is
        /// more than about 37° from that side (dot below 0.8).
        /// </summary>
        public override void update(float time, int ownerId, int targetId, Engine.ObjectManager.Store ownerStore, Engine.ObjectManager.Store targetStore)
        {
            Vector3 target = targetStore.position;
            target -= m_startingPos;
            target = Vector3.Cross(target, Vector3.up);
            target.Normalize();
            target *= m_direction;
            Vector3 splitPoint = targetStore.position + target;

            // Calculate dot product between current direction towards target pos and our desired end goal
            target = splitPoint;
            target -= targetStore.position;
            target.Normalize();
            Vector3 forward = ownerStore.position;
            forward -= targetStore.position;
            forward.Normalize();
            float dot = Vector3.Dot(forward, target);

            // Not exactly perperdicular, we need to push to the splitpoint a bit more
            if (dot < 0.8f)
            {
                // Steers sideways relative to the owner's own facing, not toward splitPoint
                // directly.
                Vector3 circleOffset = Vector3.Cross(ownerStore.forward, Vector3.up);
                circleOffset *= m_direction;
                circleOffset += ownerStore.position;

                // move towards offset
                circleOffset = world.WorldGrid.instance.getClearPos(ownerStore.position, circleOffset, ownerId, 0, ownerStore.locomotor.Hover, false, ownerStore.unitAi.Large);
                Vector3 impulse = combat.CombatUtils.getForce(ownerStore, circleOffset);
                Quaternion facing = combat.CombatUtils.getFacing(ownerStore);
                CombatInstance.EventQueue.addEvent(new combat.ImpulseTo(ownerId, impulse, facing));
            }
        }
    }

    /// <summary>
    /// Timeline after InitialDelay: impact at 0.95 s, and completion at 3.45 s because Start adds
    /// the impact time to the unpack time.
    /// </summary>
    public class DropPod : MonoBehaviour
    {
        protected GameObject Target;

        private GameObject m_fallingFX;
        private GameObject m_impactFX;
        private GameObject m_impactTemplate;

        public float InitialDelay;
        private float m_impactTimeout = 0.95f;
        private float m_unpackTime = 2.5f;
        private bool m_startedFalling;
        private bool m_isDelayComplete = true;

        /// <summary>
        /// Target is assigned right after AddComponent, so it is set before Start runs.
        /// </summary>
        public static void CreateDropPod(GameObject target)
        {
            var template = utils.TemplateCache.getTemplate("structures:DropPods/Prefabs/DropPod3x3");
            var go = (GameObject)Instantiate(template, target.transform.position, Quaternion.identity);
            var dropPod = go.AddComponent<DropPod>();
            dropPod.Target = target;
        }

        void Start()
        {
            m_fallingFX = ((Transform)utils.UnityUtils.getTransformContainsName(this.gameObject, "FallingFX")).gameObject;
            m_fallingFX.SetActive(false);
            m_impactTemplate = utils.TemplateCache.getTemplate("fx:prefabs/hitfx/DropPodHitFX");

            this.transform.position = Target.transform.position;
            // 2.5 + 0.95 = 3.45. Both timers count down in the same Update, so completion comes
            // 2.5 s after impact.
            m_unpackTime += m_impactTimeout;

            utils.UnityUtils.playAnimation(this.gameObject, "DropPodFalling", 0);
        }

        protected virtual void OnImpact()
        {
            if (Target != null)
            {
                m_fallingFX.SetActive(false);
                utils.UnityUtils.setMode(Target, "Pristine");
                Target = null;
            }
        }

        protected virtual void OnComplete()
        {
            utils.UnityUtils.playAnimation(this.gameObject, "DropPodSinking", 0.25f);
            Destroy(this.gameObject, 3.5f);
        }

        void Update()
        {
            var delta = GlobalTime.Instance.Delta;

            // No other step runs during the delay. Overshoot is not carried: delay 0.1 with delta
            // 0.3 leaves -0.2, and the next frame continues.
            if (InitialDelay > 0)
            {
                InitialDelay -= delta;
                return;
            }

            if (!m_startedFalling)
            {
                m_startedFalling = !m_startedFalling;
                m_fallingFX.SetActive(true);

            }

            // Restarts the falling animation exactly once, on the first frame after the delay.
            if (m_isDelayComplete)
            {
                m_isDelayComplete = false;
                utils.UnityUtils.stopAnimation(this.gameObject);
                utils.UnityUtils.playAnimation(this.gameObject, "DropPodFalling", 1);
            }

            if (m_impactTimeout > 0)
            {
                m_impactTimeout -= delta;
                if (m_impactTimeout <= 0)
                {
                    combat.Shake.addShake(Vector3.zero, 0.3f, 0.1f);
                    // Target must still be set here. The base OnImpact clears it only after this
                    // spawn.
                    m_impactFX = (GameObject)Instantiate(m_impactTemplate, Target.transform.position, Target.transform.rotation);
                    Destroy(m_impactFX, 10f);
                    Engine.audio.AudioManager.Instance.queue("deployStructure");
                    utils.UnityUtils.playAnimation(this.gameObject, "DropPodUnpackAnim", false);
                    OnImpact();
                }
            }

            if (m_unpackTime > 0)
            {
                m_unpackTime -= delta;
                if (m_unpackTime <= 0)
                {
                    OnComplete();
                }
            }
        }
    }

    public class DropPodMech : DropPod
    {
        /// <summary>
        /// Same pod as the base, but with a start delay and the mech-specific impact behaviour.
        /// </summary>
        public static void CreateDropPod(GameObject target, float delay)
        {
            var template = utils.TemplateCache.getTemplate("structures:DropPods/Prefabs/DropPod3x3");
            var go = (GameObject)Instantiate(template, target.transform.position, Quaternion.identity);
            var dropPod = go.AddComponent<DropPodMech>();
            dropPod.Target = target;
            dropPod.InitialDelay = delay;
        }

        /// <summary>
        /// Plays deploy and then idle for the target mech and activates it. Target is kept, unlike
        /// in the base class.
        /// </summary>
        protected override void OnImpact()
        {
            var id = Target.GetInstanceID();
            states.StateDispatcher.setAnimation(id, MechAnimController.EMode.Deploy, true, true);
            states.StateDispatcher.setAnimation(id, MechAnimController.EMode.Idle, true, false);
            Target.SetActive(true);
        }

        /// <summary>
        /// Overridden empty, so this pod neither sinks nor is destroyed by its own timer.
        /// </summary>
        protected override void OnComplete()
        {

        }
    }

    public class DropPodObject : DropPod
    {
        public static void Create(GameObject target)
        {
            var template = utils.TemplateCache.getTemplate("structures:DropPods/Prefabs/DropPod3x3");
            var go = (GameObject)Instantiate(template, target.transform.position, Quaternion.identity);
            var dropPod = go.AddComponent<DropPodObject>();
            dropPod.Target = target;
            // The target stays hidden until OnImpact activates it.
            target.SetActive(false);
        }

        /// <summary>
        /// Only reveals the target, and leaves the falling effect and mode untouched.
        /// </summary>
        protected override void OnImpact()
        {
            if (Target != null)
            {
                Target.SetActive(true);
                Target = null;
            }
        }
    }

}
