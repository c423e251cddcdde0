// Stand-in for HSBC's payments and account APIs (rbwm-api.hsbc.co.uk, devcluster.api.p2g.netd2.hsbc.com.hk):
// requests carry an OpenPGP message signed by the client and encrypted to the bank (keys made by
// stubs/start.sh); the bank checks both, reads the pain.001 payments, and answers encrypted to the client.
using System.Collections.Concurrent;
using System.Text;
using System.Text.Json.Nodes;
using System.Xml.Linq;
using Org.BouncyCastle.Bcpg;
using Org.BouncyCastle.Bcpg.OpenPgp;
using Org.BouncyCastle.Security;

namespace StandIn
{
    public static class Hsbc
    {
        static readonly string[] Hosts = { "rbwm-api.hsbc.co.uk", "devcluster.api.p2g.netd2.hsbc.com.hk" };
        const string Passphrase = "<PRIVATE_KEY_PASSPHRASE>";
        static readonly ConcurrentDictionary<string, JsonObject> Profiles = new();
        static readonly ConcurrentDictionary<string, JsonObject> Payments = new();

        static Stream Key(string name) => PgpUtilities.GetDecoderStream(File.OpenRead(Shared.StatePath(name)));

        /// <summary>The plain text of a message to the bank, or null when it does not decrypt or the client's signature fails.</summary>
        static string Open(string armoured)
        {
            try
            {
                var factory = new PgpObjectFactory(PgpUtilities.GetDecoderStream(new MemoryStream(Encoding.ASCII.GetBytes(armoured))));
                var list = factory.NextPgpObject() as PgpEncryptedDataList ?? (PgpEncryptedDataList)factory.NextPgpObject();
                PgpSecretKeyRingBundle bank;
                using (var input = Key("hsbc-bank-private.asc")) bank = new PgpSecretKeyRingBundle(input);
                var data = list.GetEncryptedDataObjects().Cast<PgpPublicKeyEncryptedData>().First(d => bank.GetSecretKey(d.KeyId) != null);
                var plain = new PgpObjectFactory(data.GetDataStream(bank.GetSecretKey(data.KeyId).ExtractPrivateKey(Passphrase.ToCharArray())));
                var message = plain.NextPgpObject();
                if (message is PgpCompressedData compressed) { plain = new PgpObjectFactory(compressed.GetDataStream()); message = plain.NextPgpObject(); }
                if (!(message is PgpOnePassSignatureList onePass)) return null;
                var literal = (PgpLiteralData)plain.NextPgpObject();
                using var text = new MemoryStream();
                literal.GetInputStream().CopyTo(text);
                var signature = ((PgpSignatureList)plain.NextPgpObject())[0];
                PgpPublicKeyRingBundle client;
                using (var input = Key("hsbc-client-public.asc")) client = new PgpPublicKeyRingBundle(input);
                var signer = client.GetPublicKey(onePass[0].KeyId);
                if (signer == null) return null;
                onePass[0].InitVerify(signer);
                onePass[0].Update(text.ToArray());
                return onePass[0].Verify(signature) && data.Verify() ? Encoding.UTF8.GetString(text.ToArray()) : null;
            }
            catch (Exception e) when (e is PgpException || e is IOException || e is InvalidCastException || e is InvalidOperationException)
            {
                return null;
            }
        }

        /// <summary>A message encrypted to the client, base64 of the binary OpenPGP message.</summary>
        static string Seal(string text)
        {
            PgpPublicKeyRingBundle client;
            using (var input = Key("hsbc-client-public.asc")) client = new PgpPublicKeyRingBundle(input);
            var key = client.GetKeyRings().Cast<PgpPublicKeyRing>().SelectMany(r => r.GetPublicKeys().Cast<PgpPublicKey>()).First(k => k.IsEncryptionKey);
            byte[] data = Encoding.UTF8.GetBytes(text);
            using var output = new MemoryStream();
            var encryptor = new PgpEncryptedDataGenerator(SymmetricKeyAlgorithmTag.Aes256, true, new SecureRandom());
            encryptor.AddMethod(key);
            using (var encrypted = encryptor.Open(output, new byte[1 << 16]))
            using (var literal = new PgpLiteralDataGenerator().Open(encrypted, PgpLiteralData.Binary, "response", data.Length, DateTime.UtcNow))
                literal.Write(data, 0, data.Length);
            return Convert.ToBase64String(output.ToArray());
        }

        static IResult Reject(string description) => Results.Json(new { statusCode = "RJCT", statusDesc = description });

        /// <summary>The plain request when the headers are a profile's and the message opens, else the answer to give.</summary>
        static async Task<(string plain, IResult refused)> Read(HttpRequest request)
        {
            if (!Profiles.TryGetValue(request.Headers["x-hsbc-profile-id"].ToString(), out var profile)
                || request.Headers["x-hsbc-client-id"] != (string)profile["client_id"] || request.Headers["x-hsbc-client-secret"] != (string)profile["client_secret"]
                || request.Headers["x-hsbc-country-code"] != "IN")
                return (null, Results.Json(new { statusCode = "RJCT", statusDesc = "Unauthorised: invalid x-hsbc headers" }, statusCode: 401));
            string plain = Open((string)(await Shared.ReadJson(request))?["request"] ?? "");
            return plain == null ? (null, Reject("Request could not be decrypted or its signature is not the client's")) : (plain, null);
        }

