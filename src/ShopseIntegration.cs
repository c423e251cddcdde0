/*
 * Fetches a transaction enquiry from a remote payment API by order id, decrypts the AES-GCM
 * payload it returns, and hands the result back as JSON inside an IntegrationRetObject.
 * GetOrderRequest drives the flow: GetData builds the address through GetURL and performs the GET,
 * then DecryptWithNet opens the encryptedResponse field using a key and IV read from application
 * settings, and the plain text is deserialized into RequestResponse. Failures travel as strings,
 * not exceptions: GetData returns either the body or a message starting with "Error", and the
 * decrypt step returns an empty string on any failure, so each stage is checked before the next.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Configuration;
using System.Runtime.Serialization;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Parameters;

namespace Integration
{
    public static class ShopseIntegration
    {
        /// <summary>
        /// Picks the production or staging host from the flag and appends the enquiry path with
        /// orderId concatenated unescaped; any url_type other than Enquiry yields an empty string.
        /// </summary>
        private static String GetURL(url_type urltype, Boolean production, String orderId)
        {
            String URL = production ? "https://mapi.getshopse.com" : "https://staging.getshopse.com";
            switch (urltype)
            {
                case url_type.Enquiry: URL += "/merchant/secure/api/v1/transactions/" + orderId; break;
                default: return "";
            }
            return URL;
        }

        /// <summary>
        /// Performs an authenticated GET and returns the raw body, or on any exception a string
        /// starting with "Error: ", which GetOrderRequest detects by prefix.
        /// </summary>
        private static String GetData(url_type urltype, String order_id, IntegrationSetup setup)
        {
            String URL = GetURL(urltype, setup.is_production, order_id);
            String retData = "";
            try
            {
                // This static property applies to the whole AppDomain, so every later
                // ServicePointManager connection is also limited to TLS 1.2.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                WebRequest req = WebRequest.Create(URL);
                // Timeout is in milliseconds: 12000000 ms is 12000 s, about 3 hours 20 minutes.
                req.Timeout = 12000000;
                req.ContentType = "application/json";
                req.Method = "GET";
                // client_secret_key is appended after "Basic " unchanged, so it must already hold
                // the encoded credential.
                req.Headers.Add("Authorization", "Basic " + setup.client_secret_key);
                req.Headers.Add("x-api-key", setup.x_api_key);

                // GetResponse throws WebException for non-success HTTP statuses, so those
                // responses end in the catch rather than returning their body.
                using (StreamReader sr = new StreamReader(req.GetResponse().GetResponseStream()))
                    retData = sr.ReadToEnd();
                return retData;
            }
            catch (Exception ex)
            {
                // The URL and order id are included so the caller's error text shows which request
                // failed.
                return "Error: " + ex.Message+ ", url: " + URL + ", order_id: "+order_id;
            }
        }

        /// <summary>
        /// Credentials and environment for one call; is_production selects both the host and which
        /// app-settings key pair decrypts the reply.
        /// </summary>
        [DataContract]
        public class IntegrationSetup
        {
            [DataMember]
            public String client_secret_key;

            [DataMember]
            public String x_api_key;

            [DataMember]
            public Boolean is_production;
        }

        private static void log(String message)
        {
            String path = @"D:\ABC.txt";
            if (!File.Exists(path)) return;
            File.AppendAllText(path, Environment.NewLine + Environment.NewLine + message);
        }

        private enum url_type
        {
            Enquiry
        }

        /// <summary>
        /// Each step returns an Error result on failure, so the order matters: blank body,
        /// transport error, unparsable JSON, failed decryption and failed deserialization are
        /// checked in that sequence.
        /// </summary>
        public static IntegrationRetObject GetOrderRequest(IntegrationSetup setup, String order_id)
        {
            String data = GetData(url_type.Enquiry, order_id, setup);
            // An empty body reaches here when the request succeeds but the server sends nothing.
            if (data == "") return new IntegrationRetObject(IntegrationReturnCode.Error, "Blank Response");
            // Any body that itself begins with "Error" is also treated as a failure, since it
            // cannot be told apart from GetData's own error string.
            if (data.StartsWith("Error")) return new IntegrationRetObject(IntegrationReturnCode.Error, data);
            dynamic dresp = IntegrationConvert.JsonToDynamicObject(data);
            if (dresp == null) return new IntegrationRetObject(IntegrationReturnCode.Error, "Unable to cast in dynamic object");
            // The useful payload is the Base64 ciphertext in the encryptedResponse member of the
            // JSON envelope.
            String encryptedResponse = IntegrationConvert.ToString(dresp.encryptedResponse);
            // Staging values are loaded first and replaced only when is_production is true; the
            // variable named username carries the IV setting.
            String secret_key = ConfigurationManager.AppSettings["STAGING_SECRET_KEY"];
            String username = ConfigurationManager.AppSettings["STAGING_IV"];
            if (setup.is_production)
            {
                secret_key = ConfigurationManager.AppSettings["PRODUCTION_SECRET_KEY"];
                username = ConfigurationManager.AppSettings["PRODUCTION_IV"];
            }
            // An empty or whitespace result covers every decryption failure, including a bad key,
            // IV or authentication tag.
            String obj = DecryptWithNet(encryptedResponse, secret_key, username);
            if (String.IsNullOrWhiteSpace(obj)) return new IntegrationRetObject(IntegrationReturnCode.Error, "Error in decryption");
            RequestResponse response = IntegrationConvert.JsonToClass(typeof(RequestResponse), obj) as RequestResponse;
            if (response == null) return new IntegrationRetObject(IntegrationReturnCode.Error, "Unable to cast the response");
            // A JSON null for these members would leave them null, so empty instances are put back
            // to keep the returned JSON's nested objects present.
            if (response.charge == null)
            {
                response.charge = new RequestResponse_charge();
            }
            if (response.payment == null)
            {
                response.payment = new RequestResponse_payment();
            }
            if (response.consumer == null)
            {
                response.consumer = new RequestResponse_consumer();
            }
            if(response.consumer.address == null)
            {
                response.consumer.address = new RequestResponse_consumer_address();
            }
            if(response.product == null)
            {
                response.product = new RequestResponse_product();
            }
            // On success the message is empty and the data is carried in JsonDataTable as
            // serialized RequestResponse.
            IntegrationRetObject objJson = new IntegrationRetObject(IntegrationReturnCode.Ok, "");
            objJson.JsonDataTable = IntegrationConvert.ClassToJson(response);
            return objJson;
        }

        /// <summary>
        /// Decrypted enquiry reply; every member is optional, so absent JSON fields simply stay at
        /// their defaults.
        /// </summary>
        [DataContract]
        public class RequestResponse
        {

            [DataMember(IsRequired = false)]
            public String orderId;

            [DataMember(IsRequired = false)]
            public String shopSeTxnId;

            [DataMember(IsRequired = false)]
            public String status;

            [DataMember(IsRequired = false)]
            public String statusCode;

            [DataMember(IsRequired = false)]
            public String settlementStatus;

            [DataMember(IsRequired = false)]
            public String statusMessage;

            [DataMember(IsRequired = false)]
            public String timestamp;

            [DataMember(IsRequired = false)]
            public String merchantDisplayId;

            [DataMember(IsRequired = false)]
            public RequestResponse_consumer consumer;

            [DataMember(IsRequired = false)]
            public RequestResponse_charge charge;

            [DataMember(IsRequired = false)]
            public RequestResponse_product product;

            [DataMember(IsRequired = false)]
            public RequestResponse_payment payment;

            [DataMember(IsRequired = false)]
            public RequestResponse_providerInfo providerInfo;

            /// <summary>
            /// Pre-creates each nested object so a new instance has no null children.
            /// </summary>
            public RequestResponse()
            {
                this.consumer = new RequestResponse_consumer();
                this.charge = new RequestResponse_charge();
                this.product = new RequestResponse_product();
                this.payment = new RequestResponse_payment();
                this.providerInfo = new RequestResponse_providerInfo();
            }
        }

        [DataContract]
        public class RequestResponse_providerInfo
        {
            [DataMember(IsRequired = false)]
            public String bankReferenceNo;
        }

        [DataContract]
        public class RequestResponse_payment
        {

            [DataMember(IsRequired = false)]
            public String bankName;

            [DataMember(IsRequired = false)]
            public String cardType;

            [DataMember(IsRequired = false)]
            public String emi;

            /// <summary>
            /// Numeric members default to 0 when the field is absent.
            /// </summary>
            [DataMember(IsRequired = false)]
            public int tenure;

            [DataMember(IsRequired = false)]
            public int advanceEmiTenure;
        }

        [DataContract]
        public class RequestResponse_product
        {
            [DataMember(IsRequired = false)]
            public String name;

            [DataMember(IsRequired = false)]
            public String serialNumber;
        }

        [DataContract]
        public class RequestResponse_consumer
        {
            [DataMember(IsRequired = false)]
            public String mobile;

            [DataMember(IsRequired = false)]
            public String email;

            [DataMember(IsRequired = false)]
            public String consumerName;

            [DataMember(IsRequired = false)]
            public RequestResponse_consumer_address address;

            /// <summary>
            /// Pre-creates the address so a new consumer never has a null one.
            /// </summary>
            public RequestResponse_consumer()
            {
                this.address = new RequestResponse_consumer_address();
            }
        }

        /// <summary>
        /// These members omit IsRequired, whose default is false, so they behave like the optional
        /// members elsewhere.
        /// </summary>
        [DataContract]
        public class RequestResponse_consumer_address
        {

            [DataMember]
            public String pincode;

            [DataMember]
            public String city;

            [DataMember]
            public String line1;

            [DataMember]
            public String line2;

            [DataMember]
            public String state;

            [DataMember]
            public String country;

            [DataMember]
            public String coordinates;

            [DataMember]
            public String source;

            [DataMember]
            public String isGstAddress;

            [DataMember]
            public String googleInfo;

            [DataMember]
            public String userCoordinates;

            [DataMember]
            public String reverseUserCoordinates;
            [DataMember]
            public String reverseCoordinates;

            [DataMember]
            public String displayString;
        }

        [DataContract]
        public class RequestResponse_customerparam
        {

            [DataMember(IsRequired = false)]
            public String salesPersonEmail;

            [DataMember(IsRequired = false)]
            public String salesPersonMobile;
        }

        [DataContract]
        public class RequestResponse_charge
        {

            [DataMember(IsRequired = false)]
            public String amount;

            [DataMember(IsRequired = false)]
            public String discount;

            [DataMember(IsRequired = false)]
            public String settlement;

            [DataMember(IsRequired = false)]
            public String gst;

            [DataMember(IsRequired = false)]
            public String netSettlement;

            [DataMember(IsRequired = false)]
            public String invoice;

            [DataMember(IsRequired = false)]
            public String mdrCharges;

            [DataMember(IsRequired = false)]
            public String dbd;

            [DataMember(IsRequired = false)]
            public String dbdAmount;

            [DataMember(IsRequired = false)]
            public String mbd;

            [DataMember(IsRequired = false)]
            public String mbdAmount;

            [DataMember(IsRequired = false)]
            public String additionalCashbackAmount;

            [DataMember(IsRequired = false)]
            public String totalCashback;
        }

        private static string EncryptWithNet(byte[] plaintext, byte[] key, byte[] iv_bytes)
        {
            try
            {
                var cipher = new GcmBlockCipher(new AesEngine());
                var parameters = new AeadParameters(new KeyParameter(key), 128, iv_bytes, null);

                cipher.Init(true, parameters);
                var encrypted = new byte[cipher.GetOutputSize(plaintext.Length)];
                var encLen = cipher.ProcessBytes(plaintext, 0, plaintext.Length, encrypted, 0);
                cipher.DoFinal(encrypted, encLen);
                var encryptedText = Convert.ToBase64String(encrypted, Base64FormattingOptions.None);
                Console.WriteLine("encryptedReq: " + encryptedText);
                return encryptedText;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Decrypts AES-GCM with a 128-bit tag: the key setting is Base64-decoded, while the IV is
        /// the UTF-8 bytes of the setting string, not Base64.
        /// </summary>
        private static string DecryptWithNet(string EncryptedText, string key, string iv_key)
        {
            try
            {
                byte[] nonceBytes = Encoding.UTF8.GetBytes(iv_key);
                // The decoded key must be 16, 24 or 32 bytes for AES, or Init throws and the
                // method returns empty.
                byte[] keyBytes = Convert.FromBase64String(key);
                byte[] cipheredBytes = Convert.FromBase64String(EncryptedText);

                var cipher = new GcmBlockCipher(new AesEngine());
                // No associated data is supplied, so only the ciphertext itself is authenticated.
                var parameters = new AeadParameters(new KeyParameter(keyBytes), 128, nonceBytes);

                cipher.Init(false, parameters);
                // In decrypt mode the output size excludes the 16-byte tag held at the end of the
                // input: a 116-byte ciphertext gives a 100-byte buffer.
                var plainBytes = new byte[cipher.GetOutputSize(cipheredBytes.Length)];
                var retLen = cipher.ProcessBytes(cipheredBytes, 0, cipheredBytes.Length, plainBytes, 0);
                // DoFinal checks the tag and throws InvalidCipherTextException on mismatch, which
                // the catch turns into an empty string.
                cipher.DoFinal(plainBytes, retLen);

                // Trailing carriage returns, line feeds and NUL characters are trimmed before the
                // text is returned.
                string message = Encoding.UTF8.GetString(plainBytes).TrimEnd("\r\n\0".ToCharArray());
                return message;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
    }
}
