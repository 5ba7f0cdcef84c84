/*
 * Callback type with no arguments, for available-room notices.
 */
namespace daltezo.chat
{
	public delegate void OnAvailableRoomsDelegate ();
}
