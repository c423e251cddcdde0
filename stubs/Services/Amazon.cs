// Stand-in for Amazon: MWS (mws.amazonservices.in) orders, reports and FBA inventory, with signature
// version 2 checked against the developer's secret; Login with Amazon (api.amazon.com) and the Selling
// Partner reports API (sellingpartnerapi-na.amazon.com). Sellers' orders, inventory and settlement
// reports are put in by the tests; report requests stay in progress until a test marks them done.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Xml.Linq;

namespace StandIn
{
    public static class Amazon
    {
        /// <summary>
        /// Pages hold only two entries here, so paging starts after the second item, whereas MWS
        /// ListOrders returns up to 100 orders per page.
        /// </summary>
        const int PageSize = 2;
        static readonly XNamespace Orders = "https://mws.amazonservices.com/Orders/2013-09-01";
        static readonly XNamespace Reports = "http://mws.amazonaws.com/doc/2009-01-01/";
        static readonly XNamespace Inventory = "http://mws.amazonaws.com/FulfillmentInventory/2010-10-01/";
        static readonly ConcurrentDictionary<string, string> Developers = new();
        static readonly ConcurrentDictionary<string, JsonObject> Sellers = new();
        static readonly ConcurrentDictionary<string, JsonObject> Requests = new();
        static readonly ConcurrentDictionary<string, byte[]> Documents = new();
        static readonly ConcurrentDictionary<string, List<XElement>> Pages = new();
        static readonly ConcurrentDictionary<string, JsonObject> LwaCodes = new();
        static readonly ConcurrentDictionary<string, JsonObject> SpReports = new();
        static long lastId = 50000000000;

        static string NextId() => Interlocked.Increment(ref lastId).ToString();

        static IResult Xml(XElement element, int status = 200) => Results.Content(new XDocument(element).ToString(), "text/xml", Encoding.UTF8, status);

        static IResult Error(XNamespace ns, int status, string code, string message) =>
            Xml(new XElement(ns + "ErrorResponse", new XElement(ns + "Error", new XElement(ns + "Type", "Sender"), new XElement(ns + "Code", code), new XElement(ns + "Message", message)), new XElement(ns + "RequestID", Guid.NewGuid())), status);

        /// <summary>A JSON object as MWS elements, nested objects as nested elements.</summary>
        static XElement ToXml(XNamespace ns, string name, JsonNode node) => node switch
        {
            JsonObject o => new XElement(ns + name, o.Select(p => ToXml(ns, p.Key, p.Value))),
            null => new XElement(ns + name),
            _ => new XElement(ns + name, node.ToString())
        };

        static string Encode(string value) => Uri.EscapeDataString(value);

        /// <summary>The form when its signature is the developer's and the seller's token is right, else the answer to give.</summary>
        static async Task<(IFormCollection form, JsonObject seller, IResult refused)> Read(HttpRequest request, XNamespace ns)
        {
            var form = await request.ReadFormAsync();
            if (!Developers.TryGetValue(form["AWSAccessKeyId"].ToString(), out var secret))
                return (null, null, Error(ns, 401, "InvalidAccessKeyId", "The AWS Access Key Id you provided does not exist in our records."));
            string query = string.Join("&", form.Where(f => f.Key != "Signature").OrderBy(f => f.Key, StringComparer.Ordinal).Select(f => Encode(f.Key) + "=" + Encode(f.Value.ToString())));
            string expected = Convert.ToBase64String(HMACSHA256.HashData(Encoding.UTF8.GetBytes(secret), Encoding.UTF8.GetBytes("POST\n" + request.Host.Host.ToLowerInvariant() + "\n" + request.Path + "\n" + query)));
            if (form["Signature"] != expected)
                return (null, null, Error(ns, 403, "SignatureDoesNotMatch", "The request signature we calculated does not match the signature you provided."));
            string sellerId = form.ContainsKey("SellerId") ? form["SellerId"].ToString() : form["Merchant"].ToString();
            if (!Sellers.TryGetValue(sellerId, out var seller) || (string)seller["auth_token"] != form["MWSAuthToken"])
                return (null, null, Error(ns, 401, "AccessDenied", "Access to the seller's data is denied."));
            return (form, seller, null);
        }

