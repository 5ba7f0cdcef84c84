/*
 * Listen runs a local HttpListener on a background task and hands each request to the test's
 * callback. Fetch drives the engine loop until the game's net.HttpClient reports success or
 * failure, so the HTTP tests check only what the client hands back. The other tests build their
 * objects directly and step frames through EngineLoop and EngineTest's RunUntil, checking the
 * state left behind: the server's concurrency, PlayerPrefs and GameObject activity.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

// The pieces that the start runs before the title: the HTTP client of its downloads, the options
// it reads, the loading scene's intros, and a button that shows or hides its target.
public class HttpClientTests : EngineTest
{
    /// <summary>
    /// Ports are tried upward from 38100 with no upper bound; a port already taken throws
    /// HttpListenerException and the next is tried.
    /// </summary>
    public static HttpListener Listen(out string url, Action<HttpListenerContext> answer)
    {
        for (int port = 38100; ; port++)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            try { listener.Start(); }
            catch (HttpListenerException) { continue; }
            url = "http://127.0.0.1:" + port + "/";
            // Requests are answered one after another on this task unless the callback hands them
            // off itself, as the analytics test does.
            Task.Run(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext ctx;
                    // Any exception from GetContext ends the task, as when the using block closes
                    // the listener.
                    try { ctx = listener.GetContext(); } catch (Exception) { return; }
                    answer(ctx);
                }
            });
            return listener;
        }
    }

    static (string body, string error) Fetch(string url, float frame = 1f / 30f)
    {
        // Both start null, and the loop stops as soon as either is set or after 15 seconds; a
        // failure without a message becomes "" so that it still ends the wait.
        string body = null, error = null;
        net.HttpClient client = net.HttpClient.create(url);
        client.OnSuccess = (data, headers) => body = data;
        client.OnFailure = (message, headers) => error = message ?? "";
        EngineLoop.RunUntil(() => body != null || error != null, 15f, frame);
        return (body, error);
    }

    [Fact]
    public void FetchesAGzippedBodyAndHandsBackTheText()
    {
        using (Listen(out string url, ctx =>
        {
            byte[] raw = Encoding.UTF8.GetBytes("{\"hello\":\"world\"}");
            MemoryStream packed = new MemoryStream();
            // leaveOpen is true so that packed stays readable after the gzip stream is disposed,
            // which writes the compressed data out in full.
            using (GZipStream gz = new GZipStream(packed, CompressionMode.Compress, true)) gz.Write(raw, 0, raw.Length);
            ctx.Response.AddHeader("Content-Encoding", "gzip");
            ctx.Response.OutputStream.Write(packed.ToArray(), 0, (int)packed.Length);
            ctx.Response.Close();
        }))
        {
            var (body, error) = Fetch(url + "data");
            Assert.Null(error);
            Assert.Equal("{\"hello\":\"world\"}", body);
        }
    }

    [Fact]
    public void ReportsServerErrorsTimeoutsAndNoNetwork()
    {
        using (Listen(out string url, ctx => { ctx.Response.StatusCode = 404; ctx.Response.Close(); }))
            Assert.StartsWith("404", Fetch(url + "missing").error);

        // The callback never closes the response, so the only way the request can end is the
        // client's own timeout.
        using (Listen(out string url, ctx => { }))
            Assert.StartsWith("HttpClient timed out", Fetch(url + "never", 2f).error);

        Application.offline = true;
        Assert.Equal(net.HttpClient.ERROR_NO_INTERNET_ACCESS, Fetch("http://127.0.0.1:1/").error);
        // Told once: the client is gone before its timeout could tell it again.
        int failures = 0;
        net.HttpClient.create("http://127.0.0.1:1/").OnFailure = (message, headers) => failures++;
        // Up to one second at half-second frames, stopping early only if a second failure arrives.
        EngineLoop.RunUntil(() => failures > 1, 1f, 0.5f);
        Assert.Equal(1, failures);
    }
}

// The analytics queue: one request at a time; what is tracked meanwhile goes out after it.
public class FlareTrackingTests : EngineTest
{
    [Fact]
    public void EventsTrackedWhileARequestRunsWaitForIt()
    {
        // All three are changed only under the lock because the callbacks run on pool threads;
        // most keeps the highest number of requests open at once.
        int requests = 0, inFlight = 0, most = 0;
        using (HttpClientTests.Listen(out string url, ctx => Task.Run(async () =>
        {
            lock (this) { requests++; most = Math.Max(most, ++inFlight); }
            // Each request is held for 100 ms so that a second request sent meanwhile would show
            // as inFlight reaching 2.
            await Task.Delay(100);
            lock (this) inFlight--;
            ctx.Response.Close();
        })))
        {
            Platform.FlareTracking.destroy();
            Platform.FlareTracking.init("1", "session", url, null);
            Platform.FlareTracking.track_event("first");
            Platform.FlareTracking.track_event("second");
            Assert.True(RunUntil(() => requests == 2));
            Platform.FlareTracking.track_event("third");
            Assert.True(RunUntil(() => requests == 3));
            // One more second lets any late request arrive before most is checked.
            RunUntil(() => false, 1f);
            Assert.Equal(1, most);
            Platform.FlareTracking.destroy();
        }
    }
}

public class OptionsTests : EngineTest
{
    [Fact]
    public void VolumesAreKeptAcrossStartsAndClampedAtZero()
    {
        global.Options.Init();
        Assert.Equal(1f, global.Options.MusicVolume);

        global.Options.SetOption(global.Options.OPTIONS_MUSIC, 0.25f);
        // A negative volume reaches NGUITools.soundVolume unchanged here; only the value read back
        // by the next Init is clamped to 0.
        global.Options.SetOption(global.Options.OPTIONS_SFX, -1f);
        Assert.Equal(-1f, NGUITools.soundVolume);
        PlayerPrefs.Save();

        // Save, then Init again after resetting Home, reads the options back as a new start would.
        Application.Home = Home;
        global.Options.Init();
        Assert.Equal(0.25f, global.Options.MusicVolume);
        Assert.Equal(0f, global.Options.SFXVolume);
    }
}

public class IntroTests : EngineTest
{
    public class Listener : MonoBehaviour
    {
        public int completed;
        void OnLogoControllerComplete() { completed++; }
    }

    [Fact]
    public void IntrosPlayInOrderThenReportTheEnd()
    {
        GameObject root = new GameObject("Loading");
        // The controller type is looked up by name in the assembly that holds loading.Intro, and
        // its Intros list is read the same way.
        Type controllerType = typeof(loading.Intro).Assembly.GetType("loading.IntroController");
        Component controller = root.AddComponent(controllerType);
        Listener listener = root.AddComponent<Listener>();
        var intros = (List<loading.Intro>)controllerType.GetField("Intros").GetValue(controller);
        intros.Add(new GameObject("SW").AddComponent<loading.SWIntro>());
        intros.Add(new GameObject("Lanralio").AddComponent<loading.LanralioIntro>());
        // One frame lets the new components start before the message is sent.
        EngineLoop.Frame(0.1f);

        root.SendMessage("StartPlaySplash");
        Assert.True(RunUntil(() => listener.completed > 0, 5f));
        Assert.Equal(1, listener.completed);
        // Each intro is taken off the list as it plays, and each one leaves its PlayerPrefs flag
        // set to 1.
        Assert.Empty(intros);
        Assert.Equal(1, PlayerPrefs.GetInt("swintro1804"));
        Assert.Equal(1, PlayerPrefs.GetInt("flareintro"));
    }
}

public class ButtonActivateTests : EngineTest
{
    [Fact]
    public void ATapSetsTheTargetsState()
    {
        GameObject target = new GameObject("Panel");
        UIButtonActivate button = new GameObject("Button").AddComponent<UIButtonActivate>();
        button.target = target;
        button.state = false;
        EngineLoop.Frame(0.1f);

        // Two taps leave the target inactive, so a tap sets it to state rather than toggling it.
        UICamera.Tap(button.gameObject);
        UICamera.Tap(button.gameObject);
        Assert.False(target.activeSelf);
    }
}
