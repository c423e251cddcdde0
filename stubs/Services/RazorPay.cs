// Stand-in for RazorPay (api.razorpay.com, ifsc.razorpay.com): payment links, invoices, linked
// accounts, RazorpayX contacts, fund accounts, payouts and account statements, held in memory.
using System.Collections.Concurrent;
using System.Text.Json.Nodes;

namespace StandIn
{
    public static class RazorPay
    {
        const string Api = "api.razorpay.com";
        static readonly ConcurrentDictionary<string, JsonObject> Ifsc = new(StringComparer.OrdinalIgnoreCase);
        static readonly ConcurrentDictionary<string, JsonObject> Records = new();
        static readonly ConcurrentDictionary<string, decimal> Balances = new();
        static readonly ConcurrentDictionary<string, List<JsonObject>> Transactions = new();

        static IResult Error(int status, string description) =>
            Results.Json(new { error = new { code = "BAD_REQUEST_ERROR", description, source = "business", reason = "input_validation_failed" } }, statusCode: status);

        static long Now() => DateTimeOffset.UtcNow.ToUnixTimeSeconds();

        static JsonObject Save(string prefix, JsonObject record)
        {
            string id = Shared.NewId(prefix);
            record["id"] = id;
            record["created_at"] = Now();
            Records[id] = record;
            return record;
        }

        static JsonObject Find(string id, string entity) =>
            id != null && Records.TryGetValue(id, out var r) && (string)r["entity"] == entity ? r : null;

        /// <summary>Runs the handler only for a request with a Basic "key:secret" Authorization header.</summary>
        static async Task<IResult> Authorized(HttpRequest request, Func<JsonNode, IResult> handler)
        {
            if (Shared.BasicCredentials(request) == null)
                return Error(401, "The api key provided is invalid");
            JsonNode body = null;
            if (request.HasFormContentType)
                body = new JsonObject((await request.ReadFormAsync()).Select(f => KeyValuePair.Create(f.Key, (JsonNode)JsonValue.Create(f.Value.ToString()))));
            else if (request.Method == "POST")
                body = await Shared.ReadJson(request);
            return handler(body ?? new JsonObject());
        }

        public static void Map(WebApplication app)
        {
            // Control: the IFSC directory, and a RazorpayX banking account with its opening credit.
            app.MapPost("/_stand-in/razorpay/ifsc", async (HttpRequest request) =>
            {
                var bank = (await Shared.ReadJson(request)).AsObject();
                Ifsc[(string)bank["IFSC"]] = bank;
                return Results.Ok();
            });
            app.MapPost("/_stand-in/razorpay/banking_accounts/{account_number}", async (string account_number, HttpRequest request) =>
            {
                var body = await Shared.ReadJson(request);
                decimal amount = (decimal)body["balance"];
                Balances[account_number] = 0;
                Transactions[account_number] = new List<JsonObject>();
                AddTransaction(account_number, amount, 0, new JsonObject { ["entity"] = "bank_transfer", ["payer_name"] = (string)body["payer_name"], ["payer_account"] = (string)body["payer_account"], ["payer_ifsc"] = (string)body["payer_ifsc"], ["mode"] = "NEFT" });
                return Results.Ok();
            });
            app.MapPost("/_stand-in/razorpay/accounts/{id}/status/{status}", (string id, string status) =>
            {
                var account = Find(id, "account");
                if (account == null) return Results.NotFound();
                account["status"] = status;
                return Results.Ok();
            });

            app.MapGet("/{ifsc}", (string ifsc) =>
                Ifsc.TryGetValue(ifsc, out var bank) ? Results.Content(bank.ToJsonString(), "application/json") : Results.Json(new { error = "Not Found" }, statusCode: 404))
                .RequireHost("ifsc.razorpay.com");

            app.MapPost("/v1/payment_links", (HttpRequest request) => Authorized(request, body =>
            {
                if (body["amount"] == null || (decimal)body["amount"] <= 0)
                    return Error(400, "The amount field is required.");
                // The link stays created here, since nothing in this class marks it paid. Razorpay
                // moves a link to paid once the customer pays it.
                var link = Save("plink_", new JsonObject { ["entity"] = "payment_link", ["status"] = "created", ["amount"] = body["amount"].DeepClone(), ["description"] = body["description"]?.DeepClone(), ["reference_id"] = body["reference_id"]?.DeepClone(), ["customer"] = body["customer"]?.DeepClone() });
                link["short_url"] = "https://rzp.io/i/" + ((string)link["id"]).Substring(6, 8);
                return Results.Content(link.ToJsonString(), "application/json");
            })).RequireHost(Api);

            app.MapPost("/v1/invoices", (HttpRequest request) => Authorized(request, body =>
            {
                if (!decimal.TryParse((string)body["amount"], out var amount) || amount <= 0)
                    return Error(400, "The amount field is required.");
                // The invoice stays issued here, since nothing in this class marks it paid.
                // Razorpay marks an invoice paid when its payment comes in.
                var invoice = Save("inv_", new JsonObject { ["entity"] = "invoice", ["type"] = (string)body["type"], ["status"] = "issued", ["amount"] = amount, ["description"] = (string)body["description"] });
                invoice["order_id"] = Shared.NewId("order_");
                invoice["short_url"] = "https://rzp.io/i/" + ((string)invoice["id"]).Substring(4, 8);
                return Results.Content(invoice.ToJsonString(), "application/json");
            })).RequireHost(Api);

            MapAccounts(app);
            MapPayouts(app);
        }

