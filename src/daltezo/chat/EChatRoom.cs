/*
 * Chat room kinds: private, global, alliance, system, and ten custom slots.
 */
namespace daltezo.chat
{
	public enum EChatRoom
	{
		PRIVATE,
		GLOBAL,
		ALLIANCE,
		SYSTEM,
		CUSTOM_00,
		CUSTOM_01,
		CUSTOM_02,
		CUSTOM_03,
		CUSTOM_04,
		CUSTOM_05,
		CUSTOM_06,
		CUSTOM_07,
		CUSTOM_08,
		CUSTOM_09
	}
}
