/*
 * Starts the net.CYTATEC session once the channel is initialised and applies the server's
 * session-start payload to client-wide state. Perform subscribes to the success and failure events
 * before calling init. On success the payload sets up time, tracking, session timers, promotions,
 * chat and a set of runtime tuning values; then both handlers are removed and the job completes.
 * On failure the handlers are removed and a fatal ends startup without completing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using daltezo.chat;

public class InitCYTATEC : utils.BatchJob
{
    public InitCYTATEC()
    {
        AddDependency(typeof(InitChannel));
    }

    public override void Perform()
    {
        net.CYTATEC.instance.OnInitFailure += OnCYTATECFailure;

        net.CYTATEC.instance.OnInitSuccess += OnCYTATECReady;

        net.CYTATEC.instance.init();
    }

    /// <summary>
    /// The keys "time" and "payer" are read without a check, so if either is missing the dictionary
    /// indexer throws KeyNotFoundException. Most other keys are optional and leave the existing
    /// setting untouched when absent.
    /// </summary>
    private void OnCYTATECReady(Dictionary<string, object> sessionStartPayload)
    {
        Logger.Init();

        // long.Parse throws on a non-integer time before any other setting is applied.
        long serverTime = long.Parse(sessionStartPayload["time"].ToString());

        utils.TimeUtils.Init(serverTime);

        // tracking session
        if (sessionStartPayload.ContainsKey("suid") && sessionStartPayload.ContainsKey("ssid") && sessionStartPayload.ContainsKey("surl"))
        {
            // An absent, null or empty abtest value reaches FlareTracking as null in every case.
            string abTest = null;

            if (sessionStartPayload.ContainsKey("abtest") && sessionStartPayload["abtest"] != null)
            {
                abTest = sessionStartPayload["abtest"].ToString();

                if (abTest.Length == 0)
                {
                    abTest = null;
                }
            }

            Platform.FlareTracking.init(sessionStartPayload["suid"].ToString(),
                                        sessionStartPayload["ssid"].ToString(),
                                        sessionStartPayload["surl"].ToString(),
                                        abTest);

            LoadingInstance.trackInit(null);
        }

        // Session timers are set only when all three time keys are present; if one key is missing,
        // all three are skipped.
        if (sessionStartPayload.ContainsKey("time_in_game") && sessionStartPayload.ContainsKey("time_at_command_rank") && sessionStartPayload.ContainsKey("time_at_tier"))
        {
            long timeInGame = long.Parse(sessionStartPayload["time_in_game"].ToString());
            long timeAtCommandRank = long.Parse(sessionStartPayload["time_at_command_rank"].ToString());
            long timeAtTier = long.Parse(sessionStartPayload["time_at_tier"].ToString());

            utils.SessionTracker.init(timeInGame, timeAtCommandRank, timeAtTier);
        }

        if (sessionStartPayload.ContainsKey("promo"))
        {
            // A promo key whose value is null, or is not a List<object>, still initialises
            // PromoManager, with null.
            List<object> promos = null;

            if (sessionStartPayload["promo"] != null)
            {
                promos = sessionStartPayload["promo"] as List<object>;
            }

            Platform.PromoManager.init(promos);
        }

        // chat
        if (sessionStartPayload.ContainsKey("xmppdomain") && (sessionStartPayload.ContainsKey("xmppboshuri") || sessionStartPayload.ContainsKey("xmpphostname")))
        {
            // Chat needs a domain plus at least one way to connect, a BOSH URI or a hostname; both
            // may be set.
            ChatConfig chatConfig = new ChatConfig();
            chatConfig.UserHandle = net.CYTATEC.instance.getUserId().ToString(CultureInfo.InvariantCulture);
            chatConfig.Password = net.CYTATEC.instance.getSessionToken();
            chatConfig.UserName = net.CYTATEC.instance.getUserName();
            chatConfig.ChatServiceName = "dawnofsteel";
            chatConfig.XmppResource = "dosclient";
            chatConfig.XmppDomain = sessionStartPayload["xmppdomain"].ToString();

            if (sessionStartPayload.ContainsKey("xmppboshuri"))
            {
                chatConfig.XmppBoshUri = sessionStartPayload["xmppboshuri"].ToString();
            }

            if (sessionStartPayload.ContainsKey("xmpphostname"))
            {
                chatConfig.XmppHostname = sessionStartPayload["xmpphostname"].ToString();

                int port;

                // The port is optional; a missing or non-numeric xmppport leaves ChatConfig's
                // default port.
                if (sessionStartPayload.ContainsKey("xmppport") && int.TryParse(sessionStartPayload["xmppport"].ToString(), out port))
                {
                    chatConfig.XmppPort = port;
                }
            }

            daltezo.chat.ChatController.Instance.ChatConfig = chatConfig;
        }
        else
        {
            // Without chat keys the controller still gets an empty ChatConfig, so ChatConfig is
            // assigned on every success path.
            daltezo.chat.ChatController.Instance.ChatConfig = new ChatConfig();
        }

        // runtime values
        if (sessionStartPayload.ContainsKey("CLAMP_BATTLE_POINTS"))
        {
            // bool.Parse accepts only "true" or "false", ignoring case and surrounding spaces; any
            // other text throws FormatException.
            meta.SessionStatus.CLAMP_BATTLE_POINTS = bool.Parse(sessionStartPayload["CLAMP_BATTLE_POINTS"].ToString());
        }

        if (sessionStartPayload.ContainsKey("PVP_LOOT_MULTIPLIER"))
        {
            // The invariant culture makes "1.5" parse as 1.5 whatever the device locale.
            settings.BalanceSettings.PVP_LOOT_MULTIPLIER = Convert.ToSingle(sessionStartPayload["PVP_LOOT_MULTIPLIER"], CultureInfo.InvariantCulture);
        }

        if (sessionStartPayload.ContainsKey("PVE_LOOT_MULTIPLIER"))
        {
            settings.BalanceSettings.PVE_LOOT_MULTIPLIER = Convert.ToSingle(sessionStartPayload["PVE_LOOT_MULTIPLIER"], CultureInfo.InvariantCulture);
        }

        // These getPossible reads run whether or not the key is present, unlike the guarded reads
        // around them.
        settings.BalanceSettings.ARENA_TIMEOUT = settings.SettingsReader.getPossibleInt(sessionStartPayload, "ARENA_TIMEOUT");
        settings.BalanceSettings.ENEMY_TIMEOUT = settings.SettingsReader.getPossibleInt(sessionStartPayload, "ENEMY_TIMEOUT");

        if (sessionStartPayload.ContainsKey("ONE_DAY_REMINDER_DELAY"))
        {
            settings.ClientSettings.ReminderNotificationsRTVs["ONE_DAY_REMINDER_DELAY"] = int.Parse(sessionStartPayload["ONE_DAY_REMINDER_DELAY"].ToString());
        }

        if (sessionStartPayload.ContainsKey("ONE_WEEK_REMINDER_DELAY"))
        {
            settings.ClientSettings.ReminderNotificationsRTVs["ONE_WEEK_REMINDER_DELAY"] = int.Parse(sessionStartPayload["ONE_WEEK_REMINDER_DELAY"].ToString());
        }

        // Reset first, so the flag is true only when this session's payload lists the user.
        settings.ClientSettings.ZoneWarsActive = false;

        if (sessionStartPayload.ContainsKey("ZONE_WAR"))
        {
            // Split does not trim, so with "12,34" a user id of 34 matches, but with "12, 34" it
            // would not.
            string[] zoneWarUsers = sessionStartPayload["ZONE_WAR"].ToString().Split(',');

            settings.ClientSettings.ZoneWarsActive = Array.IndexOf(zoneWarUsers, net.CYTATEC.instance.getUserId().ToString()) >= 0;
        }

        if (sessionStartPayload.ContainsKey("POWER_CELLS"))
        {
            settings.ClientSettings.POWER_CELLS = settings.SettingsReader.getPossibleBool(sessionStartPayload, "POWER_CELLS");
        }

        settings.ClientSettings.POWER_CELL_RECHARGE_TIME = settings.SettingsReader.getPossibleInt(sessionStartPayload, "POWER_CELL_RECHARGE_TIME");
        settings.ClientSettings.DELIVERY_PORT_MATURE_TIME = settings.SettingsReader.getPossibleInt(sessionStartPayload, "DELIVERY_PORT_MATURE_TIME");
        settings.ClientSettings.ABILITY_BUTTON_DEBUG = settings.SettingsReader.getPossibleBool(sessionStartPayload, "ABILITY_BUTTON_DEBUG");
        settings.ClientSettings.ALLOW_ALLIANCE_SKINS = settings.SettingsReader.getPossibleBool(sessionStartPayload, "ALLOW_ALLIANCE_SKINS");

        settings.Settings.RATING_K_FACTOR_WIN = settings.SettingsReader.getPossibleFloat(sessionStartPayload, "RATING_K_FACTOR_WIN");
        settings.Settings.RATING_K_FACTOR_LOSE = settings.SettingsReader.getPossibleFloat(sessionStartPayload, "RATING_K_FACTOR_LOSE");
        settings.Settings.RATING_K_FACTOR_DIV = settings.SettingsReader.getPossibleFloat(sessionStartPayload, "RATING_K_FACTOR_DIV");
        settings.Settings.RATING_BRACKET = settings.SettingsReader.getPossibleInt(sessionStartPayload, "RATING_BRACKET");

        if (sessionStartPayload.ContainsKey("ENABLE_RATE_GAME"))
        {
            world.RateGameData.RatingEnabled = bool.Parse(sessionStartPayload["ENABLE_RATE_GAME"].ToString());
        }

        if (sessionStartPayload.ContainsKey("HINT_OF_THE_DAY"))
        {
            settings.ClientSettings.HintOfTheDayKey = sessionStartPayload["HINT_OF_THE_DAY"].ToString();
        }

        if (sessionStartPayload.ContainsKey("DISABLE_ALLIANCE_TEST_DEFENSE"))
        {
            // Only the key's presence matters; its value is never read.
            settings.ClientSettings.DisableAllianceTestDefense = true;
        }

        if (sessionStartPayload.ContainsKey("ENABLE_NEW_RETRY"))
        {
            net.CYTATEC.instance.USE_NEW_RETRY = bool.Parse(sessionStartPayload["ENABLE_NEW_RETRY"].ToString());
        }

        Platform.PurchaseManager.payer = bool.Parse(sessionStartPayload["payer"].ToString());

        // Both handlers are removed before OnComplete, so a further success or failure event from
        // net.CYTATEC does not reach this job.
        net.CYTATEC.instance.OnInitSuccess -= OnCYTATECReady;

        net.CYTATEC.instance.OnInitFailure -= OnCYTATECFailure;

        OnComplete();
    }

    /// <summary>
    /// Unlike the success path, this never calls OnComplete: the failure is counted and logged, and
    /// startup stops at the ClientDisabled fatal.
    /// </summary>
    private void OnCYTATECFailure(string error)
    {
        utils.StatsManager.init_failed(GetType().Name);

        net.CYTATEC.instance.OnInitSuccess -= OnCYTATECReady;

        net.CYTATEC.instance.OnInitFailure -= OnCYTATECFailure;

        Logger.Crash("CYTATEC init failed: " + error);

        UI.Fatals.ClientDisabled();
    }
}
