using System;
using System.IO;
using System.Net.Http;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

// A player whose record asks for a gift, free items, a mech's level-up and a new mech's screen, with
// 30 influence and a mail reward over the storage caps: brought from the start through the screens that open by themselves, the inbox, the
// Blink rig offer and a rename that needs influence bought first; then the game starts again against
// the same server, and a building that lacks credits is paid for with influence bought first.
public sealed class ScreensHost : DataCopyHost
{
    /// <summary>
    /// Each field holds what one Do call of the constructor returned; they are filled once, in the
    /// order the steps run, and later steps depend on the screens earlier ones left open.
    /// </summary>
    public readonly string Start, Go, FreeItem, LevelUp, NewMech, Idle, Inbox, Attacks, Invasions, Rewards, CapsAsk, CapsNo, CapsYes, Deleted, Closed, Visited;
    public readonly string RigUnpaid, RigUnlocked, RigProgress, CantAfford, RenamePrompt, Renamed;
    public readonly string Restart, NoThanks, InboxAgain, LacksCredits, BuyCredits, BoughtCredits;

    public ScreensHost()
    {
        // The callback edits the player record that the copied data seeds; the third resources
        // slot gets 30, which the rename test traces as 50 needed minus 30 held, shown as missing
        // 0,0,20. The mail goes on the node two levels above the player, and its data field is
        // itself a JSON string.
        CombatHost.CopyData(m_data, player =>
        {
            player["resources"][2] = 30;
            player["gifts"] = JsonNode.Parse("[{\"id\": 1, \"msg\": \"A gift from Command.\", \"plasma\": 200, \"powerCell\": 1}]");
            player["pending_inventory"] = JsonNode.Parse("{\"powerCell\": 2}");
            player["pending_levelups"] = JsonNode.Parse("[\"1\"]");
            player["pending_mechs"] = JsonNode.Parse("[\"mech03_01\"]");
            player.Parent.Parent["inbox"].AsArray().Add(new JsonObject { ["id"] = 22, ["type"] = "add_resource", ["stamp"] = 1700002100, ["from_user_name"] = "Command", ["data"] = "{\"msg\":\"A full convoy.\",\"Type\":2,\"plasma\":18000,\"credit\":0,\"influence\":0}" });
        });
        Server = new GameServer(m_data);

        StartHost();
        Start = Do("wait 1");
        // The screens that open on their own follow in this order: gift, free items, level-up, new
        // mech; each tap closes one, so moving these lines would capture the wrong screen in each
        // field.
        Go = Do("tap Button 1", "wait 0.5");
        FreeItem = Do("tap Button Claim", "wait 0.5");
        LevelUp = Do("tap Button Claim", "wait 0.5");
        NewMech = Do("tap Button Close", "wait 0.5");
        Idle = Do("tap Button Close", "wait 0.5");
        Inbox = Do("tap 2 Log", "wait 1");
        Attacks = Do("tap Tab 1", "wait 0.5");
        Invasions = Do("tap Tab 2", "wait 0.5");
        Rewards = Do("tap Tab 4", "wait 0.5");
        // The reward row's button is tapped twice: the first caps question is declined, leaving
        // the mail listed; the second is accepted, which grants the reward and removes the row.
        CapsAsk = Do("tap Row 0/RungSysReward/Button04", "wait 0.5");
        CapsNo = Do("tap Button No", "wait 0.5");
        CapsYes = Do("tap Row 0/RungSysReward/Button04", "wait 0.5", "tap Button Yes", "wait 1");
        // Tab 3 holds the messages; removing row 5 here is what the second start later checks is
        // still gone.
        Deleted = Do("tap Tab 3", "wait 0.5", "tap Row 5/RungMessage/Button04", "wait 1");
        Closed = Do("tap Button Close", "wait 1");
        // An attack row opens that player's card, whose Visit leaves for another base; the long
        // waits give the visit and the way back time to load around the confirmed Quit.
        Visited = Do("tap 2 Log", "wait 1", "tap Tab 1", "wait 0.5", "tap Row 0/RungLog", "wait 0.5", "tap Button Visit", "wait 8", "tap Button Quit", "wait 1", "tap Button Yes", "wait 10");
        Do("escape", "wait 0.5");

        RigUnpaid = Do("tap Button Compaingn", "wait 0.5", "tap Button", "wait 0.5", "tap ButtonConfirm", "wait 2");
        Pay(RigUnpaid);
        RigUnlocked = Do("wait 4");
        RigProgress = Do("tap Button Continue", "wait 0.5");
        Do("tap Button Close", "wait 0.5");

        Do("tap Button Settings", "wait 1", "tap Username Settings/Button", "wait 0.5");
        // The rename to Zed lacks influence, so a card buying influence100 is tapped; it is first
        // not credited and the rename is cancelled, then Pay settles the order and the next step's
        // wait shows it credited.
        CantAfford = Do("type Username Settings/Username/Label Name Zed", "tap Username Settings/Button", "wait 0.5", "tap Card 1/Button Buy", "wait 2");
        Pay(CantAfford);
        // 30 + 100 = 130 influence once paid, so the rename prompt can now open; confirming it at
        // 50 leaves 80.
        RenamePrompt = Do("wait 4", "tap Username Settings/Button", "wait 0.5");
        Renamed = Do("tap Button Yes", "wait 2");
        // Only the game process ends here; Server keeps running, so the second start reads what
        // the first session stored: the name, the claimed gift and level-up, the deleted message.
        Host.Dispose();

        // The new HostRun gets a fresh Home folder, so anything the second start shows from the
        // first session came from the server.
        StartHost();
        Restart = Do("wait 1");
        // Button 2 declines the survey; the test checks it isn't offered again on the last screen.
        NoThanks = Do("tap Button 2", "wait 1");
        InboxAgain = Do("tap 2 Log", "wait 1", "tap Tab 3", "wait 0.5");
        // 80 influence left after the rename against 175 needed leaves the player 95 short, so
        // influence must be bought before the credits.
        LacksCredits = Do("tap Button Close", "wait 0.5", "tap Button Shop", "wait 0.5", "tap Buy amplifier", "wait 0.5");
        // Only the payment matters here, so the buy's output goes straight to Pay and isn't kept;
        // 80 + 100 = 180 then covers the 175.
        Pay(Do("tap Card 1/Button Buy", "wait 2"));
        BuyCredits = Do("wait 4", "tap Buy amplifier", "wait 0.5");
        BoughtCredits = Do("tap Button Yes", "wait 1");
    }

