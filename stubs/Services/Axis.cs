// Stand-in for Axis Bank's transfer, status and balance APIs (sakshamuat.axisbank.co.in): the client
// certificate made by stubs/start.sh is required, bodies are AES-CBC (IV first) under the shared key,
// and each body's MD5 checksum is checked as the bank would.
using System.Collections.Concurrent;
using System.Globalization;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json.Nodes;

namespace StandIn
{
    public static class Axis
    {
        static readonly ConcurrentDictionary<string, JsonObject> Clients = new();
        static readonly ConcurrentDictionary<string, JsonObject> Transfers = new();

        static byte[] AesKey() => Convert.FromHexString(File.ReadAllText(Shared.StatePath("Configuration/axis-encryption-key.txt")).Trim());

        static string Decrypt(string text)
        {
            byte[] data = Convert.FromBase64String(text);
            using var aes = Aes.Create();
            aes.Key = AesKey();
            return Encoding.UTF8.GetString(aes.DecryptCbc(data.AsSpan(16), data.AsSpan(0, 16)));
        }

        static string Encrypt(JsonNode body)
        {
            using var aes = Aes.Create();
            aes.Key = AesKey();
            aes.GenerateIV();
            return Convert.ToBase64String(aes.IV.Concat(aes.EncryptCbc(Encoding.UTF8.GetBytes(body.ToJsonString()), aes.IV)).ToArray());
        }

        static string Md5(string text) => Convert.ToHexString(MD5.HashData(Encoding.ASCII.GetBytes(text))).ToLowerInvariant();

        /// <summary>The fields joined as the client joins them for its checksum, numbers as .NET prints them.</summary>
        static string Joined(JsonNode node, params string[] names) =>
            string.Concat(names.Select(n => node[n] is JsonValue v && v.GetValueKind() == System.Text.Json.JsonValueKind.Number ? ((double)v).ToString(CultureInfo.InvariantCulture) : (string)node[n]));

        static IResult Reply(string name, JsonNode body) => Results.Content(new JsonObject { [name] = Encrypt(body) }.ToJsonString(), "application/json");

        /// <summary>The decrypted body when the certificate, the client headers and the envelope are right, else the answer to give.</summary>
        static async Task<(JsonObject body, JsonObject client, IResult refused)> Read(HttpContext context, string request)
        {
            var certificate = await context.Connection.GetClientCertificateAsync();
            if (certificate == null || certificate.Thumbprint != X509CertificateLoader.LoadCertificateFromFile(Shared.StatePath("axis-client.crt")).Thumbprint)
                return (null, null, Results.Json(new { httpCode = "401", httpMessage = "Unauthorized", moreInformation = "Client certificate required" }, statusCode: 401));
            if (!Clients.TryGetValue(context.Request.Headers["X-IBM-Client-Id"].ToString(), out var client) || context.Request.Headers["X-IBM-Client-Secret"] != (string)client["client_secret"])
                return (null, null, Results.Json(new { httpCode = "401", httpMessage = "Unauthorized", moreInformation = "Invalid client id or secret" }, statusCode: 401));
            try
            {
                var envelope = (await Shared.ReadJson(context.Request))[request];
                var body = JsonNode.Parse(Decrypt((string)envelope[request + "BodyEncrypted"])).AsObject();
                if ((string)body["corpCode"] != (string)client["corp_code"] || (string)body["channelId"] != (string)envelope["SubHeader"]["channelId"])
                    return (null, null, Results.Json(new { httpCode = "400", httpMessage = "Bad Request", moreInformation = "Invalid corpCode or channelId" }, statusCode: 400));
                return (body, client, null);
            }
            catch (Exception e) when (e is CryptographicException || e is FormatException || e is NullReferenceException || e is System.Text.Json.JsonException)
            {
                return (null, null, Results.Json(new { httpCode = "400", httpMessage = "Bad Request", moreInformation = "Body could not be decrypted" }, statusCode: 400));
            }
        }

        static JsonObject Answer(string status, string message, JsonNode data) => new JsonObject { ["status"] = status, ["message"] = message, ["data"] = data };

