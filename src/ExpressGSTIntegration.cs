/*
 * Wraps a remote GST web API for account signup by OTP, login, captcha fetch, company registration
 * with GST portal credentials, and GSTR1/GSTR2 book uploads. Each public method builds a JSON body
 * with a JObject and sends it through postData, or sends a multipart form through the RestSharp
 * upload helper. It then parses the reply with IntegrationConvert.JsonToDynamicObject and maps it
 * onto an IntegrationRetObject. A reply counts as success only when its status field equals 1, and
 * the useful value (verification id, token, gpc_id or company_id) is put in JsonDataTable. The
 * calls chain: GetOTPForSignup then Signup, or Login, gives a token; Captcha with that token gives
 * a gpc_id and image; GetCompanyID turns those into a company_id; and the uploads need the
 * company_id and the token.
 */
using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using System.Web;

namespace Integration
{
    public static class ExpressGSTIntegration
    {
        /// <summary>
        /// Maps each url_type to its path under one base address; a value outside the eight handled
        /// cases falls through to an empty string.
        /// </summary>
        private static string GetURL(url_type urltype)
        {
            string url_main = "https://ab-app.expressgst.com/api/v1";

            switch (urltype)
            {
                case url_type.Login:
                    return url_main + "/auth/login";

                case url_type.SignupOTP:
                    return url_main + "/auth/send-otp-signup";

                case url_type.VerifyOTP:
                    return url_main + "/auth/verify-otp";

                case url_type.Signup:
                    return url_main + "/auth/signup";

                case url_type.Captcha:
                    return url_main + "/gstportal/captcha";

                case url_type.CompanyCreation:
                    return url_main + "/company/";

                case url_type.GSTR1Upload:
                    return url_main + "/books/sale/import-books";

                case url_type.GSTR2Upload:
                    return url_main + "/gst2a/import-books";
            }

            return "";
        }

        /// <summary>
        /// Sends one request and returns the raw response body. On a caught failure it returns a
        /// message beginning with "Error", and callers treat any string with that prefix as a
        /// failure, not as JSON.
        /// </summary>
        private static string postData(url_type urltype, string dataString, string login_token = "")
        {
            var url = GetURL(urltype);
            string responseString = string.Empty;

            try
            {
                // Logs only the body length and masks the token as *** when one is given, so
                // neither the payload nor the token text reaches this log entry.
                ABLogger.LogInfo(MethodInfo.GetCurrentMethod(), "urltype: " + urltype.ToString() + ", dataString length: " + (dataString ?? "").Length + ", login_token: " + (string.IsNullOrEmpty(login_token) ? "" : "***"), "ExpressGSTPost_");

                // ServicePointManager settings are static and process-wide, so every call here
                // also resets them for any other HttpWebRequest in the process; TLS 1.2 is set
                // before the request object is created.
                ServicePointManager.Expect100Continue = true;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                var request = (HttpWebRequest)WebRequest.Create(url);
                // HttpWebRequest.Timeout is in milliseconds: 12000000 ms is 12000 seconds, or 200
                // minutes.
                request.Timeout = 12000000;
                request.ContentType = "application/json";

                bool bIsPostData = false;
                // Captcha is the only GET; every other url_type is sent as a POST with dataString
                // as the body.
                if (urltype == url_type.Captcha)
                {
                    request.Method = "GET";
                }
                else
                {
                    request.Method = "POST";
                    bIsPostData = true;

                    // The length is the UTF-8 byte count, not the character count, so it matches
                    // what the default UTF-8 StreamWriter writes. For example, "José" is 4
                    // characters but 5 bytes. A null dataString throws here, outside the inner
                    // handler, and the outer handler only catches WebException.
                    request.ContentLength = Encoding.UTF8.GetByteCount(dataString);
                }

                // Login, OTP and signup go without a header; the four endpoints used after login
                // carry the token as a Bearer credential.
                if (urltype == url_type.Captcha || urltype == url_type.CompanyCreation || urltype == url_type.GSTR1Upload || urltype == url_type.GSTR2Upload)
                {
                    request.Headers.Add("Authorization", "Bearer " + login_token);
                }

                // On the GET path a non-success HTTP status makes GetResponse throw a
                // WebException, which the outer handler turns into an "Error" string.
                if (!bIsPostData)
                {
                    var webResponse = request.GetResponse();
                    if (webResponse != null)
                    {
                        using (StreamReader sr_ = new StreamReader(webResponse.GetResponseStream()))
                        {
                            responseString = sr_.ReadToEnd();
                        }
                    }
                }
                else
                {
                    // This inner handler catches every exception from writing the body or reading
                    // the reply, and formats it the same way as the outer WebException handler.
                    try
                    {
                        // Disposing the writer flushes and closes the request stream, which has to
                        // happen before GetResponse sends the request.
                        using (var writer = new StreamWriter(request.GetRequestStream()))
                        {
                            writer.Write(dataString);
                        }

                        responseString = string.Empty;
                        using (StreamReader responseReader = new StreamReader(request.GetResponse().GetResponseStream()))
                        {
                            responseString = responseReader.ReadToEnd();
                        }
                    }
                    catch (Exception ex)
                    {
                        ABLogger.LogException(MethodInfo.GetCurrentMethod(), null, "Express GST : Exception: " + urltype.ToString() + " " + ex.Message + ", Ex.Data: " + Convert.ToString(ex.Data), "ExpressGST");
                        return "Error: Express GST : Exception: " + urltype.ToString() + " " + ex.Message + ", Ex.Data: " + Convert.ToString(ex.Data);
                    }
                }

                return responseString;
            }
            catch (WebException ex)
            {
                ABLogger.LogException(MethodInfo.GetCurrentMethod(), null, "Express GST : Exception: " + urltype.ToString() + " " + ex.Message + ", Ex.Data: " + Convert.ToString(ex.Data), "ExpressGST");
                return "Error: Express GST : Exception: " + urltype.ToString() + " " + ex.Message + ", Ex.Data: " + Convert.ToString(ex.Data);
            }
        }

