/*
 * Sends a customer onboarding request to OneAssist over HTTPS and turns the reply into an
 * IntegrationRetObject. UploadRequest serializes an UploadRequestInfo to JSON and logs it. It
 * passes the JSON with the Authorization header value to postData, which picks the endpoint
 * through GetURL and returns the raw response body or an empty string. The reply is parsed into
 * UploadRequestResponseInfo, and only a status of "success" produces an Ok result whose
 * JsonDataTable holds the re-serialized response. The nested DataContract classes define the JSON
 * shapes of the request and the response.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;

namespace Integration
{
    public static class OneAssistIntegration
    {
        /// <summary>
        /// Maps an endpoint kind and an environment flag to a full URL; any kind not matched by a
        /// case yields an empty string.
        /// </summary>
        static string GetURL(url_type urltype, bool production)
        {
            switch (urltype)
            {
                case url_type.UploadRequest:
                    return production
                        ? "https://api.oneassist.in/apigateway/OASYS/webservice/rest/customer/onboardCustomer"
                        : "https://uat1.1atesting.in/apigateway/OASYS/webservice/rest/customer/onboardCustomer";
                default:
                    return string.Empty;
            }
        }

        static string postData(url_type urltype, string dataString, string authorization)
        {
            // The environment flag is passed as true here, so every request goes to the production
            // host.
            string url = GetURL(urltype, true);
            string data = string.Empty;

            WebResponse response = null;
            Stream stream = null;

            // Any exception from creating, sending or reading the request is caught below, and the
            // method then returns the empty string it started with; UploadRequest reports that as
            // a blank response.
            try
            {
                // ServicePointManager.SecurityProtocol is a process-wide setting, so this
                // assignment affects every later connection in the process, not only this request;
                // it has to be set before the request opens its connection.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                WebRequest request = WebRequest.Create(url);
                // Timeout is in milliseconds, so 12000000 allows 200 minutes for the call.
                request.Timeout = 12000000;
                request.ContentType = "application/json";
                request.Method = "POST";
                // The length is counted as UTF-8 without a byte-order mark, which is the default
                // encoding of the StreamWriter below, so the declared length matches the bytes
                // actually written.
                request.ContentLength = new UTF8Encoding(false).GetByteCount(dataString);
                request.Headers.Add("Authorization", authorization);
                // Disposing the writer flushes and closes the request stream, which has to happen
                // before GetResponse sends the request.
                using (var streamWriter = new StreamWriter(request.GetRequestStream()))
                {
                    streamWriter.Write(dataString);
                }
                data = string.Empty;
                using (var streamReader = new StreamReader(request.GetResponse().GetResponseStream()))
                {
                    data = streamReader.ReadToEnd();
                }
                return data;
            }
            catch (Exception)
            {
            }
            finally
            {
                if (stream != null)
                    stream.Close();

                if (response != null)
                    response.Close();
            }
            return data;
        }

        /// <summary>
        /// Groups a numeric initiating-system id, a partner code and a value for the Authorization
        /// header.
        /// </summary>
        [DataContract]
        public class IntegrationSetup
        {
            [DataMember]
            public int initiatingSystem;
            [DataMember]
            public string partnerCode;
            [DataMember]
            public string authorization;
        }

        /// <summary>
        /// Top-level onboarding payload; field names are used as the JSON property names, so their
        /// exact spelling and casing form the wire format.
        /// </summary>
        [DataContract]
        public class UploadRequestInfo
        {
            [DataMember]
            public int initiatingSystem;
            [DataMember]
            public CustomerInfo[] customerInfo;
            [DataMember]
            public AddressInfo[] addressInfo;
            [DataMember]
            public OrderInfo orderInfo;
            [DataMember]
            public PaymentInfo paymentInfo;
        }

        /// <summary>
        /// One customer in the payload; each customer carries its own array of insured assets.
        /// </summary>
        [DataContract]
        public class CustomerInfo
        {
            [DataMember]
            public string firstName;
            [DataMember]
            public string emailId;
            [DataMember]
            public string mobileNumber;
            [DataMember]
            public string gender;
            [DataMember]
            public string relationship;
            [DataMember]
            public string customerdob;
            [DataMember]
            public AssetInfo[] assetInfo;
        }

        /// <summary>
        /// Describes one insured device; invoiceValue is a double, while invoiceDate is passed
        /// through as text.
        /// </summary>
        [DataContract]
        public class AssetInfo
        {
            [DataMember]
            public string productCode;
            [DataMember]
            public string assetMake;
            [DataMember]
            public string assetModel;
            [DataMember]
            public string serialNo1;
            [DataMember]
            public string serialNo2;
            [DataMember]
            public string invoiceDate;
            [DataMember]
            public double invoiceValue;
        }

        [DataContract]
        public class AddressInfo
        {
            [DataMember]
            public string addrType;
            [DataMember]
            public string addrLine1;
            [DataMember]
            public string addrLine2;
            [DataMember]
            public string pinCode;
            [DataMember]
            public string cityCode;
            [DataMember]
            public string stateCode;
        }

        [DataContract]
        public class OrderInfo
        {
            [DataMember]
            public string planCode;
            [DataMember]
            public string partnerCode;
            [DataMember]
            public string partnerBUCode;
            [DataMember]
            public string applicationNo;
            [DataMember]
            public string applicationDate;
        }

        [DataContract]
        public class PaymentInfo
        {
            [DataMember]
            public string paymentMode;
        }

        /// <summary>
        /// Shape of the OneAssist reply; UploadRequest treats status as the success flag and
        /// message as the error text.
        /// </summary>
        [DataContract]
        public class UploadRequestResponseInfo
        {
            [DataMember]
            public CustomerOrderInfo customerOrderInfo;
            [DataMember]
            public MembershipInfo membershipInfo;
            [DataMember]
            public ProductInfo productInfo;
            [DataMember]
            public string status;
            [DataMember]
            public string message;
        }

        [DataContract]
        public class CustomerOrderInfo
        {
            [DataMember]
            public string orderID;
            [DataMember]
            public string planName;
            [DataMember]
            public double price;
            [DataMember]
            public double discount;
        }

        [DataContract]
        public class MembershipInfo
        {
            [DataMember]
            public string membershipNumber;
            [DataMember]
            public string startDate;
            [DataMember]
            public string endDate;
            [DataMember]
            public int primaryCustomerId;
        }

        [DataContract]
        public class ProductInfo
        {
            [DataMember]
            public string productCode;
            [DataMember]
            public string productName;
        }

        /// <summary>
        /// Endpoint kinds that GetURL understands; there is only one.
        /// </summary>
        enum url_type { UploadRequest };

        /// <summary>
        /// Returns Error for null info, for an empty reply (which includes any transport failure
        /// inside postData), for a reply that can't be parsed, and for any status other than
        /// "success"; otherwise it returns Ok. The authorization string is sent unchanged as the
        /// Authorization header value.
        /// </summary>
        public static IntegrationRetObject UploadRequest(string authorization, UploadRequestInfo info)
        {
            if (info == null)
            {
                ABLogger.LogInfo(MethodBase.GetCurrentMethod(), "Invalid input: info", "OneAssist_");
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Invalid input: info");
            }

            string data = IntegrationConvert.ClassToJson(info);
            ABLogger.LogInfo(MethodBase.GetCurrentMethod(), "info " + data, "OneAssist_");
            string response = postData(url_type.UploadRequest, data, authorization);
            ABLogger.LogInfo(MethodBase.GetCurrentMethod(), "response " + response, "OneAssist_");
            if (string.IsNullOrWhiteSpace(response))
            {
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Blank Response from OneAssist");
            }
            // The as cast yields null when JsonToClass returns null or an object of another type,
            // and that case is handled just below.
            var ret = IntegrationConvert.JsonToClass(typeof(UploadRequestResponseInfo), response) as UploadRequestResponseInfo;
            if (ret == null)
            {
                ABLogger.LogInfo(MethodBase.GetCurrentMethod(), "Unable to cast response " + response, "OneAssist_");
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Unable to cast response " + response);
            }
            // The comparison is exact and case-sensitive, so "Success" counts as an error. The log
            // records only message, while the returned error text carries the whole raw response.
            if (ret.status != "success")
            {
                ABLogger.LogInfo(MethodBase.GetCurrentMethod(), "Error " + ret.message, "OneAssist_");
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Error " + response);
            }
            IntegrationRetObject objOut = new IntegrationRetObject(IntegrationReturnCode.Ok, "");
            // The response is serialized again rather than passed on as raw text, so the caller
            // receives only the properties declared on UploadRequestResponseInfo.
            objOut.JsonDataTable = IntegrationConvert.ClassToJson(ret);
            return objOut;
        }

    }
}
