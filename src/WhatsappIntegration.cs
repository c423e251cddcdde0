/*
 * Sends WhatsApp messages and manages customer accounts on a remote messaging service over HTTPS.
 * SendWhatsAppMessage posts form fields and file uploads with RestSharp. It splits the recipients
 * into one batch of phone numbers and one batch of group ids. The account calls (WebRegister,
 * PurchasePlan, MobileLinkage, CheckStatus) serialize an info object to JSON with
 * IntegrationConvert.ClassToJson and post it through postData, which picks its endpoint with
 * GetURL. MyOperator posts through postDataMyOperator to a separate endpoint. Both post helpers
 * return failures as text starting with "Error: " rather than throwing, and both change
 * process-wide ServicePointManager settings that later requests inherit.
 */
namespace Integration
{
    using System;
    using System.Net;
    using System.IO;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Web;

    using RestSharp;
    using System.Text;
    using System.Runtime.Serialization;

    /// <summary>
    /// Every public call returns an IntegrationRetObject: Ok, with any result text in
    /// JsonDataTable, or Error with a message.
    /// </summary>
    public static class WhatsAppIntegration
    {
        #region Settings
        private static string UserName = "<SERVICE_USER_NAME>";
        private static string Password = "<SERVICE_PASSWORD>";

        private static string ChannelID = "<CHANNEL_ID>";
        #endregion

        #region NotUsed
        private static string SendWhatsAppMessageNew(string dataString)
        {
            string url = "https://app.messageautosender.com/api/v1/message/create";
            string responseFromServer = string.Empty;

            WebResponse response = null;
            Stream dataStream = null;
            try
            {
                byte[] byteArray = System.Text.Encoding.UTF8.GetBytes(dataString);
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;

                WebRequest request = WebRequest.Create(url);
                request.Timeout = 30000;
                request.ContentType = "application/json,multipart/form-data";
                request.Method = "POST";
                request.ContentLength = byteArray.Length;
                request.Headers.Add("Authorization", "Basic <BASIC_AUTH_TOKEN>");
                // Get the request stream.
                dataStream = request.GetRequestStream();
                // Write the data to the request stream.
                dataStream.Write(byteArray, 0, byteArray.Length);
                // Close the Stream object.
                dataStream.Close();
                // Get the response.
                response = request.GetResponse();
                if (response != null)
                {
                    using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                    {
                        responseFromServer = reader.ReadToEnd();
                    }
                }
            }
            catch (Exception ex)
            {
                //in case of any exception
                responseFromServer = "POSTERROR:" + ex.Message;
            }
            finally
            {
                if (dataStream != null)
                    dataStream.Close();
                if (response != null)
                    response.Close();
            }
            return responseFromServer;
        }

        #endregion

        /// <summary>
        /// Input for SendWhatsAppMessage, which reads the fields directly: url is the RestClient
        /// base address and the other fields become form parameters or uploads.
        /// </summary>
        [DataContract]
        public class RequestInfo
        {
            [DataMember]
            public string url;

            [DataMember]
            public string user_name;
            [DataMember]
            public string password;
            [DataMember]
            public string phone_no;
            [DataMember]
            public string message;

            /// <summary>
            /// Null or empty means no uploads. Blank paths and paths of files that do not exist are
            /// skipped without error.
            /// </summary>
            [DataMember]
            public List<string> attachment_paths;
        }

