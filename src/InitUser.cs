/*
 * Batch init job that runs after InitNotifications and fetches the current user's record over RPC.
 * On success it reports a profile of player and device attributes to StatsManager. Perform only
 * sends the request. The success handler loads the data into the Home slot, builds a Player from
 * its blob in the Temp slot, sends the attributes, clears Temp and then completes the job. The
 * failure handler records the failed step, logs a crash and disables the client without
 * completing.
 */
using net;
using UnityEngine;
using SWUtils = utils.SWUtils;
using ServerListManager = utils.ServerListManager;	
using TimeUtils = utils.TimeUtils;
using rpc;
using System;
using System.Collections.Generic;
using utils;
using UI;
using Platform;


public class InitUser : BatchJob
{
	public InitUser()
	{
		AddDependency(typeof(InitNotifications));
	}

	public override void Perform()
	{
		CYTATEC rpc = CYTATEC.instance;
		ResponsePromise promise = User.read(rpc.getUserId());
		
		promise.onSuccess = new ResponsePromise.OnData(OnUserLoadSuccess);
		promise.onFailure = new ResponsePromise.OnError(OnUserLoadFailure);
	}

	private void OnUserLoadSuccess(object userData)
	{
		world.UserSerialization.load(userData, world.UserSerialization.ELocation.Home);

		world.Player player = world.Player.load(world.UserSerialization.GetPlayerBlob(world.UserSerialization.ELocation.Home), world.UserSerialization.ELocation.Temp);
		// A null player skips the report, but the job still completes below.
		if (player != null)
		{
			string locale = LocaleManager.getCurrentLocale();
			string location = locale;
			// Location is the part after the first underscore, so "en_US" gives "US"; a locale
			// without an underscore is used whole.
			if (locale != null && locale.Contains("_"))
			{
				location = locale.Split('_')[1];
			}

			string displayLanguage = Localizer.systemLanguage;
			// Maps the localizer's language to a tag: "raw" becomes "en", while "es", "pt" and
			// "zh" gain a region; any other value passes through unchanged.
			if (displayLanguage == "raw")
			{
				displayLanguage = "en";
			}
			else if (displayLanguage == "es")
			{
				displayLanguage = "es-ES";
			}
			else if (displayLanguage == "pt")
			{
				displayLanguage = "pt-BR";
			}
			else if (displayLanguage == "zh")
			{
				displayLanguage = "zh-TW";
			}

			Dictionary<string, object> user = new Dictionary<string, object>()
			{
				{ "tier", player.Tier.Level },
				{ "command_rank", player.CommandRank },
				{ "location", location },
				{ "locale", locale },
				{ "push_enabled", NotificationsManager.Token != null },
				{ "pvp_user", player.isPvpActive() },
				{ "clan_user", !string.IsNullOrEmpty(player.Alliance) },				
				{ "guild_id", player.Alliance},
				{ "model", UnityEngine.SystemInfo.deviceModel },
                { "game_uid", CYTATEC.instance.getUserId()},
				{ "displayLanguage", displayLanguage },
				{ "utcOffset", TimeUtils.getUtcOffsetMinutes() },
				{ "own_base_template", player.MapIndex },
			};

			if(world.alliance.Alliance.PlayerAlliance != null)
			{
				user["guild_number_payers"] = world.alliance.Alliance.PlayerAlliance.NumPayers();
			}

			if (FlareTracking.abtest != null)
			{
				user["abtest"] = FlareTracking.abtest;
			}

			if (ChannelManager.IsChannel360())
			{
				BrivoRix.Unity3d.SdkU3d.setUserInfo("USERINFO_STAGE_ENTER_SERVER", "USERINFO_STAGE_ENTER_SERVER");
			}

			BrivoRix.Unity3d.SdkU3dManager.UpdateUserInfo(player.CommandRank);

			//Add some device/os info
			user["platformName"] = "Android";
			// Keeps the text before the first slash with the "Android OS" prefix removed, e.g.
			// "Android OS 4.4.2 / API-19" gives "4.4.2".
			user["platformVersion"] = SystemInfo.operatingSystem.Split('/')[0].Replace("Android OS", string.Empty).Trim();
			user["arch"] = SystemInfo.deviceModel;

		    user["cloud_enabled"] = false;
			
			StatsManager.user(user);

			// Releases the temporary player, which was built only for this report.
			world.Player.clearPlayer(world.UserSerialization.ELocation.Temp);
		}

		OnComplete();
	}

	private void OnUserLoadFailure(int code)
	{
		StatsManager.init_failed(this.GetType().Name);
		string reason = "InitUser failed: code=" + code;
		Logger.Crash(reason);
		Fatals.ClientDisabled();
	}
}
