// Stand-in for the ICICI corporate banking API (apibankingone.icicibank.com) and SBI's API hub
// (apihub.yonobussiness.sbi). ICICI requests arrive RSA-encrypted to the bank's key and replies go
// back encrypted to the aggregator's client certificate (keys made by stubs/start.sh); the bank keeps
// corporate users, OTPs and transfers in memory.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json.Nodes;

namespace StandIn
{
    public static class Banks
    {
        static readonly Dictionary<string, (string aggrId, int client)> Aggregators = new()
        {
            ["<API_KEY_1>"] = ("<AGGR_ID_1>", 1),
            ["<API_KEY_2>"] = ("<AGGR_ID_2>", 2),
        };
        static readonly ConcurrentDictionary<string, JsonObject> Users = new();
        static readonly ConcurrentDictionary<string, string> Otps = new();
        static readonly ConcurrentDictionary<string, JsonObject> Transfers = new();
        static readonly ConcurrentDictionary<string, JsonObject> Offers = new();
        static int lastTransfer;

        static byte[] Blocks(RSA rsa, bool encrypt, byte[] input)
        {
            int size = rsa.KeySize / 8 - (encrypt ? 11 : 0);
            using var output = new MemoryStream();
            for (int offset = 0; offset < input.Length; offset += size)
            {
                var block = input.AsSpan(offset, Math.Min(size, input.Length - offset)).ToArray();
                output.Write(encrypt ? rsa.Encrypt(block, RSAEncryptionPadding.Pkcs1) : rsa.Decrypt(block, RSAEncryptionPadding.Pkcs1));
            }
            return output.ToArray();
        }

        static RSA ClientKey(int client) => X509CertificateLoader.LoadCertificateFromFile(Shared.StatePath("icici-client-" + client + ".crt")).GetRSAPublicKey();

        static string EncryptFor(int client, JsonNode reply) => Convert.ToBase64String(Blocks(ClientKey(client), true, Encoding.UTF8.GetBytes(reply.ToJsonString())));

        static IResult Refused(string message) => Results.Json(new { success = false, errormessage = message });

        static string UserKey(JsonNode body) => (string)body["CORPID"] + "/" + (string)body["USERID"];

        public static void Map(WebApplication app)
        {
            // Stands in for the corporate user approving their own registration at the bank, which
            // moves it from pending to Registered; no other route here changes that status.
            app.MapPost("/_stand-in/icici/users/{corp}/{user}/approve", (string corp, string user) =>
            {
                if (!Users.TryGetValue(corp + "/" + user, out var entry)) return Results.NotFound();
                entry["Status"] = "Registered";
                return Results.Ok();
            });
            // Reads back the OTP that the bank would text to the registered mobile; here it is
            // only held in memory until this route or a transfer uses it.
            app.MapGet("/_stand-in/icici/otp/{uniqueId}", (string uniqueId) => Otps.TryGetValue(uniqueId, out var otp) ? Results.Content(otp) : Results.NotFound());
            app.MapGet("/_stand-in/icici/transfers/{uniqueId}", (string uniqueId) => Transfers.TryGetValue(uniqueId, out var t) ? Results.Content(t.ToJsonString(), "application/json") : Results.NotFound());
            app.MapPost("/_stand-in/icici/offers/{mobile}", async (string mobile, HttpRequest request) =>
            {
                Offers[mobile] = (await Shared.ReadJson(request)).AsObject();
                return Results.Ok();
            });

            app.MapPost("/api/Corporate/CIB/v1/{**api}", (string api, HttpRequest request) => Icici(api, request)).RequireHost("apibankingone.icicibank.com");
            app.MapPost("/api/v1/CIB/tokentransaction", (HttpRequest request) => Icici("tokentransaction", request)).RequireHost("apibankingone.icicibank.com");

            app.MapPost("/apisandbox/apis/payments/{kind}", async (HttpRequest request) =>
            {
                var body = await Shared.ReadJson(request);
                var credit = body?["creditMap"]?[0];
                // Any transfer with these fields is accepted: no account or balance is checked or
                // kept. A real bank refuses unknown or underfunded accounts.
                if (string.IsNullOrWhiteSpace((string)body?["aggregatorID"]) || string.IsNullOrWhiteSpace((string)body["debitAccountNumber"]) || (string)body["paymentType"] != "FUNDS_TRANSFER")
                    return Results.Json(new { status = "FAILURE", errors = "aggregatorID, debitAccountNumber and paymentType FUNDS_TRANSFER are required" });
                if (credit == null || string.IsNullOrWhiteSpace((string)credit["creditAccountNumber"]) || string.IsNullOrWhiteSpace((string)credit["IFSCCode"]) || !decimal.TryParse((string)credit["creditAmount"], out var amount) || amount <= 0)
                    return Results.Json(new { status = "FAILURE", errors = "creditMap needs creditAccountNumber, IFSCCode and a positive creditAmount" });
                return Results.Json(new { req_resno = (string)body["reqRefNumber"], message = "Funds transfer of " + amount + " accepted", status_Code = 200, status = "SUCCESS", api_req_refno = (string)body["aPIReqRefNo"], api_res_refno = "SBI" + Random.Shared.NextInt64(1000000000, 9999999999) });
            }).RequireHost("apihub.yonobussiness.sbi");
        }

