/*
 * Drives card-terminal transactions through the Pine Labs Plutus cloud API: uploading a billed
 * transaction, querying its status and cancelling it. Each public method serializes its request
 * class to JSON and logs it with the security token masked by MaskSecret. It then sends the JSON
 * through postData, which resolves a production or test endpoint via GetURL and returns the raw
 * body, or an empty string on failure. Replies are parsed into the matching response class, and
 * only a ResponseCode of 0 yields an Ok IntegrationRetObject carrying the re-serialized response.
 * Status and cancel requests identify a transaction by the same PlutusTransactionReferenceID field
 * that the upload response returns.
 */
using System;
using System.Collections.Generic;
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
    public static class PineLabIntegration
    {
        /// <summary>
        /// Joins the environment's base URL with the operation path; an endpoint kind without a
        /// case yields an empty string.
        /// </summary>
        static string GetURL(url_type urltype, bool production)
        {
            var baseURL = production ? "https://www.plutuscloudservice.in:8201/API/CloudBasedIntegration/V1" : "https://www.plutuscloudserviceuat.in:8201/API/CloudBasedIntegration/V1";
            switch (urltype)
            {
                case url_type.UploadBilledTransaction:
                    return baseURL + "//UploadBilledTransaction";
                case url_type.GetStatus:
                    return baseURL + "//GetCloudBasedTxnStatus";
                case url_type.CancelTransaction:
                    return baseURL + "//CancelTransaction";
                default:
                    return string.Empty;
            }
        }

        static string postData(url_type urltype, string dataString, bool is_production)
        {
            // is_production selects between the production and test hosts for every operation.
            string url = GetURL(urltype, is_production);
            string data = string.Empty;

            WebResponse response = null;
            Stream stream = null;

            // Any exception while sending or reading is caught below, and the empty string is
            // returned; each public method then reports "Blank Response from PineLab".
            try
            {
                // This is a process-wide setting, so the assignment affects every later connection
                // in the process and must come before the request opens its connection.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                WebRequest request = WebRequest.Create(url);
                // The timeout is in milliseconds: 12000000 ms is 200 minutes.
                request.Timeout = 12000000;
                request.ContentType = "application/json";
                request.Method = "POST";
                // The count uses UTF-8 without a byte-order mark, matching the StreamWriter
                // default below, so ContentLength equals the bytes written.
                request.ContentLength = new UTF8Encoding(false).GetByteCount(dataString);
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
        /// Replaces every occurrence of the secret with "****"; null or empty data or secret
        /// returns data unchanged, which also keeps String.Replace from throwing on an empty search
        /// value. For example, with the token t0k, {"SecurityToken":"t0k"} becomes
        /// {"SecurityToken":"****"}, and any other text in the JSON equal to the token is masked as
        /// well.
        /// </summary>
        static string MaskSecret(string data, string secret)
        {
            if (string.IsNullOrEmpty(data) || string.IsNullOrEmpty(secret))
                return data;
            return data.Replace(secret, "****");
        }

        /// <summary>
        /// Groups a merchant id, a security token and an environment flag, which line up with the
        /// MerchantID and SecurityToken request fields and the is_production argument of the public
        /// methods.
        /// </summary>
        [DataContract]
        public class IntegrationSetup
        {
            [DataMember]
            public int merchant_id;
            [DataMember]
            public string security_token;
            [DataMember]
            public bool is_production;
        }
        /// <summary>
        /// Body of an upload; the SecurityToken travels inside the JSON, which is why the request
        /// log passes through MaskSecret.
        /// </summary>
        [DataContract]
        public class UploadBilledTransactionRequest
        {
            [DataMember]
            public string TransactionNumber;
            [DataMember]
            public int SequenceNumber;
            [DataMember]
            public string AllowedPaymentMode;
            [DataMember]
            public string MerchantStorePosCode;
            [DataMember]
            public int Amount;
            [DataMember]
            public string UserID;
            [DataMember]
            public int MerchantID;
            [DataMember]
            public string SecurityToken;
            [DataMember]
            public string IMEI;
            [DataMember(IsRequired = false)]
            public string CustomerMobileNumber;
            [DataMember]
            public int AutoCancelDurationInMinutes;
            [DataMember(IsRequired = false)]
            public int oemid;
        }

        /// <summary>
        /// A ResponseCode of 0 means success; PlutusTransactionReferenceID is the id that the
        /// status and cancel requests carry.
        /// </summary>
        [DataContract]
        public class UploadBilledTransactionResponse
        {
            [DataMember]
            public int ResponseCode;
            [DataMember]
            public string ResponseMessage;
            [DataMember]
            public int PlutusTransactionReferenceID;
            [DataMember(IsRequired = false)]
            public string[] AdditionalInfo;
        }

        /// <summary>
        /// Identifies the transaction to query by both PlutusTransactionReferenceID and
        /// TransactionNumber, together with the same merchant credentials as the upload.
        /// </summary>
        [DataContract]
        public class StatusInfoRequest
        {
            [DataMember]
            public int MerchantID;
            [DataMember]
            public string SecurityToken;
            [DataMember]
            public string IMEI;
            [DataMember]
            public string UserID;
            [DataMember]
            public string MerchantStorePosCode;
            [DataMember]
            public int PlutusTransactionReferenceID;
            [DataMember]
            public string TransactionNumber;
            [DataMember(IsRequired = false)]
            public string[] AdditionalInfo;
        }

        /// <summary>
        /// Besides the values read from the reply, GetStatus can overwrite BankTID, PaymentMode and
        /// Amount with values taken from the TransactionData tag list.
        /// </summary>
        [DataContract]
        public class StatusInfoResponse
        {
            [DataMember]
            public int ResponseCode;
            [DataMember]
            public string ResponseMessage;
            [DataMember]
            public int PlutusTransactionReferenceID;
            [DataMember(IsRequired = false)]
            public List<StatusInfoResponseTransactionData> TransactionData;
            [DataMember(IsRequired = false)]
            public string CardNumber;
            [DataMember(IsRequired = false)]
            public double InstantDiscount;
            [DataMember(IsRequired = false)]
            public double Amount;
            [DataMember(IsRequired = false)]
            public string BankTID;
            [DataMember(IsRequired = false)]
            public string PaymentMode;
            [DataMember(IsRequired = false)]
            public string AcquirerName;
            [DataMember(IsRequired = false)]
            public string CardType;
        }

        /// <summary>
        /// One tag/value pair from the status reply; GetStatus reads only the tags TID, PaymentMode
        /// and Amount.
        /// </summary>
        [DataContract]
        public class StatusInfoResponseTransactionData
        {
            [DataMember]
            public string Tag;
            [DataMember]
            public string Value;
        }

        /// <summary>
        /// Cancels a transaction identified by PlutusTransactionReferenceID, sending the Amount
        /// together with the merchant credentials.
        /// </summary>
        [DataContract]
        public class CancelTransactionRequest
        {
            [DataMember]
            public int MerchantID;
            [DataMember]
            public string SecurityToken;
            [DataMember]
            public string IMEI;
            [DataMember]
            public string MerchantStorePosCode;
            [DataMember]
            public int PlutusTransactionReferenceID;
            [DataMember]
            public int Amount;
            [DataMember(IsRequired = false)]
            public string[] AdditionalInfo;
        }

        [DataContract]
        public class CancelTransactionResponse
        {
            [DataMember]
            public int ResponseCode;
            [DataMember]
            public string ResponseMessage;
        }

        /// <summary>
        /// Request modes a caller can pass to UploadBilledTransaction.
        /// </summary>
        public enum RequestMode { Normal, BrandIMEI, PaperPOS, BankEMI, AmazonPay, UPISalesWithGST, SaleWithWithoutInstanstDiscount }
        /// <summary>
        /// Endpoint kinds that GetURL maps to paths.
        /// </summary>
        enum url_type { UploadBilledTransaction, GetStatus, CancelTransaction };

        /// <summary>
        /// Returns Error for null info, a blank reply, an unparseable reply, or a nonzero
        /// ResponseCode; otherwise it returns Ok with the parsed response as JSON in JsonDataTable.
        /// </summary>
        public static IntegrationRetObject UploadBilledTransaction(PineLabIntegration.RequestMode request_mode, UploadBilledTransactionRequest info, bool is_production)
        {
            if (info == null)
            {
                ABLogger.LogInfo(MethodBase.GetCurrentMethod(), "Invalid input: info", "PineLab_");
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Invalid input: info");
            }
            string data = IntegrationConvert.ClassToJson(info);
            ABLogger.LogInfo(MethodBase.GetCurrentMethod(), "info " + MaskSecret(data, info.SecurityToken), "PineLab_");
            
            string response = postData(url_type.UploadBilledTransaction, data, is_production);
            ABLogger.LogInfo(MethodBase.GetCurrentMethod(), "response " + response, "PineLab_");
            if (string.IsNullOrWhiteSpace(response))
            {
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Blank Response from PineLab");
            }
            // The as cast gives null when parsing returns nothing or a different type, and that
            // case is handled just below.
            var ret = IntegrationConvert.JsonToClass(typeof(UploadBilledTransactionResponse), response) as UploadBilledTransactionResponse;
            if (ret == null)
            {
                ABLogger.LogInfo(MethodBase.GetCurrentMethod(), "Unable to cast response " + response, "PineLab_");
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Unable to cast response " + response);
            }
            // Any nonzero code is an error, and the service's ResponseMessage is passed back to
            // the caller as the error text.
            if (ret.ResponseCode != 0)
            {
                ABLogger.LogInfo(MethodBase.GetCurrentMethod(), "Error " + ret.ResponseMessage, "PineLab_");
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Error " + ret.ResponseMessage);
            }
            IntegrationRetObject objOut = new IntegrationRetObject(IntegrationReturnCode.Ok, "");
            objOut.JsonDataTable = IntegrationConvert.ClassToJson(ret);
            return objOut;
        }

        /// <summary>
        /// Same request, log and validation sequence as the upload, plus copying selected tags from
        /// TransactionData into top-level fields before returning.
        /// </summary>
        public static IntegrationRetObject GetStatus(StatusInfoRequest info, bool is_production)
        {
            if (info == null)
            {
                ABLogger.LogInfo(MethodBase.GetCurrentMethod(), "Invalid input: info", "PineLab_");
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Invalid input: info");
            }

            string data = IntegrationConvert.ClassToJson(info);
            ABLogger.LogInfo(MethodBase.GetCurrentMethod(), "info " + MaskSecret(data, info.SecurityToken), "PineLab_");
            string response = postData(url_type.GetStatus, data, is_production);
            ABLogger.LogInfo(MethodBase.GetCurrentMethod(), "response " + response, "PineLab_");
            if (string.IsNullOrWhiteSpace(response))
            {
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Blank Response from PineLab");
            }
            var ret = IntegrationConvert.JsonToClass(typeof(StatusInfoResponse), response) as StatusInfoResponse;
            if (ret == null)
            {
                ABLogger.LogInfo(MethodBase.GetCurrentMethod(), "Unable to cast response " + response, "PineLab_");
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Unable to cast response " + response);
            }
            if (ret.ResponseCode != 0)
            {
                ABLogger.LogInfo(MethodBase.GetCurrentMethod(), "Error " + ret.ResponseMessage, "PineLab_");
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Error " + ret.ResponseMessage);
            }

            // Tags are matched exactly and case-sensitively, and unknown tags are ignored. When a
            // tag repeats, the last value wins. For example,
            // [{Tag:"TID",Value:"T1"},{Tag:"Amount",Value:"1500"}] sets BankTID to "T1" and Amount
            // to 1500.0, replacing whatever the reply held at the top level.
            if (ret.TransactionData != null)
                foreach (var td in ret.TransactionData)
                {
                    if (td.Tag == "TID")
                        ret.BankTID = td.Value;
                    else if (td.Tag == "PaymentMode")
                        ret.PaymentMode = td.Value;
                    else if (td.Tag == "Amount")
                        ret.Amount = IntegrationConvert.ToDouble(td.Value);
                }

            IntegrationRetObject objOut = new IntegrationRetObject(IntegrationReturnCode.Ok, "");
            // The JSON is built after the tag loop, so the caller sees the overwritten BankTID,
            // PaymentMode and Amount values.
            objOut.JsonDataTable = IntegrationConvert.ClassToJson(ret);
            return objOut;
        }
        /// <summary>
        /// Cancels a previously uploaded transaction, using the same null-check, logging and
        /// ResponseCode rules as the upload.
        /// </summary>
        public static IntegrationRetObject CancelTransaction(CancelTransactionRequest info, bool is_production)
        {
            if (info == null)
            {
                ABLogger.LogInfo(MethodBase.GetCurrentMethod(), "Invalid input: info", "PineLab_");
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Invalid input: info");
            }

            string data = IntegrationConvert.ClassToJson(info);
            ABLogger.LogInfo(MethodBase.GetCurrentMethod(), "info " + MaskSecret(data, info.SecurityToken), "PineLab_");
            string response = postData(url_type.CancelTransaction, data, is_production);
            ABLogger.LogInfo(MethodBase.GetCurrentMethod(), "response " + response, "PineLab_");
            if (string.IsNullOrWhiteSpace(response))
            {
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Blank Response from PineLab");
            }
            var ret = IntegrationConvert.JsonToClass(typeof(CancelTransactionResponse), response) as CancelTransactionResponse;
            if (ret == null)
            {
                ABLogger.LogInfo(MethodBase.GetCurrentMethod(), "Unable to cast response " + response, "PineLab_");
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Unable to cast response " + response);
            }
            // Only a ResponseCode of 0 counts as a successful cancellation; anything else returns
            // the service's message as an error.
            if (ret.ResponseCode != 0)
            {
                ABLogger.LogInfo(MethodBase.GetCurrentMethod(), "Error " + ret.ResponseMessage, "PineLab_");
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Error " + ret.ResponseMessage);
            }
            IntegrationRetObject objOut = new IntegrationRetObject(IntegrationReturnCode.Ok, "");
            // The Ok result carries only ResponseCode and ResponseMessage, the two fields of
            // CancelTransactionResponse.
            objOut.JsonDataTable = IntegrationConvert.ClassToJson(ret);
            return objOut;
        }
    }
}
