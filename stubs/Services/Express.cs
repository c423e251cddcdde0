// Stand-in for ExpressTDS (ab-app.expresstds.com) and ExpressGST (ab-app.expressgst.com): sign-up
// with an OTP, login, and then TDS deductors, deductees, returns, transactions and challans, or GST
// portal captcha, company creation and book uploads. Each host keeps its own accounts.
using System.Collections.Concurrent;
using System.Text.Json.Nodes;

namespace StandIn
{
    public static class Express
    {
        const string Tds = "ab-app.expresstds.com", Gst = "ab-app.expressgst.com";

        class Site
        {
            public ConcurrentDictionary<string, JsonObject> Accounts = new();
            public ConcurrentDictionary<string, JsonObject> Otps = new();
            public ConcurrentDictionary<string, string> Tokens = new();
        }

        static readonly ConcurrentDictionary<string, Site> Sites = new() { [Tds] = new Site(), [Gst] = new Site() };
        static readonly ConcurrentDictionary<string, JsonObject> Deductors = new();
        static readonly ConcurrentDictionary<string, JsonObject> Captchas = new();
        static readonly ConcurrentDictionary<string, JsonObject> Companies = new();
        static int lastId = 1000;

        static string NextId() => Interlocked.Increment(ref lastId).ToString();
        static IResult Ok(JsonObject data) => Results.Content(new JsonObject { ["status"] = 1, ["message"] = "Success", ["data"] = data }.ToJsonString(), "application/json");
        static IResult Fail(string field, string error) => Results.Content(new JsonObject { ["status"] = 0, ["message"] = error, ["errors"] = new JsonObject { [field] = new JsonArray(error) } }.ToJsonString(), "application/json");

        /// <summary>The mobile number of the account whose bearer token came with the request, or null.</summary>
        static string Account(HttpRequest request)
        {
            string header = request.Headers.Authorization.ToString();
            return header.StartsWith("Bearer ") && Sites[request.Host.Host].Tokens.TryGetValue(header.Substring(7), out var mobile) ? mobile : null;
        }

        static string NewToken(Site site, string mobile)
        {
            string token = Guid.NewGuid().ToString("N");
            site.Tokens[token] = mobile;
            return token;
        }

        public static void Map(WebApplication app)
        {
            MapAuth(app);
            MapTds(app);
            MapGst(app);
        }

