// Stand-in for the WhatsApp services: a message sender at an address of the caller's (host
// wa.example) that records each form post of a sender a test sets up, the reseller API of
// app.messageautosender.com, and the campaign API of backend.api-wa.co.
using System.Collections.Concurrent;
using System.Text.Json.Nodes;

namespace StandIn
{
    public static class WhatsApp
    {
        static readonly JsonArray Messages = new();
        static readonly ConcurrentDictionary<string, string> Resellers = new();
        static readonly ConcurrentDictionary<string, string> Senders = new();
        static readonly ConcurrentDictionary<string, JsonObject> Customers = new();

        static IResult Ok(JsonNode result) => Results.Content(new JsonObject { ["status"] = 200, ["message"] = "Success", ["result"] = result }.ToJsonString(), "application/json");

        /// <summary>The request's body when its reseller credentials are right, else null.</summary>
        static async Task<JsonNode> Reseller(HttpRequest request)
        {
            var body = await Shared.ReadJson(request);
            return body != null && Resellers.TryGetValue((string)body["username"] ?? "", out var password) && password == (string)body["password"] ? body : null;
        }

        static readonly IResult Unauthorized = Results.Json(new { status = 401, error = "Unauthorized", message = "Invalid reseller credentials" }, statusCode: 401);

        public static void Map(WebApplication app)
        {
            app.MapPost("/_stand-in/whatsapp/resellers/{user}", async (string user, HttpRequest request) =>
            {
                Resellers[user] = (string)(await Shared.ReadJson(request))["password"];
                return Results.Ok();
            });
            app.MapPost("/_stand-in/whatsapp/senders/{user}", async (string user, HttpRequest request) =>
            {
                Senders[user] = (string)(await Shared.ReadJson(request))["password"];
                return Results.Ok();
            });
            app.MapGet("/_stand-in/whatsapp/messages", () => { lock (Messages) return Results.Content(Messages.ToJsonString(), "application/json"); });

            app.MapPost("/{**path}", async (HttpRequest request) =>
            {
                var form = await request.ReadFormAsync();
                if (!Senders.TryGetValue(form["username"].ToString(), out var password) || password != form["password"])
                    return Results.Json(new { status = "error", message = "Invalid username or password" }, statusCode: 401);
                var record = new JsonObject(form.Select(f => KeyValuePair.Create(f.Key, (JsonNode)JsonValue.Create(f.Value.ToString()))));
                var files = new JsonArray();
                foreach (var file in form.Files)
                {
                    using var reader = new StreamReader(file.OpenReadStream());
                    files.Add(new JsonObject { ["field"] = file.Name, ["name"] = file.FileName, ["content"] = await reader.ReadToEndAsync() });
                }
                record["files"] = files;
                lock (Messages) Messages.Add(record);
                return Results.Json(new { status = "success", message = "Message queued" });
            }).RequireHost("wa.example");

            const string Reseller_ = "/api/v1/reseller/customer/";
            app.MapPost(Reseller_ + "create", async (HttpRequest request) =>
            {
                var body = await Reseller(request);
                if (body == null) return Unauthorized;
                string user = (string)body["customerUsername"];
                if (string.IsNullOrWhiteSpace(user) || string.IsNullOrWhiteSpace((string)body["customerPassword"]))
                    return Results.Json(new { status = 400, error = "Bad Request", message = "customerUsername and customerPassword are required" }, statusCode: 400);
                var customer = new JsonObject { ["customerId"] = Shared.NewId("cus_"), ["customerUsername"] = user, ["contactNumber"] = (string)body["contactNumber"], ["emailId"] = (string)body["emailId"], ["plan"] = null, ["channelId"] = null };
                if (!Customers.TryAdd(user, customer))
                    return Results.Json(new { status = 409, error = "Conflict", message = "Customer already exists" }, statusCode: 409);
                return Ok(customer.DeepClone());
            }).RequireHost("app.messageautosender.com");

            app.MapPost(Reseller_ + "{**action}", async (string action, HttpRequest request) =>
            {
                var body = await Reseller(request);
                if (body == null) return Unauthorized;
                if (!Customers.TryGetValue((string)body["customerUsername"] ?? "", out var customer))
                    return Results.Json(new { status = 404, error = "Not Found", message = "Customer not found" }, statusCode: 404);
                switch (action)
                {
                    case "applyPlan":
                        customer["plan"] = (string)body["plan"];
                        return Ok(customer.DeepClone());
                    case "channel/status":
                        customer["channelId"] = (string)body["channelId"];
                        return Ok(new JsonObject { ["channelId"] = (string)body["channelId"], ["status"] = "pending", ["image"] = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("link:" + customer["customerId"] + ":" + body["channelId"])) });
                    case "detail":
                        return Ok(customer.DeepClone());
                }
                return Results.NotFound();
            }).RequireHost("app.messageautosender.com");

            app.MapPost("/campaign/myoperator/api", async (HttpRequest request) =>
            {
                var body = await Shared.ReadJson(request);
                if (string.IsNullOrWhiteSpace((string)body?["apiKey"]))
                    return Results.Json(new { success = false, message = "Invalid API key" }, statusCode: 401);
                if (string.IsNullOrWhiteSpace((string)body["campaignName"]) || string.IsNullOrWhiteSpace((string)body["destination"]))
                    return Results.Json(new { success = false, message = "campaignName and destination are required" }, statusCode: 400);
                return Results.Json(new { success = true, message = "Message sent to " + (string)body["destination"] + " for campaign " + (string)body["campaignName"], submitted_message_id = Guid.NewGuid().ToString() });
            }).RequireHost("backend.api-wa.co");
        }
    }
}