    /// <summary>
    /// Host is replaced, not disposed, here; the constructor disposes the first host before its
    /// second call.
    /// </summary>
    void StartHost()
    {
        Host = new HostRun(Server.Url);
        Host.Start();
    }

    // The test's own payment of the order that the SDK stand-in answered unpaid in this output.
    public void Pay(string output)
    {
        // The order id is the first non-space token after ntCheckOrder on a line reporting it
        // unpaid; the assert's message carries the whole output so a failed post shows which step
        // lacked that line.
        string order = Regex.Match(output, @"ntCheckOrder (\S+) answers unpaid").Groups[1].Value;
        using (HttpClient http = new HttpClient())
            Assert.True(http.PostAsync(Server.Url + "/standin/paid?order=" + order, null).Result.IsSuccessStatusCode, "no order to pay in:\n" + output);
    }
}

public class ScreensTests : IClassFixture<ScreensHost>
{
    readonly ScreensHost m_run;

    /// <summary>
    /// xUnit builds one ScreensHost for this class and hands it to every test, so the scripted run
    /// happens once and all facts read the same captures.
    /// </summary>
    public ScreensTests(ScreensHost run) { m_run = run; }

    [Fact]
    public void TheInboxTabsListTheServersRowsAndOpeningThemMarksThemSeen()
    {
        Assert.Contains("[Label PlayerName] Vexa:Welcome to the Iron Wolves!", m_run.Inbox);
        Assert.Contains("[Label Body] Marshal Ito:Join Red Dawn.", m_run.Inbox);
        Assert.Contains("[Label PlayerName] Rook", m_run.Attacks);
        Assert.Contains("[Label Alliance] Red Dawn", m_run.Attacks);
        Assert.Contains("[Label Phazon] -300", m_run.Invasions);
        Assert.Contains("Supplies for the front.", m_run.Rewards);
        Assert.Contains("[Label Name] Base Defender", m_run.Rewards);
        // Before the inbox opens the HUD badge counts 10.
        Assert.Contains("[2 Log/Badge/Label] 10", m_run.Idle);
        Assert.Contains("[Tab 2/Badge/Label] 1", m_run.Inbox);
        // Only the last screen dump of Closed is searched; earlier dumps in the same output may
        // still show the badge.
        Assert.DoesNotContain("[2 Log/Badge/Label]", m_run.Closed.Substring(m_run.Closed.LastIndexOf("--- screen:")));
        // The server log spans both starts, so this counts set_transactions calls over the whole
        // run.
        Assert.True(Regex.Matches(m_run.Server.Log, @"\[rpc\] player/set_transactions").Count >= 9);
    }

