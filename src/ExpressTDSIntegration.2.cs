/*
 * Verifies a signup one-time password with the ExpressTDS service. The mobile number from info,
 * the OTP and the verification id are posted as compact JSON, and the reply becomes an
 * IntegrationRetObject. A blank, unparseable or non-success reply gives an Error result. Only a
 * reply with status 1 gives Ok.
 */
using System.Dynamic;
using System.Net.Http;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using System.Net.Http.Headers;
using System.Web;
using System.Security.Cryptography.X509Certificates;

namespace Integration
{
    public static partial class ExpressTDSIntegration
    {

        static IntegrationRetObject VerifyOTPForSignup(IntegrationSetup info, string otp, string otp_verification_id)
        {
            dynamic json = new JObject();
            // The dialling code is fixed here and is not taken from info.
            json.country_code = "+91";
            json.mobile_no = info.mobile_no;
            json.otp_verification_id = otp_verification_id;
            json.otp = otp;

            
                string strjson = json.ToString(Newtonsoft.Json.Formatting.None);
                string strResponse = postData(url_type.VerifyOTP, strjson, "");

                if (string.IsNullOrWhiteSpace(strResponse))
                {
                    return new IntegrationRetObject(IntegrationReturnCode.Error, "Blank Response from ExpressTDS Verify OTP");
                }

                dynamic DynJson = IntegrationConvert.JsonToDynamicObject(strResponse);

                // A parse failure is logged with the raw response before returning, unlike the
                // blank case above.
                if ((DynJson == null))
                {
                    ABLogger.LogException(MethodBase.GetCurrentMethod(), null, "Express TDS Signup Verify OTP Failure : " + strResponse, "ExpressTDS");
                    return new IntegrationRetObject(IntegrationReturnCode.Error, "unable to cast in response, Response is " + strResponse);
                }

                // Any status other than 1 is a failure, and the service's errors value is appended
                // to the message.
                if (DynJson.status != 1)
                {
                    ABLogger.LogException(MethodBase.GetCurrentMethod(), null, "Express TDS Signup Verify OTP Failure : " + strResponse, "ExpressTDS");
                    return new IntegrationRetObject(IntegrationReturnCode.Error, "Error: " + DynJson.errors);
                }

                IntegrationRetObject retobj = new IntegrationRetObject(IntegrationReturnCode.Ok, "");
                // On success the verification id from the reply's data, not a table, is stored in
                // JsonDataTable.
                retobj.JsonDataTable = DynJson.data.otp_verification_id;

                return retobj;

            
        }
       
    }

 
    
}
