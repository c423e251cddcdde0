/*
 * Fetches invoices in the "Shipped complete" status from a remote order service as JSON over HTTP,
 * and holds the data contracts for the request filter and the invoice response. FetchInvoice
 * builds a FilterInfo, serializes it and posts it through GetData, which gets the endpoint from
 * GetURL and adds the credential headers from IntegrationSetup. It then pages through the results,
 * turns each returned entry into a ResponseInvoice and hands back the whole set as one JSON string
 * inside an IntegrationRetObject. GetData reports failures in-band as a string starting with
 * "Error: ", and FetchInvoice relies on that prefix. Two BouncyCastle AES-GCM helpers encrypt and
 * decrypt base64 payloads and return an empty string on failure.
 */
using System;
using System.IO;
using System.Net;
using System.Data;
using System.Text;
using System.Web.UI;
using System.IO.Compression;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Engines;
using System.Collections.Generic;
using System.Net.Http;
using RestSharp;
using System.Threading;
using System.Security.Cryptography;

namespace Integration
{
    public static class VinculumIntegration
    {
        /// <summary>
        /// Selects which endpoint path GetURL appends to the configured base address.
        /// </summary>
        private enum url_type
        {
            SaveInvoice
        }

        /// <summary>
        /// Builds the full endpoint by appending a fixed path to setup.api_url with no separator
        /// handling, so api_url is expected to have no trailing slash. Any enum value without a
        /// case yields an empty string.
        /// </summary>
        private static string GetURL(url_type urltype, IntegrationSetup setup)
        {
            string url = setup.api_url;

            switch (urltype)
            {
                case url_type.SaveInvoice:
                    return url + "/RestWS/api/eretail/v3/order/orderInvoice";
            }

            return "";
        }

        /// <summary>
        /// Appends the message and then two blank-line breaks, but only when the target file
        /// already exists, so logging is turned on by creating that file.
        /// </summary>
        private static void Log(string message)
        {
            string file = @"E:\ABC.txt";

            if (!File.Exists(file))
                return;

            File.AppendAllText(file, message + Environment.NewLine + Environment.NewLine);
        }

        /// <summary>
        /// Posts dataString as a JSON body to the endpoint for urltype and returns the raw response
        /// text. Any exception, including the WebException that .NET raises for a non-success HTTP
        /// status, is turned into a string starting with "Error: ". That string carries the
        /// message, the URL, the request body and any inner exception message, so callers must
        /// check the prefix instead of catching exceptions.
        /// </summary>
        private static string GetData(url_type urltype, IntegrationSetup setup, string dataString)
        {
            string url = GetURL(urltype, setup);
            string retJson = "";

            try
            {
                // Sets the process-wide ServicePointManager protocol, so every later
                // ServicePoint-based connection in the process is limited to TLS 1.2 as well.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                WebRequest request = WebRequest.Create(url);
                // The timeout is in milliseconds: 12,000,000 ms is 12,000 seconds, or 200 minutes.
                request.Timeout = 12000000;
                request.ContentType = "application/json";
                request.Method = "POST";
                // Credentials travel as two custom headers taken straight from the setup object.
                request.Headers.Add("ApiOwner", setup.api_owner);
                request.Headers.Add("ApiKey", setup.api_key);

                request.ContentLength = dataString.Length;

                // Disposing the writer flushes the body and closes the request stream, which must
                // happen before GetResponse is called.
                using (StreamWriter stOut = new StreamWriter(request.GetRequestStream()))
                {
                    stOut.Write(dataString);
                }

                using (StreamReader stIn = new StreamReader(request.GetResponse().GetResponseStream()))
                {
                    retJson = stIn.ReadToEnd();
                }

                return retJson;
            }
            catch (Exception ex)
            {
                string ret = "Error: " + ex.Message + ", url: " + url + ", dataString: " + dataString;

                if (ex.InnerException != null)
                {
                    ret += " Inner Ex: " + ex.InnerException.Message;
                }

                return ret;
            }
        }

