// Stand-in for Shopify shops: the OAuth authorize page and access-token exchange, and the orders
// list (at most 250 a page, the next page named in the Link header), for each shop a test sets up
// (host "<shop>" and "<shop>.myshopify.com").
using System.Collections.Concurrent;
using System.Text.Json.Nodes;

namespace StandIn
{
    public static class Shopify
    {
        class Shop
        {
            public string ClientId, ClientSecret;
            public List<JsonNode> Orders = new();
            public JsonArray Authorizations = new();
            public ConcurrentDictionary<string, bool> Codes = new();
            public ConcurrentDictionary<string, bool> Tokens = new();
        }

        static readonly ConcurrentDictionary<string, Shop> Shops = new(StringComparer.OrdinalIgnoreCase);
        static readonly ConcurrentDictionary<string, (DateTime from, DateTime to, int offset)> Pages = new();

        static Shop Find(HttpRequest request) =>
            Shops.TryGetValue(request.Host.Host.Replace(".myshopify.com", ""), out var shop) ? shop : null;

        public static void Map(WebApplication app)
        {
            // Control: POST {client_id, client_secret, orders: [...]} sets up the shop; GET reads the authorize requests it got.
            app.MapPost("/_stand-in/shopify/{name}", async (string name, HttpRequest request) =>
            {
                var body = await Shared.ReadJson(request);
                Shops[name] = new Shop { ClientId = (string)body["client_id"], ClientSecret = (string)body["client_secret"], Orders = body["orders"].AsArray().Select(o => o.DeepClone()).ToList() };
                return Results.Ok();
            });
            app.MapGet("/_stand-in/shopify/{name}/authorizations", (string name) =>
                Shops.TryGetValue(name, out var shop) ? Results.Content(shop.Authorizations.ToJsonString(), "application/json") : Results.NotFound());

            app.MapGet("/admin/oauth/authorize", (HttpRequest request) =>
            {
                var shop = Find(request);
                if (shop == null) return Results.NotFound();
                string clientId = request.Query["client_id"];
                var record = new JsonObject { ["client_id"] = clientId, ["scope"] = (string)request.Query["scope"], ["redirect_uri"] = (string)request.Query["redirect_uri"], ["state"] = (string)request.Query["state"] };
                lock (shop.Authorizations) shop.Authorizations.Add(record);
                if (clientId != shop.ClientId)
                    return Results.Content("<html><body>Oauth error invalid_request: The client id is invalid</body></html>", "text/html", statusCode: 400);
                // The merchant approves at once; the code the redirect would carry is kept with the request.
                string code = Guid.NewGuid().ToString("N");
                shop.Codes[code] = true;
                record["code"] = code;
                return Results.Content("<html><body>Install app " + clientId + "</body></html>", "text/html");
            });

            app.MapPost("/admin/oauth/access_token", (HttpRequest request) =>
            {
                var shop = Find(request);
                if (shop == null || request.Query["client_id"] != shop.ClientId || request.Query["client_secret"] != shop.ClientSecret
                    || !shop.Codes.TryRemove((string)request.Query["code"] ?? "", out _))
                    return Results.Json(new { error = "invalid_request", error_description = "The authorization code was not found or was already used" }, statusCode: 400);
                string token = "shpat_" + Guid.NewGuid().ToString("N");
                shop.Tokens[token] = true;
                // The scope returned here is fixed, whatever scope the authorize request asked
                // for, whereas Shopify answers with the scopes the merchant granted.
                return Results.Json(new { access_token = token, scope = "write_products,read_products,read_customers" });
            });

            app.MapGet("/admin/api/2023-01/orders.json", (HttpRequest request) =>
            {
                var shop = Find(request);
                var credentials = Shared.BasicCredentials(request);
                // Only Basic credentials, with the client id as user and the token as password,
                // are accepted in this stub, whereas Shopify also takes an access token in the
                // X-Shopify-Access-Token header.
                if (shop == null || credentials == null || credentials.Value.user != shop.ClientId || !shop.Tokens.ContainsKey(credentials.Value.password))
                    return Results.Json(new { errors = "[API] Invalid API key or access token (unrecognized login or wrong password)" }, statusCode: 401);
                DateTime from = DateTime.TryParse(request.Query["created_at_min"], out var a) ? a : DateTime.MinValue;
                DateTime to = DateTime.TryParse(request.Query["created_at_max"], out var b) ? b : DateTime.MaxValue;
                int offset = 0;
                // A page after the first is named by its page_info alone, which stands for the first page's filter.
                if (request.Query.ContainsKey("page_info"))
                {
                    if (!Pages.TryGetValue(request.Query["page_info"].ToString(), out var cursor))
                        return Results.Json(new { errors = "page_info - Invalid value." }, statusCode: 400);
                    (from, to, offset) = cursor;
                }
                int limit = Math.Min(int.TryParse(request.Query["limit"], out var l) ? l : 50, 250);
                // Only created_at_min and created_at_max filter the orders here, and status is
                // ignored, whereas Shopify lists only open orders when no status is given.
                var matching = shop.Orders.Where(o => DateTime.TryParse((string)o["created_at"], out var created) && created >= from && created <= to).ToList();
                var orders = matching.Skip(offset).Take(limit);
                if (offset + limit < matching.Count)
                {
                    string pageInfo = Guid.NewGuid().ToString("N");
                    Pages[pageInfo] = (from, to, offset + limit);
                    request.HttpContext.Response.Headers["Link"] = "<https://" + request.Host + "/admin/api/2023-01/orders.json?limit=" + limit + "&page_info=" + pageInfo + ">; rel=\"next\"";
                }
                return Results.Content(new JsonObject { ["orders"] = new JsonArray(orders.Select(o => o.DeepClone()).ToArray()) }.ToJsonString(), "application/json");
            });
        }
    }
}
