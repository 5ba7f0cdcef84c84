using System;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

// A new player: a second SDK account, whose record the server stand-in makes fresh, brought from the
// start to the name entry that the opening's tutorial opens. The names it refuses are tried first.
public sealed class NewPlayerHost : IDisposable
{
    public readonly GameServer Server = new GameServer();
    public readonly HostRun Host;
    // What the name entry answered to an empty name and to the name that another player holds.
    public readonly string EmptyName, NameInUse;

    public NewPlayerHost()
    {
        Host = new HostRun(Server.Url, "new-recruit");
        Host.Start("[tutorial] openingCine runs", 120);
        Do("tap TutorialText", "wait 0.5", "tap TutorialText", "wait 0.5");
        EmptyName = Do("type Label Name", "tap Button", "wait 0.5");
        Do("tap Button OK", "wait 0.5");
        NameInUse = Do("type Label Name Commander", "tap Button", "wait 1");
        Do("tap Button OK", "wait 0.5");
    }

    public string Do(params string[] commands)
    {
        return Host.Do(commands);
    }

    public void Dispose()
    {
        Host.Dispose();
        Server.Dispose();
    }
}

public class NewPlayerTests : IClassFixture<NewPlayerHost>
{
    readonly NewPlayerHost m_player;

    public NewPlayerTests(NewPlayerHost player) { m_player = player; }

    [Fact]
    public void TheOpeningRunsToTheRegisteredNameOnTheHudAndOnToIdle()
    {
        Assert.Contains("[account] new-recruit -> new player", m_player.Server.Log);
        string named = m_player.Do("type Label Name Nova", "tap Button", "wait 2");
        Assert.Contains("[Label PlayerName] Nova", named);
        Assert.Contains("[tutorial] openingCine done", named);
        Assert.Contains("[TutorialText/Label] The build menu is unlocked.", named);
        string idle = m_player.Do("tap TutorialText", "wait 1");
        Assert.Contains("[world] idle", idle);
        Assert.Contains("done [0,10] pending []", m_player.Server.Log);
        Assert.DoesNotContain("[Exception]", m_player.Host.Output);
    }

    [Fact]
    public void AnEmptyNameGetsTheCodesOwnError()
    {
        // The client's own check: the server would have answered "That name cannot be used."
        Assert.Contains("[Label Body] Please enter a name.", m_player.EmptyName);
    }

    [Fact]
    public void TheNameOfAnotherPlayerIsInUse()
    {
        Assert.Contains("[Label Body] That name is already taken.", m_player.NameInUse);
    }
}

// After the second win in a row and before the first win on the map (tutorial step 8), the world asks
// for an attack: the configuration's genericBase sequence.
public class TutorialPromptTests
{
    [Fact]
    public void BeforeTheFirstWinOnTheMapTheWorldAsksForAnAttack()
    {
        string screen = AllianceGateTests.World(r =>
        {
            var done = r["data"]["player"]["tutorial"]["done"].AsArray();
            done.Remove(System.Linq.Enumerable.First(done, n => (int)n == 8));
        }, "wait 1");
        Assert.Contains("[TutorialText/Label] Attack another base: tap Attack.", screen);
    }
}

// A new player from the start through the tutorial's three training battles, each with its sequence
// and the load screen's bar on the way back, to the command rank intro and the first rank.
public class TutorialEndTests
{
    // Frames in small steps, each shown, all sent at once (the host runs no frames of its own
    // between them): the battle to its end, and the load screen on the way back.
    static string Shown(HostRun host, int shows)
    {
        int at = host.Output.Length;
        for (int i = 0; i < shows; i++) host.Send("wait 0.25", "show");
        for (int i = 0; i < 1200 && Regex.Matches(host.Output.Substring(at), "--- screen:").Count < shows; i++) Thread.Sleep(100);
        return host.Output.Substring(at);
    }

    [Fact]
    public void ANewPlayerFightsTheThreeTrainingBattlesThenRaisesTheCommandRank()
    {
        using (GameServer server = new GameServer())
        using (HostRun host = new HostRun(server.Url, "cadet", "10"))
        {
            host.Start("[tutorial] openingCine runs", 120);
            host.Do("tap TutorialText", "wait 0.5", "tap TutorialText", "wait 0.5", "type Label Name Cadet", "tap Button", "wait 2", "tap TutorialText", "wait 1");
            string[] back = new string[3];
            for (int i = 0; i < 3; i++)
            {
                host.Do("tap Button Attack", "wait 8");
                host.Send("drag 640 100 640 100");
                back[i] = Shown(host, 560);
                Assert.Contains("[CombatStateLabel] Victory", back[i]);
                Assert.Contains("[tutorial] tutorialBattle" + (i + 1) + " done", host.Output);
                // The first victory's pop-up opens the mech bay.
                if (i == 0) Assert.Contains("(button) Button Rigs", host.Do("tap TutorialText", "wait 1"));
            }
            Assert.Contains("[Normal/Label] Line of sight", back[0]);
            Assert.Contains("[Normal/Label] Final test", back[2]);
            Assert.Contains("[TutorialText/Label] Training is over. Raise your command rank: tap the rank.", host.Do("wait 1"));
            Assert.Contains("[Label NextRank] 2", host.Do("tap TutorialText", "wait 0.5", "tap CommandRank Button", "wait 1"));
            Assert.Contains("[Label Rank] 2", host.Do("tap Button Upgrade", "wait 2"));
            Assert.Contains("[rank] command rank 2", server.Log);
            // The intro's step (16) and the request sent (18) are done.
            Assert.Matches(@"\[tutorial\] [0-9]+ done \[[0-9,]*,16,18\]", server.Log);
            Assert.DoesNotContain("[Exception]", host.Output);
        }
    }
}
