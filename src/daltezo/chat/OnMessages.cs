/*
 * Callback type for messages, receiving the ChatRoom concerned.
 */
namespace daltezo.chat
{	
	public delegate void OnMessagesDelegate (ChatRoom _room);
}
