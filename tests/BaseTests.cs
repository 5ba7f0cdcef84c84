using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

// The base's buildings, through the shared world host: the build menu, construction, upgrades,
// collection and defensive rewards, and the rules they rest on.
[Collection("world")]
public class BaseTests
{
    readonly WorldHost m_world;

    public BaseTests(WorldHost world) { m_world = world; }

    // The last value shown on the screen for the label (the HUD's resources: PlayerPhazon,
    // PlayerCredits, PlayerMerits).
    internal static int Shown(string screen, string label)
    {
        MatchCollection m = Regex.Matches(screen, @"\[" + label + @"\] ([\d,]+)");
        Assert.NotEmpty(m);
        return int.Parse(m[m.Count - 1].Groups[1].Value.Replace(",", ""));
    }

    // Picks the template in the build menu and confirms it where it stands; the server's id.
    internal static string Build(WorldHost world, string template)
    {
        string log = world.Do("tap Button Shop", "wait 0.5", "tap Buy " + template, "wait 0.5", "tap Button Confirm", "wait 1");
        return Regex.Match(log, @"\[base\] " + template + @" (\d+) placed at").Groups[1].Value;
    }

    [Fact]
    public void TheBuildMenuPlacesAPaidStructureThatTheServerBuildsOnItsTimer()
    {
        string menu = m_world.Do("tap Button Shop", "wait 0.5");
        Assert.Contains("(button) Buy turret", menu);
        Assert.Contains("[Label Cost] 250 plasma", menu);
        int plasma = Shown(m_world.Do("tap Button Close", "wait 0.5"), "Label PlayerPhazon");

        string id = Build(m_world, "turret");
        Assert.NotEqual("", id);
        string placed = m_world.Do();
        Assert.Equal(plasma - 250, Shown(placed, "Label PlayerPhazon"));
        Assert.Contains("[Structure " + id + "/Label] Building: ", placed);
        Assert.Contains("[base] turret " + id + " placed at", m_world.Server.Log);

        Assert.Contains("[base] turret " + id + " built", m_world.Do("wait 4"));
    }

    [Fact]
    public void AStructureGoesUpItsChainAndItsProductionCountsOnlyOnceBuilt()
    {
        // The tap collects what the extractor holds; the next opens its menu.
        string menu = m_world.Do("tap Structure 2", "tap Structure 2", "wait 0.3");
        Assert.Contains("[Label Upgrade] Upgrade to Plasma Extractor II: 400 credits, 4s", menu);
        int credits = Shown(menu, "Label PlayerCredits");
        int before = PerHour(m_world.Do("tap Credits", "tap Phazon"));

        string upgrading = m_world.Do("tap Button Upgrade", "wait 1", "tap Credits", "tap Phazon");
        Assert.Contains("[Structure 2/Label] Upgrading: ", upgrading);
        Assert.Equal(credits - 400, Shown(upgrading, "Label PlayerCredits"));
        Assert.Equal(before - 1800, PerHour(upgrading));

        string upgraded = m_world.Do("wait 4", "tap Credits", "tap Phazon");
        Assert.Contains("[base] 2 upgraded to plasma_extractor_02", upgraded);
        // It produces again from the upgrade's end: the upgrade's own 4 s make nothing.
        MatchCollection held = Regex.Matches(upgraded, @"\[Structure 2/Label\] Collect (\d+) plasma");
        Assert.True(held.Count == 0 || int.Parse(held[held.Count - 1].Groups[1].Value) < 4, upgraded);
        Assert.Equal(before - 1800 + 3600, PerHour(upgraded));
        Assert.Contains("[rpc] world/upgrade", m_world.Server.Log);
    }

    static int PerHour(string screen)
    {
        return int.Parse(Regex.Match(screen, @"\[Tooltip/Label\] plasma: .* of .*, ([\d,]+) an hour").Groups[1].Value.Replace(",", ""));
    }

    [Fact]
    public void AResourceBuildingIsCollectedAsTheServerCountsIt()
    {
        int credits = Shown(m_world.Do(), "Label PlayerCredits");
        string log = m_world.Do("tap Structure 3", "wait 0.5");
        Match collected = Regex.Match(log, @"\[base\] credit_mint 3 collected 0,(\d+),0");
        int amount = int.Parse(collected.Groups[1].Value);
        Assert.True(amount > 0);
        Assert.Equal(credits + amount, Shown(log, "Label PlayerCredits"));
        Thread.Sleep(500);
        Assert.Contains("[base] 3 collected 0," + amount + ",0", m_world.Server.Log);
    }

