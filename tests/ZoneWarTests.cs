using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

// The zone war from the start: the seeded player, whose session lists him for zone wars (a copy of
// data/ that says so), finds his alliance in one; the base opens the zone war screen at its next
// starting layer (after the alliance screen closes), where he joins, places himself and is taken off.
public class ZoneWarTests
{
    [Fact]
    public void TheAllianceZoneWarIsJoinedAndAHexHeldThenLeft()
    {
        string data = Path.Combine(Path.GetTempPath(), "standin-data-" + Guid.NewGuid().ToString("N"));
        CombatHost.CopyData(data, player => { });
        string session = Path.Combine(data, "session.json");
        File.WriteAllText(session, File.ReadAllText(session).Replace("\"ZONE_WAR\": \"\"", "\"ZONE_WAR\": \"10001\""));
        using (GameServer server = GameServer.Serving(data))
        using (HostRun host = new HostRun(server.Url))
        {
            host.Start("[zonewar] fetch");
            string screen = host.Do("wait 1", "escape", "wait 0.5", "tap Button Alliance", "wait 2", "escape", "wait 1");
            Assert.Contains("[Label Sides] Iron Wolves vs Red Dawn", screen);
            Assert.Contains("[Hex 1,0] Iron Wolves: 1 placed, victory 1350, counter 0, 0 points", screen);
            Assert.Contains("[Hex 1,1] Red Dawn: 0 placed, victory 0, counter 1350, 10 points", screen);
            Assert.Contains("[Button Join] Join", screen);
            string placed = host.Do("tap Button Join", "wait 1", "tap Hex 2,2", "wait 1");
            Assert.Contains("[zonewar] zone_war/add_member 1 10001 at 2,2\n", server.Log);
            Assert.Contains("[Hex 2,2] Iron Wolves: 1 placed, victory 1200, counter 0, 30 points", placed);
            Assert.Contains("[Label Points] 30 points, victory 2550", placed);
            Assert.Contains("[Button Join] Leave", placed);
            string removed = host.Do("tap Button Remove", "wait 1");
            Assert.DoesNotContain("[Hex 2,2]", removed);
            Assert.Contains("[Label Hexes] 1", removed);
            string closed = host.Do("tap Button Close", "wait 1");
            Assert.DoesNotContain("[Label Sides]", closed);
            Assert.DoesNotContain("[Exception]", host.Output);
        }
        Directory.Delete(data, true);
    }

    // The scores of a hex: the weakest of its holder's members sets them (count x weakest defence x
    // PointFactor x FactorMultiplier), the holder's attackers the counter amount (the same, times
    // CounterAttackMultiplier, floored); each reply is the whole war, so a hex it leaves out is
    // held by nobody and scores nothing.
    [Fact]
    public void AHexScoresByItsWeakestDefenceAndAReplyReplacesTheWar()
    {
        settings.ZoneWarSettings.Init(Json("{'zoneWar': {'MapSize': 5, 'PointFactor': 0.5, 'FactorMultiplier': 3.0, 'CounterAttackMultiplier': 0.75, 'Hexes': [{'Pos': [1, 1], 'VictoryPoints': 10}]}}"));
        zonewar.ZoneWarManager.Instance = new zonewar.ZoneWarManager();
        zonewar.ZoneWarState state = zonewar.ZoneWarManager.Instance.State;
        state.read(Json("{'hexes': [{'x': 3, 'y': 3, 'owner': '2', 'members': {'2': [5, 6, 7], '1': [8]}, 'attackers': {'2': [5, 6], '1': [8]}}],"
            + " 'scores': {'5': 1801, '6': 1350, '7': 1600, '8': 10}}"));
        Assert.Equal(3 * 1350 * 3 / 2, settings.ZoneWarSettings.VictoryAmount(3, 3));
        Assert.Equal((int)Math.Floor(2 * 1350 * 1.5 * 0.75), settings.ZoneWarSettings.CounterAmount(3, 3));
        Assert.Equal(10, settings.ZoneWarSettings.getHex(3, 3).VictoryPoints);
        state.read(Json("{'hexes': [], 'scores': {}}"));
        Assert.Null(state.HexStates(3, 3).getOwningAlliance());
        Assert.Equal(0, settings.ZoneWarSettings.VictoryAmount(3, 3));
    }

    static Dictionary<string, object> Json(string json)
    {
        return (Dictionary<string, object>)MiniJSON.Json.Deserialize(json.Replace('\'', '"'));
    }
}

// The zone war sandbox, built first by the host (no code loads it): its 16 sectors and their
// enemies; a tap selects a sector, a long press zooms to it and lists its enemies, a press off the
// sectors zooms back, and the home button restarts the game into the loading scene.
[Collection("server")]
public class ZoneWarSandboxTests
{
    readonly GameServer m_server;

    public ZoneWarSandboxTests(GameServer server) { m_server = server; }

    [Fact]
    public void ASectorIsSelectedZoomedToAndLeftAndHomeRestarts()
    {
        using (HostRun host = new HostRun(m_server.Url, null, null, "ZoneWarSandbox"))
        {
            string tapped = host.Do("wait 0.5", "press 640 320 0.1", "wait 1");
            Assert.Contains("[sandbox] sector 7 selected", tapped);
            Assert.Contains("(camera) (0.0, 5.1, -1.8)", tapped);
            string zoomed = host.Do("drag 640 320 640 320", "wait 1");
            Assert.Contains("(camera) (0.0, 1.5, -0.1)", zoomed);
            Assert.Contains("[LabelPlayer] TestPlayerD", zoomed);
            Assert.DoesNotContain("selected", zoomed);
            Assert.Contains("(camera) (0.0, 5.1, -1.8)", host.Do("press 640 650 0.1", "wait 1.5"));
            Assert.Contains("[sandbox] sector 13 selected", host.Do("press 802 320 0.1", "wait 0.5"));
            host.Send("tap ButtonHome", "wait 1");
            host.WaitFor("[engine] scene Loading", 0, 30);
            Assert.DoesNotContain("[Exception]", host.Output);
        }
    }
}