        /// <summary>
        /// Behaves like Log but targets a different file and puts the two line breaks before the
        /// message instead of after it.
        /// </summary>
        private static void log(string message)
        {
            string filePath = @"D:\ABC.txt";
            if (!File.Exists(filePath))
                return;
            File.AppendAllText(filePath, Environment.NewLine + Environment.NewLine + message);
        }

        /// <summary>
        /// Connection settings passed into every request: the base URL and the two header values
        /// used by GetData.
        /// </summary>
        [DataContract]
        public class IntegrationSetup
        {
            [DataMember]
            public string api_url;
            [DataMember]
            public string api_owner;
            [DataMember]
            public string api_key;
            [DataMember]
            public bool is_production;
        }

        /// <summary>
        /// Request filter serialized as the POST body. FetchInvoice sets only the dates, statuses,
        /// page number and filterBy, and leaves the other fields unset. pageNumber is a string that
        /// FetchInvoice parses and increments for each page.
        /// </summary>
        [DataContract]
        public class FilterInfo
        {
            [DataMember]
            public string orderNo;
            [DataMember]
            public string fromDate;
            [DataMember]
            public string toDate;
            [DataMember]
            public List<string> statuses;
            [DataMember]
            public string order_location;
            [DataMember]
            public string fulfillmentLocation;
            [DataMember]
            public string pageNumber;
            [DataMember]
            public string filterBy;
        }

        /// <summary>
        /// One invoice line: quantities, price, discount and the per-line tax rates and amounts as
        /// returned by the service.
        /// </summary>
        [DataContract]
        public class ResponseInvoiceItemDetail
        {
            [DataMember]
            public int lineno;
            [DataMember]
            public string sku;
            [DataMember]
            public string status;
            [DataMember]
            public string brand;
            [DataMember]
            public double orderQty;
            [DataMember]
            public double cancelledQty;
            [DataMember]
            public double shippedQty;
            [DataMember]
            public double returnQty;
            [DataMember]
            public double unitPrice;
            [DataMember]
            public double discountAmt;
            [DataMember]
            public double taxAmount;
            [DataMember]
            public double gstRt;
            [DataMember]
            public double igstAmt;
            [DataMember]
            public double cgstAmt;
            [DataMember]
            public double sgstAmt;
            [DataMember]
            public double cesRt;
            [DataMember]
            public double cesAmt;
            [DataMember]
            public double cesNonAdvlAmt;
            [DataMember]
            public double stateCesRt;
            [DataMember]
            public double stateCesAmt;
            [DataMember]
            public double stateCesNonAdvlAmt;
            [DataMember]
            public string hsnCode;
            [DataMember]
            public double igstRt;
            [DataMember]
            public double cgstRt;
            [DataMember]
            public double sgstRt;
            [DataMember]
            public double ugstRt;
            [DataMember]
            public double ugstAmt;
        }

        /// <summary>
        /// Tax totals by tax type. IsRequired = false lets DataContract-based deserialization
        /// accept JSON that leaves any of these out, and the value then stays 0.
        /// </summary>
        [DataContract]
        public class ResponseInvoiceTaxDetail
        {
            [DataMember(IsRequired = false)]
            public double cgstVal;
            [DataMember(IsRequired = false)]
            public double sgstVal;
            [DataMember(IsRequired = false)]
            public double igstVal;
            [DataMember(IsRequired = false)]
            public double cesVal;
            [DataMember(IsRequired = false)]
            public double stCesVal;
            [DataMember(IsRequired = false)]
            public double ugstVal;
        }

