/*
 * Callback type for room state, receiving the ChatRoom concerned.
 */
namespace daltezo.chat
{
	public delegate void OnRoomStateDelegate (ChatRoom _room);
}
