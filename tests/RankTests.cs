using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

// The command rank and the power queue, reached from the start in the shared world.
[Collection("world")]
public class RankTests
{
    readonly WorldHost m_world;

    public RankTests(WorldHost world) { m_world = world; }

    static int Value(string screen, string label)
    {
        MatchCollection found = Regex.Matches(screen, Regex.Escape("[" + label + "] ") + "([0-9,]+)");
        return int.Parse(found[found.Count - 1].Groups[1].Value.Replace(",", ""));
    }

    [Fact]
    public void RaisingTheCommandRankPaysItsCostAndTheServerKeepsTheRank()
    {
        string before = m_world.Do("wait 0.5");
        int rank = Value(before, "CommandRank Button/Label"), plasma = Value(before, "Label PlayerPhazon");
        int cost = Value(m_world.Do("tap CommandRank Button", "wait 1"), "Label Cost Phazon");
        string celebration = m_world.Do("tap Button Upgrade", "wait 2");
        Assert.Contains("[Label Rank] " + (rank + 1), celebration);
        string after = m_world.Do("tap Button Close", "wait 1");
        Assert.Equal(rank + 1, Value(after, "CommandRank Button/Label"));
        Assert.Equal(plasma - cost, Value(after, "Label PlayerPhazon"));
        Assert.Contains("[rank] command rank " + (rank + 1), m_world.Server.Log);
        Assert.Contains("[rpc] user/read -> rank " + (rank + 1), m_world.Server.Log);

        // The next rank costs more than the player holds: the server is not asked, the purchase of
        // what is missing opens instead (asking first when the influence for it is there).
        int calls = Regex.Matches(m_world.Server.Log, "player/upgrade_rank").Count;
        string unaffordable = m_world.Do("tap CommandRank Button", "wait 1", "tap Button Upgrade", "wait 1");
        Assert.Contains("[PurchaseResources] commandRank: missing", unaffordable);
        Assert.Equal(calls, Regex.Matches(m_world.Server.Log, "player/upgrade_rank").Count);
        m_world.Do("tap Button No", "wait 0.5", "tap Button Close", "wait 0.5", "tap Button Close", "wait 0.5");
    }

    [Fact]
    public void ThePowersLeftBuildingAreReadyAndTheNextStartsWhenTheWorldLoads()
    {
        string log = m_world.Server.Log;
        int first = log.IndexOf("[powers] decoyRig 1 ready");
        Assert.True(first >= 0 && log.IndexOf("[powers] decoyRig 2 building") > first, log);
        Assert.Contains("[powers] decoyRig 2 ready", log);
        Assert.DoesNotContain("refused", log);
    }
}

// The mech bay on a world of its own: its repair starts a repair of the world (OnStartRepair), which
// takes the fallen mech's marker away and claims the defensive rewards, so the shared world's own
// reward stays for its test.
public class MechBayTests
{
    [Fact]
    public void TheMechBayRepairsTheDamagedMechsAndTheFallenMechsMarkerGoes()
    {
        using (GameServer server = new GameServer())
        using (HostRun host = new HostRun(server.Url))
        {
            host.Start();
            string bay = host.Do("wait 1", "escape", "wait 0.5", "tap Button Rigs", "wait 1");
            Assert.Contains("[Label Name] Striker", bay);
            Assert.Contains("[Label Slots] Weapon 0, Ability 0, Frame 0, Core 0", bay);
            Assert.Matches(@"\[Label Health\] [0-9]{1,2}%", bay);
            Assert.Contains("(button) Mech Marker 1", bay);
            string repaired = host.Do("tap Button Repair", "wait 2");
            Assert.DoesNotMatch(@"\[Label Health\] [0-9]{1,2}%", repaired);
            Assert.Contains("[mechbay] mech 2 repaired", repaired);
            Assert.DoesNotContain("(button) Mech Marker 1", repaired);
            Assert.Contains("[repair] mechs [2", server.Log);
        }
    }
}

// The rules under those jobs, against a server stand-in of their own: a player signed in and read
// as the start does, the templates from the shipped configuration.
public class RankRuleTests : EngineTest, IDisposable
{
    readonly GameServer m_server = new GameServer();
    readonly world.Player m_player;

    public RankRuleTests()
    {
        SignIn();
        world.Player.clearPlayer(world.UserSerialization.ELocation.Home);
        m_player = world.Player.getPlayer();
        world.WorldDispatcher.Init();
        new Engine.LayerManager();
    }

    // Waits until the server stand-in has printed the text.
    bool Served(string text)
    {
        return RunUntil(() => m_server.Log.Contains(text), 5f);
    }

    string ServerResources()
    {
        MatchCollection found = Regex.Matches(m_server.Log, @"resources \[([0-9,]+)\]");
        return found[found.Count - 1].Groups[1].Value;
    }

    // The upgrade popup as the rank layer opens it; tapping its upgrade button.
    void Upgrade()
    {
        GameObject popup = new GameObject("UpgradeRank");
        popup.AddComponent<world.ui.UpgradeRankController>();
        RunUntil(() => false, 0.1f);
        UICamera.Tap(utils.UnityUtils.getTransform(popup, "Button Upgrade").gameObject);
    }