        /// <summary>
        /// Sends a multipart POST with company_id, year and month as form fields and the file under
        /// the field name "file", and returns the response Content. Any exception is logged and
        /// turned into an empty string, which UploadGSTR1 and UploadGSTR2 report as a blank
        /// response, so they do not check for an "Error" prefix.
        /// </summary>
        private static string postData_UploadGSTR1GSTR2(url_type urltype, string company_id, int year, int month, string file, string LoginToken)
        {
            var url = GetURL(urltype);

            var client = new RestClient(url);

            var request = new RestRequest(RestSharp.Method.POST);
            try
            {
                request.AddHeader("Authorization", "Bearer " + LoginToken);
                request.RequestFormat = DataFormat.Json;
                // RestSharp's Timeout is in milliseconds, so 30000 allows 30 seconds.
                request.Timeout = 30000;

                request.AddParameter("company_id", company_id);
                request.AddParameter("year", year);
                request.AddParameter("month", month);

                // Backslashes become forward slashes before AddFile reads the path; for example,
                // C:\books\jan.xlsx becomes C:/books/jan.xlsx.
                request.AddFile("file", file.Replace("\\", "/"));

                IRestResponse response = client.Execute(request);
                return response.Content;
            }
            catch (Exception ex)
            {
                ABLogger.LogException(MethodInfo.GetCurrentMethod(), null, "Express GST : Exception: " + ex.Message, "ExpressGST");
                return string.Empty;
            }
            finally
            { }
        }

        /// <summary>
        /// Holds the user's signup details. Public Signup writes the returned token into token,
        /// sets already_registered to true, and serialises the whole object back to the caller,
        /// password field included.
        /// </summary>
        [DataContract]
        public class IntegrationSetup
        {
            [DataMember]
            public string mobile_no;

            [DataMember]
            public string email;

            [DataMember]
            public string full_name;

            [DataMember]
            public string password;

            [DataMember]
            public string token;

            [DataMember]
            public bool already_registered = false;
        }

        /// <summary>
        /// Each value selects an endpoint in GetURL and, in postData, the HTTP method and whether
        /// the Bearer header is added.
        /// </summary>
        private enum url_type
        {
            SignupOTP = 0,
            VerifyOTP = 1,
            Signup = 2,
            Login = 3,
            Captcha = 4,
            CompanyCreation = 5,
            GSTR1Upload = 6,
            GSTR2Upload = 7
        };

