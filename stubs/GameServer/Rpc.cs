// Stand-in for the game's servers: the RPC envelope of net/CYTATEC.cs; the real servers are not rebuilt.
// Request: POST {"s": token, "b": [{"c": "controller/action", "a": args, "q": seq}]}, gzipped above 500 bytes.
// Reply: [{"r": result} | {"e": code}] in batch order; {"e": 7} alone in maintenance mode.
// X-CYTATEC both ways: MD5 hex of session token + JSON text + salt (no token before login).
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace GameServer
{
    static class Rpc
    {
        const string CHECKSUM_SALT = "CHECKSUM_SALT_PLACEHOLDER";
        const int COMPRESSION_THRESHOLD_BYTES = 500;

        public static string Hash(string token, byte[] text)
        {
            byte[] input = Encoding.UTF8.GetBytes(token ?? string.Empty).Concat(text).Concat(Encoding.UTF8.GetBytes(CHECKSUM_SALT)).ToArray();
            return Convert.ToHexStringLower(MD5.HashData(input));
        }

        public static async Task Handle(HttpContext context, Game game)
        {
            byte[] body = await Body.Read(context.Request);
            JsonObject request = Json.Parse(body) as JsonObject;
            string token = Json.Str(request?["s"]);
            JsonArray batch = request?["b"] as JsonArray;

            JsonNode reply;
            if (game.Maintenance)
            {
                reply = new JsonObject { ["e"] = Game.ERROR_MAINTENANCE_MODE };
            }
            else if (batch == null)
            {
                reply = new JsonObject { ["e"] = Game.ERROR_MALFORMED_REQUEST };
            }
            else
            {
                bool checksumOk = context.Request.Headers["X-CYTATEC"] == Hash(token, body);
                reply = game.Batch(batch, token, checksumOk);
            }

            // The client checks the reply against the token it holds, which is the one it sent.
            byte[] text = Encoding.UTF8.GetBytes(Json.Text(reply));
            context.Response.Headers["X-CYTATEC"] = Hash(token, text);
            context.Response.ContentType = "application/json";
            if (text.Length > COMPRESSION_THRESHOLD_BYTES && context.Request.Headers.AcceptEncoding.ToString().Contains("gzip"))
            {
                text = Body.Gzip(text);
                context.Response.Headers.ContentEncoding = "gzip";
            }
            await context.Response.Body.WriteAsync(text);
        }
    }
}
