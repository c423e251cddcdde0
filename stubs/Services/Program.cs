// Stand-in for the outside services: answers the library's calls on this machine, each family in its own file.
using System.Net;
using System.Security.Cryptography.X509Certificates;
using Microsoft.AspNetCore.Server.Kestrel.Https;
using StandIn;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.ClearProviders();
var certificate = X509CertificateLoader.LoadPkcs12FromFile(Environment.GetEnvironmentVariable("STAND_IN_PFX"), "stand-in");
builder.WebHost.ConfigureKestrel(options =>
{
    foreach (var port in new[] { 443, 8201, 65515 })
        options.Listen(IPAddress.Loopback, port, listen => listen.UseHttps(new HttpsConnectionAdapterOptions
        {
            ServerCertificate = certificate,
            // Axis asks for the client's certificate; the other services do not look at it.
            ClientCertificateMode = ClientCertificateMode.AllowCertificate,
            ClientCertificateValidation = (presented, chain, errors) => true
        }));
});
var app = builder.Build();
// Addresses such as "https://site//wp-json/..." reach the routes with one slash.
app.Use((context, next) =>
{
    if (context.Request.Path.Value.Contains("//"))
        context.Request.Path = new PathString(System.Text.RegularExpressions.Regex.Replace(context.Request.Path.Value, "/{2,}", "/"));
    return next();
});
app.UseRouting();
app.MapGet("/_stand-in/ready", () => "ready");
WooCommerce.Map(app);
RazorPay.Map(app);
PayTM.Map(app);
Shopify.Map(app);
Vinculum.Map(app);
CashFree.Map(app);
Currency.Map(app);
Google.Map(app);
Meltano.Map(app);
WhatsApp.Map(app);
Express.Map(app);
Lenders.Map(app);
Shopse.Map(app);
PineLabs.Map(app);
OneAssist.Map(app);
Banks.Map(app);
Hsbc.Map(app);
Axis.Map(app);
Amazon.Map(app);
app.Run();