        /// <summary>
        /// Posts the message once for the phone numbers and once for the groups. Ok when every post
        /// was accepted; otherwise Error with the reason.
        /// </summary>
        public static IntegrationRetObject SendWhatsAppMessage(RequestInfo info)
        {
            // The client is shared by both batch posts, so both go to the same url.
            var client = new RestClient(info.url);
            var request = new RestRequest(Method.POST);

            // No trimming is done, so spaces around commas stay part of each entry. A null
            // phone_no throws here, outside the try, so the exception reaches the caller instead
            // of becoming an Error result.
            string[] mobiles = info.phone_no.Split(',');
            string tempPhoneNos = "";
            string tempGroupNames = "";
            // For "911,922,team@g" this gives tempPhoneNos "911,922," and tempGroupNames
            // "team@g,".
            foreach (string mobile in mobiles)
            {
                if (mobile.Contains("@"))
                {
                    tempGroupNames = tempGroupNames + mobile + ",";
                }
                else
                {
                    tempPhoneNos = tempPhoneNos + mobile + ",";
                }
            }
            // Holds at most two batches, phone numbers first and groups second. Each batch is sent
            // as its own post.
            List<string> X = new List<string>();

            // Strips the trailing comma, so the example gives X = ["911,922", "team@g"]. An empty
            // phone_no splits into one empty entry, leaving "," here, so one post is still made
            // with an empty receiverMobileNo.
            if (!string.IsNullOrWhiteSpace(tempPhoneNos))
                X.Add(tempPhoneNos.Remove(tempPhoneNos.Length - 1));
            if (!string.IsNullOrWhiteSpace(tempGroupNames))
                X.Add(tempGroupNames.Remove(tempGroupNames.Length - 1));

            try
            {
                // The first failed batch returns at once, so if the phone batch fails the group
                // batch is never sent.
                foreach (string num in X)
                {
                    // A fresh request for each batch keeps the parameters and files of the
                    // previous batch from being sent again.
                    request = new RestRequest(Method.POST);
                    request.RequestFormat = DataFormat.None;
                    request.Timeout = 30000;
                    request.AddParameter("username", info.user_name);
                    request.AddParameter("password", info.password);

                    request.AddParameter("message", info.message);

                    // Attachments are read again for every batch. Each file is loaded whole into
                    // memory and added as a part named "uploadFile", so several files share that
                    // one part name.
                    if (info.attachment_paths != null && info.attachment_paths.Count > 0)
                    {
                        foreach (string path in info.attachment_paths)
                        {
                            if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
                                continue;
                            string filename = Path.GetFileName(path);
                            request.Files.Add(FileParameter.Create("uploadFile", File.ReadAllBytes(path), filename));
                        }
                    }
                           
                    // A group batch sends an empty receiverMobileNo together with recipientIds. A
                    // phone batch sends only receiverMobileNo.
                    if (num.Contains("@"))
                    {
                        request.AddParameter("receiverMobileNo", "");
                        request.AddParameter("recipientIds", num);
                    }
                    else
                    {
                        request.AddParameter("receiverMobileNo", num);
                    }
                    // Execute reports HTTP failures through the response object, so IsSuccessful
                    // must be checked. The message uses ErrorMessage when the request failed in
                    // transport. Otherwise it uses the status and body, for example "Error:
                    // WhatsApp BadRequest {...}".
                    IRestResponse response = client.Execute(request);
                    if (!response.IsSuccessful)
                        return new IntegrationRetObject(IntegrationReturnCode.Error, "Error: WhatsApp " + (response.ErrorMessage ?? response.StatusCode + " " + response.Content));
                }
            }
            catch (Exception ex)
            { 
                // Catches exceptions thrown inside the loop, such as a file read failing between
                // the Exists check and ReadAllBytes.
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Error: " + ex.Message);
            }
            finally
            { 
            }
            // Reached only when every batch in X was accepted.
            return new IntegrationRetObject(IntegrationReturnCode.Ok, "");
        }

        /// <summary>
        /// Selects which reseller customer endpoint postData calls. GetURL maps each value to a
        /// path suffix.
        /// </summary>
        private enum url_type
        {
            Register, PurchasePlan, MobileLinkage, StatusChecking
        }

        /// <summary>
        /// Builds the endpoint by appending the suffix for urltype to the shared base, for example
        /// Register gives the base plus "create".
        /// </summary>
        private static string GetURL(url_type urltype)
        {
            string url = "https://app.messageautosender.com/api/v1/reseller/customer/";

            switch (urltype)
            {
                case url_type.Register:
                    return url + "create";

                case url_type.PurchasePlan:
                    return url + "applyPlan";

                case url_type.MobileLinkage:
                    return url + "channel/status";

                case url_type.StatusChecking:
                    return url + "detail";

                default:
                    return "";
            }
        }