    [Fact]
    public void ADeletedMessageIsGoneAndStaysGoneAfterARestart()
    {
        // Deleted is taken right after the delete, InboxAgain after the restart, so together they
        // show the server kept the deletion.
        Assert.DoesNotContain("Welcome to the Iron Wolves!", m_run.Deleted);
        Assert.Contains("[Label PlayerName] Command:Maintenance is planned for Sunday.", m_run.Deleted);
        Assert.Contains("[rpc] transaction/destroy", m_run.Server.Log);
        Assert.Contains("Command:Maintenance is planned for Sunday.", m_run.InboxAgain);
        Assert.DoesNotContain("Welcome to the Iron Wolves!", m_run.InboxAgain);
    }

    [Fact]
    public void AMailRewardOverTheCapsAsksFirstThenIsGrantedDeletedAndLogged()
    {
        Assert.Contains("[Label Body] You cannot hold all of this reward", m_run.CapsAsk);
        Assert.DoesNotContain("You cannot hold", m_run.CapsNo);
        Assert.Contains("A full convoy.", m_run.CapsNo);
        // Only the last dump counts: the row still shows in CapsYes before Yes is tapped.
        Assert.DoesNotContain("A full convoy.", m_run.CapsYes.Substring(m_run.CapsYes.LastIndexOf("--- screen:")));
        Assert.Contains("[rpc] gm/grant_resources", m_run.Server.Log);
        Assert.Contains("[seen] transaction/plog_mail {\"message\":\"\\nA full convoy.\"", m_run.Server.Log);
        // The client adds the grant up to the storage caps before the reply is compared, as the server does.
        Assert.Contains("[Label PlayerPhazon] 20,000", m_run.CapsYes);
        Assert.DoesNotContain("[SyncUtils]", m_run.CapsYes);
    }

    [Fact]
    public void AVisitFromAPlayerCardSavesTheWorldFirstSoWhatWasGainedIsKept()
    {
        Assert.Contains("[world] Away: 4 structures", m_run.Visited);
        // The last WorldScene dump is the world after returning from the visit, and it still holds
        // the 20,000 from the mail reward granted before it.
        Assert.Contains("[Label PlayerPhazon] 20,000", m_run.Visited.Substring(m_run.Visited.LastIndexOf("--- screen: WorldScene")));
    }

    [Fact]
    public void TheBlinkRigOfferAnswersUnpaidThenUnlocksTheRigOnceTheOrderIsPaid()
    {
        Assert.Contains("[Label Header] The Blink Rig", m_run.RigUnpaid);
        // While unpaid the offer stays open with its confirm button on the last screen.
        Assert.Contains("(button) ButtonConfirm", m_run.RigUnpaid.Substring(m_run.RigUnpaid.LastIndexOf("--- screen:")));
        Assert.Contains("[Label Title] Blink Rig unlocked!", m_run.RigUnlocked);
        Assert.DoesNotContain("Button Compaingn", m_run.RigUnlocked.Substring(m_run.RigUnlocked.LastIndexOf("--- screen:")));
        Assert.Contains("[Label Name] Blink Rig", m_run.RigProgress);
        Assert.Contains("[Label Level] 1", m_run.RigProgress);
    }

    [Fact]
    public void ARenameThatCantBeAffordedBuysTheInfluenceFirstThenCostsIt()
    {
        // The rename costs 50 and the seeded player holds 30, so only the influence slot lacks 20.
        Assert.Contains("[PurchaseResources] rename: missing 0,0,20", m_run.CantAfford);
        Assert.Contains("[Player] purchase of dos.influence100 not credited", m_run.CantAfford);
        Assert.Contains("[PurchaseResources] rename: cancelled", m_run.CantAfford);
        Assert.Contains("[Player] purchase of dos.influence100 credited: influence 130", m_run.RenamePrompt);
        Assert.Contains("[Label Body] Rename yourself Zed for 50 influence?", m_run.RenamePrompt);
        Assert.Contains("[Label PlayerName] Zed", m_run.Renamed);
        // NoThanks comes from the second start, so the name and the 80 influence (130 − 50) were
        // kept by the server.
        Assert.Contains("[Label PlayerName] Zed", m_run.NoThanks);
        Assert.Contains("[Label PlayerMerits] 80", m_run.NoThanks);
    }