        /// <summary>
        /// Completes signup in two server calls. It first verifies the OTP the user entered, then
        /// registers with the verification id that step returns, through the private
        /// three-parameter Signup overload. Only info, otp and otp_verification_id are checked, and
        /// only for null; organization_name goes straight to IntegrationConvert.LeftString.
        /// </summary>
        public static IntegrationRetObject Signup(IntegrationSetup info, string otp, string otp_verification_id, string organization_name)
        {
            if (info == null)
            {
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Invalid Input: info");
            }

            // Empty strings pass these checks; only null is rejected before any request is sent.
            if (otp == null)
            {
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Invalid Input: otp");
            }
            if (otp_verification_id == null)
            {
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Invalid Input: otp_verification_id");
            }

            IntegrationRetObject ret = ExpressGSTIntegration.VerifyOTPForSignup(info, otp, otp_verification_id);
            if (ret.ReturnCode != IntegrationReturnCode.Ok)
            {
                return ret;
            }

            // The verification step returns its own otp_verification_id, and the registration call
            // is sent with that value instead of the one the caller passed in.
            otp_verification_id = ret.JsonDataTable;

            ret = ExpressGSTIntegration.Signup(info, otp_verification_id, organization_name);
            if (ret.ReturnCode != IntegrationReturnCode.Ok)
            {
                return ret;
            }

            // Mutates the caller's IntegrationSetup, so after success the same object holds the
            // token and already_registered is true.
            info.token = ret.JsonDataTable;
            info.already_registered = true;

            ret.ReturnCode = IntegrationReturnCode.Ok;
            ret.Message = "";
            // Unlike Login, JsonDataTable here holds the serialised IntegrationSetup rather than
            // the bare token.
            ret.JsonDataTable = IntegrationConvert.ClassToJson(info);
            return ret;
        }

        /// <summary>
        /// First signup step: posts a fixed country code with the mobile number and email, which
        /// should lead the service to send an OTP. On status 1 it returns data.otp_verification_id
        /// in JsonDataTable, which the caller passes with the entered OTP to Signup.
        /// </summary>
        public static IntegrationRetObject GetOTPForSignup(string mobile_no, string email)
        {
            dynamic jsonProduct = new JObject();
            jsonProduct.country_code = "+91";
            jsonProduct.mobile_no = mobile_no;
            jsonProduct.email = email;
            var sJSON = Convert.ToString(jsonProduct.ToString(Newtonsoft.Json.Formatting.None));

            string sSuccessOrError = postData(url_type.SignupOTP, sJSON);
            // An empty or whitespace body is reported with the request JSON attached, which
            // contains the mobile number and email.
            if (string.IsNullOrWhiteSpace(sSuccessOrError))
            {
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Blank Response from ExpressGST: ExpressGSTIntegration: GetOTPForSignup, sJSON: " + sJSON);
            }
            // postData's failure strings already start with "Error" and are passed through
            // unchanged as the message.
            if (sSuccessOrError.StartsWith("Error"))
            {
                return new IntegrationRetObject(IntegrationReturnCode.Error, sSuccessOrError);
            }

            // A null result from JsonToDynamicObject is treated as an unparseable reply; the raw
            // body is logged and returned in the message.
            dynamic jsonDynamicObj = IntegrationConvert.JsonToDynamicObject(sSuccessOrError);
            if (jsonDynamicObj == null)
            {
                ABLogger.LogException(MethodInfo.GetCurrentMethod(), null, "Express GST Signup Generate OTP Failure : " + sSuccessOrError, "ExpressGST");
                return new IntegrationRetObject(IntegrationReturnCode.Error, "unable to cast in response, Response is " + sSuccessOrError);
            }
            else if (jsonDynamicObj.status != 1)
            {
                ABLogger.LogException(MethodInfo.GetCurrentMethod(), null, "Express GST Signup Generate OTP Failure : " + sSuccessOrError, "ExpressGST");
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Error: " + jsonDynamicObj.errors);
            }
            else
            {
                var ret = new IntegrationRetObject(IntegrationReturnCode.Ok, "");
                ret.JsonDataTable = jsonDynamicObj.data.otp_verification_id;
                return ret;
            }
        }