        /// <summary>
        /// Posts dataString as a JSON body and returns the response body text. When the post fails,
        /// the result is "Error: " followed by the exception message, and the account methods test
        /// for that prefix.
        /// </summary>
        private static string postData(url_type urltype, string dataString)
        {
            string url = GetURL(urltype);

            string responseFromServer = string.Empty;

            try
            {

                // Logs only the endpoint kind and the body length. The body itself, which holds
                // username and password fields, is not written to the log.
                ABLogger.LogInfo(MethodBase.GetCurrentMethod(), "urltype: " + urltype.ToString() + ", dataString length: " + dataString.Length, "WhatsAppWeb_");
                // ServicePointManager settings are global to the process, so these values also
                // apply to every later request made in it.
                System.Net.ServicePointManager.Expect100Continue = true;
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
                WebRequest request = WebRequest.Create(url);
                // Timeout is in milliseconds: 12,000,000 ms is 200 minutes.
                request.Timeout = 12000000;
                request.ContentType = "application/json";
                {
                    bool flgIsUpload = false;
                    request.Method = "POST";
                    flgIsUpload = true;
                    // ContentLength must match the bytes written. StreamWriter encodes as UTF-8 by
                    // default, so the UTF-8 byte count here equals what the writer sends.
                    request.ContentLength = Encoding.UTF8.GetByteCount(dataString);
                    if (flgIsUpload)
                    {
                        try
                        {

                            // Disposing the writer closes the request stream, and the body has to
                            // be complete before GetResponse is called.
                            using (var streamWriter = new StreamWriter(request.GetRequestStream()))
                            {
                                streamWriter.Write(dataString);
                            }
                            responseFromServer = string.Empty;
                            // GetResponse throws a WebException for non-success HTTP statuses.
                            // Such replies therefore land in the catch below, and their response
                            // body is not read.
                            using (StreamReader reader = new StreamReader(request.GetResponse().GetResponseStream()))
                            {
                                responseFromServer = reader.ReadToEnd();
                            }

                        }
                        catch (Exception ex)
                        {
                            // The "Error: " prefix is how callers tell a failed post from a server
                            // reply. A reply body that itself starts with "Error" is treated the
                            // same way by the account methods.
                            responseFromServer = "Error: " + ex.Message;
                            ABLogger.LogException(MethodBase.GetCurrentMethod(), null, "WhatsApp : Exception: " + urltype.ToString() + " " + ex.Message + ", Ex.Data: " + ex.Data.ToString(), "WhatsApp");
                        }
                    }
                    else
                    {
                        System.IO.StreamReader sreader;

                        // Get the response.
                        WebResponse response = request.GetResponse();
                        if (response != null)
                        {
                            using (sreader = new System.IO.StreamReader(response.GetResponseStream()))
                            {
                                responseFromServer = sreader.ReadToEnd();
                            }
                        }
                    }
                    return responseFromServer;
                }
            }
            catch (HttpException ex)
            {
                responseFromServer = "Error: " + ex.Message;
                ABLogger.LogException(MethodBase.GetCurrentMethod(), null, "WhatsApp : Exception: " + urltype.ToString() + " " + ex.Message + ", Ex.Data: " + ex.Data.ToString(), "WhatsApp");
            }

            return responseFromServer;
        }


        /// <summary>
        /// Follows the same post sequence as postData, but always targets one fixed endpoint and
        /// writes no log entry before posting.
        /// </summary>
        private static string postDataMyOperator(string dataString)
        {
            string url = "https://backend.api-wa.co/campaign/myoperator/api";

            string responseFromServer = string.Empty;

            try
            {
                System.Net.ServicePointManager.Expect100Continue = true;
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
                WebRequest request = WebRequest.Create(url);
                request.Timeout = 12000000;
                request.ContentType = "application/json";
                {
                    bool flgIsUpload = false;
                    request.Method = "POST";
                    flgIsUpload = true;
                    request.ContentLength = Encoding.UTF8.GetByteCount(dataString);
                    if (flgIsUpload)
                    {
                        try
                        {

                            using (var streamWriter = new StreamWriter(request.GetRequestStream()))
                            {
                                streamWriter.Write(dataString);
                            }
                            responseFromServer = string.Empty;
                            using (StreamReader reader = new StreamReader(request.GetResponse().GetResponseStream()))
                            {
                                responseFromServer = reader.ReadToEnd();
                            }

                        }
                        catch (Exception ex)
                        {
                            responseFromServer = "Error: " + ex.Message;
                            // Logged under the "WhatsApp" category, the same category postData
                            // uses for its failures.
                            ABLogger.LogException(MethodBase.GetCurrentMethod(), null, "WhatsAppMyOperator : Exception:  " + ex.Message + ", Ex.Data: " + ex.Data.ToString(), "WhatsApp");
                        }
                    }
                    else
                    {
                        System.IO.StreamReader sreader;

                        // Get the response.
                        WebResponse response = request.GetResponse();
                        if (response != null)
                        {
                            using (sreader = new System.IO.StreamReader(response.GetResponseStream()))
                            {
                                responseFromServer = sreader.ReadToEnd();
                            }
                        }
                    }
                    return responseFromServer;
                }
            }
            catch (HttpException ex)
            {
                responseFromServer = "Error: " + ex.Message;
                ABLogger.LogException(MethodBase.GetCurrentMethod(), null, "WhatsAppMyOperator : Exception:  " + ex.Message + ", Ex.Data: " + ex.Data.ToString(), "WhatsApp");
            }

            return responseFromServer;
        }



