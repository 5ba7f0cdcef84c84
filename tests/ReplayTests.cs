using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Xunit;

// The seeded player, on a server of its own, with frames ten times faster: sector 1 fought (a decoy rig
// and the Striker's cutting laser used) and won, its replay watched from the attack's report (sped up) to its end; the defence's replay from its
// report and from the fallen mech's marker, each left at once; the revenge on an alliance member.
public sealed class ReplayHost : IDisposable
{
    public readonly GameServer Server = new GameServer();
    public readonly HostRun Host;
    public readonly string Fought, Reports, Gone, Watching, Faster, Watched, Back, Refused, Defence, DefenceLeft, Marker, MarkerReplay;

    public ReplayHost()
    {
        Host = Started(Server, null);
        int at = Host.Output.Length;
        Do("tap Button Attack", "wait 3", "tap Sector 1", "wait 2", "tap Button Sector Attack", "wait 8", "drag 640 100 640 100", "wait 2",
            "tap Power decoyRig", "wait 1", "tap Ability Striker", "wait 0.2", "drag 540 350 760 350", "wait 3");
        Until("CombatStateLabel", "wait 1");
        Fought = Host.Output.Substring(at);
        Do("wait 8", "escape", "wait 0.5");
        Reports = Do("tap 2 Log", "wait 1", "tap Tab 1", "wait 1");
        Gone = Do("tap Row 1/RungLog/Button04", "wait 2");
        Watching = Do("tap Row 0/RungLog/Button04", "wait 8");
        Faster = Do("tap Button Speed", "wait 2");
        Until("scene loaded for user 10001", "wait 1");
        Watched = Host.Output.Substring(at + Fought.Length);
        Back = Do("wait 2", "escape", "wait 0.5");
        Refused = Do("tap 2 Log", "wait 1", "tap Tab 2", "wait 1", "tap Row 0/RungLog/RevengeButton", "wait 1");
        Defence = Do("tap Button OK", "wait 0.5", "tap Row 0/RungLog/Button04", "wait 8");
        DefenceLeft = Do("tap Button Quit", "wait 8", "escape", "wait 0.5");
        Marker = Do("tap Mech Marker 1", "wait 1");
        MarkerReplay = Do("tap ReplayMechStats(Clone)/Button", "wait 8");
    }

    // The host at the world, its survey closed.
    public static HostRun Started(GameServer server, string prefs)
    {
        HostRun host = new HostRun(server.Url, null, "10", null, prefs);
        host.Start();
        host.Do("wait 1", "escape", "wait 0.5");
        return host;
    }

    public string Do(params string[] commands)
    {
        return Host.Do(commands);
    }

    public string Until(string text, string step)
    {
        return CombatHost.Until(Host, text, step);
    }

    // The structures and walls that fell, in order, by their number in the battle.
    public static string[] Destroyed(string log)
    {
        return Regex.Matches(log, @"^\[combat\] (\w+ [0-9]+) destroyed$", RegexOptions.Multiline).Select(m => m.Groups[1].Value).ToArray();
    }

    public void Dispose()
    {
        Host.Dispose();
        Server.Dispose();
    }
}

[CollectionDefinition("replays")]
public class ReplayCollection : ICollectionFixture<ReplayHost> { }

[Collection("replays")]
public class ReplayTests
{
    readonly ReplayHost m_run;

    public ReplayTests(ReplayHost run) { m_run = run; }

    // The battle's time left, in seconds, as the screen last showed it.
    static int Timer(string screen)
    {
        Match last = Regex.Matches(screen, @"\[Label Timer\] ([0-9]+):([0-9]+)").Last();
        return int.Parse(last.Groups[1].Value) * 60 + int.Parse(last.Groups[2].Value);
    }

    [Fact]
    public void ABattleIsRecordedAndKeptWithTheAttacksReport()
    {
        Assert.Contains("[CombatStateLabel] Victory", m_run.Fought);
        Assert.Matches(@"\[replay\] 1: [0-9]+ events, [0-9.]+ s, inbox row 22", m_run.Server.Log);
        // The report, newest first: the target, the loot, the result.
        Assert.Contains("[Label PlayerName] Raider Camp", m_run.Reports);
        Assert.Contains("[Label Phazon] 480", m_run.Reports);
        Assert.Contains("[You Won/Label] Victory", m_run.Reports);
    }

