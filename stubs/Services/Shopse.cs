// Stand-in for Shopse (staging.getshopse.com, mapi.getshopse.com): the transaction enquiry, answered
// AES-GCM encrypted under the merchant's test key and IV that stubs/start.sh generates.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace StandIn
{
    public static class Shopse
    {
        static readonly ConcurrentDictionary<string, string> Merchants = new();
        static readonly ConcurrentDictionary<string, JsonObject> Transactions = new();

        static string Encrypt(string plain)
        {
            byte[] key = Convert.FromBase64String(File.ReadAllText(Shared.StatePath("shopse.key")).Trim());
            byte[] nonce = Encoding.UTF8.GetBytes(File.ReadAllText(Shared.StatePath("shopse.iv")).Trim());
            byte[] data = Encoding.UTF8.GetBytes(plain), cipher = new byte[data.Length], tag = new byte[16];
            using (var aes = new AesGcm(key, 16))
                aes.Encrypt(nonce, data, cipher, tag);
            return Convert.ToBase64String(cipher.Concat(tag).ToArray());
        }

        public static void Map(WebApplication app)
        {
            app.MapPost("/_stand-in/shopse/merchants/{api_key}", async (string api_key, HttpRequest request) =>
            {
                Merchants[api_key] = (string)(await Shared.ReadJson(request))["client_secret_key"];
                return Results.Ok();
            });
            app.MapPost("/_stand-in/shopse/transactions/{orderId}", async (string orderId, HttpRequest request) =>
            {
                var transaction = (await Shared.ReadJson(request)).AsObject();
                transaction["orderId"] = orderId;
                transaction["shopSeTxnId"] = Shared.NewId("SSE");
                transaction["status"] = "PENDING";
                transaction["statusCode"] = "201";
                transaction["statusMessage"] = "Transaction is pending";
                Transactions[orderId] = transaction;
                return Results.Ok();
            });
            app.MapPost("/_stand-in/shopse/transactions/{orderId}/paid", (string orderId) =>
            {
                if (!Transactions.TryGetValue(orderId, out var transaction)) return Results.NotFound();
                transaction["status"] = "SUCCESS";
                transaction["statusCode"] = "200";
                transaction["statusMessage"] = "Transaction successful";
                transaction["timestamp"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds().ToString();
                return Results.Ok();
            });

            app.MapGet("/merchant/secure/api/v1/transactions/{orderId}", (string orderId, HttpRequest request) =>
            {
                if (!Merchants.TryGetValue(request.Headers["x-api-key"].ToString(), out var secret) || request.Headers.Authorization != "Basic " + secret)
                    return Results.Json(new { statusCode = 401, message = "Unauthorized" }, statusCode: 401);
                if (!Transactions.TryGetValue(orderId, out var transaction))
                    return Results.Json(new { statusCode = 404, message = "Transaction not found" }, statusCode: 404);
                return Results.Json(new { encryptedResponse = Encrypt(transaction.ToJsonString()) });
            }).RequireHost("staging.getshopse.com", "mapi.getshopse.com");
        }
    }
}