        static void MapAuth(WebApplication app)
        {
            // Control: the OTP a sign-up was sent (as the user would read it off the SMS).
            app.MapGet("/_stand-in/express/{host}/otp/{id}", (string host, string id) =>
                Sites.TryGetValue(host, out var site) && site.Otps.TryGetValue(id, out var otp) ? Results.Content((string)otp["otp"]) : Results.NotFound());

            app.MapPost("/api/v1/auth/send-otp-signup", async (HttpRequest request) =>
            {
                var site = Sites[request.Host.Host];
                var body = await Shared.ReadJson(request);
                string mobile = (string)body?["mobile_no"];
                if (string.IsNullOrWhiteSpace(mobile) || string.IsNullOrWhiteSpace((string)body["email"]))
                    return Fail("mobile_no", "The mobile no and email fields are required.");
                if (site.Accounts.ContainsKey(mobile))
                    return Fail("mobile_no", "The mobile no has already been taken.");
                string id = Guid.NewGuid().ToString();
                site.Otps[id] = new JsonObject { ["mobile_no"] = mobile, ["otp"] = Random.Shared.Next(100000, 999999).ToString(), ["verified"] = false };
                return Ok(new JsonObject { ["otp_verification_id"] = id });
            }).RequireHost(Tds, Gst);

            app.MapPost("/api/v1/auth/verify-otp", async (HttpRequest request) =>
            {
                var site = Sites[request.Host.Host];
                var body = await Shared.ReadJson(request);
                if (!site.Otps.TryGetValue((string)body?["otp_verification_id"] ?? "", out var otp) || (string)otp["mobile_no"] != (string)body["mobile_no"] || (string)otp["otp"] != (string)body["otp"])
                    return Fail("otp", "The OTP entered is invalid.");
                otp["verified"] = true;
                return Ok(new JsonObject { ["otp_verification_id"] = (string)body["otp_verification_id"] });
            }).RequireHost(Tds, Gst);

            app.MapPost("/api/v1/auth/signup", async (HttpRequest request) =>
            {
                var site = Sites[request.Host.Host];
                var body = await Shared.ReadJson(request);
                if (!site.Otps.TryGetValue((string)body?["otp_verification_id"] ?? "", out var otp) || !(bool)otp["verified"] || (string)otp["mobile_no"] != (string)body["mobile_no"])
                    return Fail("otp_verification_id", "The OTP has not been verified.");
                if (string.IsNullOrWhiteSpace((string)body["password"]) || (string)body["password"] != (string)body["password_confirmation"])
                    return Fail("password", "The password confirmation does not match.");
                string mobile = (string)body["mobile_no"];
                if (!site.Accounts.TryAdd(mobile, new JsonObject { ["password"] = (string)body["password"], ["full_name"] = (string)body["full_name"], ["organization_name"] = (string)body["organization_name"] }))
                    return Fail("mobile_no", "The mobile no has already been taken.");
                site.Otps.TryRemove((string)body["otp_verification_id"], out _);
                return Ok(new JsonObject { ["token"] = NewToken(site, mobile) });
            }).RequireHost(Tds, Gst);

            app.MapPost("/api/v1/auth/login", async (HttpRequest request) =>
            {
                var site = Sites[request.Host.Host];
                var body = await Shared.ReadJson(request);
                string mobile = (string)body?["mobile_no"] ?? "";
                if (!site.Accounts.TryGetValue(mobile, out var account) || (string)account["password"] != (string)body["password"])
                    return Fail("mobile_no", "These credentials do not match our records.");
                return Ok(new JsonObject { ["token"] = NewToken(site, mobile) });
            }).RequireHost(Tds, Gst);
        }

