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
    }

    protected static bool RunUntil(Func<bool> condition, float seconds = 10f)
    {
        return EngineLoop.RunUntil(condition, seconds);
    }

    public void Dispose()
    {
        EngineLoop.Reset();
        try { Directory.Delete(Home, true); } catch (IOException) { }
    }
}