        public static void Map(WebApplication app)
        {
            app.MapPost("/_stand-in/hsbc/profiles/{id}", async (string id, HttpRequest request) =>
            {
                Profiles[id] = (await Shared.ReadJson(request)).AsObject();
                return Results.Ok();
            });

            foreach (var path in new[] { "/cmb-connect-payments-pa-payment-prod-proxy/v1/payments/instant-receipt", "/cmb-connect-payments-pa-payment-cert-proxy/v1/payments/instant-receipt",
                                         "/cmb-connect-payments-pa-payment-prod-proxy/v1/bulk-payments/instant-receipt", "/cmb-connect-payments-pa-payment-cert-proxy/v1/bulk-payments/instant-receipt" })
                app.MapPost(path, async (HttpRequest request) =>
                {
                    var (plain, refused) = await Read(request);
                    if (refused != null) return refused;
                    XNamespace ns = "urn:iso:std:iso:20022:tech:xsd:pain.001.001.03";
                    var document = XDocument.Parse(plain);
                    // pain.001 lets one message hold several PmtInf blocks, all counted in the
                    // group header's NbOfTxs and CtrlSum, but only the first block is read here,
                    // so a message whose later blocks hold transfers fails the check below.
                    var info = document.Descendants(ns + "PmtInf").First();
                    var header = document.Descendants(ns + "GrpHdr").First();
                    var amounts = info.Elements(ns + "CdtTrfTxInf").Select(t => (decimal)t.Descendants(ns + "InstdAmt").First()).ToList();
                    if ((int)header.Element(ns + "NbOfTxs") != amounts.Count || (decimal)header.Element(ns + "CtrlSum") != amounts.Sum())
                        return Reject("NbOfTxs and CtrlSum do not match the credit transfers");
                    string referenceId = "HSBC" + Random.Shared.NextInt64(1000000000, 9999999999);
                    var transfers = new JsonArray();
                    foreach (var transfer in info.Elements(ns + "CdtTrfTxInf"))
                    {
                        var payment = new JsonObject
                        {
                            ["referenceId"] = referenceId,
                            ["messageId"] = (string)document.Descendants(ns + "MsgId").First(),
                            ["batchId"] = (string)info.Element(ns + "PmtInfId"),
                            ["account"] = (string)info.Element(ns + "DbtrAcct").Descendants(ns + "Id").Last(),
                            ["date"] = (string)info.Element(ns + "ReqdExctnDt"),
                            ["transactionReference"] = (string)transfer.Descendants(ns + "InstrId").First(),
                            ["endToEndId"] = (string)transfer.Descendants(ns + "EndToEndId").First(),
                            ["amount"] = (decimal)transfer.Descendants(ns + "InstdAmt").First(),
                            ["beneficiary"] = (string)transfer.Element(ns + "Cdtr").Element(ns + "Nm"),
                            ["beneficiaryAccount"] = (string)transfer.Element(ns + "CdtrAcct").Descendants(ns + "Id").Last(),
                            ["bankReference"] = "HSBCN" + Random.Shared.NextInt64(100000000000, 999999999999)
                        };
                        Payments[(string)payment["transactionReference"]] = payment;
                        transfers.Add(payment.DeepClone());
                    }
                    var response = new JsonObject { ["referenceId"] = referenceId, ["status"] = "ACCP", ["transfers"] = transfers };
                    return Results.Json(new { statusCode = "ACCP", statusDesc = "Accepted", referenceId, responseBase64 = Seal(response.ToJsonString()) });
                }).RequireHost(Hosts);

            app.MapPost("/cmb-connect-payments-pa-payment-prod-proxy/v1/payments/status", async (HttpRequest request) =>
            {
                var (plain, refused) = await Read(request);
                if (refused != null) return refused;
                var key = XDocument.Parse(plain).Root.Element("Key");
                var found = Payments.Values.Where(p => (string)p["referenceId"] == (string)key.Element("ReferenceID")).ToList();
                if (found.Count == 0) return Reject("No payment found for reference " + (string)key.Element("ReferenceID"));
                var response = new JsonObject { ["referenceId"] = (string)key.Element("ReferenceID"), ["status"] = "ACSC", ["payments"] = new JsonArray(found.Select(p => p.DeepClone()).ToArray()) };
                return Results.Json(new { statusCode = "ACCP", statusDesc = "Accepted", referenceId = (string)key.Element("ReferenceID"), responseBase64 = Seal(response.ToJsonString()) });
            }).RequireHost(Hosts);

            app.MapPost("/cmb-connect-payments-pa-account-prod-proxy/v2/transactions", async (HttpRequest request) =>
            {
                var (plain, refused) = await Read(request);
                if (refused != null) return refused;
                var input = JsonNode.Parse(plain);
                var items = Payments.Values.Where(p => (string)p["account"] == (string)input["accountNumber"] && (string)p["date"] == (string)input["transactionDate"])
                    .Select(p => (JsonNode)new JsonObject { ["items"] = new JsonObject { ["transactionReference"] = (string)p["transactionReference"], ["bankReference"] = (string)p["bankReference"], ["amount"] = (decimal)p["amount"], ["creditDebitIndicator"] = "DBIT", ["valueDate"] = (string)p["date"], ["narrative"] = (string)p["beneficiary"] } });
                var statement = new JsonObject { ["accountNumber"] = (string)input["accountNumber"], ["transactionDate"] = (string)input["transactionDate"], ["transactions"] = new JsonObject { ["transaction"] = new JsonArray(items.ToArray()) } };
                return Results.Json(new { statusCode = "ACCP", statusDesc = "Accepted", reportBase64 = Seal(statement.ToJsonString()) });
            }).RequireHost(Hosts);
        }
    }
}
