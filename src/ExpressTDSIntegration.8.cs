/*
 * Builds a deductee record as compact JSON, posts it to Express TDS with the caller's login token,
 * and turns the reply into an IntegrationRetObject that carries either the returned deductee id or
 * an error text.
 */
using System;
using Newtonsoft.Json;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using System.Linq;
using System.Web;
using System.Reflection;

namespace Integration
{
    public static partial class ExpressTDSIntegration
    {
        public static IntegrationRetObject SaveDeductee(string ab_deductee_id, string exp_tds_deductee_id, string deductor_id, string deductee_name, 
            string pan, string login_token, AbFirmType deductee_type)
        {
            dynamic obj = new JObject();
            obj.deductor_id = deductor_id;
            obj.deductee_name = deductee_name;
            obj.pan = pan;
            obj.ref_number = "";
            // Only AbFirmType.Company is sent as "COMPANY"; every other firm type is sent as
            // "OTHER_THAN_COMPANY".
            if (deductee_type == AbFirmType.Company)
            {
                obj.deductee_type = "COMPANY";
            }
            else
            {
                obj.deductee_type = "OTHER_THAN_COMPANY";
            }
            // Formatting.None produces the JSON on one line with no indentation.
            string jsonString = obj.ToString(Formatting.None);
            try
            {
                string response = postData(url_type.SaveDeductee, jsonString, login_token);
                // A null, empty or whitespace-only reply ends here, before any JSON parsing is
                // tried.
                if (string.IsNullOrWhiteSpace(response))
                {
                    return new IntegrationRetObject(IntegrationReturnCode.Error, "Blank Response from Express TDS SaveDeductee");
                }
                dynamic jObj = IntegrationConvert.JsonToDynamicObject(response);
                if (jObj == null)
                {
                    ABLogger.LogException(MethodBase.GetCurrentMethod(), null, "Express TDS SaveDeductee Failure : " + response, "ExpressTDS");
                    return new IntegrationRetObject(IntegrationReturnCode.Error, "unable to cast in response, Response is " + response);
                }
                // The reply counts as accepted only when status equals 1; otherwise its errors
                // value goes into the error text.
                if (jObj.status != 1)
                {
                    ABLogger.LogException(MethodBase.GetCurrentMethod(), null, "Express TDS SaveDeductee Failure : " + response, "ExpressTDS");
                    return new IntegrationRetObject(IntegrationReturnCode.Error, "Error: " + jObj.errors);
                }
                if (jObj.data == null || jObj.data.deductee_id == null)
                {
                    ABLogger.LogException(MethodBase.GetCurrentMethod(), null, "Express TDS SaveDeductee Failure : " + response, "ExpressTDS");
                    return new IntegrationRetObject(IntegrationReturnCode.Error, "unable to cast in response, Response is " + response);
                }
                ABLogger.LogInfo(MethodBase.GetCurrentMethod(), "Express TDS SaveDeductee deductee_id : " + IntegrationConvert.ToString(jObj.data.deductee_id), "ExpressTDS");
                // On success, the second argument holds the deductee id as a string rather than a
                // message.
                return new IntegrationRetObject(IntegrationReturnCode.Success, IntegrationConvert.ToString(jObj.data.deductee_id));
            }
            catch(Exception ex)
            {
                // An exception from posting or parsing comes back as an error result rather than
                // being rethrown, and this path does not log it.
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Exception: " + ex.Message);
            }
        }
    }
}
