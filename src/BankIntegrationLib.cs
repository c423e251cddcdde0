/*
 * Builds, encrypts and posts JSON requests to the ICICI banking API, and defines the JSON envelope
 * of the bank's deposit callback and its acknowledgement. DeRegistration first calls
 * setAggregator, which fills static fields (aggregator ID and name, API key, forwarding header,
 * certificate files and password). postData and the request body then read those fields, so the
 * aggregator must be set before posting. postData encrypts the body, sends it, and returns either
 * the raw reply or a string starting "POSTERROR:" instead of throwing. Callers check for that
 * marker before decrypting and parsing the reply.
 */
using System;
using System.Linq;
using System.Text;
using System.Net;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Runtime.Serialization;
using System.Security;
using System.Security.Cryptography.X509Certificates;

namespace Integration
{
    public static partial class BankIntegration
    {
        /// <summary>
        /// Envelope of the deposit callback: a request ID, a service name, an encrypted key, the
        /// encrypted payload and its IV, each optional on the wire and defaulting to an empty
        /// string in code.
        /// </summary>
        [DataContract]
        public class Deposite_Callback_input_main
        {
            [DataMember(IsRequired = false)]
            public string requestId = "";
            [DataMember(IsRequired = false)]
            public string service = "";
            [DataMember(IsRequired = false)]
            public string encryptedKey = "";
            [DataMember(IsRequired = false)]
            public string encryptedData = "";
            [DataMember(IsRequired = false)]
            public string iv = "";
        }

        /// <summary>
        /// The acknowledgement returned to the bank's deposit callback: the callback's envelope and
        /// the hashing, client and optional fields.
        /// </summary>
        [DataContract]
        public class Deposite_Callback_output_main : Deposite_Callback_input_main
        {
            [DataMember(IsRequired = false)]
            public string oaepHashingAlgorithm = "";
            [DataMember(IsRequired = false)]
            public string clientInfo = "";
            [DataMember(IsRequired = false)]
            public string optionalParam = "";
        }

        #region ICICI

        [DataContract]
        public static partial class ICICI
        {
            //ICICI 
            private static void setAggregator(string Aggregator)
            {
                // Sets the shared static fields that postData and the request builders read. Any
                // value other than "Garmero", including null, selects the second set.
                if (Aggregator == "Garmero")
                {
                    // With this set, XForwardedFor is empty, so postData sends no x-forwarded-for
                    // header.
                    AggrID = "<AGGR_ID_1>";
                    AggrName = "GARMERO";
                    APIKey = "<API_KEY_1>";
                    XForwardedFor = "";
                    EncryptionFile = "\\EncryptNew.txt";
                    DecryptionFile = "\\Decrypt.pfx";
                    CertificatePassword = "<CERTIFICATE_PASSWORD_1>";
                }
                else
                {
                    AggrID = "<AGGR_ID_2>";
                    AggrName = "FENTEMEX";
                    // A non-empty value here makes postData add an x-forwarded-for header carrying
                    // this address.
                    XForwardedFor = "203.0.113.10";
                    APIKey = "<API_KEY_2>";
                    EncryptionFile = "\\ICICIEncryptProd.txt";
                    DecryptionFile = "\\ICICIDeCrypt.pfx";
                    CertificatePassword = "<CERTIFICATE_PASSWORD_2>";
                }
            }