    [Fact]
    public void TheAttacksReplayShowsTheSameBattleFasterAndEndsInTheWorld()
    {
        Assert.Contains("[replay] 1 played (atk): the base of 20001", m_run.Server.Log);
        Assert.Contains("--- screen: CombatScene", m_run.Watching);
        Assert.Contains("[Label PlayerName] Commander", m_run.Watching);
        Assert.Contains("[Button Speed Label] X2", m_run.Faster);
        // Two seconds at twice the speed: the battle's clock runs four.
        Assert.InRange(Timer(m_run.Watching) - Timer(m_run.Faster), 3, 5);
        string[] fought = ReplayHost.Destroyed(m_run.Fought);
        Assert.NotEmpty(fought);
        Assert.Equal(fought, ReplayHost.Destroyed(m_run.Watched));
        Assert.Contains("[CombatStateLabel] Victory", m_run.Watched);
        Assert.Contains("[engine] scene WorldScene", m_run.Watched);
        // The world was saved as the replay left it: the report rows seen stay seen (9 unread before).
        Assert.Contains("[2 Log/Badge/Label] 3", m_run.Back);
        // Watching keeps nothing: no battle is reported.
        Assert.Single(Regex.Matches(m_run.Server.Log, @"\[rpc\] combat/attack"));
    }

    [Fact]
    public void TheReplayPlaysTheBattlesPowerWhereItStoodAndItsAbilityWithoutAButton()
    {
        string decoy = Regex.Match(m_run.Fought, @"\[combat\] decoy rig at \(.+\)").Value;
        Assert.NotEmpty(decoy);
        Assert.Contains(decoy, m_run.Watched);
        Assert.Contains("[combat] CuttingLaser hit", m_run.Watched);
        Assert.DoesNotContain("[Exception]", m_run.Host.Output);
        // The server takes the power used off the queue, as the client does.
        Assert.Matches(@"\[powers\] decoyRig [0-9]+ used", m_run.Server.Log);
    }

    [Fact]
    public void AReportWhoseReplayIsNoLongerHeldLeavesThePlayerInTheWorld()
    {
        Assert.Contains("[replay] no replay replay-", m_run.Server.Log);
        Assert.Contains("--- screen: WorldScene", m_run.Gone);
        Assert.DoesNotContain("scene Fatal", m_run.Host.Output);
    }

    [Fact]
    public void TheDefencesReplayPlaysFromItsReportAndFromTheFallenMechsMarker()
    {
        Assert.Contains("[replay] replay-3 played (def): the base of 10001", m_run.Server.Log);
        Assert.Contains("[Label PlayerName] Rook", m_run.Defence);
        Assert.Contains("[Label Name] Commander", m_run.Defence);
        // A replay is left at once.
        Assert.DoesNotContain("Leave the battle?", m_run.DefenceLeft);
        Assert.Contains("[engine] scene WorldScene", m_run.DefenceLeft);
        Assert.Contains("[Label Player] Rook", m_run.Marker);
        Assert.Contains("[Label Damage/Label] 100%", m_run.Marker);
        Assert.Contains("[replay] replay-3 played (mm): the base of 10001", m_run.Server.Log);
        Assert.Contains("--- screen: CombatScene", m_run.MarkerReplay);
    }

    [Fact]
    public void RevengeOnAMemberOfThePlayersAllianceIsRefusedBeforeAnythingIsPaid()
    {
        Assert.Contains("[revenge] 10003: alliance '1'", m_run.Server.Log);
        Assert.Contains("[Label Header] You can't take revenge on a member of your alliance.", m_run.Refused);
        Assert.Single(Regex.Matches(m_run.Server.Log, @"\[rpc\] player/buy_attack"));
    }
}

public class ReplayUrlTests
{
    // A device holding a replay's link (PlayerPrefs "url") plays it as the world loads, once.
    [Fact]
    public void TheLinkKeptOnTheDevicePlaysItsReplayOnceAsTheWorldLoads()
    {
        using (GameServer server = new GameServer())
        using (HostRun host = ReplayHost.Started(server, "url\thttps://replay.game.example/battle/replay-3\n"))
        {
            CombatHost.Until(host, "[engine] scene WorldScene", "wait 1");
            string watched = host.Output;
            Assert.Contains("[replay] replay-3 played (url): the base of 10001", server.Log);
            // The same 19 structures and walls as the recorded defence, the hangar last.
            string[] fallen = ReplayHost.Destroyed(watched);
            Assert.Equal(19, fallen.Length);
            Assert.Equal("hangar01 3", fallen.Last());
            Assert.DoesNotContain("url\t", File.ReadAllText(Path.Combine(host.Home, "playerprefs.txt")));
            Assert.Single(Regex.Matches(server.Log, @"replay/get"));
        }
    }
}

// Revenge, on a copy of the data where Rook has left the player's alliance, Sable took revenge on
// the player a minute ago, and the player holds less plasma than an attack costs.
public sealed class RevengeHost : DataCopyHost
{
    public readonly string Cooldown, NoCash, Battle, Won, Answered;