        static void MapAccounts(WebApplication app)
        {
            app.MapPost("/v2/accounts", (HttpRequest request) => Authorized(request, body =>
            {
                if (string.IsNullOrWhiteSpace((string)body["email"]) || string.IsNullOrWhiteSpace((string)body["legal_business_name"]))
                    return Error(400, "The email and legal_business_name fields are required.");
                var account = body.DeepClone().AsObject();
                account["entity"] = "account";
                account["status"] = "created";
                account["tnc_accepted"] = false;
                return Results.Content(Save("acc_", account).ToJsonString(), "application/json");
            })).RequireHost(Api);

            app.MapPost("/v2/accounts/{id}/stakeholders", (string id, HttpRequest request) => Authorized(request, body =>
            {
                if (Find(id, "account") == null) return Error(400, "The id provided does not exist");
                var stakeholder = body.DeepClone().AsObject();
                stakeholder["entity"] = "stakeholder";
                stakeholder["account_id"] = id;
                return Results.Content(Save("sth_", stakeholder).ToJsonString(), "application/json");
            })).RequireHost(Api);

            app.MapPost("/v2/accounts/{id}/products", (string id, HttpRequest request) => Authorized(request, body =>
            {
                if (Find(id, "account") == null) return Error(400, "The id provided does not exist");
                // Every product comes back needing clarification here, whatever was sent. Razorpay
                // sets the activation status from the account's details.
                var product = Save("acc_prd_", new JsonObject { ["entity"] = "product", ["account_id"] = id, ["product_name"] = (string)body["product_name"], ["activation_status"] = "needs_clarification" });
                return Results.Content(product.ToJsonString(), "application/json");
            })).RequireHost(Api);

            app.MapPost("/v2/accounts/{id}/documents", (string id, HttpRequest request) => Document(id, null, request)).RequireHost(Api);
            app.MapPost("/v2/accounts/{id}/stakeholders/{sid}/documents", (string id, string sid, HttpRequest request) => Document(id, sid, request)).RequireHost(Api);

            // The terms are read without credentials; posting to the same address accepts them.
            app.MapGet("/v2/accounts/{id}/tnc", (string id) => Terms(Find(id, "account"))).RequireHost(Api);
            app.MapPost("/v2/accounts/{id}/tnc", (string id, HttpRequest request) => Authorized(request, body =>
            {
                var account = Find(id, "account");
                if (account != null && (string)account["status"] == "active")
                    account["tnc_accepted"] = true;
                return Terms(account);
            })).RequireHost(Api);
        }