        /// <summary>
        /// Posts the OTP with the mobile number from info and the id from GetOTPForSignup; on
        /// success the id in the reply goes back in JsonDataTable for the registration call.
        /// </summary>
        private static IntegrationRetObject VerifyOTPForSignup(IntegrationSetup info, string otp, string otp_verification_id)
        {
            dynamic jsonProduct = new JObject();
            jsonProduct.country_code = "+91";
            jsonProduct.mobile_no = info.mobile_no;
            jsonProduct.otp_verification_id = otp_verification_id;
            jsonProduct.otp = otp;
            var sJSON = Convert.ToString(jsonProduct.ToString(Newtonsoft.Json.Formatting.None));

            string sSuccessOrError = postData(url_type.VerifyOTP, sJSON);
            if (string.IsNullOrWhiteSpace(sSuccessOrError))
            {
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Blank Response from ExpressGST Verify OTP");
            }
            if (sSuccessOrError.StartsWith("Error"))
            {
                return new IntegrationRetObject(IntegrationReturnCode.Error, sSuccessOrError);
            }

            dynamic jsonDynamicObj = IntegrationConvert.JsonToDynamicObject(sSuccessOrError);
            if (jsonDynamicObj == null)
            {
                ABLogger.LogException(MethodInfo.GetCurrentMethod(), null, "Express GST Signup Verify OTP Failure : " + sSuccessOrError, "ExpressGST");
                return new IntegrationRetObject(IntegrationReturnCode.Error, "unable to cast in response, Response is " + sSuccessOrError);
            }
            else if (jsonDynamicObj.status != 1)
            {
                ABLogger.LogException(MethodInfo.GetCurrentMethod(), null, "Express GST Signup Verify OTP Failure : " + sSuccessOrError, "ExpressGST");
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Error: " + jsonDynamicObj.errors);
            }
            else
            {
                var ret = new IntegrationRetObject(IntegrationReturnCode.Ok, "");
                ret.JsonDataTable = jsonDynamicObj.data.otp_verification_id;
                return ret;
            }
        }

        /// <summary>
        /// Builds the registration payload. The password is sent as both password and
        /// password_confirmation, so the two always match, and utm_source and organization_type are
        /// fixed strings. The organization name passes through LeftString with 75 first.
        /// </summary>
        private static IntegrationRetObject Signup(IntegrationSetup info, string otp_verification_id, string organization_name)
        {
            dynamic jsonProduct = new JObject();
            jsonProduct.otp_verification_id = otp_verification_id;
            jsonProduct.country_code = "+91";
            jsonProduct.mobile_no = info.mobile_no;
            jsonProduct.email = info.email;
            jsonProduct.full_name = info.full_name;
            jsonProduct.password = info.password;
            jsonProduct.password_confirmation = info.password;
            jsonProduct.utm_source = "calveria";
            jsonProduct.organization_name = IntegrationConvert.LeftString(organization_name, 75);
            jsonProduct.organization_type = "CORPORATE";
            var sJSON = Convert.ToString(jsonProduct.ToString(Newtonsoft.Json.Formatting.None));

            string sSuccessOrError = postData(url_type.Signup, sJSON);
            if (string.IsNullOrWhiteSpace(sSuccessOrError))
            {
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Blank Response from ExpressGST Signup");
            }
            if (sSuccessOrError.StartsWith("Error"))
            {
                return new IntegrationRetObject(IntegrationReturnCode.Error, sSuccessOrError);
            }

            dynamic jsonDynamicObj = IntegrationConvert.JsonToDynamicObject(sSuccessOrError);
            if (jsonDynamicObj == null)
            {
                ABLogger.LogException(MethodInfo.GetCurrentMethod(), null, "Express GST Signup Failure : " + sSuccessOrError, "ExpressGST");
                return new IntegrationRetObject(IntegrationReturnCode.Error, "unable to cast in response, Response is " + sSuccessOrError);
            }
            else if (jsonDynamicObj.status != 1)
            {
                ABLogger.LogException(MethodInfo.GetCurrentMethod(), null, "Express GST Signup Failure : " + sSuccessOrError, "ExpressGST");
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Error: " + jsonDynamicObj.errors);
            }
            else
            {
                var ret = new IntegrationRetObject(IntegrationReturnCode.Ok, "");
                // The token returned here is what later calls send as the Bearer header.
                ret.JsonDataTable = jsonDynamicObj.data.token;
                return ret;
            }
        }

