/*
 * Callback type that receives the chat service's new EServiceState.
 */
namespace daltezo.chat
{	
	public delegate void OnServiceStateDelegate (EServiceState _state);
}
