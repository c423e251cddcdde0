// Stand-in for CashFree payouts (payout-api.cashfree.com, payout-gamma.cashfree.com): authorize with
// the client id and secret, then balance, beneficiaries, transfers and self withdrawals with the token.
using System.Collections.Concurrent;
using System.Text.Json.Nodes;

namespace StandIn
{
    public static class CashFree
    {
        static readonly string[] Hosts = { "payout-api.cashfree.com", "payout-gamma.cashfree.com" };

        class Client
        {
            public string Secret;
            public decimal Balance;
            public ConcurrentDictionary<string, JsonObject> Beneficiaries = new();
        }

        static readonly ConcurrentDictionary<string, Client> Clients = new();
        static readonly ConcurrentDictionary<string, Client> Tokens = new();

        static IResult Reply(string status, string subCode, string message, JsonNode data = null) =>
            Results.Content(new JsonObject { ["status"] = status, ["subCode"] = subCode, ["message"] = message, ["data"] = data }.ToJsonString(), "application/json");

        static Client Authorized(HttpRequest request)
        {
            string header = request.Headers.Authorization.ToString();
            return header.StartsWith("Bearer ") && Tokens.TryGetValue(header.Substring(7), out var client) ? client : null;
        }

        public static void Map(WebApplication app)
        {
            app.MapPost("/_stand-in/cashfree/clients/{id}", async (string id, HttpRequest request) =>
            {
                var body = await Shared.ReadJson(request);
                Clients[id] = new Client { Secret = (string)body["client_secret"], Balance = (decimal)body["balance"] };
                return Results.Ok();
            });

            app.MapPost("/payout/v1/authorize", (HttpRequest request) =>
            {
                if (!Clients.TryGetValue(request.Headers["X-Client-Id"].ToString(), out var client) || request.Headers["X-Client-Secret"] != client.Secret)
                    return Reply("ERROR", "401", "Invalid clientId and clientSecret combination");
                string token = Guid.NewGuid().ToString("N");
                Tokens[token] = client;
                // The token never expires in this stub, although the reply gives an expiry five
                // minutes out, past which the service refuses the token.
                return Reply("SUCCESS", "200", "Token generated", new JsonObject { ["token"] = token, ["expiry"] = DateTimeOffset.UtcNow.AddMinutes(5).ToUnixTimeSeconds() });
            }).RequireHost(Hosts);

            app.MapGet("/payout/v1/getBalance", (HttpRequest request) =>
            {
                var client = Authorized(request);
                if (client == null) return Reply("ERROR", "403", "Token is not valid");
                return Reply("SUCCESS", "200", "Ledger balance for the account", new JsonObject { ["balance"] = client.Balance.ToString("0.00"), ["availableBalance"] = client.Balance.ToString("0.00") });
            }).RequireHost(Hosts);

            app.MapPost("/payout/v1/addBeneficiary", async (HttpRequest request) =>
            {
                var client = Authorized(request);
                if (client == null) return Reply("ERROR", "403", "Token is not valid");
                var body = (await Shared.ReadJson(request)).AsObject();
                string id = (string)body["beneId"];
                if (string.IsNullOrWhiteSpace(id) || string.IsNullOrWhiteSpace((string)body["name"]) || string.IsNullOrWhiteSpace((string)body["email"]) || string.IsNullOrWhiteSpace((string)body["phone"]))
                    return Reply("ERROR", "422", "Please provide a valid beneId, name, email and phone");
                if (!client.Beneficiaries.TryAdd(id, body))
                    return Reply("ERROR", "409", "Beneficiary Id already exists");
                return Reply("SUCCESS", "200", "Beneficiary added successfully");
            }).RequireHost(Hosts);

            app.MapGet("/payout/v1/getBeneId", (HttpRequest request) =>
            {
                var client = Authorized(request);
                if (client == null) return Reply("ERROR", "403", "Token is not valid");
                var found = client.Beneficiaries.Values.FirstOrDefault(b => (string)b["bankAccount"] == request.Query["bankAccount"] && (string)b["ifsc"] == request.Query["ifsc"]);
                if (found == null) return Reply("ERROR", "404", "Beneficiary does not exist");
                return Reply("SUCCESS", "200", "Beneficiary Id retrieved", new JsonObject { ["beneId"] = (string)found["beneId"] });
            }).RequireHost(Hosts);

            app.MapPost("/payout/v1/requestTransfer", async (HttpRequest request) =>
            {
                var client = Authorized(request);
                if (client == null) return Reply("ERROR", "403", "Token is not valid");
                var body = await Shared.ReadJson(request);
                if (!client.Beneficiaries.ContainsKey((string)body["beneId"] ?? ""))
                    return Reply("ERROR", "404", "Beneficiary does not exist");
                decimal amount = (decimal)body["amount"];
                if (amount < 1) return Reply("ERROR", "422", "Please provide a valid amount");
                lock (client)
                {
                    if (client.Balance < amount) return Reply("ERROR", "412", "Not enough available balance in the account");
                    client.Balance -= amount;
                }
                return Reply("SUCCESS", "200", "Transfer completed successfully", new JsonObject { ["referenceId"] = Random.Shared.Next(1000000, 9999999).ToString(), ["utr"] = "CF" + Random.Shared.NextInt64(1000000000, 9999999999), ["acknowledged"] = 1 });
            }).RequireHost(Hosts);

            app.MapPost("/payout/v1/selfWithdrawal", async (HttpRequest request) =>
            {
                var client = Authorized(request);
                if (client == null) return Reply("ERROR", "403", "Token is not valid");
                var body = await Shared.ReadJson(request);
                // No bank account is credited; only the balance held for the client here goes
                // down.
                decimal amount = (decimal)body["amount"];
                lock (client)
                {
                    if (amount < 1 || client.Balance < amount) return Reply("ERROR", "412", "Not enough available balance in the account");
                    client.Balance -= amount;
                }
                return Reply("SUCCESS", "200", "Withdrawal request is successful");
            }).RequireHost(Hosts);
        }
    }
}
