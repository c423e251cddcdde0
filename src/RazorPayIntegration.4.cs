/*
 * Builds a Razorpay account-creation request from an AccountsDetail, posts it as compact JSON and
 * turns the reply into an IntegrationRetObject. A reply only counts as success when it parses and
 * its status is "created", in which case the returned object carries the new account id; every
 * other outcome yields an Error code with a message.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Xml;

using RestSharp;
using Newtonsoft.Json;
using System.Net.Http;
using Newtonsoft.Json.Linq;

namespace Integration
{
    public static partial class RazorPayIntegration
    {
        /// <summary>
        /// Returns Success with the Razorpay account id as its text, or Error with a message drawn
        /// from the reply.
        /// </summary>
        public static IntegrationRetObject
            CreateAccount(AccountsDetail info)
        {
            dynamic param = new JObject();

            param.email = info.email;
            param.phone = info.phone;
            param.legal_business_name = info.legal_business_name;
            // The customer-facing name reuses the legal business name, so both fields always
            // match.
            param.customer_facing_business_name = info.legal_business_name;
            param.business_type = info.business_type;
            param.reference_id = "";
            param.profile = new JObject();
            param.profile.category = info.category;
            param.profile.subcategory = info.subcategory;
            param.profile.addresses = new JObject();
            param.profile.addresses.registered = new JObject();
            param.profile.addresses.registered.street1 = info.street1;
            param.profile.addresses.registered.street2 = info.street2;
            param.profile.addresses.registered.city = info.city;
            param.profile.addresses.registered.state = info.state;
            param.profile.addresses.registered.postal_code = info.postal_code;
            param.profile.addresses.registered.country = info.country;
            // The operation address is filled from the same fields as the registered address, so
            // the two are always identical.
            param.profile.addresses.operation = new JObject();
            param.profile.addresses.operation.street1 = info.street1;
            param.profile.addresses.operation.street2 = info.street2;
            param.profile.addresses.operation.city = info.city;
            param.profile.addresses.operation.state = info.state;
            param.profile.addresses.operation.postal_code = info.postal_code;
            param.profile.addresses.operation.country = info.country;
            param.profile.description = info.description;
            // The legal_info block is sent only when pan differs from the empty string; a null pan
            // also passes this test, and gst and cin are copied as they are.
            if (info.pan != "")
            {
                param.legal_info = new JObject();
                param.legal_info.pan = info.pan;
                param.legal_info.gst = info.gst;
                param.legal_info.cin = info.cin;
            }

            // Formatting.None serialises the request without indentation or line breaks.
            String data = param.ToString(Newtonsoft.Json.Formatting.None);

            var returnJson = postData(url_type.CreateAccount, data, "", "", "", "");

            // An empty or whitespace-only reply returns Error without being logged.
            if (string.IsNullOrWhiteSpace(returnJson))
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Blank Response from Razorpay Create Account");

            var vBoundObject = IntegrationConvert.JsonToDynamicObject(returnJson);

            // A null result means the reply could not be turned into an object, so the raw reply
            // is logged and quoted in the message.
            if (vBoundObject == null)
            {
                ABLogger.LogException(System.Reflection.MethodInfo.GetCurrentMethod(), null, "Razorpay Create Account Failure : " + returnJson, "");
                return new IntegrationRetObject(IntegrationReturnCode.Error, "unable to cast in response, Response is " + returnJson);
            }
            else if (vBoundObject.status != "created")
            {
                ABLogger.LogException(System.Reflection.MethodInfo.GetCurrentMethod(), null, "Razorpay Create Account Failure : " + returnJson, "");
                // The error message prefers the errors field, then description, and falls back to
                // the whole raw reply.
                if (vBoundObject.errors != null)
                    return new IntegrationRetObject(IntegrationReturnCode.Error, "Error: " + vBoundObject.errors);
                else if (vBoundObject.description != null)
                    return new IntegrationRetObject(IntegrationReturnCode.Error, "Error: " + vBoundObject.description);
                else
                    return new IntegrationRetObject(IntegrationReturnCode.Error, "Error: " + returnJson);
            }

            IntegrationRetObject retObj = new IntegrationRetObject(IntegrationReturnCode.Success, IntegrationConvert.ToString(vBoundObject.id));

            return retObj;
        }
    }
}
