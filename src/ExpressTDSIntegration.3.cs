/*
 * Registers a new corporate account with the remote service, using an OTP verification id obtained
 * beforehand. The JSON body is posted through postData and the reply becomes an
 * IntegrationRetObject: blank, unparsable or unsuccessful replies give Error results, the last two
 * also logged, while success carries the returned token.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using RestSharp;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;

namespace Integration
{
    public static partial class ExpressTDSIntegration

    {

        private static IntegrationRetObject Signup(ExpressTDSIntegration.IntegrationSetup info, string otp_verification_id, string organization_name)
        {

            // Built as a dynamic JObject so each assigned member becomes a JSON property of the
            // same name.
            dynamic jo = new Newtonsoft.Json.Linq.JObject();
            jo.otp_verification_id = otp_verification_id;
            jo.country_code = "+91";
            jo.mobile_no = info.mobile_no;
            jo.email = info.email;
            jo.full_name = info.full_name;
            jo.password = info.password;
            // The confirmation reuses the same password, so the two fields always match.
            jo.password_confirmation = info.password;
            jo.utm_source = "calveria";
            jo.organization_name = IntegrationConvert.LeftString(organization_name, 75);
            jo.organization_type = "CORPORATE";
            string data = jo.ToString(Newtonsoft.Json.Formatting.None);
            string ret = postData(url_type.Signup, data, "");
            if (string.IsNullOrWhiteSpace(ret))
            {
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Blank Response from ExpressTDS Signup");
            }
            var res = IntegrationConvert.JsonToDynamicObject(ret);

            if (res == null)
            {
                ABLogger.LogException(MethodBase.GetCurrentMethod(), null, "Express TDS Signup Failure : " + ret, "ExpressTDS");
                return new IntegrationRetObject(IntegrationReturnCode.Error, "unable to cast in response, Response is " + ret);
            }
            // Only a status of exactly 1 counts as success; any other value returns the reply's
            // errors in the message.
            if (res.status != 1)
            {
                ABLogger.LogException(MethodBase.GetCurrentMethod(), null, "Express TDS Signup Failure : " + ret, "ExpressTDS");
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Error: " + res.errors);
            }
            IntegrationRetObject opr = new IntegrationRetObject(IntegrationReturnCode.Ok, "");
            // The token goes in JsonDataTable and the message is left empty.
            opr.JsonDataTable = res.data.token;
            return opr;
        }
    }
}
