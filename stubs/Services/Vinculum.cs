// Stand-in for a Vinculum eRetail server at an address of the caller's: the order invoice list,
// filtered by status and invoice date, a page at a time (50 invoices, or the page size a test
// sets), for the api owner and key a test sets up.
using System.Collections.Concurrent;
using System.Globalization;
using System.Text.Json.Nodes;

namespace StandIn
{
    public static class Vinculum
    {
        record Server(string Owner, string Key, List<JsonNode> Invoices, int PageSize);

        static readonly ConcurrentDictionary<string, Server> Servers = new(StringComparer.OrdinalIgnoreCase);
        static readonly string[] DateFormats = { "dd/MM/yyyy HH:mm:ss", "dd/MM/yyyy", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd" };

        static DateTime? Date(string text) =>
            DateTime.TryParseExact(text, DateFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ? d : null;

        public static void Map(WebApplication app)
        {
            app.MapPost("/_stand-in/vinculum/{host}", async (string host, HttpRequest request) =>
            {
                var body = await Shared.ReadJson(request);
                Servers[host] = new Server((string)body["api_owner"], (string)body["api_key"], body["invoices"].AsArray().Select(i => i.DeepClone()).ToList(), (int?)body["page_size"] ?? 50);
                return Results.Ok();
            });

            app.MapPost("/RestWS/api/eretail/v3/order/orderInvoice", async (HttpRequest request) =>
            {
                if (!Servers.TryGetValue(request.Host.Host, out var server) || request.Headers["ApiOwner"] != server.Owner || request.Headers["ApiKey"] != server.Key)
                    return Results.Json(new { responseCode = 401, responseMessage = "Invalid ApiOwner or ApiKey" });
                var filter = await Shared.ReadJson(request);
                var from = Date((string)filter?["fromDate"]);
                var to = Date((string)filter?["toDate"]);
                if (from == null || to == null)
                    return Results.Json(new { responseCode = 2, responseMessage = "Invalid fromDate or toDate" });
                var statuses = filter["statuses"]?.AsArray().Select(s => (string)s).ToList() ?? new List<string>();
                var invoices = server.Invoices.Where(i => (statuses.Count == 0 || statuses.Contains((string)i["status"]))
                    && Date((string)i["invoiceDate"]) is DateTime d && d >= from && d <= to.Value.Date.AddDays(1).AddTicks(-1))
                    .Skip((int.TryParse((string)filter["pageNumber"], out var page) && page > 1 ? page - 1 : 0) * server.PageSize).Take(server.PageSize);
                return Results.Content(new JsonObject { ["responseCode"] = 0, ["responseMessage"] = "Success", ["orderInvoiceList"] = new JsonArray(invoices.Select(i => i.DeepClone()).ToArray()) }.ToJsonString(), "application/json");
            });
        }
    }
}
