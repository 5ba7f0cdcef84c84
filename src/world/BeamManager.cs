using System.Collections.Generic;
using UnityEngine;
using Engine;
using settings;

namespace world
{
	/// <summary>
	/// Links the base's beam sources to the reflectors they point at: a source (or a reflector it
	/// feeds) links to the nearest reflector within its weapon range that lies straight ahead
	/// (within about 8 degrees). A linked beam reaches only as far as its link.
	/// </summary>
	public class BeamManager
	{
		public static BeamManager Instance = null;

		private Dictionary<int, int> m_links = new Dictionary<int, int>();
		private Dictionary<int, float> m_ranges = new Dictionary<int, float>();

		public static void Init()
		{
			Instance = new BeamManager();
		}

		public static void Dispose()
		{
			Instance = null;
		}

		// The distance to the linked object of a beam, or 0 when it is not linked.
		public static float getRange(int id)
		{
			float range;
			if (Instance != null && Instance.m_ranges.TryGetValue(id, out range))
			{
				return range;
			}
			return 0.0f;
		}

		// The id the beam of id is linked to, 0 when none.
		public int getLink(int id)
		{
			int link;
			return m_links.TryGetValue(id, out link) ? link : 0;
		}

		// True for a linked beam and for a reflector something is linked to.
		public bool isLinked(int id)
		{
			return m_links.ContainsKey(id) || m_links.ContainsValue(id);
		}

		// Any source or reflector that moved, came or went: every link is worked out again.
		public void updateLink(int id)
		{
			m_links.Clear();
			m_ranges.Clear();
			if (WorldDispatcher.instance == null)
			{
				return;
			}
			List<int> sources = new List<int>();
			List<int> reflectors = new List<int>();
			if (WorldDispatcher.instance.OnGetBeamSources != null)
			{
				WorldDispatcher.instance.OnGetBeamSources(id, sources);
			}
			if (WorldDispatcher.instance.OnGetBeamReflectors != null)
			{
				WorldDispatcher.instance.OnGetBeamReflectors(id, reflectors);
			}
			sources.AddRange(reflectors);
			foreach (int source in sources)
			{
				link(source, reflectors);
			}
		}

		private void link(int source, List<int> reflectors)
		{
			ObjectManager.Entry entry = ObjectManager.instance.getEntry(source);
			if (entry == null)
			{
				return;
			}
			float bestDist = weaponRange(entry.obj);
			int best = 0;
			Vector3 facing = entry.transform.forward;
			foreach (int reflector in reflectors)
			{
				ObjectManager.Entry other = reflector != source ? ObjectManager.instance.getEntry(reflector) : null;
				if (other != null)
				{
					float dist = units.BeamReflectorAI.getChainedDistance(entry.transform.position, facing, source,
					                                                      other.transform.position, reflector, bestDist);
					if (dist >= 0.0f)
					{
						bestDist = dist;
						best = reflector;
					}
				}
			}
			if (best != 0)
			{
				m_links[source] = best;
				m_ranges[source] = bestDist;
			}
		}

		private static float weaponRange(GameObject obj)
		{
			StoredDataModule module = obj.GetComponent<StoredDataModule>();
			ObjectTemplate template = module != null ? ObjectTemplate.getTemplate(module.Template) : null;
			return template != null && template.Weapon != null ? template.Weapon.MaxRange : 0.0f;
		}
	}
}
