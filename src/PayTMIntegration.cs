/*
 * Builds signed JSON requests for Paytm's payment-link, UPI QR-code and payment-status endpoints,
 * posts them over HTTPS and turns each reply into an IntegrationRetObject that is either Ok with
 * JSON or Error with a message. Each public method fills a body dictionary from the caller's setup
 * and input. It signs the serialized body with the merchant key through GetCheckSum and places
 * that signature in a head dictionary. It then wraps both as {"body", "head"} and hands the string
 * to postData, which picks the sandbox or production URL through GetURL. Replies are read back
 * through IntegrationConvert, and the nested DataContract types describe the inputs and reply
 * shapes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;

namespace Integration
{
    public static class PayTMIntegration
    {
        /// <summary>
        /// Maps each url_type member to its endpoint, choosing the production host when the flag is
        /// true and the stage host otherwise; for example, GenerateQRCode with production false
        /// gives the stage qr/create address. Every defined member has a case, so the empty-string
        /// default is reached only for an undefined enum value.
        /// </summary>
        private static string GetURL(url_type urltype, bool production)
        {
            switch (urltype)
            {
                case url_type.GenerateLink:
                    return production ? "https://securegw.paytm.in/link/create" : "https://securegw-stage.paytm.in/link/create";
                case url_type.GenerateQRCode:
                    return production ? "https://securegw.paytm.in/paymentservices/qr/create" : "https://securegw-stage.paytm.in/paymentservices/qr/create";
                case url_type.GetPaymentStatusQRCode:
                    return production ? "https://securegw.paytm.in/v3/order/status" : "https://securegw-stage.paytm.in/v3/order/status";
                case url_type.GetPaymentStatusLink:
                    return production ? "https://securegw.paytm.in/link/fetchTransaction" : "https://securegw-stage.paytm.in/link/fetchTransaction";
                default:
                    return "";
            }
        }
        /// <summary>
        /// Sends one JSON POST and returns the raw reply text. Any exception is caught and
        /// swallowed, so network errors, timeouts and HTTP error statuses all reach the caller as
        /// an empty string. Each caller checks for that with IsNullOrWhiteSpace and reports it as a
        /// blank response.
        /// </summary>
        private static string postData(url_type urltype, string dataString, bool is_production)
        {
            var url_string = GetURL(urltype, is_production);
            var responseData = string.Empty;
            WebResponse response = null;
            Stream receiveStream = null;
            try
            {
                // ServicePointManager.SecurityProtocol is a process-wide static, so this
                // assignment affects every later request made through ServicePointManager in the
                // process, not only this one.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                var request = WebRequest.Create(url_string);
                // WebRequest.Timeout is measured in milliseconds.
                request.Timeout = 12000000;
                // Set Method and ContentType
                request.ContentType = "application/json";
                request.Method = "POST";
                // The length is the UTF-8 byte count rather than the character count, because
                // StreamWriter writes UTF-8 by default; non-ASCII names or notes would otherwise
                // make the declared length disagree with the bytes sent.
                request.ContentLength = Encoding.UTF8.GetByteCount(dataString);
                // The writer must be disposed before GetResponse is called, since disposing
                // flushes the buffered body and closes the request stream; without that, the
                // request would not be complete when the response is requested.
                using (var streamWriter1 = new StreamWriter(request.GetRequestStream()))
                {
                    streamWriter1.Write(dataString);
                }

                // Get the response.
                responseData = string.Empty;
                // GetResponse throws WebException for non-success HTTP statuses, so an error reply
                // from the gateway lands in the catch block and is returned as an empty string
                // rather than as the error body.
                using (var streamReader = new StreamReader(request.GetResponse().GetResponseStream()))
                {
                    responseData = streamReader.ReadToEnd();
                }
                return responseData;
            }
            catch (Exception)
            {
            }
            finally
            {
                // Cleanup the streams and the response.
                if (receiveStream != null)
                {
                    receiveStream.Close();
                }
                if (response != null)
                {
                    response.Close();
                }
            }
            // Reached only after an exception was caught; responseData is then whatever was
            // assigned before the failure, normally the empty string.
            return responseData;
        }


        /// <summary>
        /// Creates a fixed-amount payment link for one bill and returns the link details as JSON,
        /// with the raw gateway reply also stored in JsonDataTable. A blank reply, a reply whose
        /// body lacks resultInfo, and a resultCode other than "200" each produce an Error result.
        /// The last two are also logged with the full reply.
        /// </summary>
        public static IntegrationRetObject GenerateLink(IntegrationSetup setup, LinkGenerationInput info)
        {
            // Values are dynamic so that the customer contact can be nested as a JObject beside
            // plain string fields.
            var body = new Dictionary<string, dynamic>();
            var head = new Dictionary<string, dynamic>();
            Dictionary<String, Dictionary<string, dynamic>> bodyheaddata = new Dictionary<string, Dictionary<string, dynamic>>();
            body.Add("mid", setup.merchant_id);
            body.Add("linkType", "FIXED");
            body.Add("linkDescription", "Order Payment");
            body.Add("linkName", info.linkName);
            // The amount goes out as the string form of the double, so 250.5 is sent as "250.5".
            body.Add("amount", info.amount.ToString());
            body.Add("linkNotes", info.linkNotes);
            
            dynamic customer_details = new Newtonsoft.Json.Linq.JObject();
            customer_details.customerEmail = info.customer_email;
            customer_details.customerMobile = info.customer_mobile;
            customer_details.customerName = info.customer_name;

            body.Add("customerContact", customer_details);
            // Email and SMS notifications are switched on only when the matching contact value is
            // not blank, so a bill with a mobile number but no email sends "false" for sendEmail
            // and "true" for sendSms.
            body.Add("sendEmail", string.IsNullOrWhiteSpace(IntegrationConvert.ToString(info.customer_email)) ? "false" : "true");
            body.Add("sendSms", string.IsNullOrWhiteSpace(IntegrationConvert.ToString(info.customer_mobile)) ? "false" : "true");
            // The bill id is sent both as merchantRequestId and as invoiceId.
            body.Add("merchantRequestId", info.bill_id);
            body.Add("partialPayment", "false");
            body.Add("statusCallbackUrl", "https://callbacks.example/DataService.svc/PayTMLinkGenerationCallback");
            body.Add("invoiceId", info.bill_id);

            head.Add("tokenType", "AES");
            // The signature covers the body serialized on its own, and the body is serialized
            // again inside the envelope below. No key may be added to or changed in body after
            // this point, or the signed text and the sent body would no longer match.
            string checksum = GetCheckSum((Newtonsoft.Json.JsonConvert.SerializeObject(body)), setup.merchant_key);
            head.Add("signature", checksum);

            bodyheaddata.Add("body", body);
            bodyheaddata.Add("head", head);
            string request_json_string = Newtonsoft.Json.JsonConvert.SerializeObject(bodyheaddata);

            var load_data = postData(url_type.GenerateLink, request_json_string, setup.is_production);
            if (string.IsNullOrWhiteSpace(load_data)) return new IntegrationRetObject(IntegrationReturnCode.Error, "Blank Response from PayTM");
            // Only the "body" part of the reply is converted back to text and mapped onto
            // create_link_response; the reply's head is ignored.
            var json_obj = IntegrationConvert.JsonToDynamicObject(load_data);
            create_link_response resp_class = IntegrationConvert.JsonToClass(typeof(create_link_response), IntegrationConvert.ToString(json_obj?.body)) as create_link_response;
            if (resp_class == null || resp_class.resultInfo == null)
            {
                ABLogger.LogException(MethodInfo.GetCurrentMethod(), null, "PayTM Generate Link Failure : " + load_data, "");
                return new IntegrationRetObject(IntegrationReturnCode.Error, "unable to cast in response, Response is " + load_data);
            }
            // Success for link creation is judged by resultCode, and the error text uses
            // resultMessage; the QR flow instead checks resultMsg.
            if (resp_class.resultInfo.resultCode != "200")
            {
                ABLogger.LogException(MethodInfo.GetCurrentMethod(), null, "PayTM Generate Link Failure : " + load_data, "");
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Error: " + resp_class.resultInfo.resultMessage);
            }
            // The Ok payload is the re-serialized response class, which keeps only the fields
            // create_link_response declares; the untouched reply text goes into JsonDataTable for
            // callers that need the rest.
            var ret = new IntegrationRetObject(IntegrationReturnCode.Ok, IntegrationConvert.ClassToJson(resp_class));
            ret.JsonDataTable = load_data;
            return ret;
        }
        /// <summary>
        /// Asks the gateway whether a bill has been paid. It takes one of two paths: the link path
        /// queries by link_id, and the QR path queries by bill_id as the order id. bill_id is
        /// ignored on the link path, and link_id is ignored on the QR path. On success the returned
        /// JSON is a VerifyPayment_response holding a message, the gateway transaction id and an
        /// amount.
        /// </summary>
        public static IntegrationRetObject VerifyPayment(IntegrationSetup setup, string bill_id, string link_id, bool verify_for_link_payment, double amount)
        {
            var body = new Dictionary<string, dynamic>();
            var head = new Dictionary<string, dynamic>();
            Dictionary<String, Dictionary<string, dynamic>> bodyheaddata = new Dictionary<string, Dictionary<string, dynamic>>();
            if (verify_for_link_payment)
            {
                body.Add("mid", setup.merchant_id);
                body.Add("linkId", link_id);

                // The link status request carries tokenType AES in its head, like link creation;
                // the QR status request below sends only the signature.
                head.Add("tokenType", "AES");
                string checksum = GetCheckSum((Newtonsoft.Json.JsonConvert.SerializeObject(body)), setup.merchant_key);
                head.Add("signature", checksum);

                bodyheaddata.Add("body", body);
                bodyheaddata.Add("head", head);
                string request_json_string = Newtonsoft.Json.JsonConvert.SerializeObject(bodyheaddata);
                var load_data = postData(url_type.GetPaymentStatusLink, request_json_string, setup.is_production);
                ABLogger.LogInfo(MethodInfo.GetCurrentMethod(), "PayTM Verify Payment for Link", "");
                // An empty reply also covers every exception swallowed inside postData.
                if (string.IsNullOrWhiteSpace(load_data)) return new IntegrationRetObject(IntegrationReturnCode.Error, "Blank Response from PayTM");

                var json_obj = IntegrationConvert.JsonToDynamicObject(load_data);
                // The reply is read as a dynamic object rather than a typed class, so each level
                // is null-checked before resultInfo is touched.
                if (json_obj == null || json_obj.body == null || json_obj.body.resultInfo == null)
                {
                    return new IntegrationRetObject(IntegrationReturnCode.Error, "unable to cast in response");
                }
                if (json_obj.body.resultInfo.resultCode != "200")
                {
                    return new IntegrationRetObject(IntegrationReturnCode.Error, "Error: " + json_obj.body.resultInfo.resultMessage);
                }
                else
                {
                    // The fetch succeeds for a link with no payment or only failed ones too, so
                    // the link counts as paid only when one of its orders succeeded.
                    dynamic paid_order = null;
                    if (json_obj.body.orders != null)
                        foreach (dynamic order in json_obj.body.orders)
                            if (IntegrationConvert.ToString(order.orderStatus) == "SUCCESS") paid_order = order;
                    if (paid_order == null)
                        return new IntegrationRetObject(IntegrationReturnCode.Error, "Not Completed : Message from PayTM : " + json_obj.body.resultInfo.resultMessage);
                    // For link payments, the amount reported back is the caller's amount, not a
                    // value read from the gateway reply. txn_id comes from the paid order.
                    VerifyPayment_response verify_pay = new VerifyPayment_response();
                    verify_pay.message = IntegrationConvert.ToString(json_obj.body.resultInfo.resultMessage);
                    verify_pay.txn_id = paid_order.txnId;
                    verify_pay.amount = amount;
                    return new IntegrationRetObject(IntegrationReturnCode.Ok, IntegrationConvert.ClassToJson(verify_pay));
                }
            }
            else
            {
                body.Add("mid", setup.merchant_id);
                body.Add("orderId", bill_id);
                // The signature is computed over the body alone before it is wrapped, as in the
                // other requests.
                string checksum = GetCheckSum((Newtonsoft.Json.JsonConvert.SerializeObject(body)), setup.merchant_key);
                head.Add("signature", checksum);

                bodyheaddata.Add("body", body);
                bodyheaddata.Add("head", head);
                string request_json_string = Newtonsoft.Json.JsonConvert.SerializeObject(bodyheaddata);
                var load_data = postData(url_type.GetPaymentStatusQRCode, request_json_string, setup.is_production);
                ABLogger.LogInfo(MethodInfo.GetCurrentMethod(), "PayTM Verify Payment for QRCode", "");
                if (string.IsNullOrWhiteSpace(load_data)) return new IntegrationRetObject(IntegrationReturnCode.Error, "Blank Response from PayTM");

                var json_obj = IntegrationConvert.JsonToDynamicObject(load_data);
                if (json_obj == null || json_obj.body == null || json_obj.body.resultInfo == null)
                {
                    return new IntegrationRetObject(IntegrationReturnCode.Error, "unable to cast in response");
                }
                // For the order-status reply, success is resultCode "01" together with a non-null
                // txnId; any other code, or "01" without a txnId, falls through to the Not
                // Completed error.
                if (IntegrationConvert.ToString(json_obj.body.resultInfo.resultCode) == "01")
                {
                    if (json_obj.body.txnId != null)
                    {
                        VerifyPayment_response verify_pay = new VerifyPayment_response();
                        verify_pay.message = "Success : Amount " + json_obj.body.txnAmount + " PayTM Message : " + json_obj.body.resultInfo.resultMsg;
                        verify_pay.txn_id = json_obj.body.txnId;
                        // Here the amount is taken from the gateway's txnAmount, unlike the link
                        // path, which echoes the caller's amount.
                        verify_pay.amount = IntegrationConvert.ToDouble(json_obj.body.txnAmount);
                        return new IntegrationRetObject(IntegrationReturnCode.Ok, IntegrationConvert.ClassToJson(verify_pay));
                    }
                }
                return new IntegrationRetObject(IntegrationReturnCode.Error, IntegrationConvert.ToString("Not Completed : Message from PayTM : " + json_obj.body.resultInfo.resultMsg));
            }
        }

        /// <summary>
        /// Creates a dynamic UPI QR code for one bill that expires an hour after creation,
        /// returning the gateway's QR details as JSON. A blank reply, a reply body without
        /// resultInfo, and a resultMsg other than "SUCCESS" each produce an Error result.
        /// </summary>
        public static IntegrationRetObject GenerateQRCode(IntegrationSetup setup, QRCodeGenerationInput info)
        {
            // All values here are strings, so the amount and expiry are formatted into text before
            // signing.
            var body = new Dictionary<string, string>();
            var head = new Dictionary<string, string>();
            Dictionary<String, Dictionary<string, string>> bodyheaddata = new Dictionary<string, Dictionary<string, string>>();
            // A missing bill id, or one equal to Guid.Empty, is replaced with a fresh Guid. The
            // assignment writes back into the caller's input object, so after the call the caller
            // can read the order id that was actually sent and later use it for the status check.
            if (IntegrationConvert.ToString(info.bill_id) == "" || IntegrationConvert.ToString(info.bill_id) == Guid.Empty.ToString())
            {
                info.bill_id = Guid.NewGuid().ToString();
            }
            body.Add("mid", setup.merchant_id);
            body.Add("orderId", info.bill_id);
            body.Add("amount", info.amount.ToString());
            body.Add("businessType", "UPI_QR_CODE");
            body.Add("posId", "POS1");
            body.Add("displayName", info.displayName);

            // The expiry is one hour from the server's local clock, in 24-hour form; for example,
            // a call at 14:05:00 sends an expiry of 15:05:00 on the same day.
            body.Add("expiryDate", DateTime.Now.AddHours(1).ToString("yyyy-MM-dd HH:mm:ss"));
            string checksum = GetCheckSum((Newtonsoft.Json.JsonConvert.SerializeObject(body)), setup.merchant_key);
            head.Add("clientId", "C11");
            head.Add("version", "V1");
            head.Add("signature", checksum);

            bodyheaddata.Add("body", body);
            bodyheaddata.Add("head", head);

            string request_json_string = Newtonsoft.Json.JsonConvert.SerializeObject(bodyheaddata);

            var load_data = postData(url_type.GenerateQRCode, request_json_string, setup.is_production);
            // Unlike the other methods, this blank-reply message also carries the full request
            // JSON.
            if (string.IsNullOrWhiteSpace(load_data)) return new IntegrationRetObject(IntegrationReturnCode.Error, "Blank Response from PayTM " + request_json_string);
            var json_obj = IntegrationConvert.JsonToDynamicObject(load_data);
            create_qrcode_response resp_class = IntegrationConvert.JsonToClass(typeof(create_qrcode_response), IntegrationConvert.ToString(json_obj?.body)) as create_qrcode_response;
            if (resp_class == null || resp_class.resultInfo == null)
            {
                ABLogger.LogException(MethodInfo.GetCurrentMethod(), null, "PayTM Generate QR Failure : " + load_data, "");
                return new IntegrationRetObject(IntegrationReturnCode.Error, "unable to cast in response, Response is " + load_data);
            }
            // QR creation is judged by the resultMsg text "SUCCESS", not by resultCode.
            if (resp_class.resultInfo.resultMsg != "SUCCESS")
            {
                ABLogger.LogException(MethodInfo.GetCurrentMethod(), null, "PayTM Generate QR Failure : " + load_data, "");
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Error: " + resp_class.resultInfo.resultMsg);
            }
            return new IntegrationRetObject(IntegrationReturnCode.Ok, IntegrationConvert.ClassToJson(resp_class));
        }

        /// <summary>
        /// Wraps Paytm's checksum library so that every request in this class is signed with the
        /// same call, using the exact JSON text passed in and the merchant key.
        /// </summary>
        internal static string GetCheckSum(string body, string merchantKey)
        {

            return Paytm.Checksum.generateSignature(body, merchantKey);
        }


        #region DataTypes

        /// <summary>
        /// A DataContract holding an authorisation code and amount; none of the methods in this
        /// class read or write it.
        /// </summary>
        [DataContract()]
        public class PaymentVerification
        {
            [DataMember()]
            public string auth_code;
            [DataMember()]
            public double amount;
        }
        /// <summary>
        /// Per-merchant settings passed to every public method. Of its members, the methods here
        /// read only merchant_id, merchant_key and is_production. merchant_key is used only to
        /// compute the signature and is never placed in a request.
        /// </summary>
        [DataContract()]
        public class IntegrationSetup
        {
            [DataMember()]
            public string merchant_id;
            [DataMember()]
            public string merchant_key;
            [DataMember()]
            public string bank_id;
            /// <summary>
            /// Selects the production host when true and the stage host when false, through GetURL.
            /// </summary>
            [DataMember()]
            public bool is_production;
            [DataMember()]
            public string terminal_id;
        }
        /// <summary>
        /// Caller input for GenerateLink. bill_id, customer contact fields, amount, linkName and
        /// linkNotes are copied into the request, while customer_id, vtype and vno are not sent by
        /// this class.
        /// </summary>
        [DataContract()]
        public class LinkGenerationInput
        {
            [DataMember()]
            public string bill_id;
            [DataMember()]
            public string customer_id;
            [DataMember(IsRequired = false)]
            public string customer_email;
            [DataMember(IsRequired = false)]
            public string customer_mobile;
            [DataMember(IsRequired = false)]
            public string customer_name;
            [DataMember()]
            public double amount;
            [DataMember(IsRequired = false)]
            public string linkName;
            [DataMember(IsRequired = false)]
            public string linkNotes;
            [DataMember()]
            public int vtype;
            [DataMember(IsRequired = false)]
            public string vno;
        }
        #region Response Classes
        /// <summary>
        /// Typed shape of the "body" object in a link-creation reply. GenerateLink requires
        /// resultInfo to be present before it trusts any other field.
        /// </summary>
        [DataContract()]
        public class create_link_response
        {
            [DataMember()]
            public create_link_response_result resultInfo;
            [DataMember()]
            public string linkId;
            [DataMember()]
            public string merchantRequestId;
            [DataMember()]
            public string longUrl;
            [DataMember()]
            public string shortUrl;
            [DataMember()]
            public string linkType;
            [DataMember()]
            public double amount;
            [DataMember()]
            public bool IsActive;
            [DataMember()]
            public string expiryDate;
            [DataMember()]
            public string merchantHtml;
            [DataMember()]
            public string createdDate;
            [DataMember()]
            public string status;
            [DataMember()]
            public List<create_link_response_notification> notificationDetails;
        }
        /// <summary>
        /// One entry per notification the gateway reports for a created link.
        /// </summary>
        [DataContract()]
        public class create_link_response_notification
        {
            [DataMember()]
            public string customerName;
            [DataMember()]
            public string contact;
            [DataMember()]
            public string notifyStatus;
            [DataMember()]
            public string timestamp;
        }
        /// <summary>
        /// Result block shared by link creation, QR creation and status replies. It declares both
        /// resultMessage and resultMsg because the link flows read the former and the QR flows read
        /// the latter.
        /// </summary>
        [DataContract()]
        public class create_link_response_result
        {
            [DataMember()]
            public string resultCode;
            [DataMember()]
            public string resultStatus;
            [DataMember()]
            public string resultMessage;
            [DataMember(IsRequired = false)]
            public string resultMsg;
        }
        /// <summary>
        /// Ok payload of VerifyPayment for both paths. amount is the caller-supplied value on the
        /// link path and the parsed gateway txnAmount on the QR path.
        /// </summary>
        [DataContract()]
        public class VerifyPayment_response
        {
            [DataMember()]
            public string message;
            [DataMember()]
            public string txn_id;
            [DataMember()]
            public double amount;
        }
        /// <summary>
        /// Flat set of upper-case string fields for a link payment notification; when constructed
        /// directly, each field starts as an empty string rather than null.
        /// </summary>
        [DataContract()]
        public class create_link_callback_response
        {
            [DataMember(IsRequired = false)]
            public string ORDERID = "";
            [DataMember(IsRequired = false)]
            public string MID = "";
            [DataMember(IsRequired = false)]
            public string TXNID = "";
            [DataMember(IsRequired = false)]
            public string TXNAMOUNT = "";
            [DataMember(IsRequired = false)]
            public string CURRENCY = "";
            [DataMember(IsRequired = false)]
            public string PAYMENTMODE = "";
            [DataMember(IsRequired = false)]
            public string TXNDATE = "";
            [DataMember(IsRequired = false)]
            public string STATUS = "";
            [DataMember(IsRequired = false)]
            public string RESPCODE = "";
            [DataMember(IsRequired = false)]
            public string RESPMSG = "";
            [DataMember(IsRequired = false)]
            public string GATEWAYNAME = "";
            [DataMember(IsRequired = false)]
            public string BANKTXNID = "";
            [DataMember(IsRequired = false)]
            public string BANKNAME = "";
            [DataMember(IsRequired = false)]
            public string CHECKSUMHASH = "";
            [DataMember(IsRequired = false)]
            public string LINKDESCRIPTION = "";
            [DataMember(IsRequired = false)]
            public string PAYMENTEMAILID = "";
            [DataMember(IsRequired = false)]
            public string PAYMENTFORM = "";
            [DataMember(IsRequired = false)]
            public string PAYMENTMOBILENUMBER = "";
            [DataMember(IsRequired = false)]
            public string CUSTID = "";
            [DataMember(IsRequired = false)]
            public string MERC_UNQ_REF = "";
            [DataMember(IsRequired = false)]
            public string TXNDATETIME = "";
            [DataMember(IsRequired = false)]
            public string LINKNOTES = "";
        }
        #endregion

        #region QR Code
        /// <summary>
        /// Caller input for GenerateQRCode. Its bill_id may be replaced by a generated Guid, and
        /// customer_id and vtype are not sent by this class.
        /// </summary>
        [DataContract()]
        public class QRCodeGenerationInput
        {
            [DataMember()]
            public string bill_id;
            [DataMember()]
            public double amount;
            [DataMember()]
            public string customer_id;
            [DataMember()]
            public int vtype;
            [DataMember()]
            public string displayName;
        }
        /// <summary>
        /// Typed shape of the "body" object in a QR-creation reply, returned to the caller as JSON
        /// on success.
        /// </summary>
        [DataContract()]
        public class create_qrcode_response
        {
            [DataMember()]
            public create_link_response_result resultInfo;
            [DataMember()]
            public string qrCodeId;
            [DataMember()]
            public string qrData;
            [DataMember()]
            public string image;
        }

        #endregion

        /// <summary>
        /// Nested additional-info block referenced by create_qrcode_request.
        /// </summary>
        [DataContract()]
        public class create_qrcode_request_additional_info
        {
            [DataMember()]
            public string udf2;
            [DataMember()]
            public string udf3;
        }
        /// <summary>
        /// Typed model of an order-status reply body with nested virtual-account and source-account
        /// details. VerifyPayment reads the reply dynamically instead of through this class.
        /// </summary>
        [DataContract()]
        public class payment_status_response
        {
            [DataContract()]
            public class van_info
            {
                [DataContract()]
                public class udf
                {
                    [DataMember()]
                    public string udf1;
                    [DataMember()]
                    public string udf2;
                    [DataMember()]
                    public string udf3;
                    [DataMember()]
                    public string udf4;
                    [DataMember()]
                    public string udf5;
                }
                [DataContract()]
                public class custDet
                {
                    [DataMember()]
                    public string name;
                    [DataMember()]
                    public string email;
                    [DataMember()]
                    public string phone;
                }

                [DataMember()]
                public string van;
                [DataMember()]
                public string beneficiaryName;
                [DataMember()]
                public string ifscCode;
                [DataMember()]
                public string bankName;
                [DataMember()]
                public string purpose;
                [DataMember()]
                public udf userDefinedFields;
                [DataMember()]
                public custDet customerDetails;

            }
            [DataContract()]
            public class source_acc
            {
                [DataMember()]
                public string maskedAccountNumber;
                [DataMember()]
                public string accountHolderName;
                [DataMember()]
                public string ifscCode;
            }
            [DataMember()]
            public create_link_response_result resultInfo;
            [DataMember()]
            public string txnId;
            [DataMember()]
            public string bankTxnId;
            [DataMember()]
            public string orderId;
            [DataMember()]
            public string txnAmount;
            [DataMember()]
            public string txnType;
            [DataMember()]
            public string gatewayName;
            [DataMember()]
            public string bankName;
            [DataMember()]
            public string mid;
            [DataMember()]
            public string paymentMode;
            [DataMember()]
            public string refundAmount;
            [DataMember()]
            public string txnDate;
            [DataMember()]
            public string subsId;
            [DataMember()]
            public string payableAmount;
            [DataMember()]
            public string paymentPromoCheckoutData;
            [DataMember()]
            public van_info vanInfo;
            [DataMember()]
            public source_acc sourceAccountDetails;
            [DataMember()]
            public string transferMode;
            [DataMember()]
            public string utr;
            [DataMember()]
            public string bankTransactionDate;
        }

        /// <summary>
        /// Request shape with mid, orderId and txnType; the QR status path builds its body from a
        /// dictionary with only mid and orderId.
        /// </summary>
        [DataContract()]
        public class payment_status_request
        {
            [DataMember()]
            public string mid;
            [DataMember()]
            public string orderId;
            [DataMember()]
            public string txnType;
        }
        /// <summary>
        /// Typed QR-creation request with more fields than the dictionary GenerateQRCode actually
        /// sends.
        /// </summary>
        [DataContract()]
        public class create_qrcode_request
        {
            [DataMember()]
            public string mid;
            [DataMember()]
            public string orderId;
            [DataMember()]
            public string amount;
            [DataMember()]
            public string businessType;
            [DataMember()]
            public string posId;
            [DataMember()]
            public string orderDetails;
            [DataMember()]
            public string invoiceDetails;
            [DataMember()]
            public string contactPhoneNo;
            [DataMember()]
            public string expiryDate;
            [DataMember()]
            public bool imageRequired;
            [DataMember()]
            public string displayName;
            [DataMember()]
            public create_qrcode_request_additional_info additionalInfo;
            [DataMember()]
            public string comment;
            [DataMember()]
            public string subwalletAmount ;

            /// <summary>
            /// Creates additionalInfo up front so that it is non-null on any instance built through
            /// this constructor.
            /// </summary>
            public create_qrcode_request()
            {
                additionalInfo = new create_qrcode_request_additional_info();
            }
        }

        /// <summary>
        /// Paired count and amount totals for generated and paid QR codes and links.
        /// </summary>
        [DataContract()]
        public class StatsticsInfo
        {
            [DataMember()]
            public int QRCodeGenerated_Count;
            [DataMember()]
            public double QRCodeGenerated_Amount;
            [DataMember()]
            public int QRCodePaid_Count;
            [DataMember()]
            public double QRCodePaid_Amount;
            [DataMember()]
            public int LinkGenerated_Count;
            [DataMember()]
            public double LinkGenerated_Amount;
            [DataMember()]
            public int LinkPaid_Count;
            [DataMember()]
            public double LinkPaid_Amount;
        }
        #endregion
        #region Enums
        /// <summary>
        /// Selects the endpoint in GetURL; each member has its own case there together with a
        /// production and a stage address.
        /// </summary>
        enum url_type
        {
            GenerateLink,
            GetPaymentStatusLink,
            GenerateQRCode,
            GetPaymentStatusQRCode,
        }
        #endregion
    }
}