        /// <summary>
        /// Logs into an existing account with the fixed country code, mobile number and password;
        /// on status 1 the token is returned in JsonDataTable for Captcha, GetCompanyID and the
        /// uploads.
        /// </summary>
        public static IntegrationRetObject Login(string mobile_no, string password)
        {
            dynamic jsonProduct = new JObject();
            jsonProduct.country_code = "+91";
            jsonProduct.mobile_no = mobile_no;
            jsonProduct.password = password;
            var sJSON = Convert.ToString(jsonProduct.ToString(Newtonsoft.Json.Formatting.None));

            string sSuccessOrError = postData(url_type.Login, sJSON);
            if (string.IsNullOrWhiteSpace(sSuccessOrError))
            {
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Blank Response from ExpressGST Login");
            }
            if (sSuccessOrError.StartsWith("Error"))
            {
                return new IntegrationRetObject(IntegrationReturnCode.Error, sSuccessOrError);
            }

            dynamic jsonDynamicObj = IntegrationConvert.JsonToDynamicObject(sSuccessOrError);
            if (jsonDynamicObj == null)
            {
                ABLogger.LogException(MethodInfo.GetCurrentMethod(), null, "Express GST Login Failure : " + sSuccessOrError, "ExpressGST");
                return new IntegrationRetObject(IntegrationReturnCode.Error, "unable to cast in response, Response is " + sSuccessOrError);
            }
            else if (jsonDynamicObj.status != 1)
            {
                ABLogger.LogException(MethodInfo.GetCurrentMethod(), null, "Express GST Login Failure : " + sSuccessOrError, "ExpressGST");
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Error: " + jsonDynamicObj.errors);
            }
            else
            {
                var ret = new IntegrationRetObject(IntegrationReturnCode.Ok, "");
                ret.JsonDataTable = jsonDynamicObj.data.token;
                return ret;
            }
        }

        /// <summary>
        /// Fetches a captcha with the login token. On success data.gpc_id goes in JsonDataTable and
        /// data.captcha_image in JsonDataTableExtn; the text the user reads from that image,
        /// together with the gpc_id, is what GetCompanyID expects.
        /// </summary>
        public static IntegrationRetObject Captcha(string login_token)
        {
            // An empty JObject serialises to "{}"; for the Captcha GET, postData sends no body, so
            // this string only fills the parameter.
            dynamic dummyProduct = new JObject();
            var sWSRequest = Convert.ToString(dummyProduct.ToString(Newtonsoft.Json.Formatting.None));

            string sSuccessOrError = postData(url_type.Captcha, sWSRequest, login_token);
            if (string.IsNullOrWhiteSpace(sSuccessOrError))
            {
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Blank Response from ExpressGST Captcha, login_token: " + login_token);
            }
            if (sSuccessOrError.StartsWith("Error"))
            {
                return new IntegrationRetObject(IntegrationReturnCode.Error, sSuccessOrError);
            }

            dynamic jsonDynamicObj = IntegrationConvert.JsonToDynamicObject(sSuccessOrError);
            if (jsonDynamicObj == null)
            {
                ABLogger.LogException(MethodInfo.GetCurrentMethod(), null, "Express GST Captcha Failure : " + sSuccessOrError, "ExpressGST");
                return new IntegrationRetObject(IntegrationReturnCode.Error, "unable to cast in response, Response is " + sSuccessOrError);
            }
            else if (jsonDynamicObj.status != 1)
            {
                ABLogger.LogException(MethodInfo.GetCurrentMethod(), null, "Express GST Captcha Failure : " + sSuccessOrError, "ExpressGST");
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Error: " + jsonDynamicObj.errors);
            }
            else
            {
                var ret = new IntegrationRetObject(IntegrationReturnCode.Ok, "");
                ret.JsonDataTable = jsonDynamicObj.data.gpc_id;
                ret.JsonDataTableExtn = jsonDynamicObj.data.captcha_image;
                return ret;
            }
        }

        /// <summary>
        /// Submits the user's GST portal username and password together with the captcha answer and
        /// its gpc_id, sending the login token as Bearer. On status 1 it returns data.company_id in
        /// JsonDataTable, which UploadGSTR1 and UploadGSTR2 take as company_id.
        /// </summary>
        public static IntegrationRetObject GetCompanyID(string GSTUserName, string GSTUserPassword, string gpc_id, string captcha_text, string login_token)
        {
            dynamic jsonProduct = new JObject();
            jsonProduct.gstportal_username = GSTUserName;
            jsonProduct.gstportal_password = GSTUserPassword;
            jsonProduct.captcha_text = captcha_text;
            jsonProduct.gpc_id = gpc_id;
            var sJSON = Convert.ToString(jsonProduct.ToString(Newtonsoft.Json.Formatting.None));

            string sSuccessOrError = postData(url_type.CompanyCreation, sJSON, login_token);
            if (string.IsNullOrWhiteSpace(sSuccessOrError))
            {
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Blank Response from ExpressGST Company Creation");
            }
            if (sSuccessOrError.StartsWith("Error"))
            {
                return new IntegrationRetObject(IntegrationReturnCode.Error, sSuccessOrError);
            }

            dynamic jsonDynamicObj = IntegrationConvert.JsonToDynamicObject(sSuccessOrError);
            if (jsonDynamicObj == null)
            {
                ABLogger.LogException(MethodInfo.GetCurrentMethod(), null, "Express GST Company Creation Failure : " + sSuccessOrError, "ExpressGST");
                return new IntegrationRetObject(IntegrationReturnCode.Error, "unable to cast in response, Response is " + sSuccessOrError);
            }
            else if (jsonDynamicObj.status != 1)
            {
                ABLogger.LogException(MethodInfo.GetCurrentMethod(), null, "Express GST Company Creation Failure : " + sSuccessOrError, "ExpressGST");
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Error: " + jsonDynamicObj.errors);
            }
            else
            {
                var ret = new IntegrationRetObject(IntegrationReturnCode.Ok, "");
                ret.JsonDataTable = jsonDynamicObj.data.company_id;
                return ret;
            }
        }