        static async Task<IResult> Icici(string api, HttpRequest request)
        {
            if (!Aggregators.TryGetValue(request.Headers["apikey"].ToString(), out var aggregator))
                return Refused("Invalid API key");
            JsonNode body;
            using (var reader = new StreamReader(request.Body))
            {
                try
                {
                    using var bankKey = RSA.Create();
                    bankKey.ImportFromPem(File.ReadAllText(Shared.StatePath("icici-bank.key")));
                    body = JsonNode.Parse(Encoding.UTF8.GetString(Blocks(bankKey, false, Convert.FromBase64String(await reader.ReadToEndAsync()))));
                }
                catch (Exception e) when (e is FormatException || e is CryptographicException || e is System.Text.Json.JsonException)
                {
                    return Refused("Request could not be decrypted");
                }
            }
            if (api == "AcctDiscover/OfferFetch" || api == "IMSL")
                return Results.Content(InstaOd(api, body).ToJsonString(), "application/json");
            if ((string)body["AGGRID"] != aggregator.aggrId)
                return Refused("Invalid aggregator id");
            var reply = api == "AccountStatement" ? null : Reply(api, body);
            if (reply != null)
                return Results.Content(EncryptFor(aggregator.client, reply));
            return Results.Json(Statement(aggregator.client, body));
        }

        static JsonObject Reply(string api, JsonNode body)
        {
            Users.TryGetValue(UserKey(body), out var user);
            switch (api)
            {
                case "Registration":
                    if (user != null)
                        return new JsonObject { ["Response"] = "FAILURE", ["Message"] = "CORPORATE USER ALREADY REGISTERED" };
                    Users[UserKey(body)] = new JsonObject { ["URN"] = (string)body["URN"], ["Status"] = "Pending for Self Approval" };
                    return new JsonObject { ["Response"] = "SUCCESS", ["Message"] = "Registration request received", ["URN"] = (string)body["URN"] };
                case "RegistrationStatus":
                    return new JsonObject { ["RESPONSE"] = user == null ? "FAILURE" : "SUCCESS", ["Status"] = user == null ? "Not Registered" : (string)user["Status"] };
                case "Deregistration":
                    if (user == null || !Users.TryRemove(UserKey(body), out _))
                        return new JsonObject { ["Response"] = "FAILURE", ["Message"] = "CORPORATE USER NOT REGISTERED" };
                    return new JsonObject { ["Response"] = "SUCCESS", ["Message"] = "Deregistration done" };
            }
            if (user == null || (string)user["Status"] != "Registered")
                return new JsonObject { ["RESPONSE"] = "FAILURE", ["MESSAGE"] = "Corporate user is not registered", ["STATUS"] = "FAILURE", ["UTRNUMBER"] = "" };
            string uniqueId = (string)body["UNIQUEID"] ?? "";
            switch (api)
            {
                case "Create":
                    Otps[uniqueId] = Random.Shared.Next(100000, 999999).ToString();
                    return new JsonObject { ["RESPONSE"] = "SUCCESS", ["MESSAGE"] = "OTP sent to the registered mobile number", ["UNIQUEID"] = uniqueId };
                case "TransactionInquiry":
                    return Transfers.TryGetValue(uniqueId, out var done)
                        ? new JsonObject { ["RESPONSE"] = "SUCCESS", ["STATUS"] = "SUCCESS", ["UTRNUMBER"] = (string)done["UTRNUMBER"], ["UNIQUEID"] = uniqueId }
                        : new JsonObject { ["RESPONSE"] = "FAILURE", ["STATUS"] = "FAILURE", ["MESSAGE"] = "No transaction found for the unique id", ["UTRNUMBER"] = "" };
                case "Transaction":
                case "TransactionOTP":
                case "tokentransaction":
                    string failure = null;
                    // Any non-blank TOKEN passes, and no debit balance is checked or reduced. The
                    // bank verifies the token and the funds.
                    if (api == "TransactionOTP" && (!Otps.TryRemove(uniqueId, out var otp) || otp != (string)body["OTP"])) failure = "Invalid OTP";
                    else if (api == "tokentransaction" && string.IsNullOrWhiteSpace((string)body["TOKEN"])) failure = "Invalid token";
                    else if (!decimal.TryParse((string)body["AMOUNT"], out var amount) || amount <= 0) failure = "Invalid amount";
                    else if (string.IsNullOrWhiteSpace((string)body["CREDITACC"]) || string.IsNullOrWhiteSpace((string)body["DEBITACC"]) || string.IsNullOrWhiteSpace((string)body["TXNTYPE"])) failure = "Mandatory fields missing";
                    else if (Transfers.ContainsKey(uniqueId)) failure = "Duplicate unique id";
                    if (failure != null)
                        return new JsonObject { ["RESPONSE"] = "FAILURE", ["MESSAGE"] = failure, ["UTRNUMBER"] = "" };
                    var transfer = body.DeepClone().AsObject();
                    // The UTR is random and stands for no payment made anywhere.
                    transfer["UTRNUMBER"] = ((string)body["TXNTYPE"] == "TPA" ? "ICIC" : "ICICR") + Random.Shared.NextInt64(100000000000, 999999999999);
                    transfer["TXNDATE"] = DateTime.Today.ToString("dd-MM-yyyy");
                    transfer["SEQ"] = Interlocked.Increment(ref lastTransfer);
                    Transfers[uniqueId] = transfer;
                    return new JsonObject { ["RESPONSE"] = "SUCCESS", ["MESSAGE"] = "Transaction Successful", ["STATUS"] = "SUCCESS", ["UTRNUMBER"] = (string)transfer["UTRNUMBER"], ["UNIQUEID"] = uniqueId };
            }
            return new JsonObject { ["RESPONSE"] = "FAILURE", ["MESSAGE"] = "Unknown service " + api, ["UTRNUMBER"] = "" };
        }

