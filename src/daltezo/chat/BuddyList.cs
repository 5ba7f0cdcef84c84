namespace daltezo.chat
{
	/// <summary>
	/// The players the chat knows and their relation to the player, as OnBuddyListDelegate hands
	/// it over. The game keeps no buddies over the chat (its rooms are the global and alliance
	/// ones), so nothing fills it.
	/// </summary>
	public class BuddyList
	{
	}
}
