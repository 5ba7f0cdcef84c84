/*
 * Regex rule kinds for chat: normal, self-show and two replacement kinds.
 */
namespace daltezo.chat
{
	public enum ERegexType
	{
		NORMAL, SELFSHOW, ILLAGEREPLACE, RANDOMREPLACE
	}
}
