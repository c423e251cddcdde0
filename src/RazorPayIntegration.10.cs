/*
 * Builds a Razorpay fund-account request as compact JSON from a FundAccountDetail, posts it
 * through postData, and turns the reply into an IntegrationRetObject. Success carries the new
 * account's id, while blank, unparsable or id-less replies become Error results, and the last two
 * are also logged with the raw reply.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography.X509Certificates;
using System.Linq;
using System.Reflection;
using System.Xml;
using Newtonsoft.Json;
using System.Security.Cryptography;
using System.Web;
using System.Web.UI;
using Newtonsoft.Json.Linq;
using System.Net.Security;
using RestSharp;
using System.Security.Cryptography.Pkcs;
using System.Web.Script.Serialization;

namespace Integration
{
    public static partial class RazorPayIntegration
    {

        public static IntegrationRetObject CreateFundAccount(FundAccountDetail info)
        {
            dynamic json = new JObject();

            json.contact_id = info.contact_id;
            // Any account_type other than bank_account is sent as a card, which uses only name and
            // account_no and ignores ifsc.
            if (info.account_type == FundAccountType.bank_account)
            {
                json.account_type = "bank_account";
                json.bank_account = new JObject();
                json.bank_account.name = info.name;
                json.bank_account.ifsc = info.ifsc;
                json.bank_account.account_number = info.account_no;
            }
            else
            {
                json.account_type = "card";
                json.card = new JObject();
                json.card.name = info.name;
                json.card.number = info.account_no;
            }


            // Formatting.None produces single-line JSON with no indentation for the request body.
            string data = json.ToString(Newtonsoft.Json.Formatting.None);

            string retData = postData(url_type.CreateFundAccount, data, "", "", "", "");

            if (String.IsNullOrWhiteSpace(retData))
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Blank Response from Razorpay Create Contact");

            dynamic retchk = IntegrationConvert.JsonToDynamicObject(retData);

            // Parsing can return null for a non-empty reply, so the raw text is kept in both the
            // log and the message.
            if (retchk == null)
            {
                ABLogger.LogException(System.Reflection.MethodBase.GetCurrentMethod(), null, "Razorpay Create Contact Failure : " + retData, "");
                return new IntegrationRetObject(IntegrationReturnCode.Error, "unable to cast in response, Response is " + retData);
            }

            // A parsed reply without an id counts as failure, and its errors field is copied into
            // the message.
            if (IntegrationConvert.ToString(retchk.id) == "")
            {
                ABLogger.LogException(System.Reflection.MethodBase.GetCurrentMethod(), null, "Razorpay Create Contact Failure : " + retData, "");
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Error: " + retchk.errors);
            }

            // The returned id is the only payload a caller receives on success.
            return new IntegrationRetObject(IntegrationReturnCode.Success, IntegrationConvert.ToString(retchk.id));

        }
    }
}