        #region MyOperator
        /// <summary>
        /// Request body for MyOperator. The whole object is serialized to JSON with ClassToJson,
        /// and apiKey is filled in by MyOperator.
        /// </summary>
        [DataContract]
        public class MyOperatorInfo
        {
            [DataMember]
            public string apiKey;
            [DataMember]
            public string campaignName;
            [DataMember]
            public string destination;
            [DataMember]
            public string userName;

            [DataMember]
            public string source;
            [DataMember]
            public string media;
            [DataMember]
            public string url;
            [DataMember]
            public string filename;

            [DataMember]
            public string templateParams;
            [DataMember]
            public string tags;
            [DataMember]
            public string attributes;
            [DataMember]
            public string attribute_name;
        }

        public static IntegrationRetObject MyOperator(MyOperatorInfo info)
        {
            // Overwrites any apiKey the caller set. The change is made on the caller's own object,
            // so it is still there after the call returns.
            info.apiKey = "<MYOPERATOR_API_KEY>";
            string responseData = postDataMyOperator(IntegrationConvert.ClassToJson(info));

            // A blank reply counts as failure even if the post completed.
            if (string.IsNullOrWhiteSpace(responseData))
            {
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Blank Response from WhatsAppWeb MyOperator");
            }
            // postDataMyOperator reports a failed post as text starting with "Error: ".
            else if (responseData.StartsWith("Error: "))
            {
                return new IntegrationRetObject(IntegrationReturnCode.Error, responseData);
            }
            else
            {
                IntegrationRetObject RetObj = new IntegrationRetObject(IntegrationReturnCode.Ok, "");

                // The reply is not parsed; the raw body is passed back to the caller in
                // JsonDataTable.
                RetObj.JsonDataTable = responseData;

                return RetObj;
            }

        }

        #endregion

        #region WebRegister
        /// <summary>
        /// Request body for WebRegister, serialized to JSON and posted to the Register endpoint.
        /// </summary>
        [DataContract]
        public class WebRegisterInfo
        {
            [DataMember]
            public string username;
            [DataMember]
            public string password;
            [DataMember]
            public string customerUsername;
            [DataMember]
            public string customerPassword;
            [DataMember]
            public string contactNumber;
            [DataMember]
            public string emailId;
        }

        public static IntegrationRetObject WebRegister(WebRegisterInfo info)
        {
            string responseData = postData(url_type.Register, IntegrationConvert.ClassToJson(info));

            if (string.IsNullOrWhiteSpace(responseData))
            {
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Blank Response from WhatsAppWeb Register");
            }
            else if (responseData.Contains("error") && responseData.Contains("Conflict"))
            {
                return new IntegrationRetObject(IntegrationReturnCode.Error, "User Already exist in third party server - Conflict message received");
            }
            else if (responseData.StartsWith("Error"))
            {
                return new IntegrationRetObject(IntegrationReturnCode.Error, responseData);
            }
            else
            {
                // A reply that passed the text checks is parsed. A null result is reported as
                // Error instead of being read.
                dynamic responseObj = IntegrationConvert.JsonToDynamicObject(responseData);

                if (responseObj == null)
                {
                    return new IntegrationRetObject(IntegrationReturnCode.Error, "Unable to cast in dynamic object");
                }
                else if (IntegrationConvert.ToInt32(responseObj.status) != 200)
                {
                    return new IntegrationRetObject(IntegrationReturnCode.Error, responseData);
                }
                else
                {
                    IntegrationRetObject RetObj = new IntegrationRetObject(IntegrationReturnCode.Ok, "");

                    // Only the result member of the parsed reply is passed back, converted to
                    // text.
                    RetObj.JsonDataTable = IntegrationConvert.ToString(responseObj.result);

                    return RetObj;
                }
            }

        }

        #endregion

        #region PurchasePlan
        /// <summary>
        /// Request body for PurchasePlan, serialized to JSON and posted to the PurchasePlan
        /// endpoint.
        /// </summary>
        [DataContract]
        public class WebPurchasePlanInfo
        {
            [DataMember]
            public string username;
            [DataMember]
            public string password;
            [DataMember]
            public string customerUsername;
            [DataMember]
            public string plan;
            [DataMember]
            public string note;
        }