            /// <summary>
            /// Returns the raw response body, or "POSTERROR:" plus the exception message on any
            /// failure, so callers never see an exception from the request itself.
            /// </summary>
            private static string postData(string dataString,string ApiName)
            {
                string URL = "";

                // Only "tokentransaction" uses a fixed full URL; any other name is appended to
                // BaseURL, so "Deregistration" posts to BaseURL + "Deregistration".
                if(ApiName == "tokentransaction")
                {
                    URL = "https://apibankingone.icicibank.com/api/v1/CIB/tokentransaction";
                }
                else
                {
                    URL = BaseURL + ApiName;
                }
                
                // Calls that name no aggregator, such as InstaOD's, use the set that setAggregator
                // gives for none when nothing was set on this thread.
                if (APIKey == null)
                    setAggregator(null);
                // Stays empty if no response object is obtained, which callers then try to decrypt
                // like any other reply.
                string response = string.Empty;
                System.Net.WebResponse webResponse = null;
                Stream webStream = null;
                try
                {
                    ABLogger.LogInfo(MethodBase.GetCurrentMethod(), "*****1.ICICI-Int : " + URL + " : DataString : " + dataString,"ICIC");
                    // The posted body is the certificate-encrypted text, not the JSON itself.
                    dataString = EncryptUsingCertificate(dataString, ICICI.EncryptionMode.Other);
                    ABLogger.LogInfo(MethodBase.GetCurrentMethod(), "*****2.ICICI-Int : " + URL + " : DataString Encrypted : " + dataString, "ICIC");

                    // ContentLength must be the UTF-8 byte count, which can exceed the character
                    // count for non-ASCII text.
                    byte[] _dataString = new UTF8Encoding().GetBytes(dataString);
                    // This sets the protocol for the whole process, not just this request.
                    System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                    System.Net.WebRequest webRequest = System.Net.WebRequest.Create(URL);
                    // The timeout is in milliseconds, so this is 100 seconds.
                    webRequest.Timeout = 100000;
                    webRequest.ContentType = "text/plain";
                    webRequest.Method = "POST";
                    webRequest.ContentLength = _dataString.Length;
                    if (XForwardedFor != "")
                    {
                        webRequest.Headers.Add("x-forwarded-for", XForwardedFor);
                    }
                    webRequest.Headers.Add("apikey", APIKey);
                    // The key is masked before logging; the empty check is needed because
                    // String.Replace throws ArgumentException when the text to replace is empty.
                    string loggedHeaders = string.IsNullOrEmpty(APIKey) ? webRequest.Headers.ToString() : webRequest.Headers.ToString().Replace(APIKey, "****");
                    ABLogger.LogInfo(MethodBase.GetCurrentMethod(), "*****3.ICICI-Int : " + URL + " : Headers : " + loggedHeaders, "ICIC");
                    webStream = webRequest.GetRequestStream();
                    webStream.Write(_dataString, 0, _dataString.Length);
                    // The request stream must be closed before GetResponse so the body is
                    // complete; the finally block closes it again if an exception left it open.
                    webStream.Close();
                    // A non-success HTTP status makes GetResponse throw a WebException, which the
                    // catch turns into the POSTERROR string.
                    webResponse = webRequest.GetResponse();

                    if (webResponse != null)
                    {
                        using (StreamReader dataReader = new StreamReader(webResponse.GetResponseStream()))
                        {
                            response = dataReader.ReadToEnd();
                            ABLogger.LogInfo(MethodBase.GetCurrentMethod(), "*****4.ICICI-Int : " + URL + " : Response : " + response, "ICIC");
                        }
                    }
                }
                catch (Exception e)
                {
                    response = "POSTERROR:" + e.Message;
                    ABLogger.LogException(MethodBase.GetCurrentMethod(), e, "*****ICICI-Int Post Data Exception : " + e.Message, "ICIC");
                }
                finally
                {
                    if (webStream != null)
                    {
                        webStream.Close();
                    }
                    if (webResponse != null)
                    {
                        webResponse.Close();
                    }
                }
                return response;
            }

            public static IntegrationRetObject DeRegistration(PaymentRegistrationRequest info)
            {
                // The aggregator is set before validation, so even a rejected call changes the
                // shared fields.
                setAggregator(info.Agregator);
                string respCode = String.Empty;
                string respDesc = String.Empty;
                // Corporate and user IDs are required; URN is passed through unchecked.
                if (String.IsNullOrWhiteSpace(info.corp_id) || String.IsNullOrWhiteSpace(info.user_id))
                {
                    ABLogger.LogInfo(MethodBase.GetCurrentMethod(), "Invalid Corporate / User ID","ICIC");
                    return new IntegrationRetObject(IntegrationReturnCode.Error, "Invalid Corporate / User ID");
                }

                dynamic jsonOutJson = new JObject();
                jsonOutJson.AGGRID = AggrID;
                jsonOutJson.AGGRNAME = AggrName;
                jsonOutJson.CORPID = info.corp_id;
                jsonOutJson.USERID = info.user_id;
                jsonOutJson.URN = info.urn;

                // Serialized without indentation before encryption.
                string jsonOutStr = jsonOutJson.ToString(Formatting.None);
                string ResponseStr = postData(jsonOutStr, "Deregistration");

                // Contains rather than StartsWith, so any reply text that includes the marker is
                // also treated as a failed post.
                if (ResponseStr.Contains("POSTERROR:"))
                {
                    return new IntegrationRetObject(IntegrationReturnCode.Error, ResponseStr);                    
                }
                try
                {
                    // A reply that fails to decrypt or parse, including an empty one, ends in the
                    // catch and returns Error with the exception message.
                    string ResponseDecrypRes = DecryptUsingCertificate(ResponseStr, ICICI.EncryptionMode.Other);
                    dynamic jsonResp = JsonConvert.DeserializeObject(ResponseDecrypRes);
                    respCode = IntegrationConvert.ToString(jsonResp.Response);
                    respDesc = IntegrationConvert.ToString(jsonResp.Message);
                }
                catch (Exception ex)
                {
                    ABLogger.LogInfo(MethodBase.GetCurrentMethod(), "********ICICI Exception Deserialization " + ex.Message,"ICIC");
                    return new IntegrationRetObject(IntegrationReturnCode.Error, ex.Message);                    
                }
               
                // Both sides are upper-cased, so the comparison ignores case. A "not registered"
                // message also counts as done: Response "FAILURE" with Message "User not
                // registered" returns Ok, so deregistering an unknown user succeeds.
                if (respCode.ToUpper() == "Success".ToUpper() ||
                    respDesc.ToUpper().Contains("NOT REGISTERED".ToUpper()))
                {
                    return new IntegrationRetObject(IntegrationReturnCode.Ok, "ICICI DeRegistration Done !!!");
                }
                else
                {
                    // The bank's message text is returned as the error detail and may be empty if
                    // the reply had no Message.
                    return new IntegrationRetObject(IntegrationReturnCode.Error, respDesc);
                }
            }
        }

        #endregion

    }
}
