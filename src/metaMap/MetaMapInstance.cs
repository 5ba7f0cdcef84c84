using UnityEngine;

namespace metaMap
{
	/// <summary>
	/// The root behaviour of the meta map scene (MetaScene2).
	/// </summary>
	public class MetaMapInstance : MonoBehaviour
	{
		public static MetaMapInstance Instance = null;

		/// <summary>
		/// Whether a tap on the map selects a zone; the tutorial turns it off while it shows the map.
		/// </summary>
		public bool SelectionActive = true;

		void Awake()
		{
			Instance = this;
		}

		void OnDestroy()
		{
			if (Instance == this)
			{
				Instance = null;
			}
		}
	}
}
