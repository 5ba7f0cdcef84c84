using System.Collections.Generic;
using settings;
using utils;

namespace UI
{
	/// <summary>
	/// The campaigns the promo server runs besides the store's promotions, read with promo/fetch
	/// and read again every few minutes while the base is open. blinkRig is the campaign that sells
	/// the Blink rig; one that is not running until the server has named it.
	/// </summary>
	public class PromoData
	{
		public class Campaign
		{
			public string Id;
			public long StartTime;
			public long EndTime;

			// Running now, by the server's clock.
			public bool Available()
			{
				long now = TimeUtils.getServerTime();
				return now >= StartTime && now < EndTime;
			}
		}

		private const string BLINK_RIG = "blinkRig";
		private const float REFRESH_SECONDS = 300f;

		public static Campaign blinkRig = new Campaign();

		private float m_refreshTimeout = REFRESH_SECONDS;
		private bool m_pulling = false;

		public void PullFromServer()
		{
			if (m_pulling)
			{
				return;
			}
			m_pulling = true;
			m_refreshTimeout = REFRESH_SECONDS;
			net.ResponsePromise promise = rpc.Promo.fetch();
			promise.onSuccess = onFetched;
			promise.onFailure = delegate(int code) { m_pulling = false; };
		}

		public void update(float time)
		{
			m_refreshTimeout -= time;
			if (m_refreshTimeout <= 0)
			{
				PullFromServer();
			}
		}

		// {"blinkRig": {"start": seconds, "end": seconds}, ...}; a campaign left out has ended.
		private void onFetched(object data)
		{
			m_pulling = false;
			Dictionary<string, object> campaigns = data as Dictionary<string, object>;
			blinkRig = ((campaigns != null) ? read(campaigns, BLINK_RIG) : null) ?? new Campaign();
		}

		private static Campaign read(Dictionary<string, object> campaigns, string id)
		{
			object value;
			Dictionary<string, object> entry = campaigns.TryGetValue(id, out value) ? value as Dictionary<string, object> : null;
			if (entry == null)
			{
				return null;
			}
			Campaign campaign = new Campaign();
			campaign.Id = id;
			campaign.StartTime = SettingsReader.getPossibleInt(entry, "start");
			campaign.EndTime = SettingsReader.getPossibleInt(entry, "end");
			return campaign;
		}
	}
}
