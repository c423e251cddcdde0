/*
 * Looks up a deductor identifier for a TAN from the Express TDS service and fetches return details
 * for a deductor. GetDeductorID validates its inputs, sends an authenticated GET request, parses
 * the JSON reply into a dynamic object and checks its status and data fields. It returns an
 * IntegrationRetObject holding either the identifier text or an error message. GetReturnDetail
 * hands a deductor identifier to postData and passes the raw reply back in JsonDataTable, so the
 * identifier from the first method can feed the second.
 */
using RestSharp;
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.Serialization.Json;

namespace Integration
{
    public static partial class ExpressTDSIntegration
    {
        public static IntegrationRetObject GetDeductorID(string tan, string login_token)
        {
            string url = GetURL(url_type.GetDeductorID) + tan;
            if(string.IsNullOrWhiteSpace(tan))
            {
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Invalid TAN Number");
            }
            else if(string.IsNullOrWhiteSpace(login_token))
            {
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Login Token could not be retrieved");
            }
            try
            {
                // This is a process-wide static setting, so it also applies to every other request
                // made later in the same process.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                HttpWebRequest httpRequest = (HttpWebRequest)System.Net.WebRequest.Create((url));
                // Disabling the cache makes each lookup reach the server instead of reusing an
                // earlier reply.
                httpRequest.CachePolicy = new System.Net.Cache.HttpRequestCachePolicy(System.Net.Cache.HttpRequestCacheLevel.NoCacheNoStore);
                httpRequest.Headers.Add("Authorization", "Bearer " + login_token);
                string ret_data_str = "";
                // GetResponse throws a WebException for error HTTP statuses, which the catch below
                // turns into an Error result.
                using (StreamReader streamReader = new StreamReader(httpRequest.GetResponse().GetResponseStream()))
                {
                    ret_data_str = streamReader.ReadToEnd();
                }
                if (string.IsNullOrWhiteSpace(ret_data_str))
                {
                    return new IntegrationRetObject(IntegrationReturnCode.Error, "Blank Response from Express TDS GetDeductorID");
                }

                var result = IntegrationConvert.JsonToDynamicObject(ret_data_str);
                if (result == null)
                {
                    ABLogger.LogException(MethodBase.GetCurrentMethod(), null, "Express TDS Login Failure : " + ret_data_str, "");
                    return new IntegrationRetObject(IntegrationReturnCode.Error, "unable to cast in response, Response is " + ret_data_str);
                }
                // Only a status of exactly 1 counts as success; the errors field is passed back as
                // the message.
                if (result.status != 1)
                {
                    ABLogger.LogException(MethodBase.GetCurrentMethod(), null, "Express TDS Login Failure : " + ret_data_str, "ExpressTDS");
                    return new IntegrationRetObject(IntegrationReturnCode.Error, "Error: " + result.errors);
                }

                // If data itself is missing, this dynamic member access throws, and the catch
                // below reports it.
                if (string.IsNullOrWhiteSpace(IntegrationConvert.ToString(result.data.deductor_id)))
                {
                    ABLogger.LogException(MethodBase.GetCurrentMethod(), null, "Express TDS Deductor ID not found : " + ret_data_str, "ExpressTDS");
                    return new IntegrationRetObject(IntegrationReturnCode.Error, "Error: " + result.errors);
                }
                string str = IntegrationConvert.ToString(result.data.deductor_id);
                return new IntegrationRetObject(IntegrationReturnCode.Ok, str);
            }
            catch (Exception ex)
            {
                // Any failure in the request, reading or parsing becomes an Error result carrying
                // only the exception message.
                return new IntegrationRetObject(IntegrationReturnCode.Error, ex.Message);
            }
        }

        public static IntegrationRetObject GetReturnDetail(string deductor_id)
        {
            string ret_data = postData(url_type.ReturnDetail, deductor_id, "");
            if (string.IsNullOrWhiteSpace(ret_data))
            {
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Blank Response from ExpressTDS GetReturnDetail");
            }

            IntegrationRetObject ret_obj = new IntegrationRetObject(IntegrationReturnCode.Ok, "");
            // The reply is stored unparsed, so callers must interpret the JSON themselves.
            ret_obj.JsonDataTable = ret_data;
            return ret_obj;
        }
    }
}
