using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts on a fresh engine with its own data folder (and cache).
public abstract class EngineTest : IDisposable
{
    protected readonly string Home = Path.Combine(Path.GetTempPath(), "standin-test-" + Guid.NewGuid().ToString("N"));

    protected EngineTest()
    {
        EngineLoop.Reset();
        Application.Home = Home;
        Application.offline = false;
        utils.StringCache.CACHE_PATH = Application.temporaryCachePath + "/";
        // A new process shows no fatal screen, and holds no user record and no player yet.
        typeof(fatal.FatalInstance).GetField("m_active", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, false);
        foreach (world.UserSerialization.ELocation location in Enum.GetValues(typeof(world.UserSerialization.ELocation)))
        {
            world.UserSerialization.load(null, location);
            world.Player.clearPlayer(location);
        }
    }

    protected static bool RunUntil(Func<bool> condition, float seconds = 10f)
    {
        return EngineLoop.RunUntil(condition, seconds);
    }

    // Runs the jobs as one batch, as the start does, to its end.
    protected static void RunBatch(params utils.BatchJob[] jobs)
    {
        utils.Batch batch = new utils.Batch("test");
        bool done = false;
        batch.onComplete = ms => done = true;
        foreach (utils.BatchJob job in jobs) batch.AddJob(job);
        batch.Start();
        Assert.True(RunUntil(() => done));
    }

    // The start's batch against the server stand-in up to the player: the manifest, the
    // configuration, texts and templates, the session, the player read.
    protected static void SignIn()
    {
        Global.CYTATEC_URL = "https://api.game.example/";
        RunBatch(new InitProcessManager());
        RunBatch(new InitManifest());
        RunBatch(new InitConfig(), new InitLocalizer(), new InitTemplates());
        bool ready = false;
        net.CYTATEC.instance.OnInitSuccess += payload => { utils.TimeUtils.Init(long.Parse(payload["time"].ToString())); ready = true; };
        net.CYTATEC.instance.init();
        Assert.True(RunUntil(() => ready));
        RunBatch(new InitUser());
    }

    public void Dispose()
    {
        EngineLoop.Reset();
        try { Directory.Delete(Home, true); } catch (IOException) { }
    }
}
