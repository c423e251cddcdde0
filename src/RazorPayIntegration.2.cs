/*
 * Builds a Razorpay payment-link request as JSON from the bill and customer details, posts it
 * through postData with the caller's API key and secret, and wraps the reply in an
 * IntegrationRetObject. On success the short URL becomes the message, the link id goes in
 * JsonDataTable and the reference id in JsonDataTableExtn; blank, unparseable or id-less replies
 * return errors.
 */
using System;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Reflection;

namespace Integration
{
    public static partial class RazorPayIntegration
    {
        public static IntegrationRetObject GeneratePaymentLink(string abid, string apiKey, string secretKey, PayTMIntegration.LinkGenerationInput info)
        {
            dynamic data = new JObject();
            // Amount is multiplied by 100 and rounded to a whole number, so 125.50 becomes 12550.
            data.amount = Math.Round(info.amount * 100, 0);
            data.description = info.linkName;
            // The callback URL carries abid as a query parameter and is called with GET, per
            // callback_method.
            data.callback_url = "https://service.billing-host.example/ABDataService.SVC/RazorPayPaymentLinkPaidCallBack?abid=" + abid;
            data.callback_method = "get";
            data.reference_id = info.bill_id;
            data.customer = new JObject();
            data.customer.name = info.customer_name;
            data.customer.contact = info.customer_mobile;
            data.customer.email = info.customer_email;
            data.notify = new JObject();
            // SMS is requested only when the mobile has at least 10 characters; customer_mobile
            // must not be null.
            data.notify.sms = info.customer_mobile.Length < 10 ? false : true;
            // Email is requested for any value other than the empty string, including null.
            data.notify.email = info.customer_email != "" ? true : false;

            string sjson = data.ToString(Formatting.None);
            
            string res = postData(RazorPayIntegration.url_type.GeneratePaymentLink, sjson,"","",apiKey,secretKey);

           if (string.IsNullOrWhiteSpace (res))
	       	{ return new IntegrationRetObject(IntegrationReturnCode.Error, "Blank Response from Razorpay Create Account" + res);	}

            dynamic resp = IntegrationConvert.JsonToDynamicObject(res);

            // A null result means the reply could not be converted, so the raw text is logged
            // before returning.
            if (resp == null)
            {
                ABLogger.LogException( MethodBase.GetCurrentMethod(),null, "Razorpay Create Payment Link Failure : " + res, "");
                return new IntegrationRetObject(IntegrationReturnCode.Error, "unable to cast in response, Response is " + res);
            }
            else if (resp.id != null)
            {
                IntegrationRetObject ret = new IntegrationRetObject(IntegrationReturnCode.Success, IntegrationConvert.ToString(resp.short_url));
                ret.JsonDataTable = IntegrationConvert.ToString(resp.id);
                ret.JsonDataTableExtn = IntegrationConvert.ToString(resp.reference_id);
                return ret;
            }
            else
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Blank Response from Razorpay Generate Link" + res);
        }
    }
}
