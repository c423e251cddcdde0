// Stand-in for PayTM (securegw.paytm.in, securegw-stage.paytm.in, securegw-edc.paytm.in): payment
// links, UPI QR codes, order and link status, and the EDC card terminal. Each request's signature is
// checked with the merchant's key (HMAC-SHA256, as the Paytm checksum stand-in makes it); payments
// stay unpaid until a test marks them paid.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace StandIn
{
    public static class PayTM
    {
        static readonly string[] Hosts = { "securegw.paytm.in", "securegw-stage.paytm.in", "securegw-edc.paytm.in" };
        static readonly ConcurrentDictionary<string, string> MerchantKeys = new();
        static readonly ConcurrentDictionary<string, JsonObject> Links = new();
        static readonly ConcurrentDictionary<string, JsonObject> Orders = new();
        static readonly ConcurrentDictionary<string, JsonObject> Sales = new();

        /// <summary>
        /// Paytm's own checksum is not an HMAC. It adds a random four-character salt to the text,
        /// hashes that with SHA-256, and AES-encrypts the result with the merchant key, so each
        /// call gives a different value. Here one text and key always give one Base64 HMAC, and
        /// only a signature made that way passes.
        /// </summary>
        static string Sign(string text, string key) =>
            Convert.ToBase64String(new HMACSHA256(Encoding.UTF8.GetBytes(key)).ComputeHash(Encoding.UTF8.GetBytes(text)));

        static IResult Reply(JsonObject body) =>
            Results.Content(new JsonObject { ["head"] = new JsonObject { ["responseTimestamp"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds().ToString(), ["version"] = "v1" }, ["body"] = body }.ToJsonString(), "application/json");

        static JsonObject Result(string status, string code, string message, string messageName = "resultMessage") =>
            new JsonObject { ["resultInfo"] = new JsonObject { ["resultStatus"] = status, ["resultCode"] = code, [messageName] = message } };

        /// <summary>The request's body and whether its signature, over the body's text as sent, is the merchant's.</summary>
        static async Task<(JsonObject body, bool signed)> Read(HttpRequest request, string signatureName)
        {
            using var reader = new StreamReader(request.Body);
            try
            {
                using var document = JsonDocument.Parse(await reader.ReadToEndAsync());
                var body = document.RootElement.GetProperty("body");
                string signature = document.RootElement.GetProperty("head").GetProperty(signatureName).GetString();
                var parsed = JsonNode.Parse(body.GetRawText()).AsObject();
                bool known = MerchantKeys.TryGetValue((string)parsed["mid"] ?? (string)parsed["paytmMid"] ?? "", out var key);
                string signedText = signatureName == "checksum"
                    ? string.Join("|", parsed.OrderBy(p => p.Key, StringComparer.Ordinal).Select(p => (string)p.Value ?? ""))
                    : body.GetRawText();
                return (parsed, known && Sign(signedText, key) == signature);
            }
            catch (Exception e) when (e is JsonException || e is KeyNotFoundException || e is InvalidOperationException)
            {
                return (null, false);
            }
        }

        public static void Map(WebApplication app)
        {
            app.MapPost("/_stand-in/paytm/merchants/{mid}", async (string mid, HttpRequest request) =>
            {
                MerchantKeys[mid] = (string)(await Shared.ReadJson(request))["key"];
                return Results.Ok();
            });
            app.MapPost("/_stand-in/paytm/{kind}/{id}/paid", (string kind, string id) =>
            {
                var store = kind == "links" ? Links : kind == "orders" ? Orders : Sales;
                if (!store.TryGetValue(id, out var payment)) return Results.NotFound();
                payment["paid"] = true;
                payment["txnId"] = Shared.NewId("2024").ToUpperInvariant();
                return Results.Ok();
            });

            app.MapPost("/link/create", async (HttpRequest request) =>
            {
                var (body, signed) = await Read(request, "signature");
                if (!signed) return Reply(Result("FAILED", "2005", "Checksum provided is invalid"));
                if (!decimal.TryParse((string)body["amount"], out var amount) || amount <= 0)
                    return Reply(Result("FAILED", "2001", "Invalid amount"));
                string linkId = Random.Shared.NextInt64(10000000, 99999999).ToString();
                var link = new JsonObject { ["linkId"] = linkId, ["mid"] = (string)body["mid"], ["amount"] = amount, ["paid"] = false };
                Links[linkId] = link;
                var reply = Result("SUCCESS", "200", "Payment link is created successfully");
                reply["linkId"] = linkId;
                reply["merchantRequestId"] = (string)body["merchantRequestId"];
                reply["linkType"] = (string)body["linkType"];
                reply["amount"] = amount;
                reply["shortUrl"] = "https://paytm.me/" + linkId;
                reply["longUrl"] = "https://paytm.me/link/" + (string)body["mid"] + "/" + linkId;
                reply["isActive"] = true;
                reply["status"] = "ACTIVE";
                reply["createdDate"] = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss");
                return Reply(reply);
            }).RequireHost(Hosts);

            app.MapPost("/link/fetchTransaction", async (HttpRequest request) =>
            {
                var (body, signed) = await Read(request, "signature");
                if (!signed) return Reply(Result("FAILED", "2005", "Checksum provided is invalid"));
                if (!Links.TryGetValue((string)body["linkId"] ?? "", out var link) || (string)link["mid"] != (string)body["mid"])
                    return Reply(Result("FAILED", "2004", "Invalid link id"));
                // A link not paid yet has no orders.
                var reply = Result("SUCCESS", "200", "Success");
                reply["orders"] = (bool)link["paid"]
                    ? new JsonArray(new JsonObject { ["txnId"] = (string)link["txnId"], ["txnAmount"] = (decimal)link["amount"], ["orderStatus"] = "SUCCESS" })
                    : new JsonArray();
                return Reply(reply);
            }).RequireHost(Hosts);

            app.MapPost("/paymentservices/qr/create", async (HttpRequest request) =>
            {
                var (body, signed) = await Read(request, "signature");
                if (!signed) return Reply(Result("FAILURE", "QR_1020", "Checksum provided is invalid", "resultMsg"));
                if (!decimal.TryParse((string)body["amount"], out var amount) || amount <= 0 || string.IsNullOrWhiteSpace((string)body["orderId"]))
                    return Reply(Result("FAILURE", "QR_1004", "Invalid orderId or amount", "resultMsg"));
                string orderId = (string)body["orderId"];
                Orders[orderId] = new JsonObject { ["mid"] = (string)body["mid"], ["amount"] = amount, ["paid"] = false };
                var reply = Result("SUCCESS", "QR_0001", "SUCCESS", "resultMsg");
                string qrData = "upi://pay?pa=paytm-" + (string)body["mid"] + "@paytm&pn=" + Uri.EscapeDataString((string)body["displayName"] ?? "") + "&tr=" + orderId + "&am=" + amount.ToString("0.00");
                reply["qrCodeId"] = Shared.NewId("QR");
                reply["qrData"] = qrData;
                // Paytm returns the QR code as a Base64 picture. Here the field holds only the
                // Base64 of the UPI text itself, so it decodes to that string and not to an image.
                reply["image"] = Convert.ToBase64String(Encoding.UTF8.GetBytes(qrData));
                return Reply(reply);
            }).RequireHost(Hosts);

            app.MapPost("/v3/order/status", async (HttpRequest request) =>
            {
                var (body, signed) = await Read(request, "signature");
                if (!signed) return Reply(Result("TXN_FAILURE", "227", "Checksum provided is invalid", "resultMsg"));
                if (!Orders.TryGetValue((string)body["orderId"] ?? "", out var order) || (string)order["mid"] != (string)body["mid"])
                    return Reply(Result("TXN_FAILURE", "334", "Invalid Order Id.", "resultMsg"));
                if (!(bool)order["paid"])
                    return Reply(Result("PENDING", "402", "Looks like the payment is not complete.", "resultMsg"));
                var reply = Result("TXN_SUCCESS", "01", "Txn Success", "resultMsg");
                reply["txnId"] = (string)order["txnId"];
                reply["orderId"] = (string)body["orderId"];
                reply["txnAmount"] = ((decimal)order["amount"]).ToString("0.00");
                return Reply(reply);
            }).RequireHost(Hosts);

            MapEdc(app);
        }

        static JsonObject EdcResult(string status, string code, string codeId, string message) =>
            new JsonObject { ["resultInfo"] = new JsonObject { ["resultStatus"] = status, ["resultCode"] = code, ["resultCodeId"] = codeId, ["resultMsg"] = message } };

        static void MapEdc(WebApplication app)
        {
            app.MapPost("/ecr/payment/request", async (HttpRequest request) =>
            {
                var (body, signed) = await Read(request, "checksum");
                if (!signed) return Reply(EdcResult("FAIL", "F", "0005", "Checksum validation failed"));
                string id = (string)body["merchantTransactionId"];
                if (string.IsNullOrWhiteSpace(id) || !long.TryParse((string)body["transactionAmount"], out var paise) || paise <= 0)
                    return Reply(EdcResult("FAIL", "F", "0002", "Invalid request parameters"));
                Sales[id] = new JsonObject { ["paytmMid"] = (string)body["paytmMid"], ["paytmTid"] = (string)body["paytmTid"], ["transactionAmount"] = paise, ["merchantReferenceNo"] = (string)body["merchantReferenceNo"], ["paid"] = false };
                var reply = EdcResult("ACCEPTED_SUCCESS", "A", "0009", "ACCEPTED_SUCCESS");
                reply["merchantTransactionId"] = id;
                reply["paytmMid"] = (string)body["paytmMid"];
                reply["paytmTid"] = (string)body["paytmTid"];
                return Reply(reply);
            }).RequireHost(Hosts);

            app.MapPost("/ecr/V2/payment/status", async (HttpRequest request) =>
            {
                var (body, signed) = await Read(request, "checksum");
                if (!signed) return Reply(EdcResult("FAIL", "F", "0005", "Checksum validation failed"));
                string id = (string)body["merchantTransactionId"];
                if (!Sales.TryGetValue(id ?? "", out var sale) || (string)sale["paytmMid"] != (string)body["paytmMid"])
                    return Reply(EdcResult("FAIL", "F", "0010", "Transaction not found"));
                var reply = (bool)sale["paid"] ? EdcResult("SUCCESS", "S", "0000", "SUCCESS") : EdcResult("PENDING", "P", "0001", "Transaction is pending");
                reply["paytmMid"] = (string)sale["paytmMid"];
                reply["paytmTid"] = (string)sale["paytmTid"];
                reply["merchantTransactionId"] = id;
                reply["merchantReferenceNo"] = (string)sale["merchantReferenceNo"];
                reply["transactionAmount"] = (long)sale["transactionAmount"];
                if ((bool)sale["paid"])
                {
                    reply["acquirementId"] = (string)sale["txnId"];
                    // The retrieval reference number and auth code are cut from the transaction id
                    // here, so they repeat its characters. On a real terminal the card network and
                    // the issuing bank assign them separately.
                    reply["retrievalReferenceNo"] = ((string)sale["txnId"]).Substring(4, 12);
                    reply["authCode"] = ((string)sale["txnId"]).Substring(10, 6);
                    // The pay method here is always CARD for a paid sale. A Paytm EDC terminal
                    // also takes other methods, such as UPI, and reports the one used.
                    reply["payMethod"] = "CARD";
                }
                return Reply(reply);
            }).RequireHost(Hosts);
        }
    }
}
