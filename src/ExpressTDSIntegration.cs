/*
 * Talks to the ExpressTDS web API for account signup. GetURL maps each url_type to an endpoint
 * path, and postData fills in any placeholder, sends the request and returns either the raw body
 * or a text starting with "Exception:". The public methods build JSON input and turn replies into
 * IntegrationRetObject results. GetOTPForSignup comes first: its otp_verification_id goes, with
 * the OTP the user received, into Signup, which verifies, registers and stores the token on the
 * passed IntegrationSetup. The class keeps no fields of its own, but postData changes process-wide
 * ServicePointManager settings on each call.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Linq;
using System.IO;
using System.Net.Mail;
using System.Net.Http.Headers;
using System.Reflection;


namespace Integration
{
    public static partial class ExpressTDSIntegration
    {

        /// <summary>
        /// Shared prefix that GetURL appends a path to for each url_type.
        /// </summary>
        const string base_url = "https://ab-app.expresstds.com/api/v1";
        
         /// <summary>
         /// Unlisted url_type values fall to the default branch and yield an empty string. Some
         /// paths are templates: ReturnDetail and PaymentDetail carry a &lt;deductor_id&gt; marker,
         /// and GetReturnID ends in "?" so postData can append a query string.
         /// </summary>
         private static string GetURL(url_type urltype)
        {
            var url = base_url;
            switch (urltype)
            {
                case url_type.SignupOTP:
                    url += "/auth/send-otp-signup";
                    break;
                case url_type.VerifyOTP:
                    url += "/auth/verify-otp";
                    break;
                case url_type.Signup:
                    url +="/auth/signup";
                    break;
                case url_type.Login:
                    url += "/auth/login";
                    break;
                case url_type.Transaction:
                    url = url + "/transaction";
                    break;
                case url_type.GetDeductorID:
                    url = url + "/deductor/id-by-tan?tan=";
                    break;
                case url_type.SaveDeductee:
                    url = url + "/deductee";
                    break;
                case url_type.ReturnDetail:
                    url = url + "/returns?deductor_id=<deductor_id>&page=1";
                    break;
                case url_type.GetReturnID:
                    url = url + "/returns/id?";
                    break;
                case url_type.PostReturnID:
                    url = url + "/returns";
                    break;
                case url_type.PaymentDetail:
                    url = url + "/challan/govt-portal/imported-challans?deductor_id=<deductor_id>";
                    break;

                default:
                    url = "";
                    break;
            }
            return url;
        }
        /// <summary>
        /// dataString means different things by type. For ReturnDetail and PaymentDetail it is the
        /// deductor id put into the URL and also posted as the body. For GetReturnID it is the
        /// query string. For the other types it is the JSON body. login_token is sent as a Bearer
        /// token only for SaveDeductee, Transaction, GetReturnID and PostReturnID. Only
        /// WebException is caught and turned into a returned string; other exceptions propagate to
        /// the caller.
        /// </summary>
        private static string postData(url_type urltype, string dataString,string login_token="")
        {
            

            var tempurl = GetURL(urltype);
            if (urltype == url_type.ReturnDetail || urltype == url_type.PaymentDetail)
            {
                tempurl = tempurl.Replace("<deductor_id>", dataString);
                
            }
            if (urltype == url_type.GetReturnID)
            {
                tempurl = tempurl + dataString;
            }
            
            string output = string.Empty;
            try
            {
               
                // These settings are global to the process, so they affect later connections made
                // anywhere in it, not only this request.
                System.Net.ServicePointManager.Expect100Continue = true;
                System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                System.Net.WebRequest req = System.Net.WebRequest.Create(tempurl);
                // The value is in milliseconds, so 12,000,000 gives 200 minutes before the request
                // times out.
                req.Timeout = 12000000;

                req.ContentType = "application/json";
                bool has_input = true;
                // GetReturnID is the only GET and sends no body, since its data already rides in
                // the query string.
                if (urltype == url_type.GetReturnID) { req.Method = "GET"; has_input = false; }
                else
                {
                    req.Method = "POST";
                }
                 if((urltype ==url_type.SaveDeductee) || (urltype==url_type.Transaction)|| (urltype==url_type.GetReturnID)|| (urltype== url_type.PostReturnID))
                {
                    req.Headers.Add("Authorization", "Bearer "+ login_token);
                }
                if (has_input)
                {
                    // ContentLength is the UTF-8 byte count, not the character count, so it
                    // matches what StreamWriter writes with its default UTF-8 encoding; for
                    // example, "é" counts as 2.
                    req.ContentLength = Encoding.UTF8.GetByteCount(dataString);
                    using (var sw = new StreamWriter(req.GetRequestStream()))
                    {
                        sw.Write(dataString);
                    }
                    output = string.Empty;
                    // The body has to be written and its stream closed before GetResponse is
                    // called, which is why the writer's using block comes first.
                    using (StreamReader sr = new StreamReader(req.GetResponse().GetResponseStream()))
                    {
                        output = sr.ReadToEnd();
                    }
                }
                else
                {
                    using (StreamReader sr = new StreamReader(req.GetResponse().GetResponseStream()))
                    {
                        output = sr.ReadToEnd();
                    }
                }
                // Each successful call logs the full URL and response body.
                ABLogger.LogInfo(MethodBase.GetCurrentMethod(), "Express TDS Post Data: url " + tempurl + " Response: " + output, "ExpressTDS");
                return output;

            }

            catch (WebException e)
            {
                ABLogger.LogException(MethodBase.GetCurrentMethod(), null, "Express TDS Post Data: url " + tempurl + " Exception: " + e.Message, "ExpressTDS");
                return "Exception: url " + tempurl + " Exception: " + e.Message;
            }
        }

        /// <summary>
        /// If any step fails, its result is returned unchanged. On success, JsonDataTable carries
        /// info serialized to JSON, including the new token. organization_name is not null-checked
        /// here.
        /// </summary>
        public static IntegrationRetObject Signup(IntegrationSetup info, string otp, string otp_verification_id, string organization_name)
        {
            if (info == null) return new IntegrationRetObject(IntegrationReturnCode.Error, "Invalid Input: info");
            if (otp == null) return new IntegrationRetObject(IntegrationReturnCode.Error, "Invalid Input: otp");
            if (otp_verification_id == null) return new IntegrationRetObject(IntegrationReturnCode.Error, "Invalid Input: otp_verification_id");
            IntegrationRetObject ret_obj = VerifyOTPForSignup(info, otp, otp_verification_id);
            if (ret_obj.ReturnCode != IntegrationReturnCode.Ok) return ret_obj;
            // Whatever id the verification step returns in JsonDataTable replaces the one the
            // caller passed, and that id is what registration uses.
            otp_verification_id = ret_obj.JsonDataTable;
            ret_obj = Signup(info, otp_verification_id, organization_name);
            if (ret_obj.ReturnCode != IntegrationReturnCode.Ok) return ret_obj;
            info.token = ret_obj.JsonDataTable;
            info.already_registered = true;
            ret_obj.ReturnCode = IntegrationReturnCode.Ok;
            ret_obj.Message = "";
            ret_obj.JsonDataTable = IntegrationConvert.ClassToJson(info);
            return ret_obj;
        }
        public static IntegrationRetObject GetOTPForSignup(string mobile_no, string email)
        {
            dynamic dynObj = new Newtonsoft.Json.Linq.JObject();
            // The country code is fixed, and mobile_no is sent as given alongside it.
            dynObj.country_code = "+91";
            dynObj.mobile_no = mobile_no;
            dynObj.email = email;
            string input = dynObj.ToString(Newtonsoft.Json.Formatting.None);
            string response = postData(url_type.SignupOTP, input);
            // postData signals a transport failure by returning text that starts with "Exception",
            // so that check runs before the reply is parsed as JSON.
            if (string.IsNullOrWhiteSpace(response))
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Blank Response from ExpressTDS : GetOTPForSignup: " + input);
            else if(response.StartsWith("Exception"))
                return new IntegrationRetObject(IntegrationReturnCode.Error, response);
            // A reply counts as success only when its status field equals 1; otherwise its errors
            // field goes into the message.
            dynamic respObj = IntegrationConvert.JsonToDynamicObject(response);
            if (respObj == null)
            {
                ABLogger.LogException(MethodBase.GetCurrentMethod(), null, "Express TDS Signup Generate OTP Failure : " + response, "ExpressTDS");
                return new IntegrationRetObject(IntegrationReturnCode.Error, "unable to cast in response, Response is " + response);
            }
            else if (respObj.status != 1)
            {
                ABLogger.LogException(MethodBase.GetCurrentMethod(), null, "Express TDS Signup Generate OTP Failure : " + response, "ExpressTDS");
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Error: " + respObj.errors);
            }
            else
            {
                var ret_obj = new IntegrationRetObject(IntegrationReturnCode.Ok, "");
                // On success the caller gets only the otp_verification_id, which Signup needs
                // together with the OTP.
                ret_obj.JsonDataTable = respObj.data.otp_verification_id;
                return ret_obj;
            }
        }
        
    }
}