    [Fact]
    public void CreditsThatABuildingLacksAreBoughtForInfluenceOnceItsPurchaseIsPaid()
    {
        // 17,500 credits lacking cost 175 influence (100 credits each); the player holds 80.
        Assert.Contains("[Label Body] You need 95 more influence.", m_run.LacksCredits);
        Assert.Contains("credits for 175 influence?", m_run.BuyCredits);
        Assert.Contains("[base] placing amplifier", m_run.BoughtCredits);
        Assert.Contains("[purchase] 0 plasma and 17500 credits for 175 influence", m_run.Server.Log);
    }

    [Fact]
    public void TheSurveyOpensAtRankFiveGoesToItsPageAndNoThanksIsKept()
    {
        Assert.Contains("[Button 1/Label] Take the survey", m_run.Start);
        Assert.Contains("SdkU3d stand-in: ntOpenWebView https://survey.example/", m_run.Go);
        Assert.Contains("[Button 2/Label] No thanks", m_run.Restart);
        Assert.Contains("[survey] 10001 paperstatus 1", m_run.Server.Log);
        Assert.DoesNotContain("[Button 2/Label] No thanks", m_run.NoThanks.Substring(m_run.NoThanks.LastIndexOf("--- screen:")));
    }

    [Fact]
    public void TheGiftFreeItemsLevelUpAndNewMechScreensOpenOnceAsTheRecordAsks()
    {
        Assert.Contains("[Label Body] A gift from Command.", m_run.Start);
        Assert.Contains("[rpc] player/claim", m_run.Server.Log);
        Assert.Contains("[Label Items] 2 x Power Cell", m_run.FreeItem);
        Assert.Contains("[Label Name] Vanguard", m_run.LevelUp);
        Assert.Contains("[Label Level] 3", m_run.LevelUp);
        Assert.Contains("[Label Name] Bulwark", m_run.NewMech);
        Assert.Contains("[world] idle", m_run.Idle);
        // The gift and level-up screens don't return after the restart, because their claims were
        // stored by the server.
        Assert.Contains("[PowerCells] 6", m_run.Restart);
        Assert.DoesNotContain("A gift from Command.", m_run.Restart);
        Assert.DoesNotContain("Vanguard", m_run.Restart);
    }
}

// The screens of the shared world: merit rewards and a player's card from the inbox, the settings,
// the influence and power cell stores, and the promotion.
[Collection("world")]
public class WorldScreensTests
{
    /// <summary>
    /// Shared with the other tests of the world collection, which xUnit runs one after another, so
    /// each test closes what it opens and leaves the world showing.
    /// </summary>
    readonly WorldHost m_world;

    public WorldScreensTests(WorldHost world) { m_world = world; }

    [Fact]
    public void TheRewardTabShowsDefenceMeritRewardsAndAnAttackRowOpensThePlayersCard()
    {
        string rewards = m_world.Do("tap 2 Log", "wait 1", "tap Tab 4", "wait 0.5");
        Assert.Contains("[Label Name] Base Defender", rewards);
        Assert.Matches(@"\[Label Count\] \d", rewards);
        // Tab 1 lists attacks; its first row opens that player's card, whose Visit button this
        // test doesn't press.
        string card = m_world.Do("tap Tab 1", "wait 0.5", "tap Row 0/RungLog", "wait 0.5");
        Assert.Contains("[Label Name] Rook", card);
        Assert.Contains("[Label Rank] 4", card);
        Assert.Contains("(button) Button Visit", card);
        // The first close shuts the card, the second the inbox.
        m_world.Do("tap Button Close", "wait 0.5", "tap Button Close", "wait 1");
    }

