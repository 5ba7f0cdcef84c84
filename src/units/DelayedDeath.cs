/*
 * Plays the Death animation on a child Animation and destroys the object when the clip ends. On
 * destroy it spawns DeathFX at the Death.Bone transform, if both it and FXManager exist, and
 * queues DeathSFX under this object's id.
 */
using settings;
using utils;

using UnityEngine;

namespace units
{
    public class DelayedDeath : MonoBehaviour
    {
        public EnemyTemplate.Death Death;
        public string DeathFX;
        public string DeathSFX;

        private void Start()
        {
            useGUILayout = false;

            Animation anim = gameObject.GetComponentInChildren<Animation>();
            float length = anim[Death.Animation].length;
            anim.Play(Death.Animation);
            // The destroy delay equals the clip's length, so the animation plays out once before
            // removal.
            Destroy(gameObject, length);
        }

        private void OnDestroy()
        {
            if (DeathFX != null)
            {
                Transform t = UnityUtils.getTransform(gameObject, Death.Bone);

                if(t != null && fx.FXManager.instance != null)
                    fx.FXManager.instance.create(DeathFX, t.position, Quaternion.identity);
            }

            if (DeathSFX != null)
            {
                Engine.audio.AudioManager.Instance.queue(DeathSFX, gameObject.GetInstanceID());
            }
        }
    }
}
