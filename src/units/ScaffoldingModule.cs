/*
 * Shows construction scaffolding that first unpacks, then after the unpack clip's length swaps in
 * a working bot, sparks and the main model. PackUp reverses this and destroys the object. Child
 * objects are found by names built from Type and Size, so Start must run before PackUp.
 */
using UnityEngine;
using utils;

namespace units
{
	public class ScaffoldingModule : MonoBehaviour
	{
		public string Type;
		public int Size;
		private GameObject m_bot;
		private GameObject m_anim;
		private GameObject m_sparks;
		private GameObject m_main;
		private float m_animLength;
		private float m_timeout;
		private Animation m_animation;
		
		private void Start()
		{
			base.useGUILayout = false;
			// The bot is always the 3x3 one, whatever Size is.
			this.m_bot = UnityUtils.getTransform(base.gameObject, "Scaffold" + 3 + "x" + 3 + "_Bot").gameObject;
			this.m_anim = UnityUtils.getTransform(base.gameObject, this.Type + this.Size + "x" + this.Size + "_Anim").gameObject;
			this.m_sparks = UnityUtils.getTransform(base.gameObject, "Sparks").gameObject;
			this.m_main = UnityUtils.getTransform(base.gameObject, this.Type + this.Size + "x" + this.Size).gameObject;
			this.m_anim.tag = "fx";
			this.m_animation = this.m_anim.GetComponent<Animation>();
			this.m_animLength = this.m_animation["UnPack"].length;
			this.m_bot.SetActive(false);
			this.m_sparks.SetActive(false);
			this.m_anim.SetActive(true);
			this.m_main.SetActive(false);
			this.m_timeout = this.m_animLength;
			Animation animation = this.m_bot.GetComponent<Animation>();
			if (animation != null)
			{
				// The repair animation runs at half speed only when the bot has an Animation
				// component.
				animation["Repair"].speed = 0.5f;
			}
			UnityUtils.SetTag(base.gameObject, "fx");
		}
		
		private void Update()
		{
			if (this.m_timeout > 0f)
			{
				this.m_timeout -= Time.deltaTime;
				if (this.m_timeout < 0f)
				{
					this.m_bot.SetActive(true);
					this.m_sparks.SetActive(true);
					this.m_main.SetActive(true);
					this.m_anim.SetActive(false);
					// The bot's repair animation starts from a random frame rather than from the
					// beginning.
					UnityUtils.setRandomAnimationFrame(this.m_bot, "Repair");
				}
			}
		}
		
		public void PackUp()
		{
			Object.Destroy(base.gameObject, this.m_animLength + 0.1f);
			this.m_bot.SetActive(false);
			this.m_sparks.SetActive(false);
			this.m_main.SetActive(false);
			this.m_anim.SetActive(true);
			this.m_animation["UnPack"].speed = -1f;
			// Plays the unpack clip backwards from its last frame; the object is destroyed 0.1
			// seconds after that reversed clip would end.
			this.m_animation["UnPack"].time = this.m_animLength;
			this.m_animation.Play("UnPack");
		}

		private void OnDestroy()
		{
			base.gameObject.transform.parent = null;
			m_animation = null;
			m_bot = null;
			m_sparks = null;
			m_anim = null;
			m_main = null;
		}

	}
}
