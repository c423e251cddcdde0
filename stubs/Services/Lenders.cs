// Stand-in for the consumer-loan lenders: Azure AD client-credentials sign-in
// (login.microsoftonline.com) and Bajaj Finance's delivery orders and document upload
// (prodapitm.bajajfinserv.in, bfl-api-dev.azure-api.net); HDB Finance (api.lender.example,
// uat.lender.example); IDFC First's partner-dealer service (prod.appapi.idfcfirstbank.com:65515).
// Deals are put in by the tests; uploads are held for them to read.
using System.Collections.Concurrent;
using System.Text.Json.Nodes;

namespace StandIn
{
    public static class Lenders
    {
        static readonly ConcurrentDictionary<string, string> AzureClients = new();
        static readonly ConcurrentDictionary<string, bool> AzureTokens = new();
        static readonly ConcurrentDictionary<string, JsonObject> BajajDeals = new();
        static readonly ConcurrentDictionary<string, string> HdbClients = new();
        static readonly ConcurrentDictionary<string, bool> HdbTokens = new();
        static readonly ConcurrentDictionary<string, JsonObject> HdbDeals = new();
        static readonly ConcurrentDictionary<string, string> HdbFiles = new();
        static readonly ConcurrentDictionary<string, string> IdfcUsers = new();
        static readonly ConcurrentDictionary<string, JsonObject> IdfcDeals = new();
        static readonly JsonArray Held = new();
        static string bajajKey = "";

        static void Hold(string lender, JsonNode what) { lock (Held) Held.Add(new JsonObject { ["lender"] = lender, ["data"] = what }); }

        static async Task<JsonObject> Body(HttpRequest request) => (await Shared.ReadJson(request)) as JsonObject ?? new JsonObject();

        public static void Map(WebApplication app)
        {
            app.MapPost("/_stand-in/lenders/{lender}/{kind}/{id}", async (string lender, string kind, string id, HttpRequest request) =>
            {
                var body = await Body(request);
                switch (lender + "/" + kind)
                {
                    case "azure/clients": AzureClients[id] = (string)body["client_secret"]; break;
                    case "bajaj/deals": BajajDeals[id] = body; bajajKey = (string)body["subscription_key"] ?? bajajKey; break;
                    case "hdb/clients": HdbClients[id] = (string)body["client_secret"]; break;
                    case "hdb/deals": HdbDeals[id] = body; break;
                    case "idfc/users": IdfcUsers[id] = (string)body["password"]; break;
                    case "idfc/deals": IdfcDeals[id] = body; break;
                    default: return Results.NotFound();
                }
                return Results.Ok();
            });
            app.MapGet("/_stand-in/lenders/held", () => { lock (Held) return Results.Content(Held.ToJsonString(), "application/json"); });

            MapBajaj(app);
            MapHdb(app);
            MapIdfc(app);
        }

