using System.Collections.Generic;
using Engine;
using world.alliance;

namespace UI
{
	/// <summary>
	/// The steps of joining an alliance that the screens share: the join request, and the popups
	/// that tell how it went.
	/// </summary>
	public static class JoinFlowHelper
	{
		public delegate void OnJoinResult(bool success);

		/// <summary>
		/// Asks the server to join the alliance. On success the reply is the alliance joined
		/// ({"info", "members"}), which becomes the player's alliance (leaving the one he was in); a refusal is shown in a popup.
		/// </summary>
		public static void startJoin(string allianceId, OnJoinResult cb)
		{
			Dictionary<string, object> args = new Dictionary<string, object>();
			args.Add("aid", allianceId);
			net.ResponsePromise promise = net.CYTATEC.instance.call("alliance", "join", args);
			promise.onSuccess = delegate(object data)
			{
				Alliance alliance = Alliance.load(data);
				if (alliance == null)
				{
					showPopup(null, Localizer.lookup("notices", "alliance_join_failed"));
					cb(false);
					return;
				}
				Alliance.setPlayerAlliance(alliance);
				cb(true);
			};
			promise.onFailure = delegate(int code)
			{
				showPopup(null, Localizer.lookup("notices", "alliance_join_failed"));
				cb(false);
			};
		}

		/// <summary>
		/// An Ok popup with the message, under the header if one is given.
		/// </summary>
		public static void showPopup(string header, string message)
		{
			PopupLayer popup = new PopupLayer(message, PopupLayer.EType.Ok);
			if (header != null)
			{
				popup.Header = header;
			}
			popup.AdditionalCameras.Add(utils.NGUIUtils.UiCam);
			LayerManager.Current.addLayer(popup);
		}
	}
}