        /// <summary>The statement, AES-CBC encrypted under a session key that is RSA-encrypted to the client.</summary>
        static JsonObject Statement(int client, JsonNode body)
        {
            JsonObject plain;
            if (!Users.TryGetValue(UserKey(body), out var user) || (string)user["Status"] != "Registered")
                plain = new JsonObject { ["RESPONSE"] = "FAILURE", ["MESSAGE"] = "Corporate user is not registered" };
            else
            {
                var from = DateTime.ParseExact((string)body["FROMDATE"], "dd-MM-yyyy", null);
                var to = DateTime.ParseExact((string)body["TODATE"], "dd-MM-yyyy", null);
                var records = Transfers.Values.OrderBy(t => (int)t["SEQ"])
                    .Where(t => (string)t["DEBITACC"] == (string)body["ACCOUNTNO"] && DateTime.ParseExact((string)t["TXNDATE"], "dd-MM-yyyy", null) is var d && d >= from && d <= to)
                    .Select(t => (JsonNode)new JsonObject { ["TRANSACTIONID"] = (string)t["UTRNUMBER"], ["TXNDATE"] = (string)t["TXNDATE"], ["VALUEDATE"] = (string)t["TXNDATE"], ["AMOUNT"] = (string)t["AMOUNT"], ["TYPE"] = "DR", ["REMARKS"] = "To " + (string)t["PAYEENAME"] + " " + (string)t["CREDITACC"], ["CHEQUENO"] = "" });
                plain = new JsonObject { ["RESPONSE"] = "SUCCESS", ["ACCOUNTNO"] = (string)body["ACCOUNTNO"], ["Record"] = new JsonArray(records.ToArray()) };
            }
            string sessionKey = Convert.ToHexString(RandomNumberGenerator.GetBytes(8));
            using var aes = Aes.Create();
            aes.Key = Encoding.UTF8.GetBytes(sessionKey);
            aes.GenerateIV();
            byte[] data = Encoding.UTF8.GetBytes(plain.ToJsonString());
            return new JsonObject
            {
                ["requestId"] = Guid.NewGuid().ToString("N"),
                ["service"] = "AccountStatement",
                ["encryptedKey"] = Convert.ToBase64String(Blocks(ClientKey(client), true, Encoding.UTF8.GetBytes(sessionKey))),
                ["encryptedData"] = Convert.ToBase64String(aes.EncryptCbc(data, aes.IV)),
                ["iv"] = Convert.ToBase64String(aes.IV),
                ["oaepHashingAlgorithm"] = "NONE"
            };
        }

        static JsonObject InstaOd(string api, JsonNode body)
        {
            if (api == "AcctDiscover/OfferFetch")
                return Offers.TryGetValue((string)body["mobileNo"] ?? "", out var offer)
                    ? new JsonObject { ["status"] = "SUCCESS", ["URN"] = (string)body["URN"], ["productCD"] = (string)body["productCD"], ["offer"] = offer.DeepClone() }
                    : new JsonObject { ["status"] = "FAILURE", ["message"] = "No offer for this mobile number" };
            if (body["account"] != null)
                return new JsonObject { ["status"] = "SUCCESS", ["account"] = (string)body["account"], ["link"] = "https://apibankingone.icicibank.com/imsl/" + Guid.NewGuid().ToString("N") };
            // Any non-blank UserId and Password open a session, where the bank would check the
            // credentials.
            if (!string.IsNullOrWhiteSpace((string)body["UserId"]) && !string.IsNullOrWhiteSpace((string)body["Password"]))
                return new JsonObject { ["status"] = "SUCCESS", ["CustomerId"] = (string)body["CustomerId"], ["sessionId"] = Guid.NewGuid().ToString("N") };
            return new JsonObject { ["status"] = "FAILURE", ["message"] = "Invalid request" };
        }
    }
}
