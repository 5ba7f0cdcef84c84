/*
 * Starts the game's host as a child process and reads what it prints. HostRun launches it against
 * a server URL, feeds it commands on standard input and gathers its output under a lock. Do,
 * WaitFor and Start work on positions in that growing text. StartRun makes one full start through
 * the login to the world, has the server forget the session, waits for the restart and caches the
 * result, so every StartTests fact reads the same log. FatalTests starts a host with no server to
 * reach.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using Xunit;

// The game as the host runs it (host/, Unity's part): a child process fed typed commands, whose
// printed log and screens the tests read.
public sealed class HostRun : IDisposable
{
    readonly Process m_process;
    /// <summary>
    /// Filled from the process's output thread and read by the tests, hence the lock on both sides.
    /// </summary>
    readonly StringBuilder m_output = new StringBuilder();

    /// <summary>
    /// A new temp folder for each host, so device files aren't shared between runs.
    /// </summary>
    public readonly string Home = Path.Combine(Path.GetTempPath(), "standin-host-" + Guid.NewGuid().ToString("N"));

    // account: the SDK account that signs in (STANDIN_ACCOUNT); none: the seeded player's. speed:
    // STANDIN_SPEED, how many times faster than real time the frames run. scene: the first scene
    // to build (none: the loading scene). prefs: the PlayerPrefs file that the device holds as the
    // host starts.
    public HostRun(string server, string account = null, string speed = null, string scene = null, string prefs = null)
    {
        // Prefs are written before the process starts so the host finds them at once; without
        // prefs the folder isn't created here.
        if (prefs != null)
        {
            Directory.CreateDirectory(Home);
            File.WriteAllText(Path.Combine(Home, "playerprefs.txt"), prefs);
        }
        string dll = Path.Combine(GameServer.Root, "host", "bin", "Debug", "net10.0", "Host.dll");
        ProcessStartInfo start = new ProcessStartInfo("dotnet", "\"" + dll + "\"" + (scene != null ? " " + scene : "")) { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true };
        start.Environment["STANDIN_SERVER"] = server;
        if (account != null) start.Environment["STANDIN_ACCOUNT"] = account;
        if (speed != null) start.Environment["STANDIN_SPEED"] = speed;
        start.Environment["STANDIN_HOME"] = Home;
        m_process = Process.Start(start);
        // Lines arrive on another thread; a null Data marks the end of the stream and is skipped.
        m_process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (m_output) m_output.AppendLine(e.Data); };
        m_process.BeginOutputReadLine();
    }

    public string Output { get { lock (m_output) return m_output.ToString(); } }

    public void Send(params string[] commands)
    {
        // One command per line; Flush sends them now instead of leaving them in the writer's
        // buffer.
        foreach (string c in commands) m_process.StandardInput.WriteLine(c);
        m_process.StandardInput.Flush();
    }

    // Waits (real time) until the log holds the text, after the given position.
    public int WaitFor(string text, int after = 0, int seconds = 60)
    {
        // Polls every 100 ms, so 60 seconds is 600 tries; the result is an index into Output at or
        // after the given position.
        for (int i = 0; i < seconds * 10; i++)
        {
            int at = Output.IndexOf(text, after, StringComparison.Ordinal);
            if (at >= 0) return at;
            Thread.Sleep(100);
        }
        throw new TimeoutException("no \"" + text + "\" in:\n" + Output);
    }

    // Runs the commands, then a show; hands back what the host printed from the first command on.
    public string Do(params string[] commands)
    {
        // The position is taken before sending, so the returned text starts with this call's
        // commands.
        int at = Output.Length;
        Send(commands);
        Send("show");
        // The screen header must appear after that position; the limit is raised to 120 seconds
        // for slow steps.
        int shown = WaitFor("--- screen:", at, 120);
        // Searching from five characters past the header skips its own dashes, so this waits for
        // the next line starting with ---, after which the dump is whole.
        WaitFor("\n---", shown + 5, 30);
        return Output.Substring(at);
    }

    // Waits for the title's start button, taps it, then waits (real time) until the log holds the
    // text; hands back where it stands.
    public int Start(string until = "[AsyncSceneLoader] scene loaded", int seconds = 90)
    {
        // Up to 40 rounds of half a second, each asking for a show, until the start button shows
        // in a dump.
        for (int i = 0; i < 40 && !Output.Contains("(button) Button Start"); i++)
        {
            Send("wait 0.5", "show");
            Thread.Sleep(500);
        }
        Send("tap Button Start", "wait 3");
        // The search starts at 0, so a matching line printed before the tap also ends the wait.
        return WaitFor(until, 0, seconds);
    }

    public void Dispose()
    {
        try { Send("quit"); m_process.WaitForExit(10000); } catch (Exception) { }
        if (!m_process.HasExited) m_process.Kill();
        m_process.Dispose();
    }
}

// One start of the game against the server stand-in, from the loading scene through the login
// to the world; then the server forgets the session.
public sealed class StartRun
{
    public string Log;
    public string Seen;
    public string ServerLog;
    /// <summary>
    /// Output length just before the start tap; tests split the log at this position.
    /// </summary>
    public int Tapped;

    /// <summary>
    /// Only the first Get runs the game; later calls return that run whatever server they pass.
    /// </summary>
    static StartRun s_run;

    public static StartRun Get(GameServer server)
    {
        if (s_run != null) return s_run;
        StartRun run = new StartRun();
        using (HostRun host = new HostRun(server.Url))
        {
            for (int i = 0; i < 40 && !host.Output.Contains("(button) Button Start"); i++)
            {
                host.Send("wait 0.5", "show");
                Thread.Sleep(700);
            }
            run.Tapped = host.Output.Length;
            host.Send("tap Button Start", "wait 3");
            host.WaitFor("[engine] scene WorldScene", run.Tapped);
            // Polls once a second, at most 40 times, until the server has seen user attributes and
            // a session refresh; Seen keeps the last reply.
            for (int i = 0; i < 40 && !((run.Seen = server.Get("/standin/seen")).Contains("USER_ATTR") && server.Log.Contains("[rpc] session/refresh")); i++) Thread.Sleep(1000);
            int world = host.Output.Length;
            // Reset makes the server forget the session; the 30 waited seconds give the client
            // time to meet it and fall back to Loading, looked for only after the world position.
            using (HttpClient http = new HttpClient()) http.PostAsync(server.Url + "/standin/reset", null).Wait();
            host.Send("wait 30");
            host.WaitFor("[engine] scene Loading", world, 90);
            run.Log = host.Output;
            run.ServerLog = server.Log;
        }
        return s_run = run;
    }
}

[Collection("server")]
public class StartTests
{
    readonly StartRun m_run;

    /// <summary>
    /// xUnit builds a StartTests for each fact, but StartRun.Get hands back the cached run.
    /// </summary>
    public StartTests(GameServer server) { m_run = StartRun.Get(server); }

    /// <summary>
    /// A missing text fails the assert here instead of returning −1 into a comparison.
    /// </summary>
    int At(string text) { int i = m_run.Log.IndexOf(text, StringComparison.Ordinal); Assert.True(i >= 0, "no \"" + text + "\""); return i; }

    [Fact]
    public void TheIntrosPlayThenTheTitleSceneShowsTheStartButton()
    {
        Assert.True(At("(playing) LogoController") < At("[engine] scene TitleScene"));
        Assert.True(At("[engine] scene TitleScene") < At("(button) Button Start"));
    }

    [Fact]
    public void EveryJobCompletesAfterTheJobsItDependsOn()
    {
        var jobs = typeof(global::Global).Assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(utils.BatchJob)) && t.Name.StartsWith("Init"));
        foreach (Type job in jobs)
        {
            // Each job is built from its first constructor's parameter defaults just to read its
            // dependencies.
            utils.BatchJob instance = (utils.BatchJob)Activator.CreateInstance(job, job.GetConstructors()[0].GetParameters().Select(p => p.DefaultValue).ToArray());
            int done = At("[Batch init] " + job.Name + " complete");
            foreach (Type dependency in instance.dependencies)
                Assert.True(At("[Batch init] " + dependency.Name + " complete") < done, job.Name + " before " + dependency.Name);
        }
        Assert.True(At("[Batch init] InitUser complete") < At("[Batch init] all 22 jobs complete"));
    }

    [Fact]
    public void TheBatchWaitsAtTheLoginUntilTheStartButton()
    {
        Assert.True(At("[Batch init] InitWaitForTitleScreen complete") < m_run.Tapped);
        Assert.True(At("[Batch init] InitChannel complete") >= m_run.Tapped);
        Assert.Contains("OnLoginDone myAccount uid = standin-user", m_run.Log);
    }

    [Fact]
    public void TheSessionOpensAndThePlayerLoadsFromTheServer()
    {
        Assert.True(At("[Batch init] InitChannel complete") < At("[Batch init] InitCYTATEC complete"));
        Assert.Contains("setUserInfo USERINFO_GRADE=5", m_run.Log);
        Assert.True(At("[Batch init] InitShop complete") > 0 && At("[Batch init] InitInbox complete") > 0);
        string[] calls = { "[rpc] user/sdkauth", "[rpc] user/authenticate", "[rpc] shop/items -> 6 products", "[rpc] transaction/inbox -> 21 messages", "[rpc] user/read -> rank 5", "[rpc] session/refresh" };
        // Starting at −1 means a call missing from the log (IndexOf −1) can't pass, and each call
        // must come after the one before it.
        int last = -1;
        foreach (string call in calls)
        {
            int at = m_run.ServerLog.IndexOf(call, StringComparison.Ordinal);
            Assert.True(at > last, call);
            last = at;
        }
    }

    [Fact]
    public void AfterTheBatchTheLoadScreenTakesThePlayerToTheWorld()
    {
        int all = At("[Batch init] all 22 jobs complete");
        Assert.True(all < At("[engine] scene LoadScene") && At("[engine] scene LoadScene") < At("[engine] scene WorldScene"));
    }

    [Fact]
    public void AnalyticsReachTheServer()
    {
        Assert.Contains("\"kind\":\"event/1/mlog\"", m_run.Seen);
        Assert.Contains("USER_ATTR", m_run.Seen);
    }

    [Fact]
    public void TheAssetBundlesThatTheConfigurationNamesAreLoaded()
    {
        Assert.Contains("\"bundles_loaded\":6,\"bundles_total\":6", m_run.Seen);
    }

    [Fact]
    public void ASessionTheServerDoesNotKnowRestartsTheClient()
    {
        int world = At("[engine] scene WorldScene");
        // A Loading scene after WorldScene is the restart that the reset brings about.
        Assert.True(m_run.Log.IndexOf("[engine] scene Loading", world, StringComparison.Ordinal) > world);
    }
}

[Collection("server")]
public class FatalTests
{
    [Fact]
    public void WithoutTheServerTheFatalScreenShowsAndRetryStartsOver()
    {
        // No server answers at this URL, so the host is expected to reach the Fatal scene.
        using (HostRun host = new HostRun("http://127.0.0.1:9"))
        {
            host.Send("wait 1");
            host.WaitFor("[engine] scene Fatal");
            host.Send("show");
            host.WaitFor("[Label Header] No Connection");
            // The Loading wait starts after the No Connection screen, so only a load caused by the
            // retry tap counts.
            int shown = host.Output.Length;
            host.Send("tap Button Action", "wait 1");
            host.WaitFor("[engine] scene Loading", shown);
        }
    }
}
