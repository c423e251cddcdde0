/*
 * Builds a stakeholder JSON body from a StakeholderDetail, posts it for the given account through
 * postData, and turns the reply into an IntegrationRetObject. The result is Success carrying the
 * returned id, or Error carrying a message.
 */
using System.Linq;
using System.Net.Http;

using System.Net.Http.Headers;
using System.Security.Cryptography;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


namespace Integration
{
    public static partial class RazorPayIntegration
    {
        public static IntegrationRetObject CreateStakeholder(StakeholderDetail info, string account_id)
        {
            dynamic kycObj = new JObject();

            kycObj.name = info.name;
            kycObj.email = info.email;
            kycObj.relationship = new JObject();
            // Every stakeholder created here is marked as an executive, whatever the input holds.
            kycObj.relationship.executive = true;
            kycObj.phone = new JObject();
            kycObj.phone.primary = info.phone;
            // The same number fills both phone slots, so no separate secondary number is sent.
            kycObj.phone.secondary = info.phone;
            kycObj.kyc = new JObject();
            kycObj.kyc.pan = info.pan;

            // The JSON is serialised compactly before posting.
            string kycData = kycObj.ToString(Formatting.None);
            string retData = postData(url_type.CreateStakeholder, kycData, account_id, "", "", "");
            // A blank reply is caught here, before any parse is attempted.
            if (string.IsNullOrWhiteSpace(retData))
            {
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Blank Response from Razorpay Create Stakeholder");
            }

            dynamic retObj = IntegrationConvert.JsonToDynamicObject(retData);
            if (retObj == null)
            {
                ABLogger.LogException(System.Reflection.MethodBase.GetCurrentMethod(), null, "Razorpay Create Stakeholder Failure : " + retData, "");
                return new IntegrationRetObject(IntegrationReturnCode.Error, "unable to cast in response, Response is " + retData);
            }

            // A reply that parses but has no id counts as a failure. Its description is returned
            // when present, otherwise the raw reply.
            if (retObj.id == null)
            {
                ABLogger.LogException(System.Reflection.MethodBase.GetCurrentMethod(), null, "Razorpay Create Stakeholder Failure : " + retData, "");
                if (retObj.description != null)
                    return new IntegrationRetObject(IntegrationReturnCode.Error, IntegrationConvert.ToString(retObj.description));
                else
                    return new IntegrationRetObject(IntegrationReturnCode.Error, retData);
            }

            // On success the message field holds the new stakeholder id as a string.
            return new IntegrationRetObject(IntegrationReturnCode.Success, IntegrationConvert.ToString(retObj.id));
        }
    }
}
