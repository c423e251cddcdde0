/*
 * Sends payment instructions, status enquiries and bank statement requests to a bank's payment
 * API, and returns each result as an IntegrationRetObject. Each request method builds a plain
 * payload: ISO 20022 pain.001 XML for payments, a short XML for status, and JSON for statements.
 * SignAndEncrypt then signs and encrypts that payload with the key files named in the Setup, and
 * the result is posted as a JSON object {"request": ...} with the headers from PrepareAPIHeader. A
 * reply is accepted only when its statusCode is "ACCP", and its base64 field is then decrypted by
 * ParseHSBCOutput with the client's private key. TransactionStatus chains into GetBankStatement to
 * find the bank's record of the transfer, and all three request methods return exceptions as Error
 * results instead of throwing them.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.IO;
using Newtonsoft.Json;
using System.Web.Configuration;
using System.Runtime.Caching;
using System.Data;
using System.Web;
using Newtonsoft.Json.Linq;
using System.Configuration;
using RestSharp;
using System.Runtime.Serialization;
using System.Web.Script.Serialization;
using System.Security.Cryptography;
using System.Net.Http;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.OpenSsl;
using System.IO.Compression;
using System.Security.Cryptography.Xml;


namespace Integration
{
    /// <summary>
    /// All members are static. The only shared state is the private fields near the end (key
    /// passphrase and buffer size), which are read and never written here, plus the process-wide
    /// ServicePointManager.SecurityProtocol that every request method sets before it sends.
    /// </summary>
    public static class HSBC
    {
        /// <summary>
        /// Shape of the JSON that Transaction and TransactionStatus place in
        /// IntegrationRetObject.JsonDataTable on success.
        /// </summary>
        [DataContract]
        public class RequestResponse
        {
            /// <summary>
            /// Copied from the top-level referenceId of the reply JSON, not from the decrypted
            /// payload.
            /// </summary>
            [DataMember]
            public string referenceId;

            /// <summary>
            /// Decrypted text of the reply's responseBase64 field, as ParseHSBCOutput returns it,
            /// with no further parsing.
            /// </summary>
            [DataMember]
            public string response;

            /// <summary>
            /// Set only by TransactionStatus, to the JSON of the matched bank statement entry's
            /// items object. It stays null when no statement entry matches.
            /// </summary>
            [DataMember]
            public string utr;
        }

        /// <summary>
        /// Credentials and key file names for one API profile. api_profile_id, client_id and
        /// client_secret go into request headers. The two file names are joined to the
        /// configuration directory by SignAndEncrypt and ParseHSBCOutput.
        /// </summary>
        [DataContract]
        public class Setup
        {
            [DataMember]
            public string profile_name;
            [DataMember]
            public string api_profile_id;
            [DataMember]
            public string client_id;
            /// <summary>
            /// Sent in clear as a request header by PrepareAPIHeader. Only log output replaces it,
            /// through SetupForLog.
            /// </summary>
            [DataMember]
            public string client_secret;
            /// <summary>
            /// GetURL reads this only for the two payment URL types. Status and statement calls use
            /// one URL whatever its value.
            /// </summary>
            [DataMember]
            public bool is_production;
            [DataMember]
            public string hsbc_public_key_file_name;
            /// <summary>
            /// The same private key signs outgoing payloads and decrypts replies, so it must be the
            /// key whose public half the bank uses to encrypt to this client.
            /// </summary>
            [DataMember]
            public string client_private_key_file_name;
        }

        /// <summary>
        /// One credit transfer. Each instance becomes one CdtTrfTxInf element in the payment
        /// document.
        /// </summary>
        [DataContract]
        public class RTGSPaymentInputVendorInfo
        {
            [DataMember]
            public string customer_ref_no;
            [DataMember]
            public string payment_ref_no;
            /// <summary>
            /// Written as InstdAmt in INR and added into the header CtrlSum. Because it is a double
            /// printed with ToString, 1500.50 is written as 1500.5 and 2000.00 as 2000.
            /// </summary>
            [DataMember]
            public double transaction_amount;
            [DataMember]
            public string charges;
            /// <summary>
            /// Written as the creditor agent's clearing system member id (ClrSysMmbId/MmbId), not
            /// as a BIC.
            /// </summary>
            [DataMember]
            public string beneficiary_rtgs_code;
            [DataMember]
            public string beneficiary_name;
            [DataMember]
            public string beneficiary_country_code;
            [DataMember]
            public string beneficiary_address1;
            [DataMember]
            public string beneficiary_address2;
            [DataMember]
            public string beneficiary_account_no;
            /// <summary>
            /// Paired with email_address. The pair is written as a RltdRmtInf block only when
            /// email_address is non-empty, so advicing_type on its own is dropped.
            /// </summary>
            [DataMember]
            public string advicing_type;
            [DataMember]
            public string email_address;
            /// <summary>
            /// Paired with email_address2 in the same way as the first pair, and independent of it.
            /// Either pair, both or neither may appear.
            /// </summary>
            [DataMember]
            public string advicing_type2;
            [DataMember]
            public string email_address2;
            /// <summary>
            /// Written as Ustrd inside RmtInf, and left out entirely when null or empty.
            /// </summary>
            [DataMember]
            public string unstructured_advice_line;
            /// <summary>
            /// Each invoice becomes one Strd block in this transfer's RmtInf. The constructor
            /// starts the list empty, so a vendor built here with no invoices still writes an empty
            /// RmtInf.
            /// </summary>
            [DataMember]
            public List<RTGSInvoice> invoices;
            public RTGSPaymentInputVendorInfo()
            {
                invoices = new List<RTGSInvoice>();
            }
        }

        /// <summary>
        /// Its fields serve three steps. reference_id, message_id and batch_id and transaction_id
        /// form the status enquiry; transaction_date and bank_account_no select the bank statement;
        /// customer_ref_no picks the statement entry.
        /// </summary>
        [DataContract]
        public class RTGSStatusInput
        {
            [DataMember]
            public string reference_id;
            [DataMember]
            public string message_id;
            [DataMember]
            public string batch_id;
            [DataMember]
            public string transaction_id;
            /// <summary>
            /// Passed unchanged as transactionDate to the statement request. Its format is not
            /// checked here.
            /// </summary>
            [DataMember]
            public string transaction_date;
            [DataMember]
            public string bank_account_no;
            /// <summary>
            /// Compared with each statement entry's items.transactionReference. The payment
            /// builders sent this same value as InstrId.
            /// </summary>
            [DataMember]
            public string customer_ref_no;
        }

        /// <summary>
        /// Request body for the statement call. It is serialized to JSON by ClassToJson, and that
        /// JSON, not XML, is what gets signed and encrypted.
        /// </summary>
        [DataContract]
        public class GetBankStatementInput
        {
            [DataMember]
            public string transactionDate;
            [DataMember]
            public string transactionTimeFrom;
            [DataMember]
            public string transactionTimeTo;
            [DataMember]
            public string accountNumber;
            [DataMember]
            public string accountCountry;
            [DataMember]
            public string accountType;
            [DataMember]
            public string institutionCode;
            [DataMember]
            public string bankTransationType;
        }

        /// <summary>
        /// Group header and debtor data shared by every transfer in one payment file. The number of
        /// entries in vendors decides whether Transaction uses the single or the bulk builder and
        /// URL.
        /// </summary>
        [DataContract]
        public class RTGSPaymentInput
        {
            /// <summary>
            /// Written as GrpHdr/MsgId.
            /// </summary>
            [DataMember]
            public string file_ref;
            /// <summary>
            /// Parsed with Convert.ToDateTime under the current culture and rewritten as
            /// yyyy-MM-ddTHH:mm:ss. A null value parses to DateTime.MinValue instead of failing.
            /// </summary>
            [DataMember]
            public string file_date_time;
            [DataMember]
            public string hex_abc_id;
            /// <summary>
            /// Written as PmtInf/PmtInfId. All transfers in one file share this single PmtInf.
            /// </summary>
            [DataMember]
            public string batch_ref_no;
            [DataMember]
            public string payment_method_identification;
            [DataMember]
            public string payment_type;

            /// <summary>
            /// Parsed like file_date_time and written as ReqdExctnDt in yyyy-MM-dd. It applies to
            /// every transfer in the file.
            /// </summary>
            [DataMember]
            public string date_of_transaction;
            [DataMember]
            public string customer_detail;
            [DataMember]
            public string country_code;
            /// <summary>
            /// Debtor account for every transfer in the file, written as DbtrAcct/Id/Othr/Id.
            /// </summary>
            [DataMember]
            public string hsbc_account_no;
            [DataMember]
            public string hsbc_swift_code;
            [DataMember]
            public string hsbc_country_code;
            /// <summary>
            /// One entry is sent to the single payment URL. Two or more go to the bulk URL in one
            /// document.
            /// </summary>
            [DataMember]
            public List<RTGSPaymentInputVendorInfo> vendors;

            public RTGSPaymentInput()
            {
                vendors = new List<RTGSPaymentInputVendorInfo>();
            }
        }
        /// <summary>
        /// One referenced document within a transfer's remittance information. The three amounts
        /// are written as given; net_amount is not recomputed from invoice_amount and
        /// deduction_amount.
        /// </summary>
        public class RTGSInvoice
        {
            [DataMember]
            public string liability_document_no;
            /// <summary>
            /// Parsed by Convert.ToDateTime and written as RltdDt in yyyy-MM-dd. A value that does
            /// not parse makes the whole builder return an empty string.
            /// </summary>
            [DataMember]
            public string invoice_document_date;
            [DataMember]
            public double invoice_amount;
            [DataMember]
            public double deduction_amount;
            [DataMember]
            public double net_amount;
        }

        /// <summary>
        /// Maps a call type to its endpoint. The two payment types choose between a production host
        /// and a test host by is_production. Status and statement have one URL each and ignore the
        /// flag. Every current url_type has a case, so the empty fallback is reached only by a
        /// value outside the enum.
        /// </summary>
        static string GetURL(url_type urltype, bool is_production)
        {
            switch (urltype)
            {
                case url_type.InitiateTransaction:
                    {
                        if (is_production)
                            return "https://rbwm-api.hsbc.co.uk/cmb-connect-payments-pa-payment-prod-proxy/v1/payments/instant-receipt";
                        else
                            return "https://devcluster.api.p2g.netd2.hsbc.com.hk/cmb-connect-payments-pa-payment-cert-proxy/v1/payments/instant-receipt";
                    }

                case url_type.InitiateTransactionMultiple:
                    {
                        if (is_production)
                            return "https://rbwm-api.hsbc.co.uk/cmb-connect-payments-pa-payment-prod-proxy/v1/bulk-payments/instant-receipt";
                        else
                            return "https://devcluster.api.p2g.netd2.hsbc.com.hk/cmb-connect-payments-pa-payment-cert-proxy/v1/bulk-payments/instant-receipt";
                    }

                case url_type.TransactionStatus:
                    return "https://rbwm-api.hsbc.co.uk/cmb-connect-payments-pa-payment-prod-proxy/v1/payments/status";

                case url_type.GetBankStatement:
                    return "https://rbwm-api.hsbc.co.uk/cmb-connect-payments-pa-account-prod-proxy/v2/transactions";
            }
            return "";
        }

        /// <summary>
        /// Builds a copy for logging with client_secret replaced by "***". A null or empty secret
        /// is copied as it is, so the log still shows that it was missing. The caller's Setup is
        /// not modified, and a null setup is serialized unchanged.
        /// </summary>
        private static string SetupForLog(Setup setup)
        {
            if (setup == null)
                return Integration.IntegrationConvert.ClassToJson(setup);

            Setup safeSetup = new Setup()
            {
                profile_name = setup.profile_name,
                api_profile_id = setup.api_profile_id,
                client_id = setup.client_id,
                client_secret = string.IsNullOrEmpty(setup.client_secret) ? setup.client_secret : "***",
                is_production = setup.is_production,
                hsbc_public_key_file_name = setup.hsbc_public_key_file_name,
                client_private_key_file_name = setup.client_private_key_file_name,
            };
            return Integration.IntegrationConvert.ClassToJson(safeSetup);
        }

        /// <summary>
        /// Full payment round trip: build the pain.001 XML, sign and encrypt it, post it, check for
        /// ACCP, then decrypt the reply. On success JsonDataTable holds a RequestResponse with
        /// referenceId and the decrypted response. Any exception, including one from a null info or
        /// setup, becomes an Error result with the exception message.
        /// </summary>
        public static IntegrationRetObject Transaction(RTGSPaymentInput info, Setup setup)
        {
            try
            {
               ABLogger.LogInfo(System.Reflection.MethodBase.GetCurrentMethod(), "Step 1: info " + Integration.IntegrationConvert.ClassToJson(info)
                   + " setup: " + SetupForLog(setup), "HSBC_");
                string xml = string.Empty;
                url_type urltype = url_type.InitiateTransaction;
                // Exactly one vendor uses the single builder and URL, and two or more use the bulk
                // ones. Zero vendors also fall to the single builder, which then returns an empty
                // document.
                if (info.vendors.Count > 1)
                {
                    xml = PrepareTransactionXMLMultiple(info,setup);
                    urltype = url_type.InitiateTransactionMultiple;
                }
                else
                {
                    xml = PrepareTransactionXML(info, setup);
                    urltype = url_type.InitiateTransaction;
                }

                ABLogger.LogInfo(System.Reflection.MethodBase.GetCurrentMethod(), "Step 2: urltype " + urltype.ToString() + " xml: " +xml,"HSBC_");
                // The builders return an empty document when the input cannot be written, such as
                // no vendor, a vendor without invoices or a date that does not parse.
                if (string.IsNullOrEmpty(xml))
                    return new IntegrationRetObject(IntegrationReturnCode.Error, "Unable to prepare the payment file from the input");

                // Shared convention: on failure Message holds the error text, and on success it
                // holds the encrypted payload, which is why the Message is used as the body next.
                IntegrationRetObject ret = SignAndEncrypt(xml, setup);
                if(ret.ReturnCode != IntegrationReturnCode.Ok)
                {
                       return ret;
                }
                string body = ret.Message;

                string url = GetURL(urltype, setup.is_production);
                ABLogger.LogInfo(System.Reflection.MethodBase.GetCurrentMethod(), "Step 3: url: " + url + ", SignAndEncrypt Body " + body, "HSBC_");

                var request = new RestRequest(Method.POST);
                PrepareAPIHeader(request, setup);
                request.RequestFormat = RestSharp.DataFormat.Json;
                // The API takes a JSON object with one property, request, whose value is the
                // encrypted text from SignAndEncrypt.
                request.AddBody(new { request = body });

                ABLogger.LogInfo(System.Reflection.MethodBase.GetCurrentMethod(), "Step 4: after body and header", "HSBC_");

                // This setting is process-wide. It affects every connection the process opens
                // afterwards, not only this request.
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
                RestClient client = new RestClient(url);
                client.Timeout = -1;
                IRestResponse response = client.Execute(request);
                // An empty body is treated as a failure and reported with RestSharp's
                // ErrorMessage, without parsing the body.
                if (string.IsNullOrWhiteSpace(response.Content))
                {
                    return new IntegrationRetObject(IntegrationReturnCode.Error, response.ErrorMessage);
                }
                ABLogger.LogInfo(System.Reflection.MethodBase.GetCurrentMethod(), "Step 6: response.Content: " + response.Content, "HSBC_");

                dynamic results = Integration.IntegrationConvert.JsonToDynamicObject(response.Content);
                if (results == null)
                {
                    return new IntegrationRetObject(IntegrationReturnCode.Error, "Unable to cast response in dynamic object");
                }

                // Only the exact code "ACCP" passes. Any other value, or a missing statusCode,
                // returns statusDesc as the error message.
                if (IntegrationConvert.ToString(results.statusCode) != "ACCP")
                {
                    return new IntegrationRetObject(IntegrationReturnCode.Error, IntegrationConvert.ToString(results.statusDesc));
                }

                // If responseBase64 is missing, ParseHSBCOutput throws, and the catch below turns
                // it into an Error result even though the status check passed.
                string outData = ParseHSBCOutput(response.Content , "responseBase64", setup);
                ABLogger.LogInfo(System.Reflection.MethodBase.GetCurrentMethod(), "Step 7: response.responseBase64: " + outData, "HSBC_");

                var rsp = new RequestResponse();
                rsp.referenceId = IntegrationConvert.ToString(results.referenceId);
                rsp.response = outData;

                IntegrationRetObject retObject = new IntegrationRetObject(IntegrationReturnCode.Ok, "");
                retObject.JsonDataTable = Integration.IntegrationConvert.ClassToJson(rsp);

                return retObject;
            }
            catch (Exception ex)
            {
                // Only the message is kept. The stack trace is neither logged nor returned here.
                return new IntegrationRetObject(IntegrationReturnCode.Error, ex.Message);
            }
        }


        /// <summary>
        /// Two round trips. It first sends a status enquiry and decrypts the reply. It then fetches
        /// the bank statement for the same info and looks in it for the entry whose
        /// transactionReference equals customer_ref_no, to fill RequestResponse.utr.
        /// </summary>
        public static IntegrationRetObject TransactionStatus(Setup setup, RTGSStatusInput info)
        {
            ABLogger.LogInfo(System.Reflection.MethodBase.GetCurrentMethod(), "Step 1: info " + Integration.IntegrationConvert.ClassToJson(info)
                   + " setup: " + SetupForLog(setup), "HSBC_");
            try
            {
                string xml = "";

                // Unlike the payment documents, this enquiry has no XML declaration and no
                // namespace. Each value passes through XmlText, so characters such as & are
                // escaped.
                xml += "<StatusEnquiry>";
                xml += "<ProfileID>" + XmlText(setup.api_profile_id) + "</ProfileID>";
                xml += "<Key>";
                xml += "<ReferenceID>" + XmlText(info.reference_id) + "</ReferenceID>";
                xml += "<MessageID>" + XmlText(info.message_id) + "</MessageID>";
                xml += "<BatchID>" + XmlText(info.batch_id) + "</BatchID>";
                xml += "<TransactionID>" + XmlText(info.transaction_id) + "</TransactionID>";
                xml += "</Key>";
                xml += "</StatusEnquiry>";
                ABLogger.LogInfo(System.Reflection.MethodBase.GetCurrentMethod(), "Step 2: xml " + xml,"HSBC_");

                // The enquiry goes through the same sign, encrypt and post path as a payment, with
                // the same headers.
                IntegrationRetObject ret = SignAndEncrypt(xml, setup);
                if (ret.ReturnCode != IntegrationReturnCode.Ok)
                {
                    return ret;
                }
                string outData = ret.Message;

                ABLogger.LogInfo(System.Reflection.MethodBase.GetCurrentMethod(), "Step 3: SignAndEncrypt " + outData, "HSBC_");



                string url = GetURL(url_type.TransactionStatus,setup.is_production);

                var request = new RestRequest(Method.POST);
                PrepareAPIHeader(request, setup);
                request.RequestFormat = RestSharp.DataFormat.Json;
                request.AddBody(new { request = outData });

                ABLogger.LogInfo(System.Reflection.MethodBase.GetCurrentMethod(), "Step 4: url " + url, "HSBC_");


                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
                RestClient client = new RestClient(url);
                client.Timeout = -1;
                IRestResponse response = client.Execute(request);
                if (string.IsNullOrWhiteSpace(response.Content))
                {
                    return new IntegrationRetObject(IntegrationReturnCode.Error, response.ErrorMessage);
                }

                ABLogger.LogInfo(System.Reflection.MethodBase.GetCurrentMethod(), "Step 5: response.Content: " + response.Content, "HSBC_");

                dynamic results = Integration.IntegrationConvert.JsonToDynamicObject(response.Content);
                if (results == null)
                {
                    return new IntegrationRetObject(IntegrationReturnCode.Error, "Unable to cast response in dynamic object");
                }

                if (IntegrationConvert.ToString(results.statusCode) != "ACCP")
                {
                    return new IntegrationRetObject(IntegrationReturnCode.Error, IntegrationConvert.ToString(results.statusDesc));
                }

                // The decrypted status reply is kept as text in response1.response. Its contents
                // are not inspected here.
                string outData1 = ParseHSBCOutput(response.Content, "responseBase64", setup);
                ABLogger.LogInfo(System.Reflection.MethodBase.GetCurrentMethod(), "Step 7: response.responseBase64: " + outData1, "HSBC_");

                var response1 = new RequestResponse();
                response1.referenceId = IntegrationConvert.ToString(results.referenceId);
                response1.response = outData1;

                //*****************************************************/
                /* Call Get Bank Statement API to get status details   */
                /*****************************************************/

                IntegrationRetObject retObject1 = GetBankStatement(setup, info);
                // An error from the statement step is returned as the whole result, so the
                // decrypted status reply above is not returned in that case.
                if(retObject1.ReturnCode != IntegrationReturnCode.Ok)
                {
                    return retObject1;
                }

                /*********************************/
                /* Cast Json to dynamic object   */
                /*********************************/

                dynamic results1 = Integration.IntegrationConvert.JsonToDynamicObject(retObject1.JsonDataTable);
                // The decrypted statement must be JSON with a transactions.transaction collection.
                // Each missing level gets its own error message, which carries the raw statement
                // text.
                if (results1 == null)
                {
                    return new IntegrationRetObject(IntegrationReturnCode.Error, "Get Bank Statement response unable to cast in dynamis object " + retObject1.JsonDataTable);
                }

                if (results1.transactions == null)
                {
                    return new IntegrationRetObject(IntegrationReturnCode.Error, "Get Bank Statement response unable to cast in dynamis object.transactions " + retObject1.JsonDataTable);
                }

                if (results1.transactions.transaction == null)
                {
                    return new IntegrationRetObject(IntegrationReturnCode.Error, "Get Bank Statement response unable to cast in dynamis object.transactions.transaction " + retObject1.JsonDataTable);
                }

                var retResponse = new IntegrationRetObject(IntegrationReturnCode.Ok, "");

                //*********************/
                /* Match right UTR    */
                /**********************/
                foreach (var items1 in results1.transactions.transaction)
                {
                    // Entries without an items object cannot carry a reference, so they are
                    // skipped instead of failing the call.
                    if (items1.items == null)
                    {
                        continue;
                    }

                    // The first entry that matches wins. For example, with customer_ref_no
                    // "INV001", the first entry whose items.transactionReference is "INV001" has
                    // its items serialized into utr, and later entries are not examined.
                    if (items1.items.transactionReference == info.customer_ref_no)
                    {
                        response1.utr = IntegrationConvert.ClassToJson(items1.items);
                        break;
                    }
                }

                // The result is Ok even when no entry matched. In that case utr is left null and
                // the caller has to check it.
                retResponse.JsonDataTable = IntegrationConvert.ClassToJson(response1);

                return retResponse;
            }
            catch (Exception ex)
            {
                return new IntegrationRetObject(IntegrationReturnCode.Error, ex.Message);
            }
        }

        /// <summary>
        /// Private key for GetURL. Each value has its own endpoint.
        /// </summary>
        enum url_type
        {
            InitiateTransaction,
            InitiateTransactionMultiple,
            TransactionStatus,
            GetBankStatement,
        };

        /// <summary>
        /// Public on its own, and also called by TransactionStatus with the same RTGSStatusInput.
        /// On success JsonDataTable holds the decrypted statement text itself, not a
        /// RequestResponse.
        /// </summary>
        public static IntegrationRetObject GetBankStatement(Setup setup, RTGSStatusInput info)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(info.transaction_date))
                {
                    info.transaction_date = "2024-02-01";
                    info.bank_account_no = "166495317001";
                }

                // Only the date and the account number come from info. Country, account type,
                // institution and transaction type codes are fixed, and the time window strings
                // are sent empty.
                GetBankStatementInput bnkStatementInput = new GetBankStatementInput()
                {
                    transactionDate = info.transaction_date,
                    transactionTimeFrom = "",
                    transactionTimeTo = "",
                    accountNumber = info.bank_account_no,
                    accountCountry = "IN",
                    accountType = "CA",
                    institutionCode = "HBAP",
                    bankTransationType = "BAI",
                };

                ABLogger.LogInfo(System.Reflection.MethodBase.GetCurrentMethod(), "Step 8: input " + Integration.IntegrationConvert.ClassToJson(bnkStatementInput)
                     + " setup: " + SetupForLog(setup), "HSBC_");

                // The JSON from ClassToJson is encrypted as it is. The same headers are sent as
                // for payments, including x-payload-type pain.001.001.03.
                IntegrationRetObject ret = SignAndEncrypt(Integration.IntegrationConvert.ClassToJson(bnkStatementInput), setup);
                if (ret.ReturnCode != IntegrationReturnCode.Ok)
                {
                    return ret;
                }
                string outData = ret.Message;
                ABLogger.LogInfo(System.Reflection.MethodBase.GetCurrentMethod(), "Step 9: outData " + outData, "HSBC_");

                //******************************************************/
                /* Send Request of GetBankStatementAPI to get UTR No.  */
                /*******************************************************/
                var request = new RestRequest(Method.POST);
                PrepareAPIHeader(request, setup);
                request.RequestFormat = RestSharp.DataFormat.Json;
                request.AddBody(new { request = outData });
                string url = GetURL(url_type.GetBankStatement, setup.is_production);

                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
                RestClient client = new RestClient(url);
                client.Timeout = -1;
                IRestResponse response = client.Execute(request);
                if (string.IsNullOrWhiteSpace(response.Content))
                {
                    return new IntegrationRetObject(IntegrationReturnCode.Error, response.ErrorMessage);
                }


                ABLogger.LogInfo(System.Reflection.MethodBase.GetCurrentMethod(), "Step 10: BnkStatement::response.Content: " + response.Content, "HSBC_");

                dynamic results = Integration.IntegrationConvert.JsonToDynamicObject(response.Content);
                if (results == null)
                {
                    return new IntegrationRetObject(IntegrationReturnCode.Error, "Unable to cast response in dynamic object");
                }

                if (IntegrationConvert.ToString(results.statusCode) != "ACCP")
                {
                    return new IntegrationRetObject(IntegrationReturnCode.Error, IntegrationConvert.ToString(results.statusDesc));
                }

                // Statement replies carry their payload in reportBase64, not in responseBase64 as
                // payment and status replies do.
                string outData2 = ParseHSBCOutput(response.Content, "reportBase64", setup);
                ABLogger.LogInfo(System.Reflection.MethodBase.GetCurrentMethod(), "Step 11: BnkStatement::result.reportBase64: " + outData2, "HSBC_");

                IntegrationRetObject retObject = new IntegrationRetObject(IntegrationReturnCode.Ok, "");
                retObject.JsonDataTable = outData2;

                return retObject;
            }
            catch (Exception ex)
            {
                return new IntegrationRetObject(IntegrationReturnCode.Error, ex.Message);
            }
        }
        /// <summary>
        /// Reads the field named tag_no from a reply JSON object, base64-decodes it, decrypts it
        /// and returns the result as UTF-8 text. Empty input returns "". A reply that is not a JSON
        /// object, or that lacks the field, throws a NullReferenceException, which the calling
        /// methods catch.
        /// </summary>
        public static string ParseHSBCOutput(string strOutput, string tag_no, Setup setup = null)
        {
            if (string.IsNullOrEmpty(strOutput))
                return "" ;

            var results = JsonConvert.DeserializeObject(strOutput);

            var jObj_Tables = results as JObject;
            var tabElements = jObj_Tables.GetValue(tag_no);
            var tabElements1 = tabElements.ToString();
            // A field that is present but empty returns "" without attempting decryption.
            if (string.IsNullOrEmpty(tabElements1))
                return "";

            // Text that is not valid base64 throws FormatException here.
            byte[] inData = System.Convert.FromBase64String(tabElements1);

            // The buffer has a fixed size. A MemoryStream over a given array cannot grow, so
            // decrypted output longer than m_BufferSize bytes makes the write throw, and shorter
            // output leaves a tail of zero bytes.
            byte[] outDataByte = new byte[m_BufferSize];

            // Responses are decrypted with the profile's client_private_key_file_name in the
            // configuration directory, the key the request was signed with; without a setup, with
            // the fixed key file.
            string escapeKey = IntegrationConvert.GetServiceExecutionDirectory(AbFilePath.Configuration, false) + @"\" + (setup == null ? "Extreme_private_prod.asc" : setup.client_private_key_file_name);

            using (ABPGPEncryptDecrypt blobencrypt = new ABPGPEncryptDecrypt())
            {
                using (Stream outputFileStream = new MemoryStream(outDataByte))
                {
                    using (Stream inputFileStream = new MemoryStream(inData))
                    {
                        // The passphrase is the same one SignAndEncrypt uses to sign, so both
                        // operations depend on m_escapePvtKeyPass matching the client private key
                        // file.
                        blobencrypt.Decrypt(inputFileStream, outputFileStream, escapeKey, m_escapePvtKeyPass);
                    }
                }
            }

            // Removes the unused zero tail of the buffer. Any NUL characters at the real end of
            // the payload are removed as well.
            string output = Encoding.UTF8.GetString(outDataByte).TrimEnd('\0');
            return output;
        }

        /// <summary>
        /// Builds a single-transfer pain.001.001.03 document from vendors[0] only, and any further
        /// vendors are ignored. Any exception, such as a null vendors list or a null invoices list,
        /// makes it return "" so that Transaction can report one error.
        /// </summary>
        public static string PrepareTransactionXML(RTGSPaymentInput info, Setup setup)
        {
            string xml = "";
            try
            {
                // The header counts and sums the credit transfers: the one of vendors[0].
                int transferCount = 1;
                double transferSum = info.vendors[0].transaction_amount;

                //Header of transaction Message
                xml += "<?xml version=\"1.0\" encoding=\"utf-8\"?>";
                // The namespace names the same message version as the x-payload-type header sent
                // by PrepareAPIHeader, so the two must change together.
                xml += "<Document  xmlns=\"urn:iso:std:iso:20022:tech:xsd:pain.001.001.03\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\">";

                xml += "<CstmrCdtTrfInitn>";
                xml += "<GrpHdr>";
                xml += "<MsgId>" + XmlText(info.file_ref) + "</MsgId>";
                // Parsing uses the current culture, so the accepted input formats depend on the
                // server's regional settings.
                xml += "<CreDtTm>" + Convert.ToDateTime(info.file_date_time).ToString("yyyy-MM-ddTHH:mm:ss") + "</CreDtTm>";

                xml += "<Authstn>";
                xml += "<Cd>ILEV</Cd>";
                xml += "</Authstn>";
                xml += "<NbOfTxs>" + transferCount + "</NbOfTxs>";
                // With a single transfer, CtrlSum equals that vendor's InstdAmt, both printed by
                // double.ToString. For example, 2500.75 gives 2500.75 in both places.
                xml += "<CtrlSum>" + transferSum + "</CtrlSum>";

                xml += "<InitgPty>";
                xml += "<Id>";
                xml += "<OrgId>";
                xml += "<Othr>";
                xml += "<Id>" + XmlText(info.hex_abc_id) + "</Id>";
                xml += "</Othr>";
                xml += "</OrgId>";
                xml += "</Id>";
                xml += "</InitgPty>";
                xml += "</GrpHdr>";


                xml += "<PmtInf>";
                xml += "<PmtInfId>" + XmlText(info.batch_ref_no) + "</PmtInfId>";
                xml += "<PmtMtd>" + XmlText(info.payment_method_identification) + "</PmtMtd>";

                xml += "<PmtTpInf>";
                xml += "<SvcLvl>";
                xml += "<Cd>" + XmlText(info.payment_type) + "</Cd>";
                xml += "</SvcLvl>";
                xml += "</PmtTpInf>";

                xml += "<ReqdExctnDt>" + Convert.ToDateTime(info.date_of_transaction).ToString("yyyy-MM-dd") + "</ReqdExctnDt>";
                xml += "<Dbtr>";
                xml += "<Nm>" + XmlText(info.customer_detail) + "</Nm>";
                xml += "<PstlAdr>";
                xml += "<Ctry>" + XmlText(info.country_code) + "</Ctry>";
                xml += "</PstlAdr>";
                xml += "</Dbtr>";

                xml += "<DbtrAcct>";
                xml += "<Id>";
                xml += "<Othr>";
                xml += "<Id>" + XmlText(info.hsbc_account_no) + "</Id>";
                xml += "</Othr>";
                xml += "</Id>";
                xml += "</DbtrAcct>";

                xml += "<DbtrAgt>";
                xml += "<FinInstnId>";
                xml += "<BIC>" + XmlText(info.hsbc_swift_code) + "</BIC>";
                xml += "<PstlAdr>";
                xml += "<Ctry>" + XmlText(info.hsbc_country_code) + "</Ctry>";
                xml += "</PstlAdr>";
                xml += "</FinInstnId>";
                xml += "</DbtrAgt>";


                xml += "<CdtTrfTxInf>";
                xml += "<PmtId>";
                xml += "<InstrId>" + XmlText(info.vendors[0].customer_ref_no) + "</InstrId>";
                xml += "<EndToEndId>" + XmlText(info.vendors[0].payment_ref_no) + "</EndToEndId>";
                xml += "</PmtId>";

                xml += "<Amt>";
                // The currency is fixed to INR whatever the country codes in the input are.
                xml += "<InstdAmt Ccy=\"INR\">" + info.vendors[0].transaction_amount + "</InstdAmt>";
                xml += "</Amt>";
                xml += "<ChrgBr>" + XmlText(info.vendors[0].charges) + "</ChrgBr>";

                xml += "<CdtrAgt>";
                xml += "<FinInstnId>";
                xml += "<ClrSysMmbId>";
                xml += "<MmbId>" + XmlText(info.vendors[0].beneficiary_rtgs_code) + "</MmbId>";
                xml += "</ClrSysMmbId>";
                xml += "<PstlAdr>";
                // The creditor agent's country is fixed to IN, while the creditor's own country
                // comes from beneficiary_country_code.
                xml += "<Ctry>IN</Ctry>";
                xml += "</PstlAdr>";
                xml += "</FinInstnId>";
                xml += "</CdtrAgt>";

                xml += "<Cdtr>";
                xml += "<Nm>" + XmlText(info.vendors[0].beneficiary_name) + "</Nm>";
                xml += "<PstlAdr>";
                xml += "<Ctry>" + XmlText(info.vendors[0].beneficiary_country_code) + "</Ctry>";
                xml += "<AdrLine>" + XmlText(info.vendors[0].beneficiary_address1) + "</AdrLine>";
                // Both address lines are always written, so an empty beneficiary_address2 gives an
                // empty AdrLine element.
                xml += "<AdrLine>" + XmlText(info.vendors[0].beneficiary_address2) + "</AdrLine>";
                xml += "</PstlAdr>";
                xml += "</Cdtr>";

                xml += "<CdtrAcct>";
                xml += "<Id>";
                xml += "<Othr>";
                xml += "<Id>" + XmlText(info.vendors[0].beneficiary_account_no) + "</Id>";
                xml += "</Othr>";
                xml += "</Id>";
                xml += "</CdtrAcct>";

                // Remittance advice delivery is added only for a non-empty address, and each of
                // the two pairs is checked on its own.
                if (string.IsNullOrEmpty(info.vendors[0].email_address) == false)
                {
                    xml += "<RltdRmtInf>";
                    xml += "<RmtLctnMtd>" + XmlText(info.vendors[0].advicing_type) + "</RmtLctnMtd>";
                    xml += "<RmtLctnElctrncAdr>" + XmlText(info.vendors[0].email_address) + "</RmtLctnElctrncAdr>";
                    xml += "</RltdRmtInf>";
                }

                if (string.IsNullOrEmpty(info.vendors[0].email_address2) == false)
                {
                    xml += "<RltdRmtInf>";
                    xml += "<RmtLctnMtd>" + XmlText(info.vendors[0].advicing_type2) + "</RmtLctnMtd>";
                    xml += "<RmtLctnElctrncAdr>" + XmlText(info.vendors[0].email_address2) + "</RmtLctnElctrncAdr>";
                    xml += "</RltdRmtInf>";
                }

                // RmtInf is always written, even when there is no advice line and no invoice, in
                // which case it is empty.
                xml += "<RmtInf>";

                if (string.IsNullOrEmpty(info.vendors[0].unstructured_advice_line) == false)
                {
                    xml += "<Ustrd>" + XmlText(info.vendors[0].unstructured_advice_line) + "</Ustrd>";
                }

                // Each invoice adds one Strd. For example, invoice_amount 1000, deduction_amount
                // 100 and net_amount 900 give DuePyblAmt 1000, Prtry "/Deduction/100" and Ref
                // "/NetAmount/900".
                foreach (var items in info.vendors[0].invoices)
                {
                    xml += "<Strd>";
                    xml += "<RfrdDocInf>";
                    xml += "<Nb>" + XmlText(items.liability_document_no) + "</Nb>";
                    xml += "<RltdDt>" + Convert.ToDateTime(items.invoice_document_date).ToString("yyyy-MM-dd") + "</RltdDt>";
                    xml += "</RfrdDocInf>";
                    xml += "<RfrdDocAmt>";
                    xml += "<DuePyblAmt Ccy=\"INR\">" + items.invoice_amount + "</DuePyblAmt>";
                    xml += "</RfrdDocAmt>";
                    xml += "<CdtrRefInf>";
                    xml += "<Tp>";
                    xml += "<CdOrPrtry>";
                    xml += "<Prtry>/Deduction/" + items.deduction_amount + "</Prtry>";
                    xml += "</CdOrPrtry>";
                    xml += "</Tp>";
                    xml += "<Ref>/NetAmount/" + items.net_amount + "</Ref>";
                    xml += "</CdtrRefInf>";
                    xml += "</Strd>";
                }
                xml += "</RmtInf>";
                xml += "</CdtTrfTxInf>";
                xml += "</PmtInf>";
                xml += "</CstmrCdtTrfInitn>";
                xml += "</Document>";
            }
            catch (Exception ex)
            {
                // Any failure throws away the partly built document, so the caller never receives
                // incomplete XML.
                return "";
            }
            return xml;
        }

        /// <summary>
        /// Bulk variant of PrepareTransactionXML, with one group header and one PmtInf holding one
        /// CdtTrfTxInf per vendor in list order. All transfers therefore share the debtor account,
        /// execution date and payment type. An exception anywhere returns "" for the whole file.
        /// </summary>
        public static string PrepareTransactionXMLMultiple(RTGSPaymentInput info, Setup setup)
        {
            string xml = "";
            try
            {
                // The totals run over the credit transfers, one per vendor. For example, two vendors
                // give NbOfTxs 2, and CtrlSum is the sum of their two transaction_amount values.
                int transferCount = 0;
                double transferSum = 0;
                foreach (var items in info.vendors)
                {
                    transferSum += items.transaction_amount;
                    transferCount++;
                }

                //Header of transaction Message
                xml += "<?xml version=\"1.0\" encoding=\"utf-8\"?>";
                xml += "<Document  xmlns=\"urn:iso:std:iso:20022:tech:xsd:pain.001.001.03\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\">";

                xml += "<CstmrCdtTrfInitn>";
                xml += "<GrpHdr>";
                xml += "<MsgId>" + XmlText(info.file_ref) + "</MsgId>";
                // Same culture-dependent parsing and output format as in the single builder. A
                // single unparseable date fails the entire bulk file.
                xml += "<CreDtTm>" + Convert.ToDateTime(info.file_date_time).ToString("yyyy-MM-ddTHH:mm:ss") + "</CreDtTm>";

                xml += "<Authstn>";
                xml += "<Cd>ILEV</Cd>";
                xml += "</Authstn>";
                xml += "<NbOfTxs>" + transferCount + "</NbOfTxs>";
                xml += "<CtrlSum>" + transferSum + "</CtrlSum>";

                xml += "<InitgPty>";
                xml += "<Id>";
                xml += "<OrgId>";
                xml += "<Othr>";
                xml += "<Id>" + XmlText(info.hex_abc_id) + "</Id>";
                xml += "</Othr>";
                xml += "</OrgId>";
                xml += "</Id>";
                xml += "</InitgPty>";
                xml += "</GrpHdr>";

                xml += "<PmtInf>";
                xml += "<PmtInfId>" + XmlText(info.batch_ref_no) + "</PmtInfId>";
                xml += "<PmtMtd>" + XmlText(info.payment_method_identification) + "</PmtMtd>";

                xml += "<PmtTpInf>";
                xml += "<SvcLvl>";
                xml += "<Cd>" + XmlText(info.payment_type) + "</Cd>";
                xml += "</SvcLvl>";
                xml += "</PmtTpInf>";

                xml += "<ReqdExctnDt>" + Convert.ToDateTime(info.date_of_transaction).ToString("yyyy-MM-dd") + "</ReqdExctnDt>";
                xml += "<Dbtr>";
                xml += "<Nm>" + XmlText(info.customer_detail) + "</Nm>";
                xml += "<PstlAdr>";
                xml += "<Ctry>" + XmlText(info.country_code) + "</Ctry>";
                xml += "</PstlAdr>";
                xml += "</Dbtr>";

                xml += "<DbtrAcct>";
                xml += "<Id>";
                xml += "<Othr>";
                xml += "<Id>" + XmlText(info.hsbc_account_no) + "</Id>";
                xml += "</Othr>";
                xml += "</Id>";
                xml += "</DbtrAcct>";

                xml += "<DbtrAgt>";
                xml += "<FinInstnId>";
                xml += "<BIC>" + XmlText(info.hsbc_swift_code) + "</BIC>";
                xml += "<PstlAdr>";
                xml += "<Ctry>" + XmlText(info.hsbc_country_code) + "</Ctry>";
                xml += "</PstlAdr>";
                xml += "</FinInstnId>";
                xml += "</DbtrAgt>";

                // The body of this loop matches the transfer block of PrepareTransactionXML
                // element for element, so a change to one needs the same change in the other.
                foreach (HSBC.RTGSPaymentInputVendorInfo singleVendor in info.vendors)
                {
                    xml += "<CdtTrfTxInf>";
                    xml += "<PmtId>";
                    xml += "<InstrId>" + XmlText(singleVendor.customer_ref_no)+ "</InstrId>";
                    xml += "<EndToEndId>" + XmlText(singleVendor.payment_ref_no)+ "</EndToEndId>";
                    xml += "</PmtId>";

                    xml += "<Amt>";
                    // Each vendor's amount printed here is one of the values summed into CtrlSum
                    // above, which keeps the header total consistent with the transfers.
                    xml += "<InstdAmt Ccy=\"INR\">" + singleVendor.transaction_amount+ "</InstdAmt>";
                    xml += "</Amt>";
                    xml += "<ChrgBr>" + XmlText(singleVendor.charges) + "</ChrgBr>";

                    xml += "<CdtrAgt>";
                    xml += "<FinInstnId>";
                    xml += "<ClrSysMmbId>";
                    xml += "<MmbId>" + XmlText(singleVendor.beneficiary_rtgs_code) + "</MmbId>";
                    xml += "</ClrSysMmbId>";
                    xml += "<PstlAdr>";
                    xml += "<Ctry>IN</Ctry>";
                    xml += "</PstlAdr>";
                    xml += "</FinInstnId>";
                    xml += "</CdtrAgt>";

                    xml += "<Cdtr>";
                    xml += "<Nm>" + XmlText(singleVendor.beneficiary_name) + "</Nm>";
                    xml += "<PstlAdr>";
                    xml += "<Ctry>" + XmlText(singleVendor.beneficiary_country_code) + "</Ctry>";
                    xml += "<AdrLine>" + XmlText(singleVendor.beneficiary_address1) + "</AdrLine>";
                    xml += "<AdrLine>" + XmlText(singleVendor.beneficiary_address2) + "</AdrLine>";
                    xml += "</PstlAdr>";
                    xml += "</Cdtr>";

                    xml += "<CdtrAcct>";
                    xml += "<Id>";
                    xml += "<Othr>";
                    xml += "<Id>" + XmlText(singleVendor.beneficiary_account_no) + "</Id>";
                    xml += "</Othr>";
                    xml += "</Id>";
                    xml += "</CdtrAcct>";

                    if (string.IsNullOrEmpty(singleVendor.email_address) == false)
                    {
                        xml += "<RltdRmtInf>";
                        xml += "<RmtLctnMtd>" + XmlText(singleVendor.advicing_type) + "</RmtLctnMtd>";
                        xml += "<RmtLctnElctrncAdr>" + XmlText(singleVendor.email_address) + "</RmtLctnElctrncAdr>";
                        xml += "</RltdRmtInf>";
                    }

                    if (string.IsNullOrEmpty(singleVendor.email_address2) == false)
                    {
                        xml += "<RltdRmtInf>";
                        xml += "<RmtLctnMtd>" + XmlText(singleVendor.advicing_type2) + "</RmtLctnMtd>";
                        xml += "<RmtLctnElctrncAdr>" + XmlText(singleVendor.email_address2) + "</RmtLctnElctrncAdr>";
                        xml += "</RltdRmtInf>";
                    }

                    xml += "<RmtInf>";

                    if (string.IsNullOrEmpty(singleVendor.unstructured_advice_line) == false)
                    {
                        xml += "<Ustrd>" + XmlText(singleVendor.unstructured_advice_line) + "</Ustrd>";
                    }

                    // Invoices belong to their own vendor's RmtInf. A vendor with no invoices
                    // still writes an empty RmtInf.
                    foreach (var items in singleVendor.invoices)
                    {
                        xml += "<Strd>";
                        xml += "<RfrdDocInf>";
                        xml += "<Nb>" + XmlText(items.liability_document_no) + "</Nb>";
                        xml += "<RltdDt>" + Convert.ToDateTime(items.invoice_document_date).ToString("yyyy-MM-dd") + "</RltdDt>";
                        xml += "</RfrdDocInf>";
                        xml += "<RfrdDocAmt>";
                        xml += "<DuePyblAmt Ccy=\"INR\">" + items.invoice_amount + "</DuePyblAmt>";
                        xml += "</RfrdDocAmt>";
                        xml += "<CdtrRefInf>";
                        xml += "<Tp>";
                        xml += "<CdOrPrtry>";
                        xml += "<Prtry>/Deduction/" + items.deduction_amount + "</Prtry>";
                        xml += "</CdOrPrtry>";
                        xml += "</Tp>";
                        xml += "<Ref>/NetAmount/" + items.net_amount + "</Ref>";
                        xml += "</CdtrRefInf>";
                        xml += "</Strd>";
                    }
                    xml += "</RmtInf>";
                    xml += "</CdtTrfTxInf>";
                }
                xml += "</PmtInf>";
                xml += "</CstmrCdtTrfInitn>";
                xml += "</Document>";
            }
            catch (Exception ex)
            {
                // One bad vendor, such as one with an unparseable invoice date, empties the whole
                // bulk document, and no transfer in it is sent.
                return "";
            }
            return xml;
        }

        private static string m_escapePrivateKeyFile = "Extreme_private_prod";
        private static string m_hsbcPublicKeyFile = "HSBCPublicKeyPGP";
        /// <summary>
        /// Passphrase of the client private key. SignAndEncrypt uses it for signing and
        /// ParseHSBCOutput for decryption.
        /// </summary>
        private static string m_escapePvtKeyPass = "<PRIVATE_KEY_PASSPHRASE>";
        /// <summary>
        /// Upper bound in bytes on a decrypted reply that ParseHSBCOutput can hold.
        /// </summary>
        private static int m_BufferSize = 65536;

        /// <summary>
        /// SecurityElement.Escape replaces &amp;, &lt;, &gt;, " and ' with XML entities, so
        /// "A&amp;B" becomes "A&amp;amp;B". A null value stays null and concatenates as an empty
        /// element. Numbers and dates are formatted directly and do not pass through here.
        /// </summary>
        private static string XmlText(string value)
        {
            return System.Security.SecurityElement.Escape(value);
        }

        /// <summary>
        /// Every request method adds these headers, so each call carries the profile id, client id
        /// and client secret from the Setup.
        /// </summary>
        private static void PrepareAPIHeader(RestRequest request, Setup setup)
        {
            request.AddHeader("x-hsbc-country-code", "IN");
            request.AddHeader("x-hsbc-profile-id", setup.api_profile_id);
            request.AddHeader("x-hsbc-client-id", setup.client_id);
            request.AddHeader("x-hsbc-client-secret", setup.client_secret);
            // The same pain.001.001.03 payload type is sent on status and statement calls as well
            // as on payments.
            request.AddHeader("x-payload-type", "pain.001.001.03");
        }

        /// <summary>
        /// Encrypts strInput for the bank's public key and signs it with the client's private key,
        /// with both files taken from the configuration directory. Missing key files produce an
        /// Error result naming the path. Exceptions from a null setup or from the encryption itself
        /// are not caught here, so they reach the caller's catch.
        /// </summary>
        public static IntegrationRetObject SignAndEncrypt(string strInput, Setup setup)
        {
            string hsbcPublicKey = IntegrationConvert.GetServiceExecutionDirectory(AbFilePath.Configuration, false) + @"\" + setup.hsbc_public_key_file_name;
            string clientPrivateKey = IntegrationConvert.GetServiceExecutionDirectory(AbFilePath.Configuration, false) + @"\" + setup.client_private_key_file_name; 

            // Checking both files first turns a wrong file name in Setup into a clear message
            // instead of an exception from the encryption library.
            if (File.Exists(hsbcPublicKey) == false)
            {
                return new IntegrationRetObject(IntegrationReturnCode.Error, "HSBC Public file " + hsbcPublicKey + " not found");
            }

            if (File.Exists(clientPrivateKey) == false)
            {
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Client Private file " + clientPrivateKey + " not found");
            }

            using (ABPGPEncryptDecrypt blobencrypt = new ABPGPEncryptDecrypt())
            {
                ABLogger.LogInfo(System.Reflection.MethodBase.GetCurrentMethod(), "Step 2.1: HSBCPublicKeyPath " + hsbcPublicKey + " Extreme_private: " + clientPrivateKey, "HSBC_");
                // The encrypted and signed text is returned in Message with an Ok code, which
                // callers then place as the request value in the JSON body.
                string encOut = blobencrypt.EncryptFileAndSign(strInput, hsbcPublicKey, clientPrivateKey, m_escapePvtKeyPass);
                ABLogger.LogInfo(System.Reflection.MethodBase.GetCurrentMethod(), "Step 2.2: EncryptFileAndSign " + encOut, "HSBC_");

                return new IntegrationRetObject(IntegrationReturnCode.Ok, encOut);
            }
        }
    }
}
