/*
 * Logs in to the ExpressTDS service by posting the mobile number and password as compact JSON
 * through postData, then returns the session token inside an IntegrationRetObject. Each failure
 * comes back as an Error result instead of a thrown exception.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Reflection;

namespace Integration
{
    public static partial class ExpressTDSIntegration
    {
        public static IntegrationRetObject Login(string mobile_no, string password)
        {
            try
            {
                dynamic jsondata = new JObject();
                // The country code is fixed, so every login is sent as a "+91" number.
                jsondata.country_code = "+91";
                jsondata.mobile_no = mobile_no;
                jsondata.password = password;

                string data = jsondata.ToString(Formatting.None);
                string retStr = postData(url_type.Login, data, "");
                // A blank or whitespace-only reply returns an Error without being logged.
                if (string.IsNullOrWhiteSpace(retStr))
                {
                    return new IntegrationRetObject(IntegrationReturnCode.Error, "Blank Response from ExpressTDS Login");
                }

                dynamic jsonRetStr = IntegrationConvert.JsonToDynamicObject(retStr);

                if (jsonRetStr == null)
                {
                    ABLogger.LogException(MethodBase.GetCurrentMethod(), null, "Express TDS Login Failure : " + retStr, "ExpressTDS");
                    return new IntegrationRetObject(IntegrationReturnCode.Error, "unable to cast in response, Response is " + retStr);
                }
                // Only a status of exactly 1 counts as success; the service's errors value is
                // passed on in the message.
                if (jsonRetStr.status != 1)
                {
                    ABLogger.LogException(MethodBase.GetCurrentMethod(), null, "Express TDS Login Failure : " + retStr, "ExpressTDS");
                    return new IntegrationRetObject(IntegrationReturnCode.Error, "Error: " + jsonRetStr.errors);
                }
                IntegrationRetObject retObj = new IntegrationRetObject(IntegrationReturnCode.Ok, "");
                // The token is returned in JsonDataTable, so callers read it from there.
                retObj.JsonDataTable = (string)jsonRetStr.data.token;
                return retObj;
            }
            catch (Exception e1)
            {
                // Exceptions thrown inside the try, including from postData or from reading
                // data.token, become Error results carrying only the exception message.
                IntegrationRetObject retObj = new IntegrationRetObject(IntegrationReturnCode.Error, e1.Message);
                return retObj;
            }
        }
    }
}