        static void MapBajaj(WebApplication app)
        {
            // The {tenant} segment is ignored, so any tenant name signs in the clients that were
            // put in, whereas Azure AD checks the client against the tenant named in the path.
            app.MapPost("/{tenant}/oauth2/token", async (HttpRequest request) =>
            {
                if (!request.HasFormContentType)
                    return Results.Json(new { error = "invalid_request", error_description = "AADSTS900144: The request body must contain the following parameter: 'grant_type'." }, statusCode: 400);
                var form = await request.ReadFormAsync();
                if (form["grant_type"] != "client_credentials")
                    return Results.Json(new { error = "invalid_request", error_description = "AADSTS900144: The request body must contain the following parameter: 'grant_type'." }, statusCode: 400);
                if (!AzureClients.TryGetValue(form["client_id"].ToString(), out var secret) || secret != form["client_secret"])
                    return Results.Json(new { error = "invalid_client", error_description = "AADSTS7000215: Invalid client secret provided." }, statusCode: 401);
                // Azure AD returns a signed JWT that expires, but this returns an opaque id that
                // stays in AzureTokens for as long as the process runs, so it never expires
                // whatever expires_in says.
                string token = Guid.NewGuid().ToString("N");
                AzureTokens[token] = true;
                return Results.Json(new { token_type = "Bearer", expires_in = "3599", resource = form["resource"].ToString(), access_token = token });
            }).RequireHost("login.microsoftonline.com");

            string[] hosts = { "prodapitm.bajajfinserv.in", "bfl-api-dev.azure-api.net" };
            Func<HttpRequest, IResult> refused = request =>
            {
                string header = request.Headers.Authorization.ToString();
                if (request.Headers["Ocp-Apim-Subscription-Key"] != bajajKey)
                    return Results.Json(new { statusCode = 401, message = "Access denied due to invalid subscription key." }, statusCode: 401);
                if (!header.StartsWith("Bearer ") || !AzureTokens.ContainsKey(header.Substring(7)))
                    return Results.Json(new { statusCode = 401, message = "Unauthorized. Access token is missing or invalid." }, statusCode: 401);
                return null;
            };

            app.MapGet("/POSReinventDOVSWS/DODetails", (HttpRequest request) =>
            {
                var denied = refused(request);
                if (denied != null) return denied;
                if (!BajajDeals.TryGetValue(request.Query["dealId"].ToString(), out var deal) || (string)deal["partner"] != request.Query["partner"])
                    return Results.Json(new { ResponseCode = "01", ResponseMessage = "No DO details found for deal " + request.Query["dealId"] });
                return Results.Content(new JsonObject { ["ResponseCode"] = "00", ["ResponseMessage"] = "Success", ["DoDetails"] = deal["DoDetails"].DeepClone() }.ToJsonString(), "application/json");
            }).RequireHost(hosts);

            app.MapPost("/POSISDDocsUploadWS/SubmitDocument", async (HttpRequest request) =>
            {
                var denied = refused(request);
                if (denied != null) return denied;
                var body = await Body(request);
                if (!BajajDeals.ContainsKey((string)body["id"] ?? ""))
                    return Results.Json(new { ResponseCode = "02", ResponseMessage = "Invalid deal id" });
                if (!(body["files"] is JsonArray files) || files.Count == 0)
                    return Results.Json(new { ResponseCode = "03", ResponseMessage = "No documents attached" });
                Hold("bajaj", body.DeepClone());
                return Results.Json(new { ResponseCode = "00", ResponseMessage = files.Count + " documents received" });
            }).RequireHost(hosts);
        }

