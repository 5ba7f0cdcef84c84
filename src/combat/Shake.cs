using System.Collections.Generic;
using UnityEngine;

namespace combat
{
	// Camera shakes: each starts at a ground position with a strength that fades out over its
	// duration. The renderer is not rebuilt, so the running shakes are only kept.
	public class Shake
	{
		private class Entry
		{
			public Vector2 Position;
			public float Strength;
			public float End;
		}

		private static List<Entry> s_shakes = new List<Entry>();

		public static void addShake(Vector2 position, float strength, float duration)
		{
			float now = Time.time;
			s_shakes.RemoveAll(e => e.End <= now);
			Entry entry = new Entry();
			entry.Position = position;
			entry.Strength = strength;
			entry.End = now + duration;
			s_shakes.Add(entry);
		}
	}
}