        /// <summary>
        /// One invoice as returned in orderInvoiceList. It is filled by re-serializing each dynamic
        /// entry and deserializing it into this type.
        /// </summary>
        [DataContract]
        public class ResponseInvoice
        {
            [DataMember]
            public string orderLocation;
            [DataMember]
            public string orderLocationName;
            [DataMember]
            public string channelName;
            [DataMember]
            public string orderId;
            [DataMember]
            public string orderNo;
            [DataMember]
            public string paymentMethod;
            [DataMember]
            public string status;
            [DataMember]
            public string orderDate;
            [DataMember]
            public double orderAmount;
            [DataMember]
            public string orderCurrency;
            [DataMember]
            public double conversionRate;
            [DataMember]
            public string customerName;
            [DataMember]
            public string customerCode;
            [DataMember]
            public string shipAddress1;
            [DataMember]
            public string shipAddress2;
            [DataMember]
            public string shipAddress3;
            [DataMember]
            public string shipCity;
            [DataMember]
            public string shipState;
            [DataMember]
            public string shipCountry;
            [DataMember]
            public string shipPincode;
            [DataMember]
            public string shipPhone1;
            [DataMember]
            public string shipPhone2;
            [DataMember]
            public string shipEmail1;
            [DataMember]
            public string shipEmail2;
            [DataMember]
            public string billName;
            [DataMember]
            public string billAddress1;
            [DataMember]
            public string billAddress2;
            [DataMember]
            public string billAddress3;
            [DataMember]
            public string billCity;
            [DataMember]
            public string billState;
            [DataMember]
            public string billCountry;
            [DataMember]
            public string billPincode;
            [DataMember]
            public string billPhone1;
            [DataMember]
            public string billPhone2;
            [DataMember]
            public string billEmail1;
            [DataMember]
            public string billEmail2;
            [DataMember]
            public string orderRemarks;
            [DataMember]
            public double shippingCharges;
            [DataMember]
            public double cODCharge;
            [DataMember]
            public double handlingCharge2;
            [DataMember]
            public double storeCredit;
            [DataMember]
            public int isVerifiedOrder;
            [DataMember]
            public int isOnHold;
            [DataMember]
            public double giftvoucher;
            [DataMember]
            public double otherDiscount;
            [DataMember]
            public string discountCode;
            [DataMember]
            public string cancelRemark;
            [DataMember]
            public int isGiftwrap;
            [DataMember]
            public string giftwrapMsg;
            [DataMember]
            public string deliverySlot;
            [DataMember]
            public string customDataFeld1;
            [DataMember]
            public string customDataFeld2;
            [DataMember]
            public string customDataFeld3;
            [DataMember]
            public string customDataFeld4;
            [DataMember]
            public string customDataFeld5;
            [DataMember]
            public double discountAmount;
            [DataMember]
            public double taxAmount;
            [DataMember]
            public string updatedDate;
            [DataMember]
            public string delivery_no;
            [DataMember]
            public string invoice_no;
            [DataMember]
            public string extInvoice_no;
            [DataMember]
            public string geoType;
            [DataMember]
            public string geoAddress;
            [DataMember]
            public string geoLatitude;
            [DataMember]
            public string geoLongitude;
            [DataMember]
            public string fulFillmentLocation;
            [DataMember]
            public string invoiceDate;
            [DataMember]
            public double invoiceAmount;
            [DataMember]
            public ResponseInvoiceTaxDetail taxDtls;

            [DataMember]
            public string irn;
            [DataMember]
            public string qrCode;
            [DataMember]
            public string ewbNo;
            [DataMember]
            public string ewbValidUpto;
            [DataMember]
            public string customerGSTIN;
            [DataMember]
            public ResponseInvoiceTaxDetail shippingTaxDtls;
            [DataMember]
            public ResponseInvoiceTaxDetail codChargeTaxDtls;
            [DataMember]
            public List<ResponseInvoiceItemDetail> items;