    public RevengeHost()
    {
        CombatHost.CopyData(m_data, player => player["resources"][0] = 100);
        string file = Path.Combine(m_data, "player.json");
        JsonNode record = JsonNode.Parse(File.ReadAllText(file));
        record["inbox"].AsArray().Add(JsonNode.Parse("{\"id\": 30, \"type\": \"inv\", \"stamp\": " + DateTimeOffset.UtcNow.AddMinutes(-1).ToUnixTimeSeconds()
            + ", \"from_user_id\": 10006, \"from_user_name\": \"Sable\", \"metadata\": \"replay-3\", \"data\": {\"t\": 50, \"drt\": -5, \"rs\": true, \"r\": [0, 0, 0], \"irs\": 1, \"i\": 10006, \"n\": \"Sable\", \"cr\": 7, \"rt\": 1500}}"));
        File.WriteAllText(file, record.ToJsonString());
        file = Path.Combine(m_data, "alliances.json");
        JsonNode alliances = JsonNode.Parse(File.ReadAllText(file));
        alliances["alliances"][0]["members"].AsObject().Remove("10003");
        File.WriteAllText(file, alliances.ToJsonString());

        Server = GameServer.Serving(m_data);
        Host = ReplayHost.Started(Server, null);
        Cooldown = Do("tap 2 Log", "wait 1", "tap Tab 2", "wait 1", "tap Row 0/RungLog/RevengeButton", "wait 1");
        NoCash = Do("tap Button OK", "wait 0.5", "tap Row 1/RungLog/RevengeButton", "wait 1");
        Battle = Do("tap Button Close", "wait 0.5", "tap Button Close", "wait 0.5", "tap Structure 2", "wait 1",
            "tap 2 Log", "wait 1", "tap Tab 2", "wait 1", "tap Row 1/RungLog/RevengeButton", "wait 8");
        Do("drag 640 100 640 100", "wait 6");
        Won = CombatHost.Until(Host, "CombatStateLabel", "wait 1");
        Do("wait 8", "escape", "wait 0.5");
        Answered = Do("tap 2 Log", "wait 1", "tap Tab 2", "wait 1");
    }
}

[CollectionDefinition("revenge")]
public class RevengeCollection : ICollectionFixture<RevengeHost> { }

[Collection("revenge")]
public class RevengeTests
{
    readonly RevengeHost m_run;

    public RevengeTests(RevengeHost run) { m_run = run; }

    [Fact]
    public void ARevengeIsPaidAndFoughtAndItsReportIsThenRevenged()
    {
        Assert.Contains("[revenge] 10003: alliance '', cooldown 0 s", m_run.Server.Log);
        Assert.Contains("--- screen: CombatScene", m_run.Battle);
        Assert.Contains("[Label Name] Rook", m_run.Battle);
        Assert.Contains("[CombatStateLabel] Victory", m_run.Won);
        Assert.Contains("[combat] 10001 won against 10003", m_run.Server.Log);
        Assert.Contains("[revenge] 10001 took revenge on 10003 for inbox row 3", m_run.Server.Log);
        Assert.Contains("[RevengeButton] Revenged", m_run.Answered);
    }

    [Fact]
    public void AnAnswerToARevengeWaitsForItsCooldown()
    {
        Assert.Contains("[revenge] 10006: alliance '3', cooldown 35", m_run.Server.Log);
        Assert.Contains("Your revenge is not ready yet.", m_run.Cooldown);
        Assert.Matches(@"Ready in 0 h 5[89] min\.", m_run.Cooldown);
    }

    [Fact]
    public void WithoutThePlasmaTheRevengeAsksToBuyItAndPaysNothing()
    {
        Assert.Contains("[PurchaseResources] metaAttack: missing 100,0,0", m_run.NoCash);
        // Only the revenge paid after the collection reached the server.
        Assert.Single(Regex.Matches(m_run.Server.Log, @"\[rpc\] player/buy_attack"));
    }
}

// The news of what the player unlocks (player/set_player_news) is kept by the server: a player read
// again holds it. Against a server of its own, a player signed in and read as the start does.
public class NewsTests : EngineTest
{
    [Fact]
    public void TheNewsOfAComponentSlotUnlockedIsKeptByTheServer()
    {
        using (GameServer server = new GameServer())
        {
            SignIn();
            world.Player.clearPlayer(world.UserSerialization.ELocation.Home);
            world.WorldDispatcher.Init();

            // A slot's unlock, started and then finished at once: the slot is news.
            settings.BalanceSettings.LoadoutSlot weapon = settings.BalanceSettings.getLoadoutSlot("Weapon");
            world.ResearchData research = new world.ResearchData();
            Assert.True(research.startUnlock(weapon, "1"));
            research.load(new System.Collections.Generic.Dictionary<string, object> { { "Weapon.1.-1", utils.TimeUtils.getServerTime() } });
            Assert.True(research.completeUpgrade(weapon, "1", -1, true, false));
            Assert.True(RunUntil(() => server.Log.Contains("[rpc] player/set_player_news")), server.Log);
            RunBatch(new InitUser());
            world.Player.clearPlayer(world.UserSerialization.ELocation.Home);
            Assert.Contains("\"1:Weapon:-1\"", MiniJSON.Json.Serialize(world.Player.getPlayer().save()));
            world.WorldDispatcher.Dispose();
            net.CYTATEC.reset();
        }
    }
}
