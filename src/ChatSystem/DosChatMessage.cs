using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ChatSystem
{
	/// <summary>
	/// The body of a Dawn of Steel chat message: the JSON text carried in the XMPP body, with who
	/// sent it and when. DuplicateId is the sender's own id for the message, the same each time the
	/// room hands it out (live, then in a rejoin's history).
	/// </summary>
	public class DosChatMessage
	{
		public string DuplicateId;
		public int SenderId;
		public string SenderName;
		public int SenderCommandRank;
		public string SenderAllianceName;
		public string SenderAllianceInsignia;
		public long UnixTs;

		/// <summary>
		/// Reads a body: a system message carries MessageLocaKey, anything else is a player's text.
		/// A body that is not JSON is shown as plain text.
		/// </summary>
		public static DosChatMessage Parse(string body)
		{
			JObject json = null;
			try
			{
				json = JObject.Parse(body);
			}
			catch (JsonException) { }

			if (json == null)
			{
				return new DosHumanReadableChatMessage { HumanReadableMessage = body };
			}
			if (json["MessageLocaKey"] != null)
			{
				return json.ToObject<AllianceSystemMessage>();
			}
			return json.ToObject<DosHumanReadableChatMessage>();
		}

		public static long Now()
		{
			return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
		}
	}
}
