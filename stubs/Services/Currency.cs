// Stand-in for the currency converter API (free.currconv.com): the rates a test puts in.
using System.Collections.Concurrent;
using System.Text.Json.Nodes;

namespace StandIn
{
    public static class Currency
    {
        static readonly ConcurrentDictionary<string, decimal> Rates = new();

        public static void Map(WebApplication app)
        {
            app.MapPost("/_stand-in/currency/{pair}", async (string pair, HttpRequest request) =>
            {
                Rates[pair] = (decimal)(await Shared.ReadJson(request))["rate"];
                return Results.Ok();
            });

            app.MapGet("/api/v7/convert", (HttpRequest request) =>
            {
                if (string.IsNullOrWhiteSpace(request.Query["apiKey"]))
                    return Results.Json(new { status = 400, error = "API key is required." }, statusCode: 400);
                var result = new JsonObject();
                // Always replies in the compact pair-to-rate form, whatever compact argument is
                // given.
                foreach (var pair in request.Query["q"].ToString().Split(','))
                    if (Rates.TryGetValue(pair, out var rate))
                        result[pair] = rate;
                return Results.Content(result.ToJsonString(), "application/json");
            }).RequireHost("free.currconv.com");
        }
    }
}
