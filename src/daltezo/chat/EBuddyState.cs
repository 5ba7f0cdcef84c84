/*
 * Relationship states a buddy can be in, from pending friend requests to transient.
 */
namespace daltezo.chat
{
	public enum EBuddyState
	{
		FriendAskSent,
		FriendAskRecieved,
		Friend,
		Neutral,
        SocialFriend,
		Transient
	}
}
