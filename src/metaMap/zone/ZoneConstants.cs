/*
 * Border and sub-zone type enums for map zones.
 */
using UnityEngine;

namespace metaMap.zone
{
	public enum EBorderType
	{
		Claimed,
		Locked,
		Active
	}

	public enum ESubZoneType
	{
		Claimed,
		Active,
		Locked,
		Ocean,
		Empty
	}
}
