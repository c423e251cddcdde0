/*
 * Creates a Razorpay contact: the contact details are turned into a compact JSON object, posted
 * through postData, and the reply is parsed. The call returns a success result carrying the new
 * contact id, or an error result describing a blank, unparsable or id-less reply.
 */
using Newtonsoft.Json;
using RestSharp;
using System.Data.SqlClient;
using System.Linq;
using System.Net.Http;
using System.Web;

namespace Integration
{
    public static partial class RazorPayIntegration
    {
        public static IntegrationRetObject CreateContact(ContactDetail info)
        {
            dynamic mydata = new Newtonsoft.Json.Linq.JObject();
            mydata.name = info.name;
            mydata.email = info.email;
            mydata.contact = info.phone;
            // The GetHashCode value is read as a ContactType, so the JSON carries that member's
            // name; a value with no matching member is sent as its digits.
            mydata.type = ((ContactType)info.type.GetHashCode()).ToString();
            mydata.reference_id = info.reference_id;

            string mydata2 = mydata.ToString(Newtonsoft.Json.Formatting.None);
            string ret = postData(url_type.CreateContact, mydata2, "", "", "", "");
            if (string.IsNullOrWhiteSpace(ret))
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Blank Response from Razorpay Create Fund Account");

            var retObj = IntegrationConvert.JsonToDynamicObject(ret);

            if (retObj == null)
            {
                ABLogger.LogException(System.Reflection.MethodBase.GetCurrentMethod(), null, "Razorpay Create Fund Account Failure : " + ret, "");
                return new IntegrationRetObject(IntegrationReturnCode.Error, "unable to cast in response, Response is " + ret);

            }
            else
            {
                // A reply that parses but has an empty id counts as a failure, and its errors
                // field goes into the message.
                if (IntegrationConvert.ToString(retObj.id) == "")
                {
                    ABLogger.LogException(System.Reflection.MethodBase.GetCurrentMethod(), null, "Razorpay Create Fund Account Failure : " + ret, "");
                    return new IntegrationRetObject(IntegrationReturnCode.Error, "Error: " + retObj.errors);
                }
            }

            // On success the result's message holds the contact id rather than prose.
            return new IntegrationRetObject(IntegrationReturnCode.Success, IntegrationConvert.ToString(retObj.id));
        }
    }



}
