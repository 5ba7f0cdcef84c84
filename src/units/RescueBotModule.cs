/*
 * Plays a timed rescue. At 1.5 seconds it queues the mechFall sound, at 2.75 seconds it snaps
 * Target onto this object's Bone_Attach bone, and six seconds later it detaches Target and
 * destroys Bot, plus Target when DestroyTarget is set. A victory scene cuts this short by
 * releasing Target and destroying this object.
 */
using UnityEngine;

namespace units
{
	public class RescueBotModule : MonoBehaviour
	{
		public GameObject Bot = null;
		public GameObject Target = null;
		public bool DestroyTarget = false;

		private Status m_status = Status.Collect;
		private float m_timeout;
		private float m_fallSoundTimeout;

		private void Start()
		{
			useGUILayout = false;
			m_status = Status.Collect;
			
			m_timeout = 2.75f;
			m_fallSoundTimeout = 1.5f;

			combat.CombatDispatcher.instance.OnVictoryScene += onVictoryScene;
		}

		private void OnDestroy()
		{
			combat.CombatDispatcher.instance.OnVictoryScene -= onVictoryScene;
		}

		private void onVictoryScene()
		{
			if (Target != null)
			{
				// Unparenting first keeps Target alive when this object is destroyed.
				Target.transform.parent = null;
			}
			Destroy(gameObject);
		}

		private void Update()
		{
			var dt = Engine.GlobalTime.Instance.Delta;

			if (m_fallSoundTimeout > 0.0f)
			{
				m_fallSoundTimeout -= dt;
				if (m_fallSoundTimeout <= 0.0f)
				{
					Engine.audio.AudioManager.Instance.queue("mechFall");	
				}
			}

			// m_timeout keeps counting down after Done, but no branch acts on it.
			m_timeout -= dt;

			if (m_timeout < 0.0f)
			{
				if (m_status == Status.Collect)
				{
					var bone = utils.UnityUtils.getTransform(gameObject, "Bone_Attach");

					Target.transform.parent = bone;
					Target.transform.position = Vector3.zero;
					// Local position zero places Target exactly at the bone.
					Target.transform.localPosition = Vector3.zero;
					Target.transform.rotation = Quaternion.identity;

					m_status = Status.Die;
					m_timeout = 6.0f;
				}
				else if (m_status == Status.Die)
				{
					// Target is only released or destroyed while still attached.
					if (Target.transform.parent != null)
					{
						Target.transform.parent = null;
						if (DestroyTarget)
						{
							Destroy(Target);	
						}
						
					}
					Destroy(Bot);
					Bot = null;
					Target = null;
					m_status = Status.Done;
				}
			}
		}

		private enum Status
		{
			Collect,	
			Die,	
			Done,	
		}
	}
}
