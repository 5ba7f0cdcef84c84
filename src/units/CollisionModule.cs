/*
 * Tracks how many static objects or enemy structures this object is touching and answers
 * OnCollidingWithStatic for its own id with whether that count is above zero. addModule attaches
 * it only when combat state requires collision.
 */
using combat;
using utils;
using Engine;

using UnityEngine;

using System.Collections.Generic;

using units.states;

namespace units
{
    public class CollisionModule : MonoBehaviour
    {
        private HashSet<int> m_activeCollisions;
        private HashSet<int> m_ignore;
        private int m_numActiveCollisions;
        private int m_ownerId;

        public static void addModule(GameObject obj)
        {
            if (CombatState.instance.RequiresCollision)
            {
                obj.AddComponent<CollisionModule>();
            }
        }

        private void Start()
        {
            m_activeCollisions = new HashSet<int>();
            m_ignore = new HashSet<int>();
            m_numActiveCollisions = 0;
            m_ownerId = gameObject.GetInstanceID();
            // Removed in OnDestroy.
            StateDispatcher.instance.OnCollidingWithStatic += onCollidingWithStatic;
        }

        private void OnDestroy()
        {
            StateDispatcher.instance.OnCollidingWithStatic -= onCollidingWithStatic;
            m_activeCollisions.Clear();
            m_ignore.Clear();
            m_activeCollisions = null;
            m_ignore = null;
        }

        private void onCollidingWithStatic(int id, ref object data)
        {
            if (id == m_ownerId)
            {
                // Only this object's own query is answered; other ids leave data untouched.
                data = m_numActiveCollisions > 0;
            }
        }

        private void OnCollisionEnter(Collision collision)
        {
            int id = collision.gameObject.GetInstanceID();
            
            // Each other object is classified on first contact. Matches go into the active set,
            // and everything else, including objects with no ObjectManager entry, goes into
            // m_ignore, so later contacts skip the lookup.
            if (!m_ignore.Contains(id) && !m_activeCollisions.Contains(id))
            {
                ObjectManager.Entry store = ObjectManager.instance.getEntry(id);
                if (store != null && (store.isStatic || store.unitAi as EnemyStructureAI != null))
                {
                    m_activeCollisions.Add(id);
                    m_numActiveCollisions = m_activeCollisions.Count;
                }
                else
                {
                    m_ignore.Add(id);
                }
            }
        }

        private void OnCollisionExit(Collision collision)
        {
            int id = collision.gameObject.GetInstanceID();
            m_activeCollisions.Remove(id);
            // Removing an ignored or unknown id changes nothing, so the count stays equal to the
            // active set size.
            m_numActiveCollisions = m_activeCollisions.Count;
        }
    }
}