        static void MapTds(WebApplication app)
        {
            // Control: a deductor the account holds (by TAN), its imported challans; and what it holds now.
            app.MapPost("/_stand-in/expresstds/deductors", async (HttpRequest request) =>
            {
                var body = (await Shared.ReadJson(request)).AsObject();
                string id = NextId();
                Deductors[id] = new JsonObject { ["deductor_id"] = id, ["tan"] = (string)body["tan"], ["name"] = (string)body["name"], ["challans"] = body["challans"]?.DeepClone() ?? new JsonArray(), ["deductees"] = new JsonArray(), ["returns"] = new JsonArray(), ["transactions"] = new JsonArray() };
                return Results.Content(id);
            });
            app.MapGet("/_stand-in/expresstds/deductors/{id}", (string id) =>
                Deductors.TryGetValue(id, out var d) ? Results.Content(d.ToJsonString(), "application/json") : Results.NotFound());

            app.MapGet("/api/v1/deductor/id-by-tan", (HttpRequest request) =>
            {
                if (Account(request) == null) return Results.Json(new { status = 0, message = "Unauthenticated.", errors = "Unauthenticated." }, statusCode: 401);
                // Deductors are shared by all accounts here, so any signed-in account finds any
                // TAN.
                var deductor = Deductors.Values.FirstOrDefault(d => (string)d["tan"] == request.Query["tan"]);
                return deductor == null ? Fail("tan", "No deductor found for this TAN.") : Ok(new JsonObject { ["deductor_id"] = (string)deductor["deductor_id"] });
            }).RequireHost(Tds);

            app.MapPost("/api/v1/deductee", async (HttpRequest request) =>
            {
                if (Account(request) == null) return Results.Json(new { status = 0, message = "Unauthenticated." }, statusCode: 401);
                var body = await Shared.ReadJson(request);
                if (!Deductors.TryGetValue((string)body["deductor_id"] ?? "", out var deductor)) return Fail("deductor_id", "The selected deductor id is invalid.");
                string pan = (string)body["pan"] ?? "";
                if (!System.Text.RegularExpressions.Regex.IsMatch(pan, "^[A-Z]{5}[0-9]{4}[A-Z]$")) return Fail("pan", "The pan format is invalid.");
                string type = (string)body["deductee_type"];
                if (type != "COMPANY" && type != "OTHER_THAN_COMPANY") return Fail("deductee_type", "The selected deductee type is invalid.");
                string id = NextId();
                lock (deductor) deductor["deductees"].AsArray().Add(new JsonObject { ["deductee_id"] = id, ["deductee_name"] = (string)body["deductee_name"], ["pan"] = pan, ["deductee_type"] = type });
                return Ok(new JsonObject { ["deductee_id"] = id });
            }).RequireHost(Tds);

            app.MapGet("/api/v1/returns/id", (HttpRequest request) =>
            {
                if (Account(request) == null) return Results.Json(new { status = 0, message = "Unauthenticated." }, statusCode: 401);
                var found = FindReturn(request.Query["deductor_id"], request.Query["financial_year"], request.Query["quarter"], request.Query["form_type"]);
                return found == null ? Results.Json(new { status = 0, message = "Return not found." }) : Ok(new JsonObject { ["return_id"] = (string)found["return_id"] });
            }).RequireHost(Tds);

            // With a deductor_id in the address this lists that deductor's returns; otherwise it creates one.
            app.MapPost("/api/v1/returns", async (HttpRequest request) =>
            {
                if (request.Query.ContainsKey("deductor_id"))
                    return Deductors.TryGetValue(request.Query["deductor_id"], out var owner)
                        ? Ok(new JsonObject { ["page"] = 1, ["returns"] = owner["returns"].DeepClone() }) : Fail("deductor_id", "The selected deductor id is invalid.");
                if (Account(request) == null) return Results.Json(new { status = 0, message = "Unauthenticated." }, statusCode: 401);
                var body = await Shared.ReadJson(request);
                if (!Deductors.TryGetValue((string)body["deductor_id"] ?? "", out var deductor)) return Results.Json(new { status = 0, message = "The selected deductor id is invalid." });
                if (FindReturn((string)body["deductor_id"], (string)body["year"], (string)body["quarter"], (string)body["form_type"]) != null)
                    return Results.Json(new { status = 0, message = "The return already exists." });
                string id = NextId();
                lock (deductor) deductor["returns"].AsArray().Add(new JsonObject { ["return_id"] = id, ["year"] = (string)body["year"], ["quarter"] = (string)body["quarter"], ["form_type"] = (string)body["form_type"], ["return_type"] = (string)body["return_type"] });
                return Ok(new JsonObject { ["return_id"] = id });
            }).RequireHost(Tds);

            app.MapPost("/api/v1/transaction", async (HttpRequest request) =>
            {
                if (Account(request) == null) return Results.Json(new { status = 0, message = "Unauthenticated." }, statusCode: 401);
                var body = (await Shared.ReadJson(request)).AsObject();
                if (!Deductors.TryGetValue((string)body["deductor_id"] ?? "", out var deductor)) return Fail("deductor_id", "The selected deductor id is invalid.");
                if (!deductor["deductees"].AsArray().Any(d => (string)d["deductee_id"] == (string)body["deductee_id"])) return Fail("deductee_id", "The selected deductee id is invalid.");
                if (!deductor["returns"].AsArray().Any(r => (string)r["return_id"] == (string)body["return_id"])) return Fail("return_id", "The selected return id is invalid.");
                if (!DateTime.TryParse((string)body["payment_date"], out _) || !DateTime.TryParse((string)body["deduction_date"], out _)) return Fail("payment_date", "The payment date is not a valid date.");
                var transaction = body.DeepClone().AsObject();
                transaction["transaction_id"] = NextId();
                lock (deductor) deductor["transactions"].AsArray().Add(transaction);
                return Ok(new JsonObject { ["transaction_id"] = (string)transaction["transaction_id"] });
            }).RequireHost(Tds);

            // This route checks no bearer token, unlike the authenticated routes above it, so the
            // challans are returned to anyone who gives a known deductor_id.
            app.MapPost("/api/v1/challan/govt-portal/imported-challans", (HttpRequest request) =>
                Deductors.TryGetValue(request.Query["deductor_id"].ToString(), out var deductor)
                    ? Ok(new JsonObject { ["challans"] = deductor["challans"].DeepClone() }) : Fail("deductor_id", "The selected deductor id is invalid.")).RequireHost(Tds);
        }

