/*
 * Sends sale requests and status queries to a card terminal (EDC) payment gateway and turns the
 * replies into IntegrationRetObject results. The public SendSalesInfo and GetStatus check their
 * input and call postDataForRequest or postDataForStatus. Those build a flat key/value body, sign
 * it with the merchant key, wrap it in a head/body JSON envelope and POST it to the endpoint
 * GetURL picks, returning the raw reply text or an empty string on a WebException. The callers
 * treat an empty reply as an error, parse the body and accept only result codes "S" or "A". Both
 * post methods set the process-wide TLS protocol before connecting.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Web;
using System.IO;
using System.Net;
using System.Web.Script.Serialization;
using System.Net.Http;
using System.Runtime.Serialization;
using System.Reflection;

using RestSharp;
using Newtonsoft.Json;


namespace Integration
{
    public static class PayTM_EDC_Integration
    {

        /// <summary>
        /// Selects which endpoint GetURL returns: the sale request or the status query.
        /// </summary>
        private enum url_type { SalesRequest,Status }

        /// <summary>
        /// Maps an endpoint type and the production flag to a URL: true picks the production host,
        /// false the staging host. A value matching neither branch returns an empty string.
        /// </summary>
        private static string GetURL(url_type urltype, bool production)
        {
           if(urltype == url_type.SalesRequest)
            {
                return production==true ? "https://securegw-edc.paytm.in/ecr/payment/request" : "https://securegw-stage.paytm.in/ecr/payment/request"; 
            }
           if(urltype == url_type.Status)
            {
                return production == true ? "https://securegw-edc.paytm.in/ecr/V2/payment/status" : "https://securegw-stage.paytm.in/ecr/V2/payment/status";
            }


            return "";
        }



        /// <summary>
        /// Sale input supplied by the caller. transactionAmount arrives in the caller's unit;
        /// SendSalesInfo multiplies it by 100 for the request and restores it afterwards.
        /// </summary>
        [DataContract]
        public class SalesRequestInfo
        {
            [DataMember]
            public string transactionDateTime;
            [DataMember]
            public string merchantTransactionId;
            [DataMember]
            public string merchantReferenceNo;
            [DataMember]
            public string transactionAmount;
    }

        /// <summary>
        /// Sale reply body as bound by SendSalesInfo; only resultInfo decides success, and the
        /// other fields are passed back to the caller as JSON.
        /// </summary>
        [DataContract]
        public class SalesResponseInfo
        {
            [DataMember]
            public string merchantTransactionId;
            [DataMember]
            public string paytmMid;
            [DataMember]
            public string paytmTid;
            [DataMember]
            public clsResultInfo resultInfo;
        }


        /// <summary>
        /// Product block that may appear inside a status reply.
        /// </summary>
        [DataContract]
        public class clsProductDetail
        {
            [DataMember]
            public string productCode;

            [DataMember]
            public string manufacturer;

            [DataMember]
            public string category;

            [DataMember]
            public string productSerialNoType;

            [DataMember]
            public string productSerialNoValue;

            [DataMember]
            public string modelName;
        }

        /// <summary>
        /// EMI block that may appear inside a status reply; amounts and rate are numbers, not
        /// strings.
        /// </summary>
        [DataContract]
        public class clsEMIDetails
        {
            [DataMember]
            public string txnType;

            [DataMember]
            public double baseAmount;

            [DataMember]
            public Int32 tenure;

            [DataMember]
            public double emiInterestRate;

            [DataMember]
            public double emiMonthlyAmount;

            [DataMember]
            public double emiTotalAmount;

        }

        /// <summary>
        /// Cashback and subvention block that may appear inside a status reply.
        /// </summary>
        [DataContract]
        public class clsCashBackDetails
        {
            [DataMember]
            public bool bankOfferApplied;

            [DataMember]
            public bool subventionCreated;

            [DataMember]
            public string bankOfferType;

            [DataMember]
            public double bankOfferAmount;

            [DataMember]
            public string subventionType;

            [DataMember]
            public double subventionOfferAmount;

        }
        /// <summary>
        /// Outcome block shared by both replies. Both public methods accept resultCode "S" or "A"
        /// and report every other code as an error that carries resultMsg.
        /// </summary>
        [DataContract]
        public class clsResultInfo
        {
            [DataMember]
            public string resultCode;

            [DataMember]
            public string resultCodeId;

            [DataMember]
            public string resultStatus;

            [DataMember]
            public string resultMsg;
        }


        /// <summary>
        /// Status query input. postDataForStatus reads only merchantTransactionId from it;
        /// GetStatus overwrites paytmMid and paytmTid from setup, and the body's
        /// transactionDateTime is the request time, not this object's field.
        /// </summary>
        [DataContract]
        public class StatusInfo
        {
            [DataMember]
            public string paytmMid;
            [DataMember]
            public string paytmTid;
            [DataMember]
            public string transactionDateTime;
            [DataMember]
            public string merchantTransactionId;
            [DataMember]
            public string merchantReferenceNo;
            
        }

        /// <summary>
        /// Typed shape of a status reply body; the members marked IsRequired = false may be absent
        /// from a reply.
        /// </summary>
        [DataContract]
        public class StatusResponseInfo
        {
            [DataMember]
            public string paytmMid;
            [DataMember]
            public string paytmTid;
            [DataMember]
            public string transactionDateTime;
            [DataMember]
            public string merchantTransactionId;

            [DataMember]
            public string merchantReferenceNo;

            [DataMember]
            public double transactionAmount;

            [DataMember]
            public string acquirementId;

            [DataMember]
            public string retrievalReferenceNo;

            [DataMember]
            public string authCode;

            [DataMember]
            public string issuerMaskCardNo;

            [DataMember]
            public string issuingBankName;

            [DataMember]
            public string bankResponseCode;

            [DataMember]
            public string bankResponseMessage;

            [DataMember]
            public string bankMid;

            [DataMember]
            public string bankTid;

            [DataMember]
            public string acquiringBank;

            [DataMember]
            public string aid;

            [DataMember]
            public string payMethod;

            [DataMember]
            public string cardType;

            [DataMember]
            public string cardScheme;

            [DataMember]
            public double originalAmount;



            [DataMember(IsRequired = false)]
            public string merchantExtendedInfo;

            [DataMember(IsRequired = false)]
            public string extendInfo;

            [DataMember(IsRequired = false)]
            public clsResultInfo resultInfo;

            [DataMember(IsRequired = false)]
            public clsProductDetail productDetails;

            [DataMember(IsRequired = false)]
            public clsCashBackDetails cashbackDetails;

            [DataMember(IsRequired = false)]
            public clsEMIDetails emiDetails;

            /// <summary>
            /// An instance made with new starts with non-null nested blocks, so code reading them
            /// straight after construction needs no null checks.
            /// </summary>
            public StatusResponseInfo()
            {
                productDetails = new clsProductDetail();
                resultInfo = new clsResultInfo();
                cashbackDetails = new clsCashBackDetails();
                emiDetails = new clsEMIDetails();
            }
        }

        /// <summary>
        /// Builds, signs and POSTs a sale request and returns the reply text, or an empty string
        /// when the web request fails. The amount in info must already be scaled by SendSalesInfo.
        /// </summary>
        private static string postDataForRequest(SalesRequestInfo info, PayTMIntegration.IntegrationSetup setup)
        {

            Dictionary<string, string> dict = new Dictionary<string, string>();
            // Local time at the moment of building; it goes into the envelope head only, not into
            // the signed body.
            string requestTS = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

            dict.Add("paytmMid", setup.merchant_id);
            dict.Add("paytmTid", setup.terminal_id);
            dict.Add("transactionDateTime", info.transactionDateTime);
            dict.Add("merchantTransactionId", info.merchantTransactionId);
            // A null or blank reference number is left out of both the signed fields and the body,
            // rather than being sent as an empty value.
            if (!(info.merchantReferenceNo == null || info.merchantReferenceNo.Trim() == ""))
            {
                dict.Add("merchantReferenceNo", info.merchantReferenceNo);
            }
            
            dict.Add("transactionAmount", info.transactionAmount);


           
            string sign = "";
            // The checksum covers exactly the entries in dict at this point, so any entry added
            // after this line would be sent without being covered by the signature.
            sign = Paytm.Checksum.generateSignature(dict, setup.merchant_key);


            // Object to json string.
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            string jsonBody = serializer.Serialize(dict);


            // Unwraps any value that is an object serialized as a quoted string, so nested objects
            // appear as raw JSON in the body. The serializer's escapes in string values stay, so a
            // value that holds a quote or backslash reads back as the value that was signed.
            jsonBody = jsonBody.Replace(":\"{", ":{").Replace("}\",", "},");


            // Fixed envelope: version 3.1, channel EDC, the request time and the checksum in the
            // head, with the serialized dict as the body.
            string requestJson = "{\"head\":{\"version\":\"3.1\",\"requestTimeStamp\":\"" + requestTS + "\",\"channelId\":\"EDC\",\"checksum\":\"" + sign + "\"}"
            + ",\"body\":" + jsonBody + "}";



            // Sets the protocol for every later ServicePointManager connection in the process, not
            // just this request.
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;



            
            try
            {
                string uriString = GetURL(url_type.SalesRequest, setup.is_production);


                HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(uriString);

                
                
                request.ContentType = "application/json";
                request.MediaType = "application/json";
                request.Accept = "application/json";
                request.Method = "POST";

               

                // Disposing the writer closes the request stream, which has to happen before
                // GetResponse sends the request.
                using (var streamWriter = new StreamWriter(request.GetRequestStream()))
                {
            
                    streamWriter.Write(requestJson);
                  


                }

                // Get the response.
                string retStr = String.Empty;

                // HttpWebRequest throws WebException for error HTTP statuses as well as for
                // network failures, so those replies end in the catch below.
                using (StreamReader stream = new StreamReader(request.GetResponse().GetResponseStream()))
                {
                    retStr = stream.ReadToEnd();
                    // Logs the whole request, checksum included, together with the reply.
                    ABLogger.LogInfo(MethodBase.GetCurrentMethod(), "Requested Json= " + requestJson + ", Response Json=: " + retStr, "PayTMEDC_");
                }

                return retStr;




            }
            catch (System.Net.WebException ex)
            {
                // Only WebException is caught here; any other exception passes up to the caller.
                ABLogger.LogInfo(MethodBase.GetCurrentMethod(), "Requested Json= " + requestJson+ ", Exception=: " + ex.Message, "PayTMEDC_");
                // The empty string is the failure signal that the public methods turn into "Blank
                // Response from PayTM-EDC".
                return "";
            }

        }

        /// <summary>
        /// Same sign, wrap and POST flow as postDataForRequest, but against the status endpoint,
        /// with a body of merchant id, terminal id, the current time and merchantTransactionId
        /// only.
        /// </summary>
        private static string postDataForStatus(StatusInfo info, PayTMIntegration.IntegrationSetup setup)
        {
            string requestTS = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

            Dictionary<string, string> dict = new Dictionary<string, string>();
  
            dict.Add("paytmMid", setup.merchant_id);
            dict.Add("paytmTid", setup.terminal_id);
            // The same timestamp fills both the signed body field and the head's requestTimeStamp.
            dict.Add("transactionDateTime", requestTS);
            dict.Add("merchantTransactionId", info.merchantTransactionId);
            string sign = "";
            sign = Paytm.Checksum.generateSignature(dict, setup.merchant_key);



            JavaScriptSerializer serializer = new JavaScriptSerializer();
            string jsonBody = serializer.Serialize(dict);


            // Same unwrapping of quoted nested objects as in postDataForRequest.
            jsonBody = jsonBody.Replace(":\"{", ":{").Replace("}\",", "},");



            string requestJson = "{\"head\":{\"version\":\"3.1\",\"requestTimeStamp\":\"" + requestTS + "\",\"channelId\":\"EDC\",\"checksum\":\"" + sign + "\"}"
            + ",\"body\":" + jsonBody + "}";



            // Same process-wide protocol setting as in postDataForRequest.
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;


            try
            {

                string uriString = GetURL(url_type.Status, setup.is_production);


                HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(uriString);

                request.ContentType = "application/json";
                request.MediaType = "application/json";
                request.Accept = "application/json";
                request.Method = "POST";
                using (var streamWriter = new StreamWriter(request.GetRequestStream()))
                {

                    streamWriter.Write(requestJson);

                }

                // Get the response.
                string retStr = String.Empty;

                // Error HTTP statuses throw WebException here too and end in the catch, which
                // returns an empty string.
                using (StreamReader stream = new StreamReader(request.GetResponse().GetResponseStream()))
                {
                    retStr = stream.ReadToEnd();
                    ABLogger.LogInfo(MethodBase.GetCurrentMethod(), "Requested Json= " + requestJson + ", Response Json=: " + retStr, "PayTMEDC_");
                }

                return retStr;



            }
            catch (System.Net.WebException ex)
            {
                // Only WebException is caught; GetStatus's own catch handles everything else.
                ABLogger.LogInfo(MethodBase.GetCurrentMethod(), "Requested Json= " + requestJson + ", Exception=: " + ex.Message, "PayTMEDC_");
                return "";
            }
        }


        /// <summary>
        /// Sends one sale and returns Ok with the bound reply as JSON, or Error with a message for
        /// null input, a blank reply, a reply that does not bind, a missing resultInfo or a result
        /// code other than "S" or "A". There is no catch here, so exceptions other than
        /// WebException reach the caller.
        /// </summary>
        public static IntegrationRetObject SendSalesInfo(SalesRequestInfo info, PayTMIntegration.IntegrationSetup setup)
        {

            if (info == null)
            {
                ABLogger.LogInfo(System.Reflection.MethodBase.GetCurrentMethod(), "Invalid input: info", "PayTMEDC_");
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Invalid input: info");
            }

            double transactionAmount;

            // Example: "12.50" is read as 12.5 and multiplied to 1250.0, the value sent in the
            // request.
            transactionAmount = IntegrationConvert.ToDouble(info.transactionAmount) * 100.0;

            // Convert to Paisa for the request, and give the caller back its own amount after it,
            // so a retry with the same object is not converted twice.
            string callerAmount = info.transactionAmount;
            info.transactionAmount = IntegrationConvert.ToString(transactionAmount);

            // The logged JSON shows the scaled amount, because info was changed just above.
            var json = IntegrationConvert.ClassToJson(info);

            ABLogger.LogInfo(System.Reflection.MethodBase.GetCurrentMethod(), "info " + json, "PayTMEDC_");
            string responseString = postDataForRequest(info, setup);
            // Restored only once the post has returned; the request was already built from the
            // scaled value.
            info.transactionAmount = callerAmount;

            ABLogger.LogInfo(System.Reflection.MethodBase.GetCurrentMethod(), "response " + responseString, "PayTMEDC_");

            if (string.IsNullOrWhiteSpace(responseString))
            {
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Blank Response from PayTM-EDC");
            }

            // dy may be null for a reply that cannot be parsed; the ?. below passes null on
            // instead of throwing.
            dynamic dy = IntegrationConvert.JsonToDynamicObject(responseString);

           
            // The body is re-serialized from the dynamic object and then bound to
            // SalesResponseInfo. A response that is not JSON or has no body binds to null.
            SalesResponseInfo result = IntegrationConvert.JsonToClass(typeof(SalesResponseInfo), IntegrationConvert.ToString(dy?.body)) as SalesResponseInfo;

            if (result == null)
            {
                         ABLogger.LogInfo(System.Reflection.MethodBase.GetCurrentMethod(), "Unable to cast response " + responseString, "PayTMEDC_");

                    return new IntegrationRetObject(IntegrationReturnCode.Error, "Unable to cast response " + responseString);
            }

            if (result.resultInfo == null)
            {
                ABLogger.LogInfo(System.Reflection.MethodBase.GetCurrentMethod(), "result.resultInfo is null", "PayTMEDC_");

                return new IntegrationRetObject(IntegrationReturnCode.Error, "result.resultInfo is null");
            }
           
            // Any code other than "S" or "A", including null, is reported as an error with
            // resultMsg.
            if (!(result.resultInfo.resultCode == "S" || result.resultInfo.resultCode == "A"))
            {
                // Error, exit

                ABLogger.LogInfo(System.Reflection.MethodBase.GetCurrentMethod(), "Error " + result.resultInfo.resultMsg, "PayTMEDC_");

                return new IntegrationRetObject(IntegrationReturnCode.Error, "Error " + result.resultInfo.resultMsg);
            }

           

            IntegrationRetObject ret = new IntegrationRetObject(IntegrationReturnCode.Ok, "");


            // The returned JSON is the bound SalesResponseInfo, so reply fields outside that class
            // are not passed on.
            ret.JsonDataTable = IntegrationConvert.ClassToJson(result);

            return ret;
        }


        /// <summary>
        /// Queries one transaction's status and returns Ok with the raw reply body as JSON, or
        /// Error with a message. The catch-all turns any exception, including failures of the
        /// dynamic member access, into an Error result.
        /// </summary>
        public static IntegrationRetObject GetStatus(StatusInfo info, PayTMIntegration.IntegrationSetup setup)
        {
            try
            {

                // fill params
                if (info == null)
                {
                    ABLogger.LogInfo(System.Reflection.MethodBase.GetCurrentMethod(), "Invalid input: info", "PayTMEDC_");
                    return new IntegrationRetObject(IntegrationReturnCode.Error, "Invalid input: info");
                }

                // Writes the setup's merchant and terminal ids into the caller's object as a side
                // effect.
                info.paytmMid = setup.merchant_id;
                info.paytmTid = setup.terminal_id;
                var responseString = postDataForStatus(info, setup);


                
                ABLogger.LogInfo(System.Reflection.MethodBase.GetCurrentMethod(), "response " + responseString, "PayTMEDC_");
                

                if (string.IsNullOrWhiteSpace(responseString))
                {
                    return new IntegrationRetObject(IntegrationReturnCode.Error, "Blank Response from PayTM-EDC");
                }

                dynamic dy = IntegrationConvert.JsonToDynamicObject(responseString);

                // The checks run from the outer level inward, so each dynamic member is read only
                // after its parent has been found non-null.
                if (dy == null)
                {
                    ABLogger.LogInfo(System.Reflection.MethodBase.GetCurrentMethod(), "Unable to cast response " + responseString, "PayTMEDC_");
                    return new IntegrationRetObject(IntegrationReturnCode.Error, "Unable to cast response " + responseString);
                }

                if(dy.body == null)
                {
                    ABLogger.LogInfo(System.Reflection.MethodBase.GetCurrentMethod(), "Unable to cast response.body " + responseString, "PayTMEDC_");
                    return new IntegrationRetObject(IntegrationReturnCode.Error, "Unable to cast response.body " + responseString);
                }

                if(dy.body.resultInfo == null)
                {
                    ABLogger.LogInfo(System.Reflection.MethodBase.GetCurrentMethod(), "Unable to cast response.body.resultInfo " + responseString, "PayTMEDC_");
                    return new IntegrationRetObject(IntegrationReturnCode.Error, "Unable to cast response.body.resultInfo " + responseString);
                }

                // The same "S" or "A" rule as the sale path, applied to the dynamic body.
                if (dy.body.resultInfo.resultCode != "S" && dy.body.resultInfo.resultCode != "A")
                {
                    ABLogger.LogInfo(System.Reflection.MethodBase.GetCurrentMethod(), "Error " + dy.body.resultInfo.resultMsg, "PayTMEDC_");

                    return new IntegrationRetObject(IntegrationReturnCode.Error, "Error " + dy.body.resultInfo.resultMsg);
                }

                IntegrationRetObject ret = new IntegrationRetObject(IntegrationReturnCode.Ok, "");

                // Unlike the sale path, the body is passed on whole, so fields beyond any class
                // shape, such as the product, EMI and cashback blocks, are kept.
                ret.JsonDataTable = IntegrationConvert.ToString(dy.body);
                

                return ret;





            }
            catch (Exception ex)
            {
                ABLogger.LogInfo(System.Reflection.MethodBase.GetCurrentMethod(), "Exception " + ex.Message, "PayTMEDC_");
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Exception " + ex.Message);

            }
        }


    }
}
