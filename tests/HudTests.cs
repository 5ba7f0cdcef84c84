/*
 * Checks the world's HUD two ways. HudTests sends text commands to the one running world host and
 * reads the printed screen with regular expressions, so each test sees whatever state earlier
 * tests in the "world" collection left behind. HudRuleTests skips the host and works on a fresh
 * engine: it builds a player record or meta-map data directly. It then counts how often
 * UIDispatcher raises the HUD's events after one change.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using Xunit;

// The world's HUD, back key and camera, from the start through the shared world host.
[Collection("world")]
public class HudTests
{
    readonly WorldHost m_world;

    public HudTests(WorldHost world) { m_world = world; }

    [Fact]
    public void TheHudShowsThePlayersRecordATipAndTheLogBadge()
    {
        string screen = m_world.Do("wait 0.2");
        Assert.Matches(@"\[Label PlayerName\] \S+", screen);
        Assert.Matches(@"\[CommandRank Button/Label\] \d+", screen);
        Assert.Matches(@"\[Rank\] \d+", screen);
        Assert.Matches(@"\[Label PlayerCredits\] [\d,.]+", screen);
        // The unanchored class checks only the first digit, so any nonzero count passes; "12"
        // matches on its 1.
        Assert.Matches(@"\[2 Log/Badge/Label\] [1-9]", screen);
        Assert.Matches(@"\[Label Tips\] \w+", screen);
    }

    [Fact]
    public void TheBackKeyInTheWorldAsksTheSdkForItsExitViewAndTheWorldStays()
    {
        string output = m_world.Do("escape", "wait 0.3");
        Assert.Contains("SdkU3d stand-in: hasFeature FEATURE_EXIT_VIEW: no", output);
        Assert.Contains("--- screen: WorldScene", output);
        Assert.Contains("[Label PlayerName]", output);
    }

    static float[] Camera(string screen)
    {
        // Captures the three printed camera coordinates; only the first and third are kept.
        Match m = Regex.Match(screen, @"\(camera\) \(([-\d.]+), ([-\d.]+), ([-\d.]+)\)");
        // The whole screen is the failure message, so a missing camera line shows what was printed
        // instead.
        Assert.True(m.Success, screen);
        // InvariantCulture keeps "12.5" parsing the same whatever the machine's locale.
        return new[] { float.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture), float.Parse(m.Groups[3].Value, CultureInfo.InvariantCulture) };
    }

    [Fact]
    public void DraggingTheGroundPansTheCameraTheOtherWay()
    {
        float[] before = Camera(m_world.Do("wait 0.1"));
        // The pointer goes left and down: the ground follows it, so the camera goes right and up.
        float[] after = Camera(m_world.Do("drag 640 360 440 260", "wait 0.1"));
        // The margin of one unit keeps small drift from counting as a pan.
        Assert.True(after[0] > before[0] + 1 && after[1] > before[1] + 1, before[0] + "," + before[1] + " -> " + after[0] + "," + after[1]);
        // The gesture ended: the next one pans again.
        float[] again = Camera(m_world.Do("drag 640 360 440 260", "wait 0.1"));
        Assert.True(again[0] > after[0] + 1, after[0] + " -> " + again[0]);
    }
}

// The rules the HUD rests on: what changes the player's record tells the HUD.
public class HudRuleTests : EngineTest
{
    [Fact]
    public void SpendingResourcesUpdatesTheHud()
    {
        // The resource list is indexed by position: spending 100 of index 0 from 500 leaves 400.
        world.Player player = world.Player.load(new Dictionary<string, object> { { "resources", new List<object> { 500, 300, 10 } } }, world.UserSerialization.ELocation.Home);
        int updates = 0;
        UI.UIDispatcher.onCallback count = () => updates++;
        // Instance outlives the test, so the handler is removed in finally to keep it from
        // counting in later tests.
        UI.UIDispatcher.Instance.OnUpdatePlayerUI += count;
        try
        {
            Assert.Equal(world.Player.EBuyStatus.Success, player.spend(new[] { 100, 0, 0 }, world.Player.EUpdateResourcesContext.Rename));
            Assert.Equal(400, player.getResource(0));
            // Any number of updates passes; only that the HUD was told matters.
            Assert.True(updates > 0);
        }
        finally { UI.UIDispatcher.Instance.OnUpdatePlayerUI -= count; }
    }

    [Fact]
    public void ABattleResultOnTheMetaMapUpdatesTheAttackBadge()
    {
        metaMap.MetaData data = metaMap.MetaData.load(new Dictionary<string, object>(), world.UserSerialization.ELocation.Home);
        int updates = 0;
        UI.UIDispatcher.onCallback count = () => updates++;
        UI.UIDispatcher.Instance.OnUpdateNotif += count;
        try
        {
            // The empty dictionary gives data with no notifications yet, so one pending win must
            // read back as exactly 1.
            data.pendingWin(3);
            Assert.Equal(1, data.getNotifs());
            Assert.Equal(1, updates);
        }
        finally { UI.UIDispatcher.Instance.OnUpdateNotif -= count; }
    }
}
