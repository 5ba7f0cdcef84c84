using System;
using System.Threading;
using Xunit;

// One host brought from the start to the world once, against a server stand-in of its own: the
// world's tests share it, as a player goes from one job of the base to the next.
public sealed class WorldHost : IDisposable
{
    public readonly GameServer Server = new GameServer();
    public readonly HostRun Host;
    // Where the log stood when the world had loaded.
    public readonly int Loaded;

    public WorldHost()
    {
        Host = new HostRun(Server.Url);
        Loaded = Host.Start();
        // The survey that rank 5 brings up is closed with the back key, as a player would.
        Do("wait 1", "escape", "wait 0.5");
    }

    // Runs the commands, then a show; hands back what the host printed from the first command on.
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

[CollectionDefinition("world")]
public class WorldCollection : ICollectionFixture<WorldHost> { }

[Collection("world")]
public class WorldTests
{
    readonly WorldHost m_world;

    public WorldTests(WorldHost world) { m_world = world; }

    [Fact]
    public void TheBaseIsBuiltFromThePlayersWorldAndRunsEachFrame()
    {
        string log = m_world.Host.Output;
        Assert.Contains("[world] Home: 6 structures and 13 walls built", log);
        Assert.DoesNotContain("[Exception]", log);
        string screen = m_world.Do("wait 1");
        Assert.Contains("[Label PlayerPhazon] 4,000", screen);
        Assert.DoesNotContain("[Exception]", screen);
    }
}