        public static IntegrationRetObject PurchasePlan(WebPurchasePlanInfo info)
        {
            // Follows the same checks as WebRegister except the Conflict test: blank, "Error"
            // prefix, unparsable, then status not 200.
            string responseData = postData(url_type.PurchasePlan, IntegrationConvert.ClassToJson(info));

            if (string.IsNullOrWhiteSpace(responseData))
            {
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Blank Response from WhatsAppWeb PurchasePlan");
            }
            else if (responseData.StartsWith("Error"))
            {
                return new IntegrationRetObject(IntegrationReturnCode.Error, responseData);
            }
            else
            {
                dynamic responseObj = IntegrationConvert.JsonToDynamicObject(responseData);

                if (responseObj == null)
                {
                    return new IntegrationRetObject(IntegrationReturnCode.Error, "Unable to cast in dynamic object");
                }
                else if (IntegrationConvert.ToInt32(responseObj.status) != 200)
                {
                    return new IntegrationRetObject(IntegrationReturnCode.Error, responseData);
                }
                else
                {
                    // An accepted plan returns Ok with no data, and the result member of the reply
                    // is not read.
                    IntegrationRetObject RetObj = new IntegrationRetObject(IntegrationReturnCode.Ok, "");

                    return RetObj;
                }
            }

        }

        #endregion

        #region MobileLinkage
        /// <summary>
        /// Request body for MobileLinkage, serialized to JSON and posted to the MobileLinkage
        /// endpoint.
        /// </summary>
        [DataContract]
        public class WebMobileLinkageInfo
        {
            [DataMember]
            public string username;
            [DataMember]
            public string password;
            [DataMember]
            public string customerUsername;
            [DataMember]
            public string channelId;
        }

        public static IntegrationRetObject MobileLinkage(WebMobileLinkageInfo info)
        {
            string responseData = postData(url_type.MobileLinkage, IntegrationConvert.ClassToJson(info));

            if (string.IsNullOrWhiteSpace(responseData))
            {
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Blank Response from WhatsAppWeb MobileLinkage");
            }
            else if (responseData.StartsWith("Error"))
            {
                return new IntegrationRetObject(IntegrationReturnCode.Error, responseData);
            }
            else
            {
                dynamic responseObj = null;
                // Here alone, a parse exception is caught, and the raw reply is returned as the
                // Error message instead of the exception propagating.
                try
                {
                    responseObj = IntegrationConvert.JsonToDynamicObject(responseData);
                }
                catch (Exception ex)
                {
                    return new IntegrationRetObject(IntegrationReturnCode.Error, responseData);
                }

                if (responseObj == null)
                {
                    return new IntegrationRetObject(IntegrationReturnCode.Error, "Unable to cast in dynamic object");
                }
                else if (IntegrationConvert.ToInt32(responseObj.status) != 200)
                {
                    return new IntegrationRetObject(IntegrationReturnCode.Error, responseData);
                }
                else
                {
                    IntegrationRetObject RetObj = new IntegrationRetObject(IntegrationReturnCode.Ok, "");

                    // Passes back only the image member nested under result. If result is missing,
                    // reading it throws a runtime binding exception out of this method.
                    RetObj.JsonDataTable = IntegrationConvert.ToString(responseObj.result.image);

                    return RetObj;
                }
            }

        }

        #endregion

        #region StatusCheck
        /// <summary>
        /// Request body for CheckStatus, serialized to JSON and posted to the StatusChecking
        /// endpoint.
        /// </summary>
        [DataContract]
        public class WebCheckStatusInfo
        {
            [DataMember]
            public string username;
            [DataMember]
            public string password;
            [DataMember]
            public string customerUsername;
        }

        public static IntegrationRetObject CheckStatus(WebCheckStatusInfo info)
        {
            // Applies the same checks as PurchasePlan and, when they pass, passes back the result
            // member as text, as WebRegister does.
            string responseData = postData(url_type.StatusChecking, IntegrationConvert.ClassToJson(info));

            if (string.IsNullOrWhiteSpace(responseData))
            {
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Blank Response from WhatsAppWeb StatusChecking");
            }
            else if (responseData.StartsWith("Error"))
            {
                return new IntegrationRetObject(IntegrationReturnCode.Error, responseData);
            }
            else
            {
                dynamic responseObj = IntegrationConvert.JsonToDynamicObject(responseData);

                if (responseObj == null)
                {
                    return new IntegrationRetObject(IntegrationReturnCode.Error, "Unable to cast in dynamic object");
                }
                else if (IntegrationConvert.ToInt32(responseObj.status) != 200)
                {
                    // The reply's status must be 200. Any other value returns the full raw reply
                    // as the Error message.
                    return new IntegrationRetObject(IntegrationReturnCode.Error, responseData);
                }
                else
                {
                    IntegrationRetObject RetObj = new IntegrationRetObject(IntegrationReturnCode.Ok, "");

                    // Converted to text for JsonDataTable, so the caller receives the result
                    // member of the reply rather than the whole body.
                    RetObj.JsonDataTable = IntegrationConvert.ToString(responseObj.result);

                    return RetObj;
                }
            }
        }

        #endregion


    }
}
