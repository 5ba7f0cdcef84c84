/*
 * Actions that can be applied to a buddy entry: add, update or remove.
 */
namespace daltezo.chat
{
	public enum EBuddyAction
	{
		Add,
		Update,
		Remove
	}
}
