// Stand-in for Pine Labs' cloud-based Plutus integration (www.plutuscloudserviceuat.in:8201,
// www.plutuscloudservice.in:8201): bills uploaded to a terminal, their status and cancellation.
// A bill stays pending until a test marks it paid.
using System.Collections.Concurrent;
using System.Text.Json.Nodes;

namespace StandIn
{
    public static class PineLabs
    {
        static readonly string[] Hosts = { "www.plutuscloudserviceuat.in", "www.plutuscloudservice.in" };
        static readonly ConcurrentDictionary<int, string> Terminals = new();
        static readonly ConcurrentDictionary<int, JsonObject> Bills = new();
        static int lastReference = 700000;

        static IResult Reply(int code, string message, JsonObject more = null)
        {
            var reply = more ?? new JsonObject();
            reply["ResponseCode"] = code;
            reply["ResponseMessage"] = message;
            return Results.Content(reply.ToJsonString(), "application/json");
        }

        /// <summary>The request when its MerchantID and SecurityToken are a terminal's, else null.</summary>
        static async Task<JsonNode> Read(HttpRequest request)
        {
            var body = await Shared.ReadJson(request);
            return body != null && Terminals.TryGetValue((int?)body["MerchantID"] ?? 0, out var token) && token == (string)body["SecurityToken"] ? body : null;
        }

        public static void Map(WebApplication app)
        {
            app.MapPost("/_stand-in/pinelabs/terminals/{merchant_id}", async (int merchant_id, HttpRequest request) =>
            {
                Terminals[merchant_id] = (string)(await Shared.ReadJson(request))["security_token"];
                return Results.Ok();
            });
            app.MapPost("/_stand-in/pinelabs/bills/{reference}/paid", async (int reference, HttpRequest request) =>
            {
                if (!Bills.TryGetValue(reference, out var bill)) return Results.NotFound();
                var body = await Shared.ReadJson(request);
                bill["status"] = "APPROVED";
                bill["TID"] = (string)body["tid"];
                bill["PaymentMode"] = (string)body["payment_mode"];
                return Results.Ok();
            });

            const string Base = "/API/CloudBasedIntegration/V1/";
            app.MapPost(Base + "UploadBilledTransaction", async (HttpRequest request) =>
            {
                var body = await Read(request);
                if (body == null) return Reply(1, "INVALID SECURITY TOKEN OR MERCHANT ID");
                if (((int?)body["Amount"] ?? 0) <= 0 || string.IsNullOrWhiteSpace((string)body["TransactionNumber"]))
                    return Reply(2, "INVALID AMOUNT OR TRANSACTION NUMBER");
                int reference = Interlocked.Increment(ref lastReference);
                Bills[reference] = new JsonObject { ["MerchantID"] = (int)body["MerchantID"], ["TransactionNumber"] = (string)body["TransactionNumber"], ["Amount"] = (int)body["Amount"], ["status"] = "UPLOADED" };
                return Reply(0, "APPROVED", new JsonObject { ["PlutusTransactionReferenceID"] = reference, ["AdditionalInfo"] = null });
            }).RequireHost(Hosts);

            app.MapPost(Base + "GetCloudBasedTxnStatus", async (HttpRequest request) =>
            {
                var body = await Read(request);
                if (body == null) return Reply(1, "INVALID SECURITY TOKEN OR MERCHANT ID");
                if (!Bills.TryGetValue((int?)body["PlutusTransactionReferenceID"] ?? 0, out var bill) || (int)bill["MerchantID"] != (int)body["MerchantID"])
                    return Reply(3, "INVALID PLUTUS TXN REF ID");
                var reply = new JsonObject { ["PlutusTransactionReferenceID"] = (int)body["PlutusTransactionReferenceID"] };
                switch ((string)bill["status"])
                {
                    case "UPLOADED": return Reply(1001, "TXN UPLOADED", reply);
                    case "CANCELLED": return Reply(1002, "TXN CANCELLED", reply);
                }
                // An approved bill gets only these four tags here. Pine Labs' status reply for an
                // approved bill lists more, such as the approval code and card details.
                reply["TransactionData"] = new JsonArray(
                    new JsonObject { ["Tag"] = "TID", ["Value"] = (string)bill["TID"] },
                    new JsonObject { ["Tag"] = "PaymentMode", ["Value"] = (string)bill["PaymentMode"] },
                    new JsonObject { ["Tag"] = "Amount", ["Value"] = ((int)bill["Amount"]).ToString() },
                    new JsonObject { ["Tag"] = "TransactionNumber", ["Value"] = (string)bill["TransactionNumber"] });
                return Reply(0, "TXN APPROVED", reply);
            }).RequireHost(Hosts);

            app.MapPost(Base + "CancelTransaction", async (HttpRequest request) =>
            {
                var body = await Read(request);
                if (body == null) return Reply(1, "INVALID SECURITY TOKEN OR MERCHANT ID");
                if (!Bills.TryGetValue((int?)body["PlutusTransactionReferenceID"] ?? 0, out var bill) || (int)bill["Amount"] != ((int?)body["Amount"] ?? 0))
                    return Reply(3, "INVALID PLUTUS TXN REF ID OR AMOUNT");
                if ((string)bill["status"] != "UPLOADED") return Reply(4, "TXN CANNOT BE CANCELLED");
                bill["status"] = "CANCELLED";
                return Reply(0, "APPROVED");
            }).RequireHost(Hosts);
        }
    }
}