        static DateTime? Date(string value) => DateTime.TryParse(value, null, System.Globalization.DateTimeStyles.AdjustToUniversal, out var d) ? d : null;

        /// <summary>The first page of items, with a NextToken that gives the rest.</summary>
        static (IEnumerable<XElement> page, XElement next) Page(List<XElement> items, XNamespace ns)
        {
            if (items.Count <= PageSize) return (items, null);
            string token = Guid.NewGuid().ToString("N");
            Pages[token] = items.Skip(PageSize).ToList();
            return (items.Take(PageSize), new XElement(ns + "NextToken", token));
        }

        static XElement RequestInfo(JsonObject request) => new XElement(Reports + "ReportRequestInfo",
            new XElement(Reports + "ReportRequestId", (string)request["id"]), new XElement(Reports + "ReportType", (string)request["type"]),
            new XElement(Reports + "StartDate", (string)request["start"]), new XElement(Reports + "EndDate", (string)request["end"]),
            new XElement(Reports + "SubmittedDate", (string)request["submitted"]), new XElement(Reports + "ReportProcessingStatus", (string)request["status"]),
            new XElement(Reports + "GeneratedReportId", (string)request["report_id"]));

        static JsonObject NewRequest(string seller, string type, string start, string end, string status) => new JsonObject
        {
            ["id"] = NextId(), ["seller"] = seller, ["type"] = type, ["start"] = start, ["end"] = end,
            ["submitted"] = DateTime.UtcNow.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'"), ["status"] = status, ["report_id"] = null
        };