        static JsonObject FindReturn(string deductor_id, string year, string quarter, string form_type) =>
            Deductors.TryGetValue(deductor_id ?? "", out var deductor)
                ? deductor["returns"].AsArray().Select(r => r.AsObject()).FirstOrDefault(r => (string)r["year"] == year && (string)r["quarter"] == quarter && (string)r["form_type"] == form_type)
                : null;

        static void MapGst(WebApplication app)
        {
            app.MapGet("/_stand-in/expressgst/captcha/{gpc_id}", (string gpc_id) =>
                Captchas.TryGetValue(gpc_id, out var c) ? Results.Content((string)c["text"]) : Results.NotFound());
            app.MapGet("/_stand-in/expressgst/companies/{id}", (string id) =>
                Companies.TryGetValue(id, out var c) ? Results.Content(c.ToJsonString(), "application/json") : Results.NotFound());

            app.MapGet("/api/v1/gstportal/captcha", (HttpRequest request) =>
            {
                if (Account(request) == null) return Results.Json(new { status = 0, message = "Unauthenticated." }, statusCode: 401);
                string gpc_id = Guid.NewGuid().ToString("N");
                string text = Random.Shared.Next(100000, 999999).ToString();
                Captchas[gpc_id] = new JsonObject { ["text"] = text };
                string svg = "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"120\" height=\"40\"><text x=\"10\" y=\"28\" font-size=\"24\">" + text + "</text></svg>";
                return Ok(new JsonObject { ["gpc_id"] = gpc_id, ["captcha_image"] = "data:image/svg+xml;base64," + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(svg)) });
            }).RequireHost(Gst);

            app.MapPost("/api/v1/company", async (HttpRequest request) =>
            {
                string mobile = Account(request);
                if (mobile == null) return Results.Json(new { status = 0, message = "Unauthenticated." }, statusCode: 401);
                var body = await Shared.ReadJson(request);
                if (!Captchas.TryRemove((string)body?["gpc_id"] ?? "", out var captcha) || (string)captcha["text"] != (string)body["captcha_text"])
                    return Fail("captcha_text", "Invalid captcha text, please try again.");
                if (string.IsNullOrWhiteSpace((string)body["gstportal_username"]) || string.IsNullOrWhiteSpace((string)body["gstportal_password"]))
                    return Fail("gstportal_username", "The GST portal username and password are required.");
                string id = NextId();
                Companies[id] = new JsonObject { ["company_id"] = id, ["owner"] = mobile, ["gstportal_username"] = (string)body["gstportal_username"], ["uploads"] = new JsonArray() };
                return Ok(new JsonObject { ["company_id"] = id });
            }).RequireHost(Gst);

            foreach (var (path, kind) in new[] { ("/api/v1/books/sale/import-books", "GSTR1"), ("/api/v1/gst2a/import-books", "GSTR2") })
                app.MapPost(path, async (HttpRequest request) =>
                {
                    if (Account(request) == null) return Results.Json(new { status = 0, message = "Unauthenticated." }, statusCode: 401);
                    if (!request.HasFormContentType) return Fail("file", "The file field is required.");
                    var form = await request.ReadFormAsync();
                    if (!Companies.TryGetValue(form["company_id"].ToString(), out var company)) return Fail("company_id", "The selected company id is invalid.");
                    var file = form.Files["file"];
                    if (file == null) return Fail("file", "The file field is required.");
                    using var reader = new StreamReader(file.OpenReadStream());
                    string content = await reader.ReadToEndAsync();
                    // The file is stored as text and never parsed, so any content is reported as
                    // imported.
                    lock (company) company["uploads"].AsArray().Add(new JsonObject { ["kind"] = kind, ["year"] = form["year"].ToString(), ["month"] = form["month"].ToString(), ["name"] = file.FileName, ["content"] = content });
                    return Results.Json(new { status = 1, message = "Books imported successfully." });
                }).RequireHost(Gst);
        }
    }
}