    [Fact]
    public void ADefensiveRewardIsClaimedFromItsMarker()
    {
        string popup = m_world.Do("tap ResourceBar", "wait 0.5");
        Assert.Contains("[Label Header] 2x Base Defender", popup);
        Assert.Contains("[DefensiveReward(Clone)/Label] Collect 50", popup);
        int influence = Shown(m_world.Do("tap Button", "wait 1"), "Label PlayerMerits");
        Thread.Sleep(500);
        Assert.Contains("[base] defensive reward 1/9001 claimed: 50 influence", m_world.Server.Log);
        Assert.Equal(influence, Shown(m_world.Do(), "Label PlayerMerits"));
        Assert.DoesNotContain("(button) ResourceBar", m_world.Do());
    }

    [Fact]
    public void AStructureThePlayerCannotAffordOpensThePurchaseOfWhatIsMissing()
    {
        int credits = Shown(m_world.Do(), "Label PlayerCredits");
        string log = m_world.Do("tap Button Shop", "wait 0.5", "tap Buy amplifier", "wait 0.5");
        Assert.Contains("[PurchaseResources] build amplifier: missing 0," + (20000 - credits) + ",0", log);
        // With the influence for it, the purchase asks first (Button No); without, its screen opens.
        m_world.Do("tap Button No", "wait 0.3", "tap Button Close", "wait 0.3", "tap Button Close", "wait 0.3");
        Assert.DoesNotContain("placing amplifier", m_world.Host.Output);
    }

    [Fact]
    public void FinishingAConstructionNowCostsInfluenceByTheTimeLeft()
    {
        string id = Build(m_world, "credit_mint");
        string popup = m_world.Do("tap Structure " + id, "wait 0.3");
        // Ten minutes left: ten influence, one a minute.
        Assert.Contains("[Label Body] Finish now for 10 influence?", popup);
        int influence = Shown(popup, "Label PlayerMerits");
        string done = m_world.Do("tap Button Yes", "wait 1");
        Assert.Contains("[base] credit_mint " + id + " built", done);
        Assert.Equal(influence - 10, Shown(done, "Label PlayerMerits"));
        Assert.Contains("[base] " + id + " finished for 10 influence", m_world.Server.Log);
    }

    [Fact]
    public void AStructureIsNotPlacedWhereAnotherStands()
    {
        // The first turret takes the cell in the middle of the view, or the nearest free one when
        // that is taken already; the second is dragged onto that middle cell.
        Build(m_world, "turret");
        int plasma = Shown(m_world.Do(), "Label PlayerPhazon");
        int places = Regex.Matches(m_world.Server.Log, @"\[rpc\] world/place").Count;
        string log = m_world.Do("tap Button Shop", "wait 0.5", "tap Buy turret", "wait 0.5", "drag 700 400 640 360", "tap Button Confirm", "wait 0.5");
        Assert.Contains("[base] turret can't be placed at", log);
        Assert.Equal(plasma, Shown(m_world.Do("tap Button Cancel", "wait 0.5"), "Label PlayerPhazon"));
        Assert.Equal(places, Regex.Matches(m_world.Server.Log, @"\[rpc\] world/place").Count);
    }
}

// A base built in one start is there at the next, against the same server.
public class BaseReturnTests
{
    static HostRun EnterWorld(GameServer server)
    {
        HostRun host = new HostRun(server.Url);
        host.Start();
        host.Send("wait 1", "escape", "wait 0.5");
        return host;
    }

    [Fact]
    public void WhatWasBuiltIsThereBackFromTheMetaMapAndAtTheNextStart()
    {
        using (GameServer server = new GameServer())
        {
            string id;
            using (HostRun host = EnterWorld(server))
            {
                host.Send("tap Button Shop", "wait 0.5", "tap Buy credit_mint", "wait 0.5", "tap Button Confirm", "wait 1");
                int at = host.WaitFor("[base] credit_mint ");
                id = Regex.Match(host.Output.Substring(at), @"credit_mint (\d+) placed").Groups[1].Value;
                // Leaving for the meta map saves the world; coming back from it shows what was built.
                host.Send("tap Button Attack", "wait 3", "tap Button Back", "wait 3");
                host.WaitFor("[world] Home: 7 structures", host.WaitFor("[engine] scene MetaScene2", at));
            }
            using (HostRun host = EnterWorld(server))
            {
                host.Send("show");
                host.WaitFor("[Structure " + id + "/Label] Building: ");
                Assert.Contains("[world] Home: 7 structures", host.Output);
                Assert.Equal(3700, BaseTests.Shown(host.Output, "Label PlayerPhazon"));
            }
        }
    }
}

// A collection near the storage cap, on a player whose plasma is 100 short of it.
public class BaseCapTests
{
    [Fact]
    public void ACollectionStopsAtTheStorageCap()
    {
        string screen = AllianceGateTests.World(r => r["data"]["player"]["resources"][0] = 19900,
            "wait 1", "escape", "wait 0.5", "tap Structure 2", "wait 1", "tap Phazon");
        Assert.Contains("[base] plasma_extractor 2 collected 100,0,0", screen);
        Assert.Contains("[Tooltip/Label] plasma: 20,000 of 20,000", screen);
    }
}
