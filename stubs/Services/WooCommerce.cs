// Stand-in for WooCommerce shops: the REST orders list of each site a test set up.
using System.Collections.Concurrent;
using System.Text.Json.Nodes;

namespace StandIn
{
    public static class WooCommerce
    {
        class Site
        {
            public string Key, Secret;
            public List<JsonNode> Orders = new();
        }

        static readonly ConcurrentDictionary<string, Site> Sites = new(StringComparer.OrdinalIgnoreCase);

        public static void Map(WebApplication app)
        {
            // Control: POST {consumer_key, consumer_secret, orders: [...]} sets up the site named in the path.
            app.MapPost("/_stand-in/woocommerce/{site}", async (string site, HttpRequest request) =>
            {
                var body = await Shared.ReadJson(request);
                Sites[site] = new Site
                {
                    Key = (string)body["consumer_key"],
                    Secret = (string)body["consumer_secret"],
                    Orders = body["orders"].AsArray().Select(o => o.DeepClone()).ToList()
                };
                return Results.Ok();
            });

            app.MapGet("/wp-json/wc/v3/orders", (HttpRequest request) =>
            {
                var credentials = Shared.BasicCredentials(request);
                if (!Sites.TryGetValue(request.Host.Host, out var site) || credentials == null
                    || credentials.Value.user != site.Key || credentials.Value.password != site.Secret)
                    return Results.Json(new { code = "woocommerce_rest_cannot_view", message = "Sorry, you cannot list resources.", data = new { status = 401 } }, statusCode: 401);
                DateTime after = DateTime.TryParse(request.Query["after"], out var a) ? a : DateTime.MinValue;
                DateTime before = DateTime.TryParse(request.Query["before"], out var b) ? b : DateTime.MaxValue;
                var inWindow = site.Orders.Where(o => DateTime.TryParse((string)o["date_created"], out var created) && created > after && created < before);
                // This stub returns every order in the date window in one reply, with no paging
                // headers; the real WooCommerce orders list returns pages of 10 by default, chosen
                // with page and per_page.
                return Results.Content(new JsonArray(inWindow.Select(o => o.DeepClone()).ToArray()).ToJsonString(), "application/json");
            });
        }
    }
}