        static Task<IResult> Document(string id, string stakeholder_id, HttpRequest request) => Authorized(request, body =>
        {
            var account = Find(id, "account");
            if (account == null || (stakeholder_id != null && Find(stakeholder_id, "stakeholder") == null))
                return Error(400, "The id provided does not exist");
            if (string.IsNullOrWhiteSpace((string)body["file"]) || string.IsNullOrWhiteSpace((string)body["document_type"]))
                return Error(400, "The file and document_type fields are required.");
            var owner = stakeholder_id == null ? account : Records[stakeholder_id];
            var documents = owner["documents"] as JsonArray ?? (JsonArray)(owner["documents"] = new JsonArray());
            documents.Add(new JsonObject { ["type"] = (string)body["document_type"], ["url"] = "https://rzp.io/doc/" + Shared.NewId("") });
            return Results.Content(new JsonObject { ["documents"] = documents.DeepClone() }.ToJsonString(), "application/json");
        });

        static IResult Terms(JsonObject account)
        {
            if (account == null) return Error(400, "The id provided does not exist");
            return Results.Content(new JsonObject
            {
                ["entity"] = "tnc",
                ["account_id"] = (string)account["id"],
                ["status"] = (string)account["status"],
                ["accepted"] = (bool)account["tnc_accepted"],
                ["terms"] = new JsonObject { ["content"] = "Terms of use for " + (string)account["legal_business_name"] },
                ["privacy"] = new JsonObject { ["content"] = "Privacy policy" },
                ["agreement"] = new JsonObject { ["content"] = "Linked account agreement" }
            }.ToJsonString(), "application/json");
        }

