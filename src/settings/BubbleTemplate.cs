/*
 * Init reads each bubbles entry into a BubbleTemplate and appends it to the static Templates list,
 * keeping the zoom private behind getZoom.
 */
using System.Collections.Generic;
using UnityEngine;

namespace settings
{
	// Hint bubbles from config["bubbles"], keyed by numeric id: when and where a hint shows.
	public class BubbleTemplate : SettingsReader
	{
		public static List<BubbleTemplate> Templates = new List<BubbleTemplate>();

		public int Id;
		public bool AutoShow;
		public bool CloseOnAbilityUsed;
		public bool CombatStarted;
		public float Delay;
		public bool DelayWhenHidden;
		public Vector3 DisplayPosition;
		public Vector3 Position;
		public float MechHealth;

		private float m_zoom;

		public static void Init(Dictionary<string, object> config)
		{
			Dictionary<string, object> section = getSection(config, "bubbles");
			// A new list on each call replaces bubbles from an earlier config. The list is not
			// sorted by Id, so finding a bubble by id means scanning it.
			Templates = new List<BubbleTemplate>(section.Count);
			foreach (KeyValuePair<string, object> entry in section)
			{
				Dictionary<string, object> data = (Dictionary<string, object>)entry.Value;
				BubbleTemplate t = new BubbleTemplate();
				// int.Parse throws FormatException on a non-numeric key such as "a1". That aborts
				// Init with Templates already replaced and only partly filled.
				t.Id = int.Parse(entry.Key);
				t.AutoShow = getPossibleBool(data, "AutoShow");
				t.CloseOnAbilityUsed = getPossibleBool(data, "CloseOnAbilityUsed");
				t.CombatStarted = getPossibleBool(data, "CombatStarted");
				t.Delay = getPossibleFloat(data, "Delay");
				t.DelayWhenHidden = getPossibleBool(data, "DelayWhenHidden");
				t.DisplayPosition = getPossibleVector3(data, "DisplayPosition");
				t.Position = getPossibleVector3(data, "Position");
				t.MechHealth = getPossibleFloat(data, "MechHealth");
				// The config key is "Zoom", but only getZoom exposes the value.
				t.m_zoom = getPossibleFloat(data, "Zoom");
				Templates.Add(t);
			}
		}

		// The camera zoom to pan to for this hint; 0 keeps the current zoom.
		public float getZoom()
		{
			return m_zoom;
		}
	}
}
