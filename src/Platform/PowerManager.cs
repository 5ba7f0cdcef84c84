/*
 * Low-power-mode check; isLowPowerMode returns false whatever the device state.
 */
namespace Platform
{
	public static class PowerManager
	{
		public static bool isLowPowerMode()
		{
			return false;
		}
	}
}
