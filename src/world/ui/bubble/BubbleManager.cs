using System.Collections.Generic;
using UnityEngine;
using settings;

namespace world.ui.bubble
{
	/// <summary>
	/// Keeps the hint bubbles of a scene: the open ones (Bubble) age and follow their targets in
	/// update, and the hints of the tutorial that are due are handed to combat.Hints. A hint
	/// template offered once is not offered again on this device.
	/// </summary>
	public class BubbleManager
	{
		private const string OFFERED_KEY = "bubbleOffered_";

		public static BubbleManager Instance = null;

		private List<Bubble> m_bubbles = new List<Bubble>();

		public static void Init()
		{
			Instance = new BubbleManager();
		}

		public static void Dispose()
		{
			if (Instance != null)
			{
				foreach (Bubble bubble in Instance.m_bubbles.ToArray())
				{
					bubble.close();
				}
				Instance.m_bubbles.Clear();
			}
			Instance = null;
		}

		/// <summary>
		/// Offers the base's hints (those not tied to combat) that were never offered.
		/// </summary>
		public void updateTutorials()
		{
			foreach (BubbleTemplate template in BubbleTemplate.Templates)
			{
				if (!template.CombatStarted && template.MechHealth == 0)
				{
					offer(template, null);
				}
			}
		}

		/// <summary>
		/// A repair globe appeared in combat: the hint about mech health points at it.
		/// </summary>
		public void repairGlobeCreated(GameObject globe, string templateName)
		{
			Debug.Log("[combat] " + templateName + " dropped at " + globe.transform.position);
			foreach (BubbleTemplate template in BubbleTemplate.Templates)
			{
				if (template.CombatStarted && template.MechHealth != 0)
				{
					offer(template, globe);
					return;
				}
			}
		}

		// The bubbles of the location's scene, by the time passed.
		public void update(float time, UserSerialization.ELocation location)
		{
			foreach (Bubble bubble in m_bubbles.ToArray())
			{
				bubble.update(time);
			}
		}

		private void offer(BubbleTemplate template, GameObject target)
		{
			string key = OFFERED_KEY + template.Id;
			if (combat.Hints.Instance == null || PlayerPrefs.HasKey(key) || combat.Hints.Instance.isActive(template))
			{
				return;
			}
			PlayerPrefs.SetInt(key, 1);
			combat.Hints.Instance.add(template, Vector3.zero, target);
		}

		public void add(Bubble bubble)
		{
			m_bubbles.Add(bubble);
		}

		public void remove(Bubble bubble)
		{
			m_bubbles.Remove(bubble);
		}
	}
}