        /// <summary>
        /// Appends the message to a fixed file only when that file already exists, so creating the
        /// file is what turns this logging on. Each entry is a dd/MM/yyyy HH:mm:ss timestamp, three
        /// spaces, the message, two line breaks and a dashed separator line.
        /// </summary>
        internal static void Log(String message)
        {
            var path = @"D:\Temp.txt";
            if (!File.Exists(path))
            {
                return;
            }

            File.AppendAllText(path, System.DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + "   " + message + System.Environment.NewLine + System.Environment.NewLine + "--------------------------------------------------------------------------------------");
        }

        /// <summary>
        /// Uploads a book file for the given company, year and month to the GSTR1 import endpoint.
        /// Success returns Ok with an empty message and nothing in JsonDataTable; an empty reply,
        /// whether from the helper's exception path or an empty response Content, is reported as a
        /// blank response.
        /// </summary>
        public static IntegrationRetObject UploadGSTR1(string company_id, int year, int month, string file, string LoginToken)
        {
            string sSuccessOrError = postData_UploadGSTR1GSTR2(url_type.GSTR1Upload, company_id, year, month, file, LoginToken);
            if (string.IsNullOrWhiteSpace(sSuccessOrError))
            {
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Blank Response from ExpressGST Upload GSTR1");
            }

            dynamic jsonDynamicObj = IntegrationConvert.JsonToDynamicObject(sSuccessOrError);
            if (jsonDynamicObj == null)
            {
                ABLogger.LogException(MethodInfo.GetCurrentMethod(), null, "Express GST Upload GSTR1 Failure : " + sSuccessOrError, "ExpressGST");
                return new IntegrationRetObject(IntegrationReturnCode.Error, "unable to cast in response, Response is " + sSuccessOrError);
            }
            else if (jsonDynamicObj.status != 1)
            {
                ABLogger.LogException(MethodInfo.GetCurrentMethod(), null, "Express GST Upload GSTR1 Failure : " + sSuccessOrError, "ExpressGST");
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Error: " + jsonDynamicObj.errors);
            }
            else
            {
                var ret = new IntegrationRetObject(IntegrationReturnCode.Ok, "");
                return ret;
            }
        }

        /// <summary>
        /// Same flow as UploadGSTR1, but it targets the GSTR2 import endpoint, and its log and
        /// error texts name GSTR2.
        /// </summary>
        public static IntegrationRetObject UploadGSTR2(string company_id, int year, int month, string file, string LoginToken)
        {
            string sSuccessOrError = postData_UploadGSTR1GSTR2(url_type.GSTR2Upload, company_id, year, month, file, LoginToken);
            if (string.IsNullOrWhiteSpace(sSuccessOrError))
            {
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Blank Response from ExpressGST Upload GSTR2");
            }

            dynamic jsonDynamicObj = IntegrationConvert.JsonToDynamicObject(sSuccessOrError);
            if (jsonDynamicObj == null)
            {
                ABLogger.LogException(MethodInfo.GetCurrentMethod(), null, "Express GST Upload GSTR2 Failure : " + sSuccessOrError, "ExpressGST");
                return new IntegrationRetObject(IntegrationReturnCode.Error, "unable to cast in response, Response is " + sSuccessOrError);
            }
            else if (jsonDynamicObj.status != 1)
            {
                ABLogger.LogException(MethodInfo.GetCurrentMethod(), null, "Express GST Upload GSTR2 Failure : " + sSuccessOrError, "ExpressGST");
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Error: " + jsonDynamicObj.errors);
            }
            else
            {
                var ret = new IntegrationRetObject(IntegrationReturnCode.Ok, "");
                return ret;
            }
        }
    }
}
