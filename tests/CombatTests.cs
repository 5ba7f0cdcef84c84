/*
 * Plays whole battles through a running game host against a GameServer and checks what the screens
 * and both logs showed. CombatHost, AbilityHost and TutorialHost each run their whole script once,
 * in their constructor. After each step they keep the screen text that was returned in a field.
 * xUnit shares one instance per collection, so the tests only read those fields, Host.Output and
 * Server.Log. DataCopyHost gives the last two hosts a private copy of the game's data, whose
 * seeded player CopyData edits before the server is started on it. It tries to remove that copy on
 * disposal. Until polls a step until a text appears, so battle ends with varying timing can be
 * caught.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Xunit;

// The seeded player's battles, from the world through the meta map, with a host whose frames run ten
// times faster than real time: sector 1 fought and won, sector 2 left to the timer, then attacked
// again and quit. What the screen showed at each step is kept for the tests.
public sealed class CombatHost : IDisposable
{
    /// <summary>
    /// The field initialiser runs before the constructor body, so the server is up and its Url is
    /// ready when the host is built.
    /// </summary>
    public readonly GameServer Server = new GameServer();
    public readonly HostRun Host;
    public readonly string Visit, VisitLeft;
    /// <summary>
    /// Each of these holds the screen that Do or Until returned after one step of the script. They
    /// are filled in the order the constructor runs.
    /// </summary>
    public readonly string World, Meta, Meta2, Panel, Built, Fight, Victory, Back, Expired, AfterExpired, Asked, Quit, Home;

    public CombatHost()
    {
        Host = new HostRun(Server.Url, null, "10");
        // Start must come before the first Do. From there every step starts from the screen the
        // step before it left, so the order of these lines matters.
        Host.Start();
        World = Do("wait 1", "escape", "wait 0.5");
        // Opens a player's card from the log tabs and visits that base. VisitLeft then quits with
        // Yes and escapes back to the world.
        Visit = Do("tap 2 Log", "wait 1", "tap Tab 1", "wait 1", "tap Row 0/RungLog", "wait 1", "tap Button Visit", "wait 8");
        VisitLeft = Do("tap Button Quit", "wait 0.5", "tap Button Yes", "wait 10", "escape", "wait 0.5");
        Meta = Do("tap Button Attack", "wait 3");
        Panel = Do("tap Sector 1", "wait 2");
        Built = Do("tap Button Sector Attack", "wait 8");
        // The drag starts and ends on the same point, so it acts as a tap on the ground at (640,
        // 100), where the mechs are dropped.
        Fight = Do("drag 640 100 640 100", "wait 6");
        // The end of a battle has no fixed time, so it is polled one second at a time, up to
        // Until's 60 steps.
        Victory = Until("CombatStateLabel", "wait 1");
        Back = Do("wait 8", "escape", "wait 0.5");
        // Meta2 depends on sector 1 having been won above. Moving the first battle would change
        // what this screen shows.
        Meta2 = Do("tap Button Attack", "wait 3");
        Do("tap Sector 2", "wait 2", "tap Button Sector Attack", "wait 8");
        // Two long waits with no mechs dropped let sector 2's timer run down. Until then catches
        // the end label.
        Do("wait 83"); Do("wait 83");
        Expired = Until("CombatStateLabel", "wait 1");
        AfterExpired = Do("wait 8", "escape", "wait 0.5");
        Do("tap Button Attack", "wait 3", "tap Sector 2", "wait 2", "tap Button Sector Attack", "wait 8");
        // The third battle attacks sector 2 again and drops the mechs, then presses Quit. The
        // confirmation screen is kept in Asked before Yes is tapped.
        Asked = Do("drag 640 100 640 100", "wait 4", "tap Button Quit", "wait 0.5");
        Quit = Do("tap Button Yes", "wait 1");
        Home = Do("wait 8", "escape", "wait 0.5");
    }

    public string Do(params string[] commands)
    {
        // Returns the screen text that the host reports after running the commands in order.
        return Host.Do(commands);
    }

    // A copy of data/ in the folder, whose seeded player the change edits.
    public static void CopyData(string folder, Action<JsonObject> change)
    {
        // Copies every file under the game's data folder, keeping its relative path.
        // CreateDirectory runs per file so nested folders exist. File.Copy without overwrite
        // throws if the target exists, so the folder must start empty.
        string data = Path.Combine(GameServer.Root, "data");
        foreach (string file in Directory.GetFiles(data, "*", SearchOption.AllDirectories))
        {
            string copy = Path.Combine(folder, Path.GetRelativePath(data, file));
            Directory.CreateDirectory(Path.GetDirectoryName(copy));
            File.Copy(file, copy);
        }
        // Only player.json is rewritten. The change gets the object at data.player and edits it in
        // place, or reaches the rest of the record through Parent. The whole record is then
        // written back as compact JSON.
        JsonNode record = JsonNode.Parse(File.ReadAllText(Path.Combine(folder, "player.json")));
        change(record["data"]["player"].AsObject());
        File.WriteAllText(Path.Combine(folder, "player.json"), record.ToJsonString());
    }

    // Runs the step until the screen shows the text.
    public string Until(string text, string step)
    {
        return Until(Host, text, step);
    }

    public static string Until(HostRun host, string text, string step)
    {
        // At most 60 steps. With "wait 1" that is a minute of game time. The first screen that
        // holds the text is returned, not the accumulated output.
        for (int i = 0; i < 60; i++)
        {
            string screen = host.Do(step);
            if (screen.Contains(text)) return screen;
        }
        // On failure the message carries the host's whole output, not just the last screen.
        throw new TimeoutException("no " + text + " in:\n" + host.Output);
    }

    public void Dispose()
    {
        // The host is disposed before the server it was started against.
        Host.Dispose();
        Server.Dispose();
    }
}

/// <summary>
/// xUnit builds one CombatHost for every class in the "combat" collection and disposes it after the
/// last test. The long script therefore runs once, and since no test drives the host, the tests can
/// run in any order.
/// </summary>
[CollectionDefinition("combat")]
public class CombatCollection : ICollectionFixture<CombatHost> { }

[Collection("combat")]
public class CombatTests
{
    readonly CombatHost m_run;

    public CombatTests(CombatHost run) { m_run = run; }

    static int Number(string screen, string label)
    {
        // Reads the digits and commas after "[label] " and drops the commas. For example, "[Label
        // PlayerPhazon] 3,800" gives 3800, and "[Label Timer] 2:41" gives 2, because the colon
        // ends the match. With no match the group is empty and int.Parse throws.
        return int.Parse(Regex.Match(screen, Regex.Escape("[" + label + "] ") + "([0-9,]+)").Groups[1].Value.Replace(",", ""));
    }

    [Fact]
    public void AVisitFromAPlayersCardShowsHisBaseAndLeavingItGoesBackToTheWorld()
    {
        Assert.Contains("[world] Away: 4 structures and 5 walls built", m_run.Visit);
        Assert.Contains("[Label Name] Rook", m_run.Visit);
        Assert.Contains("[engine] scene WorldScene", m_run.VisitLeft);
        // The visit must not reach the server as a battle result.
        Assert.DoesNotContain("against 10003", m_run.Server.Log);
    }

    [Fact]
    public void TheMetaMapShowsTheSectorsAndATappedSectorsTarget()
    {
        Assert.Contains("--- screen: MetaScene2", m_run.Meta);
        Assert.Contains("Sector 0: held", m_run.Meta);
        Assert.Contains("Sector 1: Raider Camp", m_run.Meta);
        Assert.Contains("Sector 2: locked", m_run.Meta);
        Assert.Contains("[Label Target] Raider Camp", m_run.Panel);
        Assert.Contains("[Label Cost] 200", m_run.Panel);
        // The camera turned and zoomed in to the sector: the navigation's readout follows it.
        Assert.Matches(@"\[LabelZoom\] 10000", m_run.Meta);
        // After the sector is tapped, the zoom readout no longer shows 10000.
        Assert.DoesNotMatch(@"\[LabelZoom\] 10000", m_run.Panel);
    }

    [Fact]
    public void TheBattleSceneIsBuiltFromTheTargetsBase()
    {
        Assert.Contains("--- screen: CombatScene", m_run.Built);
        Assert.Contains("[world] Away: 5 structures and 7 walls built", m_run.Built);
        Assert.Contains("[Label Name] Raider Camp", m_run.Built);
        Assert.Contains("[Label Rank] 4", m_run.Built);
        Assert.Contains("[Label_Resource] 0/480", m_run.Built);
    }

    [Fact]
    public void TheMechsDropWhereTheGroundIsTappedAndFightTheBase()
    {
        Assert.Contains("[combat] 3 mechs dropped", m_run.Fight);
        Assert.Contains("[HealthBar_Enemy]", m_run.Fight);
        Assert.True(Number(m_run.Fight, "ScoreBar") > 0);
        // Label_Resource read 0/480 when the scene was built, so any positive value here means
        // loot was counted during the fight.
        Assert.True(Number(m_run.Fight, "Label_Resource") > 0);
        Assert.DoesNotContain("[Exception]", m_run.Host.Output);
    }

    [Fact]
    public void TheHudCountsTheTimeDownAndTheDamageAndLootUp()
    {
        Assert.Contains("[Label TimerHeader] Time Left", m_run.Built);
        // This is the timer's minutes at build time, the digits before the colon, checked below to
        // be at least 2.
        int before = Number(m_run.Built, "Label Timer");
        Assert.Contains("[Label Timer] 2:", m_run.Fight);
        Assert.Contains("[Label PlayerPhazon] 3,800", m_run.Built);
        // Number strips the comma, so the 3,800 shown at build time compares as 3800.
        Assert.True(Number(m_run.Fight, "Label PlayerPhazon") > 3800);
        Assert.Contains("[Label Count] 3", m_run.Built);
        Assert.True(before >= 2);
    }

    [Fact]
    public void AVictoryIsReportedAndItsLootXPAndRatingReachTheServerAndTheHud()
    {
        Assert.Contains("[CombatStateLabel] Victory", m_run.Victory);
        Assert.Contains("[ProgressBar/Label] ", m_run.Victory);
        Assert.Contains("[Batch combat_complete] all 2 jobs complete", m_run.Host.Output);
        // The server's record and the home HUD must agree: 4280 phazon, 2860 credits and 450 XP
        // appear in both.
        Assert.Contains("[combat] 10001 won against 20001: resources [4280,2860,120], xp 450, rating 1214", m_run.Server.Log);
        Assert.Contains("[Label PlayerPhazon] 4,280", m_run.Back);
        Assert.Contains("[Label PlayerCredits] 2860", m_run.Back);
        Assert.Contains("[XP] 450", m_run.Back);
    }

    [Fact]
    public void ASecondBattleInTheSameRunIsBuiltAndRunsAsTheFirst()
    {
        // Sector 1 won is held now, and sector 2 open.
        Assert.Contains("Sector 1: held", m_run.Meta2);
        Assert.Contains("Sector 2: Iron Bastion", m_run.Meta2);
        // The second battle's build line is read from the whole host output, since the constructor
        // keeps no screen of that step.
        Assert.Contains("[world] Away: 6 structures and 0 walls built", m_run.Host.Output);
        Assert.Contains("[Label Name] Iron Bastion", m_run.Expired);
    }

    [Fact]
    public void TheTimerRunningOutEndsTheBattleAsADefeatThatKeepsNothing()
    {
        Assert.Contains("[Label Timer] 0:00", m_run.Expired);
        Assert.Contains("[CombatStateLabel] Defeat", m_run.Expired);
        // No attack began: nothing is reported (CombatComplete.noSave).
        Assert.DoesNotContain("against 20002", m_run.Server.Log.Substring(0, m_run.Server.Log.LastIndexOf("buy_attack")));
        // The attack's cost stays spent on the client as on the server: the next purchase agrees.
        Assert.Equal(Number(m_run.Back, "Label PlayerPhazon") - 200, Number(m_run.AfterExpired, "Label PlayerPhazon"));
        Assert.DoesNotContain("[SyncUtils]", m_run.Host.Output);
    }

    [Fact]
    public void QuittingAsksFirstAndEndsTheBattleAsALossOnTheServer()
    {
        Assert.Contains("Leave the battle?", m_run.Asked);
        Assert.Contains("(button) Button No", m_run.Asked);
        Assert.Contains("[CombatStateLabel] Defeat", m_run.Quit);
        Assert.Contains("[combat] 10001 lost against 20002", m_run.Server.Log);
        Assert.Contains("--- screen: WorldScene", m_run.Home);
    }
}

// A game on a copy of data/ that the fixture edits first (CopyData), its server stand-in and its
// host; the copy goes with them.
public abstract class DataCopyHost : IDisposable
{
    /// <summary>
    /// Each fixture gets its own folder under the temp path, named with a fresh GUID in its
    /// 32-digit form. Parallel fixtures therefore never copy into the same place, and CopyData
    /// finds the folder empty.
    /// </summary>
    protected readonly string m_data = Path.Combine(Path.GetTempPath(), "standin-data-" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// Set by the subclass constructor only after the copy is edited, because GameServer.Serving is
    /// given that folder.
    /// </summary>
    public GameServer Server { get; protected set; }
    public HostRun Host { get; protected set; }

    public string Do(params string[] commands)
    {
        return Host.Do(commands);
    }

    public void Dispose()
    {
        Host.Dispose();
        Server.Dispose();
        // An IOException while deleting the copy is swallowed, so disposal still completes with
        // the host and server already closed.
        try { Directory.Delete(m_data, true); } catch (IOException) { }
    }
}

// The seeded player with a blink rig beside its mechs and a decoy rig ready in its power queue (a
// copy of data/ that says so), in one battle: the power and the abilities from their HUD buttons.
public sealed class AbilityHost : DataCopyHost
{
    public readonly string Dropped, Decoy, Abilities;

    public AbilityHost()
    {
        // Replaces the player's powers with a single decoyRig entry and appends a fourth mech
        // before the server starts on the copy.
        CombatHost.CopyData(m_data, player =>
        {
            player["powers"] = JsonNode.Parse("[{\"i\": 1, \"t\": \"decoyRig\", \"s\": 2}]");
            player["mechs"].AsArray().Add(JsonNode.Parse("{\"id\": 4, \"template\": \"mech06_01_03\", \"level\": 1, \"health\": 1.0}"));
        });
        Server = GameServer.Serving(m_data);
        Host = new HostRun(Server.Url, null, "10");
        Host.Start();
        // One step takes the host from start to the built sector 1 battle. Only the screens after
        // the mechs drop are kept.
        Do("wait 1", "escape", "wait 0.5", "tap Button Attack", "wait 3", "tap Sector 1", "wait 2", "tap Button Sector Attack", "wait 8");
        Dropped = Do("drag 640 100 640 100", "wait 2");
        Decoy = Do("tap Power decoyRig", "wait 2");
        Abilities = Do("tap Ability Striker", "wait 0.2", "drag 540 350 760 350", "wait 3", "tap Ability Blink Rig", "wait 0.2", "drag 640 130 640 250", "wait 3");
    }
}

/// <summary>
/// One AbilityHost serves this class and AbilityStateTests, which joins the collection by the same
/// name.
/// </summary>
[CollectionDefinition("abilities")]
public class AbilityCollection : ICollectionFixture<AbilityHost> { }

[Collection("abilities")]
public class AbilityTests
{
    readonly AbilityHost m_run;

    public AbilityTests(AbilityHost run) { m_run = run; }

    [Fact]
    public void TheDecoyRigFromItsPowerButtonTakesTheFieldAndWearsDown()
    {
        Assert.Contains("(button) Power decoyRig", m_run.Dropped);
        Assert.Contains("[combat] power decoyRig used", m_run.Decoy);
        Assert.Matches(@"\[HealthBar\] [0-9]+%", m_run.Decoy);
        Assert.Contains("[Label Timer] 0:0", m_run.Decoy);
    }

    [Fact]
    public void TheCuttingLaserAndTheBlinkRunFromTheirButtonsOverTheGroundDragged()
    {
        Assert.Contains("(button) Ability Striker", m_run.Dropped);
        Assert.Contains("[combat] CuttingLaser over 9 points", m_run.Abilities);
        Assert.Contains("[combat] CuttingLaser hit", m_run.Abilities);
        Assert.Contains("[combat] Blink over 2 points", m_run.Abilities);
        Assert.Contains("[combat] mech06_01_03 set at (999.0, 999.0, 999.0)", m_run.Abilities);
        Assert.Matches(@"\[combat\] mech06_01_03 set at \([0-9.]+, 0\.0, [0-9.]+\)", m_run.Abilities);
        Assert.DoesNotContain("[Exception]", m_run.Host.Output);
    }
}

// The seeded player sent back into the tutorial (no initial target beaten, the tutorial battles'
// steps not done) with its mechs half damaged and no repair under way: the attack asks first, and the
// tutorial's three battles follow, then a sector of the meta map.
public sealed class TutorialHost : DataCopyHost
{
    public readonly string Asked, Repair, Battle, Won, Sector;

    public TutorialHost()
    {
        CombatHost.CopyData(m_data, player =>
        {
            player["initial_targets"] = 0;
            JsonArray done = player["tutorial"]["done"].AsArray();
            // done.First throws if a step is absent, so the seeded player must list steps 1, 2 and
            // 3. Each step is removed once.
            foreach (int step in new[] { 1, 2, 3 }) done.Remove(done.First(n => (int)n == step));
            foreach (JsonNode mech in player["mechs"].AsArray())
            {
                mech["health"] = 0.5;
                // With repair_end gone and health at 0.5, the mechs are damaged with no repair
                // running, which is the case the attack asks about.
                mech.AsObject().Remove("repair_end");
            }
        });
        Server = GameServer.Serving(m_data);
        Host = new HostRun(Server.Url, null, "10");
        Host.Start();
        Host.Do("wait 1", "escape", "wait 0.5");
        Asked = Host.Do("tap Button Attack", "wait 1");
        // Yes goes to the repair. The next step escapes from it and attacks again, and No then
        // goes on to the battle despite the damage.
        Repair = Host.Do("tap Button Yes", "wait 2");
        Battle = Host.Do("escape", "wait 1", "tap Button Attack", "wait 1", "tap Button No", "wait 8");
        Host.Do("drag 640 100 640 100", "wait 5");
        Won = CombatHost.Until(Host, "CombatStateLabel", "wait 1");
        // The first tutorial battle is won above. Two more rounds of attack, drop and polled end
        // complete the tutorial's three battles.
        for (int i = 0; i < 2; i++)
        {
            Host.Do("wait 8", "escape", "wait 0.5", "tap Button Attack", "wait 8", "drag 640 100 640 100", "wait 5");
            CombatHost.Until(Host, "CombatStateLabel", "wait 1");
        }
        // With the tutorial done, Attack opens the meta map, so sector 1 has to be picked there
        // before the drop.
        Host.Do("wait 8", "escape", "wait 0.5", "tap Button Attack", "wait 3", "tap Sector 1", "wait 2", "tap Button Sector Attack", "wait 8", "drag 640 100 640 100", "wait 6");
        Sector = CombatHost.Until(Host, "CombatStateLabel", "wait 1");
    }
}

[CollectionDefinition("tutorial battle")]
public class TutorialBattleCollection : ICollectionFixture<TutorialHost> { }

[Collection("tutorial battle")]
public class TutorialBattleTests
{
    readonly TutorialHost m_run;

    public TutorialBattleTests(TutorialHost run) { m_run = run; }

    [Fact]
    public void HurtMechsAreCheckedBeforeTheAttackAndYesGoesToTheRepair()
    {
        Assert.Contains("[Label Body] Your mechs are damaged. Repair them before you attack?", m_run.Asked);
        Assert.Contains("(button) Button No", m_run.Asked);
        Assert.Contains("--- screen: WorldScene", m_run.Repair);
        Assert.DoesNotContain("scene LoadScene", m_run.Repair);
    }

    [Fact]
    public void TheTutorialsFirstTargetIsFoughtAsAScriptedBase()
    {
        Assert.Contains("--- screen: CombatScene", m_run.Battle);
        Assert.Contains("[Label Name] Training Outpost", m_run.Battle);
        // The first target hides the timer.
        Assert.DoesNotContain("[Label Timer]", m_run.Battle);
        Assert.Contains("[CombatStateLabel] Victory", m_run.Won);
        // A bot's battle leaves the rating as it was.
        m_run.Host.WaitFor("[AsyncSceneLoader] scene loaded for user 10001", m_run.Host.Output.IndexOf(m_run.Won), 60);
        Assert.Contains("[combat] 10001 won against 1: resources [4500,3000,120], xp 415, rating 1200", m_run.Server.Log);
    }

    [Fact]
    public void EachTutorialBattleRunsItsSequenceWhoseStepLetsLaterBattlesCount()
    {
        // The first battle's sequence does step 1 (MonarchGift), the second's step 2 (Firing), the third's 3 (Battery).
        Assert.Contains("[tutorial] tutorialBattle1 done", m_run.Host.Output);
        Assert.Contains("[tutorial] tutorialBattle2 done", m_run.Host.Output);
        Assert.Contains("[tutorial] tutorialBattle3 done", m_run.Host.Output);
        // The server's done list must end with 1, 2 and 3, the steps removed from the seeded
        // player and redone by the battles.
        Assert.Matches(@"\[tutorial\] 10001 done \[[0-9,]*,1,2,3\]", m_run.Server.Log);
        // After the tutorial a sector's battle is no bot's: its loot, XP and rating count.
        Assert.Contains("[CombatStateLabel] Victory", m_run.Sector);
        Match sector = Regex.Match(m_run.Server.Log, @"\[combat\] 10001 won against 20001: resources \[[0-9,]+\], xp [0-9]+, rating ([0-9]+)");
        // The sector battle's rating must rise above the 1200 the bot battles left. A failed match
        // leaves the group empty, and int.Parse then fails the test.
        Assert.True(int.Parse(sector.Groups[1].Value) > 1200, m_run.Server.Log);
    }
}