        public static void Map(WebApplication app)
        {
            app.MapPost("/_stand-in/amazon/developers/{key}", async (string key, HttpRequest request) =>
            {
                Developers[key] = (string)(await Shared.ReadJson(request))["secret_key"];
                return Results.Ok();
            });
            app.MapPost("/_stand-in/amazon/sellers/{id}", async (string id, HttpRequest request) =>
            {
                Sellers[id] = (await Shared.ReadJson(request)).AsObject();
                return Results.Ok();
            });
            // A report that is already done (e.g. a settlement): its request and its body.
            app.MapPost("/_stand-in/amazon/sellers/{id}/reports", async (string id, HttpRequest request) =>
            {
                var body = await Shared.ReadJson(request);
                var done = NewRequest(id, (string)body["report_type"], (string)body["start"], (string)body["end"], "_DONE_");
                done["report_id"] = NextId();
                Documents[(string)done["report_id"]] = Encoding.UTF8.GetBytes((string)body["content"]);
                Requests[(string)done["id"]] = done;
                return Results.Content((string)done["report_id"]);
            });
            app.MapPost("/_stand-in/amazon/requests/{id}/done", async (string id, HttpRequest request) =>
            {
                if (!Requests.TryGetValue(id, out var pending)) return Results.NotFound();
                pending["report_id"] = NextId();
                Documents[(string)pending["report_id"]] = Encoding.UTF8.GetBytes((string)(await Shared.ReadJson(request))["content"]);
                pending["status"] = "_DONE_";
                return Results.Ok();
            });

            app.MapPost("/Orders/2013-09-01", async (HttpRequest request) =>
            {
                var (form, seller, refused) = await Read(request, Orders);
                if (refused != null) return refused;
                string action = form["Action"];
                var result = new XElement(Orders + (action + "Result"));
                if (action == "ListOrders" || action == "ListOrdersByNextToken")
                {
                    List<XElement> orders;
                    if (action == "ListOrders")
                    {
                        // Neither CreatedAfter nor a MarketplaceId is required here and
                        // LastUpdatedAfter is ignored, unlike MWS ListOrders, which rejects a call
                        // giving neither CreatedAfter nor LastUpdatedAfter; a missing bound leaves
                        // that end of the range open.
                        var after = Date(form["CreatedAfter"]) ?? DateTime.MinValue;
                        var before = Date(form["CreatedBefore"]) ?? DateTime.MaxValue;
                        orders = seller["orders"].AsArray().Where(o => Date((string)o["PurchaseDate"]) is DateTime d && d >= after && d <= before)
                            .Select(o => { var copy = o.DeepClone().AsObject(); copy.Remove("items"); return ToXml(Orders, "Order", copy); }).ToList();
                    }
                    else if (!Pages.TryRemove(form["NextToken"].ToString(), out orders))
                        return Error(Orders, 400, "InvalidParameterValue", "Invalid NextToken");
                    var (page, next) = Page(orders, Orders);
                    result.Add(next, new XElement(Orders + "Orders", page));
                }
                else if (action == "ListOrderItems")
                {
                    var order = seller["orders"].AsArray().FirstOrDefault(o => (string)o["AmazonOrderId"] == form["AmazonOrderId"]);
                    if (order == null) return Error(Orders, 400, "InvalidParameterValue", "Invalid AmazonOrderId");
                    result.Add(new XElement(Orders + "AmazonOrderId", (string)order["AmazonOrderId"]), new XElement(Orders + "OrderItems", order["items"].AsArray().Select(i => ToXml(Orders, "OrderItem", i))));
                }
                else return Error(Orders, 400, "InvalidParameterValue", "Unknown action " + action);
                return Xml(new XElement(Orders + (action + "Response"), result));
            }).RequireHost("mws.amazonservices.in");

            app.MapPost("/FulfillmentInventory/2010-10-01", async (HttpRequest request) =>
            {
                var (form, seller, refused) = await Read(request, Inventory);
                if (refused != null) return refused;
                // Every inventory row comes back in one list with no NextToken, and SellerSkus and
                // QueryStartDateTime are ignored, whereas MWS ListInventorySupply requires one of
                // them.
                return Xml(new XElement(Inventory + "ListInventorySupplyResponse", new XElement(Inventory + "ListInventorySupplyResult",
                    new XElement(Inventory + "InventorySupplyList", seller["inventory"].AsArray().Select(i => ToXml(Inventory, "member", i))))));
            }).RequireHost("mws.amazonservices.in");

            app.MapPost("/", async (HttpRequest request) =>
            {
                var (form, seller, refused) = await Read(request, Reports);
                if (refused != null) return refused;
                string sellerId = form["Merchant"];
                string action = form["Action"];
                switch (action)
                {
                    case "RequestReport":
                        var submitted = NewRequest(sellerId, form["ReportType"], form["StartDate"], form["EndDate"], "_SUBMITTED_");
                        Requests[(string)submitted["id"]] = submitted;
                        var info = RequestInfo(submitted);
                        submitted["status"] = "_IN_PROGRESS_";
                        return Xml(new XElement(Reports + "RequestReportResponse", new XElement(Reports + "RequestReportResult", info)));
                    case "GetReportRequestList":
                    case "GetReportRequestListByNextToken":
                        List<XElement> infos;
                        if (action == "GetReportRequestList")
                        {
                            var ids = form.Where(f => f.Key.StartsWith("ReportRequestIdList.Id.")).Select(f => f.Value.ToString()).ToList();
                            var types = form.Where(f => f.Key.StartsWith("ReportTypeList.Type.")).Select(f => f.Value.ToString()).ToList();
                            var from = Date(form["RequestedFromDate"]) ?? DateTime.MinValue;
                            var to = Date(form["RequestedToDate"]) ?? DateTime.MaxValue;
                            infos = Requests.Values.Where(r => (string)r["seller"] == sellerId && (ids.Count == 0 || ids.Contains((string)r["id"])) && (types.Count == 0 || types.Contains((string)r["type"]))
                                    && Date((string)r["submitted"]) is DateTime d && d >= from && d <= to)
                                .OrderBy(r => long.Parse((string)r["id"])).Select(RequestInfo).ToList();
                        }
                        else if (!Pages.TryRemove(form["NextToken"].ToString(), out infos))
                            return Error(Reports, 400, "InvalidParameterValue", "Invalid NextToken");
                        var (page, next) = Page(infos, Reports);
                        return Xml(new XElement(Reports + (action + "Response"), new XElement(Reports + (action + "Result"), next, new XElement(Reports + "HasNext", next != null ? "true" : "false"), page)));
                    case "GetReport":
                        // The report body is sent as octet-stream without the Content-MD5 header
                        // that MWS adds to GetReport answers.
                        return Documents.TryGetValue(form["ReportId"].ToString(), out var body)
                            ? Results.Bytes(body, "application/octet-stream")
                            : Error(Reports, 400, "InvalidReportId", "Report " + form["ReportId"] + " does not exist");
                }
                return Error(Reports, 400, "InvalidParameterValue", "Unknown action " + action);
            }).RequireHost("mws.amazonservices.in");

            MapSellingPartner(app);
        }

