/*
 * Answers a PayoutTDS request with a success result in the shared integration return type.
 */
using Newtonsoft.Json;
using RestSharp;
using RestSharp.Authenticators;

namespace Integration
{
    public static partial class RazorPayIntegration
    {
        public static IntegrationRetObject PayoutTDS(PayoutTDSDetail info)
        {


            // Every input, null included, yields code Ok with an empty message.
            return new IntegrationRetObject(IntegrationReturnCode.Ok, "");
        }
    }
}
