/*
 * Each test runs one or more of the start's jobs against a listener from HttpClientTests.Listen
 * and checks what the job leaves behind: a global value, a cached read, a request count or the
 * Fatal scene. Answer writes a status and a body; Serve points STANDIN_SERVER at the listener.
 * Because xUnit builds a new instance for each test, the constructor clears STANDIN_SERVER before
 * every test, so a test that doesn't call Serve never reaches a listener left by another test.
 */
using System;
using System.Net;
using System.Text;
using UnityEngine;
using Xunit;

// Rules of the start's jobs, each against a small server on 127.0.0.1 that the game's hosts
// (*.example) are pointed at.
public class StartRuleTests : EngineTest
{
    static void Answer(HttpListenerContext ctx, int status, string body)
    {
        byte[] bytes = Encoding.UTF8.GetBytes(body);
        ctx.Response.StatusCode = status;
        ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
        // Closing the response ends the body so the client's request completes.
        ctx.Response.Close();
    }

    static HttpListener Serve(Action<HttpListenerContext> answer)
    {
        HttpListener listener = HttpClientTests.Listen(out string url, answer);
        Environment.SetEnvironmentVariable("STANDIN_SERVER", url.TrimEnd('/'));
        return listener;
    }

    public StartRuleTests() { Environment.SetEnvironmentVariable("STANDIN_SERVER", null); }

    [Fact]
    public void TheConfigurationIsTriedThreeTimesThenNoNetworkIsFatal()
    {
        int requests = 0;
        // Only requests under /configuration/ are counted, and every reply is a 500, so the count
        // shows how many tries came before the Fatal scene.
        using (Serve(ctx => { if (ctx.Request.Url.AbsolutePath.StartsWith("/configuration/")) requests++; Answer(ctx, 500, "down"); }))
        {
            new InitConfig().Perform();
            Assert.True(RunUntil(() => Application.loadedLevelName == "Fatal", 20f));
            Assert.Equal(3, requests);
        }
    }

    [Fact]
    public void TheServerListPointsAtTheChannelsEntryAndANewerClientShowsTheUpdatePrompt()
    {
        string list = "{\"0.0.0\":\"https://fallback.game.example/\",\"zenvalor\":{\"Android\":{\"1.0.0\":\"https://api.game.example/\",\"LastClientVersion\":\"VERSION\",\"DownloadUrl\":\"https://update.example/app\"}}}";
        string version = "1.0.0";
        int ready = 0;
        // The callback reads version each time it answers, so changing it below changes what the
        // next init receives.
        using (Serve(ctx => Answer(ctx, 200, list.Replace("VERSION", version))))
        {
            utils.ServerListManager.OnServerListReady = () => ready++;
            utils.ServerListManager.init();
            Assert.True(RunUntil(() => ready == 1));
            Assert.Equal("https://api.game.example/", Global.CYTATEC_URL);

            // With LastClientVersion at 1.2.0, OnServerListReady must not fire again within the
            // two seconds, and DownloadUrl must be taken from the list.
            version = "1.2.0";
            utils.ServerListManager.init();
            RunUntil(() => false, 2f);
            Assert.Equal(1, ready);
            Assert.Equal("https://update.example/app", utils.ServerListManager.DownloadUrl);
        }
    }

    [Fact]
    public void TheTextsComeFromTheCachedCopyWhenOneIsKept()
    {
        int requests = 0;
        // Every request gets a 404, so the cached text can only be found if the job makes no
        // request at all.
        using (Serve(ctx => { requests++; Answer(ctx, 404, ""); }))
        {
            // The cache key is the language, the manifest's current revision and ".json.gz"; a key
            // with another revision would not be read.
            utils.StringCache.Set("zh." + utils.ManifestManager.revision + ".json.gz", "{\"notices\":{\"cached\":\"From the cache\"}}");
            utils.Batch batch = new utils.Batch("test");
            bool done = false;
            batch.onComplete = ms => done = true;
            batch.AddJob(new InitLocalizer());
            batch.Start();
            Assert.True(RunUntil(() => done, 5f));
            Assert.Equal(0, requests);
            Assert.Equal("From the cache", Localizer.lookup("notices", "cached", null));
        }
    }

