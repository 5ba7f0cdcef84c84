/*
 * Buddy presence values, with Null first and Unknown last.
 */
namespace daltezo.chat
{
	public enum EBuddyOnline
	{
		Null,
		Online,
		Offline,
		Unknown
	}
}
