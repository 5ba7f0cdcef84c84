using System.Collections.Generic;

namespace ChatSystem
{
	/// <summary>
	/// A message of the alliance itself (a member joined, left, was promoted; a zone-war signal),
	/// shown as the localized text of MessageLocaKey with MessageSubs.
	/// </summary>
	public class AllianceSystemMessage : DosChatMessage
	{
		public string MessageLocaKey;
		public Dictionary<string, string> MessageSubs;
	}
}