    [Fact]
    public void WithoutANetworkTheStartStopsAtTheFatalScreen()
    {
        Application.offline = true;
        new InitVerifyNetworkReachability().Perform();
        Assert.True(RunUntil(() => Application.loadedLevelName == "Fatal", 5f));
    }

    [Fact]
    public void TheProcessManagerIsReadyAfterItsFirstFrame()
    {
        RunBatch(new InitProcessManager());
        Assert.NotNull(Engine.ProcessManager.instance);
    }

    [Fact]
    public void ACrashReportReachesTheServer()
    {
        string body = null;
        // The body is read on the listener's task while the main loop polls it.
        using (Serve(ctx => { body = new System.IO.StreamReader(ctx.Request.InputStream).ReadToEnd(); Answer(ctx, 200, "{}"); }))
        {
            Global.CYTATEC_URL = "https://api.game.example/";
            RunBatch(new InitProcessManager());
            Logger.Init();
            Logger.Crash("the crash of this test");
            Assert.True(RunUntil(() => body != null, 5f));
            Assert.Contains("the crash of this test", body);
        }
    }

    [Fact]
    public void TheManifestGivesTheRevisionOfThisBuildElseTheCurrentOne()
    {
        // The build's own key is preferred; once it is removed, "current" gives 5.
        string manifest = "{\"r1804\":964,\"current\":5}";
        using (Serve(ctx => Answer(ctx, 200, manifest)))
        {
            Global.CYTATEC_URL = "https://api.game.example/";
            RunBatch(new InitManifest());
            Assert.Equal(964, utils.ManifestManager.revision);
            manifest = "{\"current\":5}";
            RunBatch(new InitManifest());
            Assert.Equal(5, utils.ManifestManager.revision);
        }
    }

    [Fact]
    public void TheAnnouncementIsKeptForTheTitle()
    {
        using (Serve(ctx => Answer(ctx, 200, "{\"newannounce\":true,\"header\":\"News\",\"content\":\"Servers are up\"}")))
        {
            Global.CYTATEC_URL = "https://api.game.example/";
            RunBatch(new InitAnnounce());
            Assert.True(utils.SystemAnnounceManager.IsNewAnnounce);
            Assert.Equal("Servers are up", utils.SystemAnnounceManager.getAnnounceContent());
        }
    }

    [Fact]
    public void TheTemplatesReadTheConfigurationThatShipsWithTheGameAndABrokenOneIsFatal()
    {
        byte[] config = System.IO.File.ReadAllBytes(System.IO.Path.Combine(GameServer.Root, "data", "configuration", "config.964.json"));
        using (Serve(ctx =>
        {
            System.IO.MemoryStream packed = new System.IO.MemoryStream();
            // The shipped file is gzipped afresh for each request.
            using (var gz = new System.IO.Compression.GZipStream(packed, System.IO.Compression.CompressionMode.Compress, true)) gz.Write(config, 0, config.Length);
            ctx.Response.OutputStream.Write(packed.ToArray(), 0, (int)packed.Length);
            ctx.Response.Close();
        }))
        {
            RunBatch(new InitConfig(), new InitTemplates());
            Assert.NotEmpty(settings.ObjectTemplate.Templates);
            Assert.NotEmpty(settings.MechTemplate.Templates);

            // a configuration that the templates can't read (kept as the cached copy)
            utils.StringCache.Set("config." + utils.ManifestManager.revision + ".json.gz", "{}");
            // This batch is built and started by hand, and the test waits for the Fatal scene
            // instead of the batch's completion.
            utils.Batch batch = new utils.Batch("test");
            batch.AddJob(new InitConfig());
            batch.AddJob(new InitTemplates());
            batch.Start();
            Assert.True(RunUntil(() => Application.loadedLevelName == "Fatal"));
        }
    }
}