        static void MapPayouts(WebApplication app)
        {
            app.MapPost("/v1/contacts", (HttpRequest request) => Authorized(request, body =>
            {
                if (string.IsNullOrWhiteSpace((string)body["name"]))
                    return Error(400, "The name field is required.");
                var contact = body.DeepClone().AsObject();
                contact["entity"] = "contact";
                return Results.Content(Save("cont_", contact).ToJsonString(), "application/json");
            })).RequireHost(Api);

            app.MapPost("/v1/fund_accounts", (HttpRequest request) => Authorized(request, body =>
            {
                var result = CreateFundAccount(body);
                return result is JsonObject fund ? Results.Content(fund.ToJsonString(), "application/json") : (IResult)result;
            })).RequireHost(Api);

            app.MapPost("/v1/payouts", (HttpRequest request) => Authorized(request, body =>
            {
                string account_number = (string)body["account_number"];
                if (account_number == null || !Balances.ContainsKey(account_number))
                    return Error(400, "The account number is invalid.");
                if (body["amount"] == null || (long)body["amount"] < 100)
                    return Error(400, "The amount must be atleast INR 1.00");
                string fund_account_id = (string)body["fund_account_id"];
                if (body["fund_account"] is JsonObject inline)
                {
                    if (!(body["contact"] is JsonObject contactBody) || string.IsNullOrWhiteSpace((string)contactBody["name"]))
                        return Error(400, "The contact name field is required.");
                    var contact = contactBody.DeepClone().AsObject();
                    contact["entity"] = "contact";
                    inline = inline.DeepClone().AsObject();
                    inline["contact_id"] = (string)Save("cont_", contact)["id"];
                    var result = CreateFundAccount(inline);
                    if (!(result is JsonObject fund)) return (IResult)result;
                    fund_account_id = (string)fund["id"];
                }
                long amount = (long)body["amount"];
                // Currency, mode and purpose are copied without any check here. Razorpay requires
                // these fields and rejects values it does not accept.
                var payout = new JsonObject { ["entity"] = "payout", ["fund_account_id"] = fund_account_id, ["amount"] = amount, ["currency"] = (string)body["currency"], ["mode"] = (string)body["mode"], ["purpose"] = (string)body["purpose"], ["reference_id"] = (string)body["reference_id"], ["narration"] = (string)body["narration"] };
                if (Find(fund_account_id, "fund_account") == null)
                {
                    payout["status"] = "rejected";
                    payout["failure_reason"] = "Fund account " + fund_account_id + " does not exist";
                }
                else if (Balances[account_number] * 100 < amount)
                    payout["status"] = "queued";
                else
                {
                    // Payouts stop at processing here and never move on. Razorpay goes on to mark
                    // them processed or reversed.
                    payout["status"] = "processing";
                    Save("pout_", payout);
                    AddTransaction(account_number, 0, amount / 100m, new JsonObject { ["entity"] = "payout", ["id"] = (string)payout["id"], ["fund_account_id"] = fund_account_id });
                    return Results.Content(payout.ToJsonString(), "application/json");
                }
                // A rejected or queued payout is saved without a statement entry and keeps that
                // status here. Razorpay goes on to process a queued payout once the balance covers
                // it.
                return Results.Content(Save("pout_", payout).ToJsonString(), "application/json");
            })).RequireHost(Api);

            app.MapPost("/v1/payout_links", (HttpRequest request) => Authorized(request, body =>
            {
                if (!(body["contact"] is JsonObject contact) || string.IsNullOrWhiteSpace((string)contact["name"]))
                    return Error(400, "The contact name field is required.");
                if (body["amount"] == null || (long)body["amount"] < 100)
                    return Error(400, "The amount must be atleast INR 1.00");
                var link = body.DeepClone().AsObject();
                link["entity"] = "payout_link";
                link["status"] = "issued";
                link["short_url"] = "https://rzp.io/i/" + Shared.NewId("").Substring(0, 8);
                return Results.Content(Save("poutlk_", link).ToJsonString(), "application/json");
            })).RequireHost(Api);

            app.MapGet("/v1/transactions", (HttpRequest request) => Authorized(request, body =>
            {
                string account_number = request.Query["account_number"];
                if (!Transactions.TryGetValue(account_number ?? "", out var items))
                    return Error(400, "The account number is invalid.");
                // The whole statement comes back at once here, and every query parameter other
                // than account_number is ignored. Razorpay returns the statement in pages, using
                // count and skip.
                lock (items)
                    return Results.Content(new JsonObject { ["entity"] = "collection", ["count"] = items.Count, ["items"] = new JsonArray(items.Select(i => i.DeepClone()).ToArray()) }.ToJsonString(), "application/json");
            })).RequireHost(Api);
        }

        /// <summary>The new fund account, or the error to answer.</summary>
        static object CreateFundAccount(JsonNode body)
        {
            if (Find((string)body["contact_id"], "contact") == null)
                return Error(400, "The contact id provided does not exist");
            string type = (string)body["account_type"];
            var details = body[type ?? ""] as JsonObject;
            if (details == null || (type != "bank_account" && type != "card"))
                return Error(400, "The account type field is invalid.");
            if (type == "bank_account" && (string.IsNullOrWhiteSpace((string)details["ifsc"]) || string.IsNullOrWhiteSpace((string)details["account_number"])))
                return Error(400, "The ifsc and account_number fields are required.");
            var fund = new JsonObject { ["entity"] = "fund_account", ["contact_id"] = (string)body["contact_id"], ["account_type"] = type, [type] = details.DeepClone(), ["active"] = true };
            return Save("fa_", fund);
        }

        static void AddTransaction(string account_number, decimal credit, decimal debit, JsonObject source)
        {
            var items = Transactions[account_number];
            lock (items)
            {
                decimal balance = Balances.AddOrUpdate(account_number, credit - debit, (k, b) => b + credit - debit);
                items.Add(new JsonObject { ["id"] = Shared.NewId("txn_"), ["entity"] = "transaction", ["account_number"] = account_number, ["amount"] = credit + debit, ["currency"] = "INR", ["credit"] = credit, ["debit"] = debit, ["balance"] = balance, ["created_at"] = Now(), ["source"] = source });
            }
        }
    }
}