            /// <summary>
            /// Objects built with new start with an empty item list and zeroed tax blocks instead
            /// of nulls.
            /// </summary>
            public ResponseInvoice()
            {
                items = new List<VinculumIntegration.ResponseInvoiceItemDetail>();
                codChargeTaxDtls = new ResponseInvoiceTaxDetail();
                shippingTaxDtls = new ResponseInvoiceTaxDetail();
                taxDtls = new ResponseInvoiceTaxDetail();
            }
        }

        /// <summary>
        /// Collects every invoice page for the date range and returns them as one JSON array in
        /// JsonDataTable with an Ok code. It returns Error on a blank reply, on GetData's "Error"
        /// prefix, on unparseable JSON, or on a non-zero responseCode, for the first page or any
        /// later one. A failure on a later page discards the invoices already gathered.
        /// </summary>
        public static IntegrationRetObject FetchInvoice(IntegrationSetup setup, string from_date, string to_date)
        {
            FilterInfo search = new FilterInfo();
            search.fromDate = from_date;
            search.toDate = to_date;
            search.statuses = new List<string> { "Shipped complete" };
            // Pages are asked for from the first on, until one comes back with no invoices.
            search.pageNumber = "1";
            // The filterBy value is sent unchanged as the service expects it.
            search.filterBy = "1";
            // The first request's failure cases are checked one by one below. Later pages are
            // checked by the single test inside the loop.
            string resp = GetData(url_type.SaveInvoice, setup, IntegrationConvert.ClassToJson(search));

            if (resp == "")
            {
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Blank Response");
            }
            else if (resp.StartsWith("Error"))
            {
                return new IntegrationRetObject(IntegrationReturnCode.Error, resp);
            }
            else
            {
                dynamic ret = IntegrationConvert.JsonToDynamicObject(resp);

                if (ret == null)
                {
                    return new IntegrationRetObject(IntegrationReturnCode.Error, "Unable to cast in dynamic object");
                }
                else if (IntegrationConvert.ToInt32(ret.responseCode) != 0)
                {
                    return new IntegrationRetObject(IntegrationReturnCode.Error, IntegrationConvert.ToString(ret.responseMessage));
                }
                else
                {
                    List<ResponseInvoice> shipments = new List<ResponseInvoice>();

                    // The loop stops only when a page comes back with an empty orderInvoiceList.
                    // If the list is missing, accessing Count on the dynamic object throws instead
                    // of ending the loop.
                    while (ret.orderInvoiceList.Count > 0)
                    {
                        foreach (dynamic sh in ret.orderInvoiceList)
                        {
                            // The round trip through JSON converts the dynamic entry into the
                            // typed class. Entries that fail to convert come back null and are
                            // dropped without an error.
                            ResponseInvoice shipment = IntegrationConvert.JsonToClass(typeof(ResponseInvoice), IntegrationConvert.ClassToJson(sh)) as ResponseInvoice;
                        
                            if (shipment != null)
                            {
                                shipments.Add(shipment);
                            }
                        }
                        // Example: after page "1" is read, "1" becomes 1, then 2, then "2", and
                        // the same filter is posted again.
                        search.pageNumber = IntegrationConvert.ToString(IntegrationConvert.ToInt32(search.pageNumber) + 1);
                        resp = GetData(url_type.SaveInvoice, setup, IntegrationConvert.ClassToJson(search));
                        ret = IntegrationConvert.JsonToDynamicObject(resp);
                        // If the reply cannot be parsed, the raw response text goes into the
                        // message, and that text may be GetData's "Error: ..." string. Because
                        // pageNumber was already incremented, the message names the page that
                        // failed, for example "Invoice page 2: ...".
                        if (ret == null || IntegrationConvert.ToInt32(ret.responseCode) != 0)
                            return new IntegrationRetObject(IntegrationReturnCode.Error, "Invoice page " + search.pageNumber + ": " + (ret == null ? resp : IntegrationConvert.ToString(ret.responseMessage)));
                    }
                    IntegrationRetObject obj = new IntegrationRetObject(IntegrationReturnCode.Ok, "");
                    // All pages are merged into one list before serializing, so the caller
                    // receives a single array no matter how many pages were read.
                    obj.JsonDataTable = IntegrationConvert.ClassToJson(shipments);

                    return obj;
                }
            }
        }

