/*
 * Two calls to the ExpressTDS service, each sending a request through postData and wrapping the
 * outcome in an IntegrationRetObject. GetReturnID builds its request from deductor, year, quarter
 * and form type, posts it with the login token, parses the reply and hands back only the return id
 * on success. GetPaymentDetail posts the deductor id and hands back the raw response text without
 * parsing it.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using System.Runtime.Serialization.Json;
using Newtonsoft.Json;

namespace Integration
{
    public static partial class ExpressTDSIntegration
    {
        public static IntegrationRetObject GetReturnID(string deductor_id, int year, QuarterEnum quarter, TDSFormType form_type, string LoginToken, url_type urltype)
        {
            try
            {

                dynamic data = new Newtonsoft.Json.Linq.JObject();
                data.deductor_id = deductor_id;
                data.return_type = "REGULAR";
                data.year = year.ToString();
                data.quarter = quarter.ToString();
                // Underscores are stripped from the enum name, so a member named A_B is sent as
                // AB.
                data.form_type = form_type.ToString().Replace("_", "");
                // This compact JSON is the body for every urltype except GetReturnID.
                string requestjson = data.ToString(Newtonsoft.Json.Formatting.None);
                if (urltype == url_type.GetReturnID)
                {
                    // For GetReturnID the JSON is replaced by a key=value string that sends the
                    // year as financial_year and leaves out return_type.
                    requestjson = "deductor_id=" + deductor_id + "&financial_year=" + year.ToString() + "&quarter=" + quarter.ToString() + "&form_type=" + form_type.ToString().Replace("_", "");
                }

                string res = postData(urltype, requestjson, LoginToken);
                if (string.IsNullOrWhiteSpace(res))
                {
                    return new IntegrationRetObject(IntegrationReturnCode.Error, "Blank Response from ExpressTDS GetReturnID");
                }
                dynamic jsonobj = IntegrationConvert.JsonToDynamicObject(res);
                if (jsonobj == null)
                {
                    ABLogger.LogException(MethodBase.GetCurrentMethod(), null, "Express TDS Transaction Failure : " + res, "ExpressTDS");
                    return new IntegrationRetObject(IntegrationReturnCode.Error, "unable to cast in response, Response is " + res);
                }

                // Any status other than 1 counts as failure, and the service's own message becomes
                // the error text.
                if (jsonobj.status != 1)
                {
                    ABLogger.LogException(MethodBase.GetCurrentMethod(), null, "Express TDS Transaction Failure : " + res, "ExpressTDS");
                    return new IntegrationRetObject(IntegrationReturnCode.Error, "Error: " + jsonobj.message);
                }

                IntegrationRetObject retobj = new IntegrationRetObject(IntegrationReturnCode.Ok, "");
                // On success the return id, cast to string, is carried in JsonDataTable.
                retobj.JsonDataTable = (string)jsonobj.data.return_id;
                return retobj;
            }
            catch (Exception ex)
            {               
                // Any exception thrown inside the try becomes an Error result holding only the
                // exception message.
                return new IntegrationRetObject(IntegrationReturnCode.Error, ex.Message);
            }
           
        }

        public static IntegrationRetObject GetPaymentDetail(string deductor_id)
        {
            // The deductor id is the whole request body, and the login token is empty.
            string res = postData(url_type.PaymentDetail, deductor_id, "");
            if (string.IsNullOrWhiteSpace(res))
            {
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Blank Response from ExpressTDS GetPaymentDetail");
            }
            IntegrationRetObject retobj = new IntegrationRetObject(IntegrationReturnCode.Ok, "");
            // The response is passed on as unparsed text, so callers must read its status
            // themselves.
            retobj.JsonDataTable =res;
            return retobj;
        }

    }
}
