// Stand-in for OneAssist (api.oneassist.in): onboarding a customer with a device protection plan;
// the order, membership and product are made from what is sent and the plans a test puts in.
using System.Collections.Concurrent;
using System.Text.Json.Nodes;

namespace StandIn
{
    public static class OneAssist
    {
        static readonly ConcurrentDictionary<string, bool> Authorizations = new();
        static readonly ConcurrentDictionary<string, JsonObject> Plans = new();
        static int lastCustomer = 50000;

        static IResult Failure(string message) => Results.Json(new { status = "failure", message });

        public static void Map(WebApplication app)
        {
            app.MapPost("/_stand-in/oneassist/authorizations", async (HttpRequest request) =>
            {
                Authorizations[(string)(await Shared.ReadJson(request))["authorization"]] = true;
                return Results.Ok();
            });
            app.MapPost("/_stand-in/oneassist/plans/{code}", async (string code, HttpRequest request) =>
            {
                Plans[code] = (await Shared.ReadJson(request)).AsObject();
                return Results.Ok();
            });

            app.MapPost("/apigateway/OASYS/webservice/rest/customer/onboardCustomer", async (HttpRequest request) =>
            {
                if (!Authorizations.ContainsKey(request.Headers.Authorization.ToString()))
                    return Results.Json(new { status = "failure", message = "Unauthorized" }, statusCode: 401);
                var body = await Shared.ReadJson(request);
                string planCode = (string)body?["orderInfo"]?["planCode"];
                if (string.IsNullOrWhiteSpace(planCode)) return Failure("planCode is mandatory");
                if (!Plans.TryGetValue(planCode, out var plan)) return Failure("Invalid planCode " + planCode);
                var customer = body["customerInfo"]?[0];
                var asset = customer?["assetInfo"]?[0];
                if (customer == null || asset == null || string.IsNullOrWhiteSpace((string)customer["mobileNumber"]))
                    return Failure("customerInfo with mobileNumber and assetInfo is mandatory");
                var start = DateTime.Today;
                return Results.Content(new JsonObject
                {
                    ["status"] = "success",
                    ["message"] = "Customer onboarded",
                    ["customerOrderInfo"] = new JsonObject { ["orderID"] = Shared.NewId("OA"), ["planName"] = (string)plan["planName"], ["price"] = (double)plan["price"], ["discount"] = 0 },
                    ["membershipInfo"] = new JsonObject { ["membershipNumber"] = "M" + Random.Shared.NextInt64(1000000000, 9999999999), ["startDate"] = start.ToString("dd-MMM-yyyy"), ["endDate"] = start.AddMonths((int)plan["months"]).AddDays(-1).ToString("dd-MMM-yyyy"), ["primaryCustomerId"] = Interlocked.Increment(ref lastCustomer) },
                    ["productInfo"] = new JsonObject { ["productCode"] = (string)asset["productCode"], ["productName"] = (string)asset["assetMake"] + " " + (string)asset["assetModel"] }
                }.ToJsonString(), "application/json");
            }).RequireHost("api.oneassist.in", "uat1.1atesting.in");
        }
    }
}
