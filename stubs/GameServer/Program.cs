// Stand-in for the game's servers (game server, CDN, Flare analytics); the real servers are not rebuilt.
// Serves data/ as the CDN, answers info/*, log/log, event/1/mlog and the RPC protocol of net/CYTATEC.cs.
// It listens on 127.0.0.1 only, on the port that --urls names (5080 by default).
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using GameServer;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.SetMinimumLevel(LogLevel.Warning);

string urls = builder.Configuration["urls"] ?? "http://127.0.0.1:5080";
int port = new Uri(urls.Split(';')[0].Replace("://*", "://localhost").Replace("://+", "://localhost")).Port;
builder.WebHost.UseUrls("http://" + IPAddress.Loopback + ":" + port);

string dataDir = Environment.GetEnvironmentVariable("STANDIN_DATA");
if (string.IsNullOrEmpty(dataDir))
{
    dataDir = Path.GetFullPath(Path.Combine(builder.Environment.ContentRootPath, "..", "..", "data"));
}
if (!File.Exists(Path.Combine(dataDir, "serverList.json")))
{
    throw new DirectoryNotFoundException("no data folder with serverList.json at " + dataDir + " (set STANDIN_DATA)");
}

var game = new Game(dataDir);
var app = builder.Build();

// info/manifest: the revision the client keys its localization and configuration files by.
app.MapGet("/info/manifest", () => Results.Text(File.ReadAllText(Path.Combine(dataDir, "manifest.json")), "application/json"));

// info/get_announce?updatetime=<seconds>: the announcement is new when it was posted after that time.
app.MapGet("/info/get_announce", (HttpRequest request) =>
{
    string updatetime = request.Query["updatetime"];
    JsonObject announce = Json.Load(Path.Combine(dataDir, "announce.json")).AsObject();
    long.TryParse(updatetime, out long since);
    var reply = new JsonObject
    {
        ["newannounce"] = (long)announce["time"] > since,
        ["header"] = announce["header"]?.DeepClone(),
        ["content"] = announce["content"]?.DeepClone(),
    };
    return Results.Text(Json.Text(reply), "application/json");
});

// Crash and log reports (Logger.cs) and Flare analytics batches (FlareTracking.cs).
app.MapPost("/log/log", async (HttpRequest request) =>
{
    game.Record("log/log", Json.Parse(await Body.Read(request)));
    return Results.Text("true", "application/json");
});
app.MapPost("/event/1/mlog", async (HttpRequest request) =>
{
    game.Record("event/1/mlog", Json.Parse(await Body.Read(request)));
    return Results.Text("true", "application/json");
});

// The RPC entry point: serverList.json sends the client to https://api.game.example/, which lands here.
app.MapPost("/", (HttpContext context) => Rpc.Handle(context, game));

// Test hooks: what the analytics calls brought, the one way to pay an order (which the SDK stand-in asks
// after), maintenance, a fresh state.
app.MapGet("/standin/seen", () => Results.Text(game.SeenJson(), "application/json"));
app.MapPost("/standin/paid", (HttpRequest request) => game.MarkPaid(request.Query["order"]) ? Results.Ok() : Results.NotFound());
app.MapGet("/standin/paid", (HttpRequest request) => game.IsPaid(request.Query["order"]) ? Results.Ok() : Results.NotFound());
app.MapPost("/standin/maintenance", (HttpRequest request) => { game.Maintenance = request.Query["on"] == "1" || request.Query["on"] == "true"; return Results.Ok(); });
app.MapPost("/standin/reset", () => { game.Reset(); return Results.Ok(); });

// The payment service's check of an order (the SDK's mpay_result, at the fixed address the code names): 1 when paid.
app.MapPost("/mp/mpay_result", (HttpRequest request) => Results.Text(Json.Text(new JsonObject { ["ret"] = game.IsPaid(request.Form["sn"]) ? 1 : 0 }), "application/json"));

// The CDN: a file under data/, <name>.json.gz made from data/<name>.json, asset bundles as blank placeholders.
app.MapGet("/{**path}", (string path) =>
{
    path = path ?? string.Empty;
    string full = Path.GetFullPath(Path.Combine(dataDir, path));
    if (!full.StartsWith(Path.GetFullPath(dataDir) + Path.DirectorySeparatorChar))
    {
        return Results.NotFound();
    }
    if (File.Exists(full))
    {
        return Results.File(full, full.EndsWith(".json") ? "application/json" : "application/octet-stream");
    }
    if (full.EndsWith(".json.gz") && File.Exists(full[..^3]))
    {
        return Results.Bytes(Body.Gzip(File.ReadAllBytes(full[..^3])), "application/gzip");
    }
    if (path.StartsWith("android/"))
    {
        return Results.Bytes(Encoding.ASCII.GetBytes("UnityFS placeholder " + Path.GetFileName(path) + "\n"), "application/octet-stream");
    }
    return Results.NotFound();
});

Console.WriteLine("game server stand-in on http://127.0.0.1:" + port + "/ serving " + dataDir);
app.Run();

static class Body
{
    public static async Task<byte[]> Read(HttpRequest request)
    {
        using var buffer = new MemoryStream();
        await request.Body.CopyToAsync(buffer);
        byte[] bytes = buffer.ToArray();
        // The client gzips RPC bodies over 500 bytes; detect the gzip magic rather than trust the header.
        if (bytes.Length > 2 && bytes[0] == 0x1f && bytes[1] == 0x8b)
        {
            using var gzip = new GZipStream(new MemoryStream(bytes), CompressionMode.Decompress);
            using var plain = new MemoryStream();
            gzip.CopyTo(plain);
            return plain.ToArray();
        }
        return bytes;
    }

    public static byte[] Gzip(byte[] bytes)
    {
        using var buffer = new MemoryStream();
        using (var gzip = new GZipStream(buffer, CompressionLevel.Optimal))
        {
            gzip.Write(bytes, 0, bytes.Length);
        }
        return buffer.ToArray();
    }
}