        static void MapHdb(WebApplication app)
        {
            string[] hosts = { "api.lender.example", "uat.lender.example" };
            Func<HttpRequest, bool> signedIn = request =>
            {
                string header = request.Headers.Authorization.ToString();
                return header.StartsWith("Bearer ") && HdbTokens.ContainsKey(header.Substring(7));
            };

            // Production paths on api.lender.example, UAT paths on uat.lender.example.
            void Map(string production, string uat, Delegate handler)
            {
                app.MapPost(production, handler).RequireHost(hosts[0]);
                app.MapPost(uat, handler).RequireHost(hosts[1]);
            }

            Map("/uam-hdb/authenticate-client", "/uam-api/authenticate-client", async (HttpRequest request) =>
            {
                var body = await Body(request);
                if (!HdbClients.TryGetValue((string)body["sClientIdentifier"] ?? "", out var secret) || secret != (string)body["sClientSecret"])
                    return Results.Json(new { oStatus = new { iStatus = 401, sStatus = "FAILURE", sMessage = "Invalid client identifier or secret" } });
                string token = Guid.NewGuid().ToString("N");
                HdbTokens[token] = true;
                return Results.Json(new { oStatus = new { iStatus = 200, sStatus = "SUCCESS" }, oBody = new { payLoad = new { oauthToken = new { access_token = token, token_type = "bearer", expires_in = 3600 } } } });
            });

            Map("/gonogo/do-validation/pos/get-do-info", "/gonogo-api/do-validation/pos/get-do-info", async (HttpRequest request) =>
            {
                if (!signedIn(request) || request.Headers["sToken"] != request.Headers.Authorization.ToString().Substring(7))
                    return Results.Json(new { statusCode = 401, message = "Invalid token" });
                var body = await Body(request);
                if (!HdbDeals.TryGetValue((string)body["headerId"] ?? "", out var deal))
                    return Results.Json(new { statusCode = 404, message = "DO not found" });
                return Results.Content(new JsonObject { ["statusCode"] = 200, ["hdbResponse"] = deal.DeepClone() }.ToJsonString(), "application/json");
            });

            Map("/smart-interface/image-service/file-service", "/smart-interface/100/file-service", async (HttpRequest request) =>
            {
                if (!signedIn(request)) return Results.Json(new { statusCode = 401, message = "Invalid token" });
                var body = await Body(request);
                if (string.IsNullOrWhiteSpace((string)body["fileData"]) || !HdbDeals.ContainsKey((string)body["referenceId"] ?? ""))
                    return Results.Json(new { statusCode = 400, message = "referenceId or fileData invalid" });
                string url = "https://" + request.Host.Host + "/files/" + Guid.NewGuid().ToString("N") + "/" + (string)body["filename"];
                HdbFiles[url] = (string)body["fileData"];
                return Results.Json(new { statusCode = 200, payload = new { url } });
            });

            app.MapPost("/hubx/invoice-push", async (HttpRequest request) =>
            {
                if (!signedIn(request)) return Results.Json(new { iStatusCode = 401, sMessage = "Invalid token" });
                var body = await Body(request);
                var data = body["oData"];
                var images = data?["oAdditionalData"]?["aInvoiceImages"] as JsonArray;
                if (images == null || images.Count == 0 || images.Any(i => !HdbFiles.ContainsKey((string)i ?? "")))
                    return Results.Json(new { iStatusCode = 400, sMessage = "Invoice image not found" });
                body["host"] = request.Host.Host;
                Hold("hdb", body.DeepClone());
                return Results.Json(new { iStatusCode = 200, sAcknowledgementId = "ACK" + Random.Shared.NextInt64(100000000, 999999999) });
            }).RequireHost(hosts);
        }

        static void MapIdfc(WebApplication app)
        {
            app.MapPost("/api/1.0/exp/idfc/inbound", async (HttpRequest request) =>
            {
                var credentials = Shared.BasicCredentials(request);
                if (credentials == null || !IdfcUsers.TryGetValue(credentials.Value.user, out var password) || password != credentials.Value.password)
                    return Results.Json(new { status = new { responseCode = "401", responseMessage = "Unauthorized" } }, statusCode: 401);
                var body = await Body(request);
                if (!IdfcDeals.TryGetValue((string)body["DO_No"] ?? "", out var deal) || (string)deal["loanDetails"]?["DealerName"] != (string)body["DealerName"])
                    return Results.Json(new { status = new { responseCode = "404", responseMessage = "DO not found", errors = new[] { new { errorCode = "E404", errorDescription = "No DO for this dealer" } } } });
                switch (request.Headers["svc_name"].ToString())
                {
                    case "PartnerDealer":
                        var reply = deal.DeepClone().AsObject();
                        reply["status"] = new JsonObject { ["responseCode"] = "200", ["responseMessage"] = "Success" };
                        return Results.Content(reply.ToJsonString(), "application/json");
                    case "PARTNERDEALERCONFIRMATION":
                        string recordId = "REC" + Random.Shared.NextInt64(100000, 999999);
                        Hold("idfc", new JsonObject { ["DO_No"] = (string)body["DO_No"], ["recordId"] = recordId });
                        return Results.Json(new { status = new { responseCode = "200", responseMessage = "Confirmed", recordId } });
                }
                return Results.Json(new { status = new { responseCode = "400", responseMessage = "Unknown svc_name" } });
            }).RequireHost("prod.appapi.idfcfirstbank.com");
        }
    }
}