        static void MapSellingPartner(WebApplication app)
        {
            app.MapPost("/_stand-in/amazon/lwa/codes/{code}", async (string code, HttpRequest request) =>
            {
                LwaCodes[code] = (await Shared.ReadJson(request)).AsObject();
                return Results.Ok();
            });
            app.MapPost("/_stand-in/amazon/spapi/reports/{id}/done", async (string id, HttpRequest request) =>
            {
                if (!SpReports.TryGetValue(id, out var report)) return Results.NotFound();
                string document = NextId();
                Documents[document] = Convert.FromBase64String((string)(await Shared.ReadJson(request))["content_base64"]);
                report["processingStatus"] = "DONE";
                report["reportDocumentId"] = document;
                return Results.Ok();
            });

            app.MapPost("/auth/o2/token", async (HttpRequest request) =>
            {
                var body = await Shared.ReadJson(request);
                if ((string)body?["grant_type"] != "authorization_code" || !LwaCodes.TryRemove((string)body["code"] ?? "", out var client)
                    || (string)client["client_id"] != (string)body["client_id"] || (string)client["client_secret"] != (string)body["client_secret"])
                    return Results.Json(new { error = "invalid_grant", error_description = "The request has an invalid grant parameter : code" }, statusCode: 400);
                return Results.Json(new { access_token = "Atza|" + Guid.NewGuid().ToString("N"), refresh_token = "Atzr|" + Guid.NewGuid().ToString("N"), token_type = "bearer", expires_in = 3600 });
            }).RequireHost("api.amazon.com");

            // No access token is checked on any Selling Partner route here, whereas the real API
            // refuses calls that lack a valid x-amz-access-token header; the tokens issued above
            // are not recorded anywhere.
            app.MapPost("/reports/2021-06-30/reports", async (HttpRequest request) =>
            {
                var body = await Shared.ReadJson(request);
                if (string.IsNullOrWhiteSpace((string)body?["reportType"]) || !(body["marketplaceIds"] is JsonArray marketplaces) || marketplaces.Count == 0 || marketplaces.Any(m => string.IsNullOrWhiteSpace((string)m)))
                    return Results.Json(new { errors = new[] { new { code = "InvalidInput", message = "reportType and marketplaceIds are required" } } }, statusCode: 400);
                string id = NextId();
                SpReports[id] = new JsonObject { ["reportId"] = id, ["reportType"] = (string)body["reportType"], ["dataStartTime"] = (string)body["dataStartTime"], ["dataEndTime"] = (string)body["dataEndTime"], ["processingStatus"] = "IN_PROGRESS" };
                return Results.Json(new { reportId = id }, statusCode: 202);
            }).RequireHost("sellingpartnerapi-na.amazon.com");

            // The report carries only the fields stored when it was created, without the
            // createdTime and marketplaceIds that the real getReport returns.
            app.MapGet("/reports/2021-06-30/reports/{id}", (string id) =>
                SpReports.TryGetValue(id, out var report) ? Results.Content(report.ToJsonString(), "application/json")
                    : Results.Json(new { errors = new[] { new { code = "NotFound", message = "Report not found" } } }, statusCode: 404)).RequireHost("sellingpartnerapi-na.amazon.com");

            app.MapGet("/reports/2021-06-30/documents/{id}", (string id) =>
                Documents.ContainsKey(id) ? Results.Json(new { reportDocumentId = id, url = "https://sellingpartnerapi-na.amazon.com/_documents/" + id })
                    : Results.Json(new { errors = new[] { new { code = "NotFound", message = "Document not found" } } }, statusCode: 404)).RequireHost("sellingpartnerapi-na.amazon.com");

            app.MapGet("/_documents/{id}", (string id) =>
                Documents.TryGetValue(id, out var body) ? Results.Bytes(body, "application/zip") : Results.NotFound()).RequireHost("sellingpartnerapi-na.amazon.com");
        }
    }
}
