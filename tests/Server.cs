using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using Xunit;

// Runs the server stand-in (stubs/GameServer) on a free port of 127.0.0.1 for the tests that need
// it, and points the game's hosts at it through STANDIN_SERVER.
public sealed class GameServer : IDisposable
{
    public readonly string Url;
    readonly Process m_process;
    readonly System.Text.StringBuilder m_log = new System.Text.StringBuilder();

    // What the server printed: one line for each call it answered.
    public string Log { get { lock (m_log) return m_log.ToString(); } }

    public static string Root
    {
        get
        {
            for (DirectoryInfo d = new DirectoryInfo(AppContext.BaseDirectory); d != null; d = d.Parent)
                if (File.Exists(Path.Combine(d.FullName, "data", "serverList.json"))) return d.FullName;
            throw new DirectoryNotFoundException("data/serverList.json");
        }
    }

    public GameServer() : this(null) { }

    // A server of the data in that folder (its player seeded from it) instead of data/.
    public static GameServer Serving(string data) { return new GameServer(data); }

    // data: the data folder to serve and seed from (null: the project's data/).
    internal GameServer(string data)
    {
        TcpListener probe = new TcpListener(System.Net.IPAddress.Loopback, 0);
        probe.Start();
        int port = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        Url = "http://127.0.0.1:" + port;
        string dll = Path.Combine(Root, "stubs", "GameServer", "bin", "Debug", "net10.0", "GameServer.dll");
        ProcessStartInfo start = new ProcessStartInfo("dotnet", "\"" + dll + "\" --urls " + Url) { UseShellExecute = false, RedirectStandardOutput = true };
        start.Environment["STANDIN_DATA"] = data ?? Path.Combine(Root, "data");
        m_process = Process.Start(start);
        m_process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (m_log) m_log.AppendLine(e.Data); };
        m_process.BeginOutputReadLine();
        Environment.SetEnvironmentVariable("STANDIN_SERVER", Url);
        using (HttpClient http = new HttpClient())
            for (int i = 0; i < 100; i++)
            {
                try { if (http.GetAsync(Url + "/info/manifest").Result.IsSuccessStatusCode) return; }
                catch (AggregateException) { }
                Thread.Sleep(100);
            }
        throw new TimeoutException("the server stand-in did not start");
    }

    public string Get(string path)
    {
        using (HttpClient http = new HttpClient()) return http.GetStringAsync(Url + path).Result;
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("STANDIN_SERVER", null);
        try { m_process.Kill(); } catch (InvalidOperationException) { }
        m_process.Dispose();
    }
}

[CollectionDefinition("server")]
public class ServerCollection : ICollectionFixture<GameServer> { }