    [Fact]
    public void ARankTheServerFindsUnpaidIsRefusedAndItsCostComesBack()
    {
        Upgrade();
        Assert.True(Served("[rpc] user/read -> rank 6"));
        Assert.True(RunUntil(() => m_player.CommandRank == 6));
        // The client believes it holds enough for the next rank; the server knows better.
        m_player.updateResources(0, 20000, world.Player.EUpdateResourcesContext.Sync, null);
        m_player.updateResources(1, 20000, world.Player.EUpdateResourcesContext.Sync, null);
        int[] before = m_player.resources();
        Upgrade();
        Assert.True(Served("[rank] upgrade from rank 6 refused"));
        Assert.True(RunUntil(() => m_player.resources()[0] == before[0]));
        Assert.Equal(before, m_player.resources());
        Assert.Equal(6, m_player.CommandRank);
    }

    [Fact]
    public void ThePowerQueueBuildsOneAtATimeAndAStoppedChargeIsRefunded()
    {
        settings.PowerTemplate decoy = settings.PowerTemplate.PowerTemplates["decoyRig"];
        world.PowersData powers = m_player.PowersData;
        List<int> started = new List<int>();
        UI.UIDispatcher.Instance.OnPowerStarted = id => started.Add(id);
        powers.updateTimers();
        Assert.True(Served("[powers] decoyRig 2 ready"));
        int credits = m_player.getResource(1);

        m_player.spend(decoy.PowerCost(), world.Player.EUpdateResourcesContext.PowerUpgrade, decoy.Id);
        powers.addPower(decoy);
        m_player.spend(decoy.PowerCost(), world.Player.EUpdateResourcesContext.PowerUpgrade, decoy.Id);
        powers.addPower(decoy);
        Assert.True(Served("[powers] decoyRig 4 bought"));
        Assert.Equal(new[] { 2, 3 }, started);
        Assert.Equal(decoy.BuildTime, powers.getTotalRemainingTime() - powers.getRemainingTime(3));

        // The building charge stops partway: what is left of its build time comes back, and the
        // waiting one builds.
        RunUntil(() => false, 2.5f);
        long remaining = powers.getRemainingTime(3);
        powers.stopBuild(3);
        Assert.True(Served("decoyRig 3 stopped"));
        Assert.Equal(credits - 600 + Mathf.CeilToInt(300 * remaining / 600f), m_player.getResource(1));
        Assert.Equal(string.Join(",", m_player.resources()), ServerResources());
        Assert.Equal(4, started[started.Count - 1]);
        Assert.True(Served("[powers] decoyRig 4 building"));

        // A charge skipped is ready at once, and the server holds it so.
        powers.skipBuild(4);
        Assert.True(Served("[powers] [4] skipped"));
        Assert.Equal(3, powers.getReadyTemplates(false).Count);
    }

    [Fact]
    public void AResearchedPowerIsPaidThenGivesACharge()
    {
        settings.PowerTemplate rift = settings.PowerTemplate.PowerTemplates["magneticRift"];
        world.ResearchData research = new world.ResearchData();
        object refreshed = null;
        UI.UIDispatcher.Instance.OnRefreshTierPage = page => refreshed = page;
        int plasma = m_player.getResource(0);
        Assert.True(research.startUpgrade(rift));
        Assert.False(research.startUpgrade(rift));
        Assert.Equal(plasma - 1000, m_player.getResource(0));
        Assert.Equal(rift.UpgradeTime, research.getRemainingUpgradeTime(rift));
        Assert.True(Served("[research] magneticRift started, 3600 s"));

        Assert.True(research.completeUpgrade(rift, true));
        Assert.Same(rift, refreshed);
        Assert.Equal(1, m_player.inventoryCount("magneticRift"));
        Assert.True(Served("[research] magneticRift complete"));
        Assert.Equal(string.Join(",", m_player.resources()), ServerResources());
    }

    [Fact]
    public void AComponentSlotUnlockCostsItsXpOnBothSides()
    {
        settings.BalanceSettings.LoadoutSlot weapon = settings.BalanceSettings.getLoadoutSlot("Weapon");
        int xp = m_player.Tier.Points;
        Assert.True(new world.ResearchData().startUnlock(weapon, "1"));
        Assert.True(Served("[research] Weapon.1.-1 started, 600 s, resources [" + string.Join(",", m_player.resources()) + "], xp " + (xp - weapon.RequiredXP)));
        Assert.Equal(xp - weapon.RequiredXP, m_player.Tier.Points);
        m_player.Tier.Points = weapon.RequiredXP - 1;
        Assert.False(new world.ResearchData().startUnlock(weapon, "2"));
    }

    public new void Dispose()
    {
        // The player read here is forgotten, as the dispatcher and the session are.
        world.UserSerialization.load(null, world.UserSerialization.ELocation.Home);
        world.Player.clearPlayer(world.UserSerialization.ELocation.Home);
        world.WorldDispatcher.Dispose();
        net.CYTATEC.reset();
        m_server.Dispose();
        base.Dispose();
    }
}
