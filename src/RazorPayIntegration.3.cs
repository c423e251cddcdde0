/*
 * Talks to the RazorPay gateway: creates payment-link invoices through RestSharp, checks
 * HMAC-SHA256 signatures on the values RazorPay sends back after payment, and issues raw JSON or
 * GET calls for other gateway operations through one shared helper. postData picks the HTTP
 * method, headers and Basic credentials from the url_type it is given, and turns gateway errors
 * into a plain string instead of an exception. Both VerifySignature overloads build the same
 * pipe-joined payload and funnel into verifySignature, which compares it with a lowercase hex HMAC
 * keyed by the secret.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using RestSharp.Authenticators;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web;
using System.Collections.Specialized;

namespace Integration
{
    public static partial class RazorPayIntegration
    {
        /// <summary>
        /// Creates a link-type invoice and returns its id, order id and short URL. Failures never
        /// throw; they come back as Success = false with a message. abid is appended to the
        /// callback address's query string.
        /// </summary>
        public static LinkResponse GenerateInvoice(string abid, string apiKey, string secretKey, string vid, string vno, double amount, string description)
        {
            LinkResponse ret = new LinkResponse();
            try
            {
                var client = new RestClient(m_RazorPayGateway);
                client.Authenticator = new HttpBasicAuthenticator(apiKey, secretKey);

                var request = new RestRequest("/invoices/", Method.POST);
                request.AddParameter("type", "link");
                // The amount is sent in hundredths of the major unit, and rounding absorbs double
                // error: for example, 99.99 * 100 gives 9998.999… and is sent as 9999.
                request.AddParameter("amount", Math.Round(amount * 100   ,0));
                request.AddParameter("description", description);
                request.AddParameter("callback_url", "https://payments.example/ABDataService.SVC/RazorPayInvoicePaidCallBack?abid=" + abid);
                request.AddParameter("callback_method", "get");
                var response = client.Execute<RootObject>(request);
                // Only 200 counts as success, so any other status, including other 2xx codes,
                // takes the error branch.
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    var json = JsonConvert.DeserializeObject(response.Content);
                    ret.Success = true;
                    ret.id = IntegrationConvert.ToString(((dynamic)json).id);
                    ret.order_id = IntegrationConvert.ToString(((dynamic)json).order_id);
                    ret.short_url = IntegrationConvert.ToString(((dynamic)json).short_url);
                }
                else
                {
                    ret.Success = false;
                    // An HTTP error status carries no transport error, so the gateway's reply is the reason.
                    ret.ErrorMessage = response.ErrorMessage ?? response.Content;
                }
                return ret;
            }
            catch (Exception e)
            {
                // Exceptions from the request or from deserializing a non-JSON reply are reported
                // through ErrorMessage rather than rethrown.
                ret.Success = false;
                ret.ErrorMessage = e.Message;
                return ret;
            }
        }
        /// <summary>
        /// Joins the four fields with '|' in the fixed order invoice id, receipt, status, payment
        /// id; changing the order changes the HMAC. A null field joins as an empty string.
        /// </summary>
        public static bool VerifySignature(string razorpay_invoice_id, string razorpay_invoice_receipt, string razorpay_invoice_status, string razorpay_payment_id, string expected_signature, string secretKey)
        {
            string body = razorpay_invoice_id + "|" + razorpay_invoice_receipt + "|" + razorpay_invoice_status + "|" + razorpay_payment_id;

            return verifySignature(body, expected_signature, secretKey);
        }

        /// <summary>
        /// Accepts a full redirect URL or just its query string and returns a label instead of a
        /// bool. Missing parameters come back null from the collection and join as empty strings,
        /// and a missing signature never matches.
        /// </summary>
        public static string VerifySignature(string redirectURL, string secretKey)
        {
            char c = '?';
            //Check if Query String Exists
            if (redirectURL.IndexOf(c) >= 0)
            {
                // Drops everything up to and including the first '?', so "x?a=1&b=2" becomes
                // "a=1&b=2"; ParseQueryString also URL-decodes the values.
                redirectURL = redirectURL.Remove(0, redirectURL.IndexOf(c)+ 1);
            }
            NameValueCollection nvc = HttpUtility.ParseQueryString(redirectURL);
           
            string razorpay_invoice_id = nvc["razorpay_invoice_id"];
            string razorpay_invoice_receipt = nvc["razorpay_invoice_receipt"];
            string razorpay_invoice_status = nvc["razorpay_invoice_status"];
            string razorpay_payment_id = nvc["razorpay_payment_id"];
            string razorpay_signature = nvc["razorpay_signature"];

            string body = razorpay_invoice_id + "|" + razorpay_invoice_receipt + "|" + razorpay_invoice_status + "|" + razorpay_payment_id;

            bool verifyCheck = verifySignature(body, razorpay_signature, secretKey);

            if (verifyCheck)
            {
                return "Call from RazorPay";
            }
            else
            {
                return "Spam call";
            }
        }

        /// <summary>
        /// The comparison is ordinal and case-sensitive, so an uppercase hex signature fails, and a
        /// null expected signature gives false.
        /// </summary>
        private static bool verifySignature(string payload, string expectedSignature, string secret)
        {
            string actualSignature = getActualSignature(payload, secret);
            bool isSignatureValid = actualSignature.Equals(expectedSignature);
            return isSignatureValid;
        }

        private static string getActualSignature(string payload, string secret)
        {
            // Secret and payload are encoded as ASCII, so any non-ASCII character becomes '?'
            // before hashing.
            ASCIIEncoding encoding = new ASCIIEncoding();
            byte[] _secretKey = encoding.GetBytes(secret);
            HMACSHA256 hmac = new HMACSHA256(_secretKey);
            byte[] _stringBytes = encoding.GetBytes(payload);
            byte[] _bytes = hmac.ComputeHash(_stringBytes);

            // BitConverter yields the "AB-0F-..." form; stripping the dashes and lowercasing gives
            // the 64-character hex string that verifySignature compares against.
            return BitConverter.ToString(_bytes).Replace("-", "").ToLower();
        }
        /// <summary>
        /// UTF-8 then Base64, so "a:b" becomes "YTpi".
        /// </summary>
        private static string Base64Encode(string plainText)
        {
            var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);
            return System.Convert.ToBase64String(plainTextBytes);
        }

        /// <summary>
        /// account_id and stakeholder_id are passed only to GetURL, and apiKey and secretKey only
        /// to the Basic credentials.
        /// </summary>
        private static string postData(url_type urltype, string dataString, string account_id = "", string stakeholder_id = "", string apiKey = "", string secretKey = "")
        {
            string url = GetURL(urltype, dataString, account_id, stakeholder_id);
            // This setting applies to the whole application domain, not just this request.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            string responseString = string.Empty;
            WebResponse httpResponse = null;
            Stream stream = null;
            
			try
			{
				WebRequest httpRequest = WebRequest.Create(url);
				httpRequest.Timeout = 12000000;
                // FetchTermCondition is the only type sent with no content type and, further down,
                // no Authorization header.
                if(urltype != url_type.FetchTermCondition)
                    httpRequest.ContentType = "application/json";

                // These three types are sent as GET; every other url_type value is POSTed.
                if (urltype == url_type.FetchTermCondition
                    || urltype == url_type.GetAccountStatement
                    || urltype == url_type.GetIFSCDetail
                    )
                    httpRequest.Method = "GET";
                else
                    httpRequest.Method = "POST";
                // The credentials default to the mTestAPIKey/mTestSecretKey pair; the listed types
                // swap in the caller's apiKey and secretKey.
                string appKeyValue = string.Format("{0}:{1}", mTestAPIKey, mTestSecretKey);
                
                    if (urltype == url_type.GetAccountStatement
                        || urltype == url_type.CreateContact
                        || urltype == url_type.CreateFundAccount
                        || urltype == url_type.PayoutAPI
                        || urltype == url_type.PayoutCompositeAPI
                        || urltype == url_type.PayoutLink
                        || urltype == url_type.GeneratePaymentLink)
                        appKeyValue = string.Format("{0}:{1}", apiKey, secretKey);

                string paramValue = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(appKeyValue));
                if (urltype != url_type.FetchTermCondition )
                {
                    httpRequest.Headers.Add(HttpRequestHeader.Authorization, "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(appKeyValue)));
                }

                // A GET carries no body: its values are in the address.
                if (httpRequest.Method == "POST")
                {
                    httpRequest.ContentLength = dataString.Length;
                    using (var streamWriter = new StreamWriter(httpRequest.GetRequestStream()))
                    {
                        streamWriter.Write(dataString);
                    }
                }

                responseString = string.Empty;
                // GetResponse throws a WebException on HTTP error statuses, which moves control to
                // the catch below with responseString still empty.
                using (var streamReader = new StreamReader(httpRequest.GetResponse().GetResponseStream()))
                {
                    responseString = streamReader.ReadToEnd();
                }
                return responseString;
            }
            catch (WebException e)
            {
                // On an HTTP error, the gateway's "error" field becomes the return value. Without
                // it, or when the body is empty or not a JSON object, the result is an empty string.
                // Exceptions other than WebException reach the caller.
                if (e.Response != null)
                {

                    string respStream;
                    using (var reader = new StreamReader(e.Response.GetResponseStream()))
                        respStream = reader.ReadToEnd();
                    var obj = IntegrationConvert.JsonToDynamicObject(respStream) as JObject;
                    if (obj != null && ((dynamic)obj).error != null)
                    {
                        responseString = IntegrationConvert.ToString(((dynamic)obj).error);
                    }
                }
            }
            finally
            {
                if (stream != null)
                    stream.Close();
                if (httpResponse != null)
                    httpResponse.Close();
            }
            return responseString;
        }

        public static IntegrationRetObject GetIFSCDetail(string ifsc_code)
        {
            // The IFSC code goes in as dataString. This type is sent as GET with no body, so the
            // code reaches the gateway only through the address GetURL builds.
            string strRetValue = postData(url_type.GetIFSCDetail, ifsc_code);
            if (string.IsNullOrWhiteSpace(strRetValue)) return new IntegrationRetObject(IntegrationReturnCode.Error, "Blank Response from GetIFSCDetail");
            // A body of exactly "Not Found" is checked before parsing, since it is not JSON.
            if (strRetValue == "Not Found") return new IntegrationRetObject(IntegrationReturnCode.Error, "Not Found");
            // The parsed IFSCDetail serves only as a shape check; the caller gets the raw JSON in
            // JsonDataTable, not this object.
            IFSCDetail resp = IntegrationConvert.JsonToClass(typeof(IFSCDetail), strRetValue) as IFSCDetail;
            if (resp == null) return new IntegrationRetObject(IntegrationReturnCode.Error, "Unable to cast response");
            IntegrationRetObject retValue = new IntegrationRetObject(IntegrationReturnCode.Ok,"");
            retValue.JsonDataTable = strRetValue;
            return retValue;
        }
    }
}
