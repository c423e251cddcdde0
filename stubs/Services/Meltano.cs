// Stand-in for a Meltano ASN server at addresses of the caller's (host meltano.example): a token for
// the user a test sets up, then the ASN lines posted with it, which it holds for the test to read.
using System.Collections.Concurrent;
using System.Text.Json.Nodes;

namespace StandIn
{
    public static class Meltano
    {
        static readonly ConcurrentDictionary<string, string> Users = new();
        static readonly ConcurrentDictionary<string, bool> Tokens = new();
        static readonly JsonArray Received = new();

        public static void Map(WebApplication app)
        {
            app.MapPost("/_stand-in/meltano/users/{user}", async (string user, HttpRequest request) =>
            {
                Users[user] = (string)(await Shared.ReadJson(request))["password"];
                return Results.Ok();
            });
            app.MapGet("/_stand-in/meltano/asn", () => { lock (Received) return Results.Content(Received.ToJsonString(), "application/json"); });

            app.MapGet("/api/token", (HttpRequest request) =>
            {
                if (!Users.TryGetValue(request.Headers["username"].ToString(), out var password) || password != request.Headers["password"] || string.IsNullOrEmpty(request.Headers["source"]))
                    return Results.Json(new { statusCode = "FAILED", message = "Invalid username or password" });
                string token = Guid.NewGuid().ToString("N");
                Tokens[token] = true;
                return Results.Json(new { statusCode = "SUCCESS", access_token = token, token_type = "bearer" });
            }).RequireHost("meltano.example");

            app.MapPost("/api/asn", async (HttpRequest request) =>
            {
                string header = request.Headers.Authorization.ToString();
                if (!header.StartsWith("Bearer ") || !Tokens.ContainsKey(header.Substring(7)))
                    return Results.Json(new { status = 0, message = "Unauthorized" }, statusCode: 401);
                var lines = (await Shared.ReadJson(request)) as JsonArray;
                if (lines == null || lines.Count == 0 || lines.Any(l => (string)l["Sup_Gstin"] != request.Headers["gstin"]))
                    return Results.Json(new { status = 0, message = "ASN lines missing or supplier GSTIN does not match" });
                lock (Received)
                    Received.Add(new JsonObject { ["gstin"] = request.Headers["gstin"].ToString(), ["clientcode"] = request.Headers["clientcode"].ToString(), ["lines"] = lines.DeepClone() });
                return Results.Json(new { status = 1, message = "ASN saved", count = lines.Count });
            }).RequireHost("meltano.example");
        }
    }
}
