/*
 * Drives a small counter badge: a root object with a child label that plays a sound when its
 * content changes.
 */
using Engine.audio;
using UnityEngine;
using settings;

namespace UI
{
	public class Notif
	{	
		private GameObject m_root;
		private UILabel m_label;
		private string m_sound;

        public Notif(GameObject root, int defaultValue, string sound)
        {
            m_root = root;
            m_sound = sound;

            Transform obj = utils.UnityUtils.getTransform(root, "Label");
            m_label = obj.gameObject.GetComponent<UILabel>();
            setValue(defaultValue);
        }

		public void dispose()
		{
			m_label = null;
		}

		public void setValue(int amount)
		{
			string text = amount.ToString();

			// A zero amount hides the badge. The text is still updated, but no sound is played.
			m_root.SetActive(amount != 0);

			// Repeating the same value neither rewrites the label nor replays the sound.
			if (m_label.text != text)
			{
				m_label.text = text;
				if (amount != 0)
				{
					AudioManager.Instance.queue(m_sound);
				}
			}
		}
        /// <summary>
        /// Text values always show the badge, even when the text is empty.
        /// </summary>
        public void setValue(string value)
        {
            m_root.SetActive(true);

            if (m_label.text != value)
            {
                m_label.text = value;
                AudioManager.Instance.queue(m_sound);
            }
        }
	}
}