        /// <summary>
        /// Encrypts with AES in GCM mode using a 128-bit tag and no associated data, and returns
        /// base64. The key must be 16, 24 or 32 bytes. The output is the ciphertext followed by the
        /// 16-byte tag, so a 20-byte plaintext gives 36 bytes, or 48 base64 characters. Even an
        /// empty plaintext yields the 16-byte tag, so an empty return can only mean an exception
        /// was caught.
        /// </summary>
        private static string EncryptWithNet(byte[] plaintext, byte[] key, byte[] iv_bytes)
        {
            try
            {
                IBlockCipher blockCipher = new AesEngine();
                GcmBlockCipher cipher = new GcmBlockCipher(blockCipher);

                KeyParameter parameters = new KeyParameter(key);
                AeadParameters aeadParameters = new AeadParameters(parameters, 128, iv_bytes, null);

                cipher.Init(true, aeadParameters);
                // GetOutputSize already includes the tag length, so the buffer fits both the
                // ciphertext and the tag.
                byte[] encryptedBytes = new byte[cipher.GetOutputSize(plaintext.Length)];

                var retLen = cipher.ProcessBytes(plaintext, 0, plaintext.Length, encryptedBytes, 0);
                // DoFinal writes the remaining bytes and appends the authentication tag after the
                // ProcessBytes output, starting at offset retLen.
                cipher.DoFinal(encryptedBytes, retLen);

                var encryptedReq = Convert.ToBase64String(encryptedBytes, Base64FormattingOptions.None);

                Console.WriteLine("encryptedReq: " + encryptedReq);

                return encryptedReq;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Reverses EncryptWithNet, but takes its inputs as strings: the key as base64, the IV as
        /// the UTF-8 bytes of iv_key, and the ciphertext as base64 with the tag at its end. A round
        /// trip needs the encrypting side to use the same key bytes and the same UTF-8 IV bytes. A
        /// wrong key, a wrong IV, bad base64 or tampered data makes DoFinal or the decoding throw,
        /// and the method returns an empty string.
        /// </summary>
        private static string DecryptWithNet(string EncryptedText, string key, string iv_key)
        {
            try
            {
                byte[] actualIv = System.Text.Encoding.UTF8.GetBytes(iv_key);

                byte[] actualKey = Convert.FromBase64String(key);
                byte[] actualEncryptedText = Convert.FromBase64String(EncryptedText);

                IBlockCipher blockCipher = new AesEngine();
                GcmBlockCipher decryptCipher = new GcmBlockCipher(blockCipher);

                KeyParameter decParams = new KeyParameter(actualKey);
                AeadParameters aeadDecParams = new AeadParameters(decParams, 128, actualIv);

                decryptCipher.Init(false, aeadDecParams);
                // For decryption, the output size leaves out the 16-byte tag, so the buffer holds
                // only the plaintext.
                byte[] decryptedBytes = new byte[decryptCipher.GetOutputSize(actualEncryptedText.Length)];
                var decLen = decryptCipher.ProcessBytes(actualEncryptedText, 0, actualEncryptedText.Length, decryptedBytes, 0);
                // DoFinal checks the tag before the result is used. A mismatch throws, so
                // unauthenticated plaintext is never returned.
                decryptCipher.DoFinal(decryptedBytes, decLen);

                // Trailing carriage returns, line feeds and NUL characters are stripped from the
                // decoded text, including any that were part of the original plaintext.
                string decryptedReq = System.Text.Encoding.UTF8.GetString(decryptedBytes).TrimEnd("\r\n\0".ToCharArray());

                Console.WriteLine("decryptedReq: " + decryptedReq);

                return decryptedReq;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
    }
}
