/*
 * Callback type that receives a BuddyList.
 */
namespace daltezo.chat
{	
	public delegate void OnBuddyListDelegate (BuddyList _buddyList);
}
