/*
 * Connection states of the chat service, from closed to connected.
 */
namespace daltezo.chat
{
	public enum EServiceState
	{
		CLOSED,
		CONNECTING,
		UNAVAILABLE,
		CONNECTED
	}
}