        public static void Map(WebApplication app)
        {
            app.MapPost("/_stand-in/axis/clients/{id}", async (string id, HttpRequest request) =>
            {
                Clients[id] = (await Shared.ReadJson(request)).AsObject();
                return Results.Ok();
            });

            app.MapPost("/gateway/api/txb/v1/payments/transfer-payment", async (HttpContext context) =>
            {
                var (body, client, refused) = await Read(context, "TransferPaymentRequest");
                if (refused != null) return refused;
                var detail = body["paymentDetails"][0];
                var invoice = detail["invoiceDetails"][0];
                string expected = Md5(Joined(body, "channelId", "corpCode") + Joined(detail, "txnPaymode", "custUniqRef", "corpAccNum", "valueDate", "txnAmount", "beneLEI", "beneName", "beneCode", "beneAccNum", "beneAcType", "beneAddr1", "beneAddr2", "beneAddr3",
                        "beneCity", "beneState", "benePincode", "beneIfscCode", "beneBankName", "beneEmailAddr1", "beneMobileNo", "txnType")
                    + Joined(invoice, "invoiceAmount", "invoiceNumber", "invoiceDate", "cashDiscount", "tax", "netAmount") + Joined(detail, "senderToReceiverInfo"));
                if ((string)body["checksum"] != expected)
                    return Reply("TransferPaymentResponseBodyEncrypted", Answer("F", "Checksum mismatch", null));
                var accounts = client["accounts"].AsObject();
                string account = (string)detail["corpAccNum"];
                decimal amount = (decimal)(double)detail["txnAmount"];
                lock (client)
                {
                    if (accounts[account] == null || (decimal)accounts[account] < amount)
                        return Reply("TransferPaymentResponseBodyEncrypted", Answer("F", "Insufficient balance or unknown account", null));
                    accounts[account] = (decimal)accounts[account] - amount;
                }
                var transfer = new JsonObject { ["crn"] = (string)detail["custUniqRef"], ["corpAccNum"] = account, ["txnAmount"] = amount, ["beneName"] = (string)detail["beneName"], ["utrNo"] = "UTIBR" + Random.Shared.NextInt64(1000000000, 9999999999), ["transactionStatus"] = "PROCESSED" };
                Transfers[(string)transfer["crn"]] = transfer;
                return Reply("TransferPaymentResponseBodyEncrypted", Answer("S", "Success", new JsonObject { ["crn"] = (string)transfer["crn"], ["transactionStatus"] = "RECEIVED" }));
            }).RequireHost("sakshamuat.axisbank.co.in");

            app.MapPost("/gateway/api/txb/v1/acct-recon/get-status", async (HttpContext context) =>
            {
                var (body, client, refused) = await Read(context, "GetStatusRequest");
                if (refused != null) return refused;
                string crn = (string)body["crn"]?[0];
                if ((string)body["checksum"] != Md5(Joined(body, "channelId", "corpCode") + crn))
                    return Reply("GetStatusResponseBodyEncrypted", Answer("F", "Checksum mismatch", null));
                return Transfers.TryGetValue(crn ?? "", out var transfer)
                    ? Reply("GetStatusResponseBodyEncrypted", Answer("S", "Success", new JsonObject { ["CUR_TXN_ENQ"] = new JsonArray(transfer.DeepClone()) }))
                    : Reply("GetStatusResponseBodyEncrypted", Answer("F", "No record found for " + crn, null));
            }).RequireHost("sakshamuat.axisbank.co.in");

            app.MapPost("/gateway/api/txb/v1/acct-recon/get-balance", async (HttpContext context) =>
            {
                var (body, client, refused) = await Read(context, "GetAccountBalanceRequest");
                if (refused != null) return refused;
                if ((string)body["checksum"] != Md5(Joined(body, "channelId", "corpCode", "corpAccNum")))
                    return Reply("GetAccountBalanceResponseBodyEncrypted", Answer("F", "Checksum mismatch", null));
                var balance = client["accounts"][(string)body["corpAccNum"] ?? ""];
                return balance == null
                    ? Reply("GetAccountBalanceResponseBodyEncrypted", Answer("F", "Unknown account", null))
                    : Reply("GetAccountBalanceResponseBodyEncrypted", Answer("S", "Success", new JsonObject { ["corpAccNum"] = (string)body["corpAccNum"], ["Balance"] = ((decimal)balance).ToString("0.00", CultureInfo.InvariantCulture) }));
            }).RequireHost("sakshamuat.axisbank.co.in");
        }
    }
}