    [Fact]
    public void SettingsCheckTheNameRedeemAGiftCodeKeepTheSwitchesAndOpenTheLinks()
    {
        m_world.Do("tap Button Settings", "wait 1");
        // An empty field is refused before any other name check.
        Assert.Contains("[Label Body] Please enter a name.", m_world.Do("tap Username Settings/Button", "wait 0.5"));
        string name = "type Username Settings/Username/Label Name ";
        Assert.Contains("That name contains words that are not allowed.", m_world.Do(name + "TheAdmin", "tap Username Settings/Button", "wait 0.5"));
        // The 19-letter name is cut to its first 16 letters in the prompt.
        Assert.Contains("Rename yourself AVeryLongNameInd for", m_world.Do(name + "AVeryLongNameIndeed", "tap Username Settings/Button", "wait 0.5"));
        // No dismisses the previous prompt; the taken name is refused only after Yes.
        Assert.Contains("[Label Body] That name is already taken.", m_world.Do("tap Button No", name + "Vexa", "tap Username Settings/Button", "wait 0.5", "tap Button Yes", "wait 1"));
        // The field set up is the one read: the first code typed is the one sent.
        Assert.Contains("[Label Body] Your gift is waiting in the inbox.", m_world.Do("type Gift Get/Username/Label Name WELCOME", "tap Gift Get/Button", "wait 1", "tap Button OK"));
        // A second typed code must still find the field, so no missing-field line may appear.
        string wrong = m_world.Do("type Gift Get/Username/Label Name NOSUCHCODE", "tap Gift Get/Button", "wait 1");
        Assert.Contains("[Label Body] That gift code is not valid.", wrong);
        Assert.DoesNotContain("[host] no input field", wrong);
        // Typing with no text empties the field, which gives the empty-code message.
        Assert.Contains("[Label Body] Please enter a gift code.", m_world.Do("tap Button OK", "type Gift Get/Username/Label Name", "tap Gift Get/Button", "wait 1"));
        // Music and SFX are switched off here and back on at the end, so later tests find them as
        // before.
        string links = m_world.Do("tap Music", "tap SFX", "tap Community/Button", "tap Privacy/Button", "wait 0.5");
        Assert.Contains("[Music] 0%", links);
        Assert.Contains("[engine] Java com.zenvalor.brivorix.unisdk4UnityPlugin.GmBridgePlugin.OpenGMPage", links);
        Assert.Contains("SdkU3d stand-in: ntShowCompactView True", links);
        // Closing and reopening the settings through menu shows SFX still at 0%, so the switches
        // are kept.
        string again = m_world.Do("tap Button Close", "wait 1", "menu", "wait 1");
        Assert.Contains("[SFX] 0%", again);
        m_world.Do("tap Music", "tap SFX", "tap Button Close", "wait 1");
        Assert.Contains("[rpc] user/redeemGift", m_world.Server.Log);
    }

    [Fact]
    public void InfluenceBoughtWithMoneyIsUnpaidUntilPaidAndPowerCellsAreBoughtWithInfluence()
    {
        string store = m_world.Do("tap Purchase Influence", "wait 1");
        Assert.Contains("[Label Amount] 550", store);
        Assert.Contains("[Label Price] ¥30", store);
        string unpaid = m_world.Do("tap Card 1/Button Buy", "wait 2");
        Assert.Contains("[Player] purchase of dos.influence100 not credited", unpaid);
        Assert.Contains("[Label Body] The purchase was not completed.", unpaid);
        // Does what ScreensHost.Pay does, inline and without checking the reply.
        string order = Regex.Match(unpaid, @"ntCheckOrder (\S+) answers unpaid").Groups[1].Value;
        using (HttpClient http = new HttpClient()) http.PostAsync(m_world.Server.Url + "/standin/paid?order=" + order, null).Wait();
        string paid = m_world.Do("wait 4");
        // The credited total is read from the log rather than assumed, since the shared player's
        // influence depends on what ran before.
        int influence = int.Parse(Regex.Match(paid, @"purchase of dos.influence100 credited: influence (\d+)").Groups[1].Value);
        Assert.Contains("[Label PlayerName]", m_world.Do("tap Button Close", "wait 0.5"));
        string cells = m_world.Do("tap PowerCells", "wait 1", "tap Button Buy", "wait 1");
        Assert.Contains("[Label Price] 10", cells);
        // One power cell costs 10 influence, so the HUD shows the credited total minus 10.
        Assert.Contains("[Label PlayerMerits] " + (influence - 10), cells);
        Assert.Contains("[rpc] player/buy_promo", m_world.Server.Log);
        Assert.DoesNotContain("[SyncUtils] player/buy_promo", cells);
        Assert.Contains("[Label PlayerName]", m_world.Do("tap Button Close", "wait 0.5"));
    }

    [Fact]
    public void ThePromotionCountsDownAndATapOpensItsPopup()
    {
        string hud = m_world.Do("wait 0.5");
        // The countdown must read one day and twenty-something hours.
        Assert.Matches(@"\[Promo/Label\] 1d 2\dh", hud);
        string popup = m_world.Do("tap Promo", "wait 0.5");
        Assert.Contains("[Label Header] Starter Bundle", popup);
        Assert.Contains("[Label Body] An alliance skin and 100 influence, for two days only.", popup);
        Assert.Contains("[rpc] promo/fetch", m_world.Server.Log);
        Assert.DoesNotContain("promo/fetch -> error", m_world.Server.Log);
        m_world.Do("tap Button Close", "wait 0.5");
    }
}
