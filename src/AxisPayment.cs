/*
 * Sends payment transfer, status and balance requests to a bank's HTTPS API and returns the bank's
 * decrypted JSON reply. Transaction, Status and GetBalance each follow the same path. They put an
 * MD5 checksum of chosen body fields into the body, serialize the body to JSON and encrypt it with
 * CryptoClass using the hex key from Setup. They wrap the ciphertext in a hand-built JSON envelope
 * and post it through CertificateWebClient, which presents the client certificate named in Setup.
 * Failures come back as strings starting with "Error", which the operations turn into Error
 * results; on success the operation-specific encrypted field of the reply is decrypted and placed
 * in JsonDataTable.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;


namespace Integration
{
    #region AxisPayment
    public static class AxisPayment
    {
        #region common
        /// <summary>
        /// Picks the endpoint path that GetURL appends to the host; CallWebRequest posts to the
        /// resulting address.
        /// </summary>
        public enum url_type
        {
            Transaction,
            Status,
            GetBalance
        };
        /// <summary>
        /// Builds the full address by appending the path for the requested operation to the host
        /// chosen by is_production. For example, Status gets the acct-recon get-status path. A
        /// value outside the three cases yields an empty string.
        /// </summary>
        private static string GetURL(url_type urltype, bool is_production)
        {
            string url = is_production ? "https://sakshamuat.axisbank.co.in" : "https://sakshamuat.axisbank.co.in";
            if (urltype == url_type.Transaction)
                url += "/gateway/api/txb/v1/payments/transfer-payment";
            else if (urltype == url_type.Status)
                url += "/gateway/api/txb/v1/acct-recon/get-status";
            else if (urltype == url_type.GetBalance)
                url += "/gateway/api/txb/v1/acct-recon/get-balance";
            else
                url = "";
            return url;
        }
        #endregion
        #region Setup Parameters
        /// <summary>
        /// Credentials and settings read on every call; nothing here is changed by the operations.
        /// </summary>
        [DataContract]
        public class Setup
        {
            [DataMember]
            public string corp_code;
            [DataMember]
            public string client_id;
            /// <summary>
            /// Sent with client_id as request headers on every call.
            /// </summary>
            [DataMember]
            public string client_secret;
            /// <summary>
            /// Copied into the Transaction body and written into every envelope's SubHeader.
            /// </summary>
            [DataMember]
            public string ChannelID;
            /// <summary>
            /// A file name joined to the configuration directory with a backslash; CallWebRequest
            /// loads it with P12FilePassword as the client certificate.
            /// </summary>
            [DataMember]
            public string P12FilePath;
            [DataMember]
            public string P12FilePassword;
            /// <summary>
            /// Hex digits, two per key byte; must give 16, 24 or 32 bytes (32, 48 or 64 digits), or
            /// setting the AES key throws.
            /// </summary>
            [DataMember]
            public string EncryptionKey;
            /// <summary>
            /// Passed to GetURL to choose the host.
            /// </summary>
            [DataMember]
            public bool is_production;
        }
        #endregion
        #region Transaction

        #region contract
        /// <summary>
        /// trans_id goes only into the envelope's requestUUID; only TransferPaymentRequestBody is
        /// serialized and encrypted.
        /// </summary>
        [DataContract]
        public class PaymentTransactionRequestInput
        {
            [DataMember]
            public string trans_id;
            [DataMember]
            public PaymentTransactionRequest_Body TransferPaymentRequestBody;
            /// <summary>
            /// The body is created here so callers can fill its fields and list directly.
            /// </summary>
            public PaymentTransactionRequestInput()
            {
                this.TransferPaymentRequestBody = new PaymentTransactionRequest_Body();
            }
        }
        /// <summary>
        /// Field names are written as the JSON keys, so renaming a field changes what the bank
        /// receives.
        /// </summary>
        [DataContract]
        public class PaymentTransactionRequest_Body
        {
            [DataMember]
            public string channelId;
            [DataMember]
            public string corpCode;
            /// <summary>
            /// Filled by Transaction just before serialization; any value set by the caller is
            /// overwritten.
            /// </summary>
            [DataMember]
            public string checksum;
            [DataMember]
            public List<PaymentTransactionRequest_BodyPayentDetail> paymentDetails;
            /// <summary>
            /// The list starts empty, but Transaction reads its first entry, so callers must add
            /// one.
            /// </summary>
            public PaymentTransactionRequest_Body()
            {
                this.paymentDetails = new List<PaymentTransactionRequest_BodyPayentDetail>();
            }
        }
        /// <summary>
        /// Only some fields feed the checksum (see Transaction); baseCode, the cheque and location
        /// fields, productCode and enrichment1 to enrichment5 are sent but not checksummed.
        /// </summary>
        [DataContract]
        public class PaymentTransactionRequest_BodyPayentDetail
        {
            [DataMember]
            public string txnPaymode;
            [DataMember]
            public string custUniqRef;
            [DataMember]
            public string corpAccNum;
            [DataMember]
            public string valueDate;
            [DataMember]
            public double txnAmount;
            [DataMember]
            public string beneLEI;
            [DataMember]
            public string beneName;
            [DataMember]
            public string beneCode;
            [DataMember]
            public string beneAccNum;
            [DataMember]
            public string beneAcType;
            [DataMember]
            public string beneAddr1;
            [DataMember]
            public string beneAddr2;
            [DataMember]
            public string beneAddr3;
            [DataMember]
            public string beneCity;
            [DataMember]
            public string beneState;
            [DataMember]
            public string benePincode;
            [DataMember]
            public string beneIfscCode;
            [DataMember]
            public string beneBankName;
            [DataMember]
            public string baseCode;
            [DataMember]
            public string chequeNumber;
            [DataMember]
            public string chequeDate;
            [DataMember]
            public string payableLocation;
            [DataMember]
            public string printLocation;
            [DataMember]
            public string beneEmailAddr1;
            [DataMember]
            public string beneMobileNo;
            [DataMember]
            public string productCode;
            [DataMember]
            public string txnType;
            [DataMember]
            public string enrichment1;
            [DataMember]
            public string enrichment2;
            [DataMember]
            public string enrichment3;
            [DataMember]
            public string enrichment4;
            [DataMember]
            public string enrichment5;
            [DataMember]
            public string senderToReceiverInfo;
            [DataMember]
            public List<PaymentTransactionRequest_BodyInvoiceDetail> invoiceDetails;
            /// <summary>
            /// Starts empty, but Transaction reads the first invoice, so at least one must be
            /// added.
            /// </summary>
            public PaymentTransactionRequest_BodyPayentDetail()
            {
                this.invoiceDetails = new List<PaymentTransactionRequest_BodyInvoiceDetail>();
            }
        }
        /// <summary>
        /// Only the first invoice's amount, number, date, cashDiscount, tax and netAmount enter the
        /// checksum; invoiceInfo1 to invoiceInfo5 are sent but not checksummed.
        /// </summary>
        [DataContract]
        public class PaymentTransactionRequest_BodyInvoiceDetail
        {
            [DataMember]
            public double invoiceAmount;
            [DataMember]
            public string invoiceNumber;
            [DataMember]
            public string invoiceDate;
            [DataMember]
            public double cashDiscount;
            [DataMember]
            public double tax;
            [DataMember]
            public double netAmount;
            [DataMember]
            public string invoiceInfo1;
            [DataMember]
            public string invoiceInfo2;
            [DataMember]
            public string invoiceInfo3;
            [DataMember]
            public string invoiceInfo4;
            [DataMember]
            public string invoiceInfo5;
        }
        /// <summary>
        /// Its fields match the SubHeader keys that the operations write by hand into the envelope
        /// string.
        /// </summary>
        [DataContract]
        public class PaymentTransactionRequest_SubHeader
        {
            [DataMember]
            public string requestUUID;
            [DataMember]
            public string serviceRequestId;
            [DataMember]
            public string serviceRequestVersion;
            [DataMember]
            public string channelId;
        }
        #endregion
        /// <summary>
        /// Sends one transfer. The input needs at least one payment detail holding at least one
        /// invoice, else indexing the empty list throws. The method logs its steps, including the
        /// plain input, under the given prefix.
        /// </summary>
        public static IntegrationRetObject Transaction(PaymentTransactionRequestInput input, Setup setup)
        {
            // Copied from setup before the checksum is built, since both values are its first two
            // parts.
            input.TransferPaymentRequestBody.channelId = setup.ChannelID;
            input.TransferPaymentRequestBody.corpCode = setup.corp_code;
            ABLogger.LogInfo(System.Reflection.MethodInfo.GetCurrentMethod(), "Step 1: input " + IntegrationConvert.ClassToJson(input), "Axis_");

            #region Calculate Checksum
            AdlerChecksum adlerChecksum = new Integration.AxisPayment.AdlerChecksum();
            // Only the first payment detail and its first invoice are checksummed, in this fixed
            // field order; changing the order changes the checksum the bank compares against.
            PaymentTransactionRequest_BodyPayentDetail b = input.TransferPaymentRequestBody.paymentDetails[0];
            // Null fields concatenate as empty text. Doubles are written with a dot whatever the
            // culture, as in the body, so 1500.0 becomes "1500" and 1500.5 becomes "1500.5".
            string inputStringChecksum = input.TransferPaymentRequestBody.channelId + input.TransferPaymentRequestBody.corpCode + b.txnPaymode + b.custUniqRef + b.corpAccNum + b.valueDate + IntegrationConvert.ToString(b.txnAmount) + b.beneLEI;
            inputStringChecksum += b.beneName + b.beneCode + b.beneAccNum + b.beneAcType + b.beneAddr1 + b.beneAddr2 + b.beneAddr3;
            inputStringChecksum += b.beneCity + b.beneState + b.benePincode + b.beneIfscCode + b.beneBankName + b.beneEmailAddr1 + b.beneMobileNo;
            inputStringChecksum += b.txnType + IntegrationConvert.ToString(b.invoiceDetails[0].invoiceAmount) + b.invoiceDetails[0].invoiceNumber + b.invoiceDetails[0].invoiceDate;
            inputStringChecksum = inputStringChecksum + b.invoiceDetails[0].cashDiscount + b.invoiceDetails[0].tax + b.invoiceDetails[0].netAmount + b.senderToReceiverInfo;
            // Yields 32 lowercase hex digits of the MD5 of the concatenated text.
            var checksum = adlerChecksum.getHashMD5(inputStringChecksum);
            #endregion

            // Must be set before the body is serialized on the next step, so the checksum travels
            // inside the encrypted JSON.
            input.TransferPaymentRequestBody.checksum = checksum;

            #region Body in Json
            string InputString = IntegrationConvert.ClassToJson(input.TransferPaymentRequestBody);
            ABLogger.LogInfo(System.Reflection.MethodInfo.GetCurrentMethod(), "Step 2: InputString " + InputString, "Axis_");
            #endregion

            #region Encrypt the Input Body
            AxisPayment.CryptoClass cryptoClass = new CryptoClass();
            // A fresh random IV is used per call, so the same body encrypts to a different string
            // each time.
            string EncryptBody = cryptoClass.EncryptText(InputString, setup.EncryptionKey);
            #endregion

            #region Make Service Request
            // trans_id and ChannelID are inserted as-is, so they must not contain quotes or
            // backslashes for the envelope to stay valid JSON; the base64 ciphertext needs no
            // escaping.
            string BodyStr = "{\"TransferPaymentRequest\": {" +
                   "\"SubHeader\": {" +
                   "\"requestUUID\": \"" + input.trans_id + "\"" +
                   ",\"serviceRequestId\": \"OpenAPI\"" +
                   ",\"serviceRequestVersion\": \"1.0\"" +
                   ",\"channelId\": \"" + setup.ChannelID + "\"" +
                   "},\"TransferPaymentRequestBodyEncrypted\": \"" + EncryptBody + "\"}}";
            ABLogger.LogInfo(System.Reflection.MethodInfo.GetCurrentMethod(), "Step 3: BodyStr " + BodyStr, "Axis_");
            AxisPayment.CertificateWebClient WebClient = new CertificateWebClient();
            string ReceivedResult = WebClient.CallWebRequest(url_type.Transaction, BodyStr, setup);
            #endregion

            // CallWebRequest reports failures as text starting with "Error" rather than throwing;
            // these checks turn that text, or an empty reply, into an Error result.
            if (string.IsNullOrWhiteSpace(ReceivedResult))
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Blank Response");
            else if (ReceivedResult.StartsWith("Error"))
                return new IntegrationRetObject(IntegrationReturnCode.Error, ReceivedResult);

            ABLogger.LogInfo(System.Reflection.MethodInfo.GetCurrentMethod(), "Step 6: Transaction Request Response " + ReceivedResult, "Axis_");

            #region Get the Encrypted part and Decrypt it
            // The reply envelope is parsed and its TransferPaymentResponseBodyEncrypted field is
            // decrypted with the same key used for the request.
            dynamic obj = IntegrationConvert.JsonToDynamicObject(ReceivedResult);
            var FinalResult = cryptoClass.DecryptText((string)obj.TransferPaymentResponseBodyEncrypted, setup.EncryptionKey);
            #endregion
            ABLogger.LogInfo(System.Reflection.MethodInfo.GetCurrentMethod(), "Step 7: Transaction Request FinalResult " + FinalResult, "Axis_");

            // The decrypted text is returned unparsed in JsonDataTable with an empty message.
            IntegrationRetObject result = new IntegrationRetObject(IntegrationReturnCode.Ok, "");
            result.JsonDataTable = FinalResult;
            return result;
        }
        #endregion

        #region Status

        [DataContract]
        public class PaymentTransactionStatusInput
        {
            [DataMember]
            public string trans_id;
            /// <summary>
            /// Holds channelId, corpCode and crn; Status does not copy channelId or corpCode from
            /// Setup, so the caller must fill them.
            /// </summary>
            [DataMember]
            public PaymentTransactionStatus_Body TransferPaymentRequestBody;
            public PaymentTransactionStatusInput()
            {
                this.TransferPaymentRequestBody = new PaymentTransactionStatus_Body();
            }
        }
        [DataContract]
        public class PaymentTransactionStatus_Body
        {
            [DataMember]
            public string channelId;
            [DataMember]
            public string corpCode;
            [DataMember]
            public List<string> crn;
            [DataMember]
            public string checksum;
            /// <summary>
            /// Starts empty, but Status reads the first entry, so at least one crn must be added.
            /// </summary>
            public PaymentTransactionStatus_Body()
            {
                this.crn = new List<string>();
            }
        }
        /// <summary>
        /// Queries status the same way Transaction sends a payment, but with its own envelope and
        /// field names and without logging. The checksum covers channelId, corpCode and only the
        /// first crn.
        /// </summary>
        public static IntegrationRetObject Status(PaymentTransactionStatusInput input, Setup setup)
        {

            #region Calculate Checksum
            AdlerChecksum adlerChecksum = new Integration.AxisPayment.AdlerChecksum();
            string inputStringChecksum = input.TransferPaymentRequestBody.channelId + input.TransferPaymentRequestBody.corpCode + input.TransferPaymentRequestBody.crn[0];
            var checksum = adlerChecksum.getHashMD5(inputStringChecksum);
            #endregion

            // Set before serialization so the checksum is inside the encrypted body.
            input.TransferPaymentRequestBody.checksum = checksum;

            #region Body in Json
            string InputString = IntegrationConvert.ClassToJson(input.TransferPaymentRequestBody);
            #endregion

            #region Encrypt the Input Body
            AxisPayment.CryptoClass cryptoClass = new CryptoClass();
            string EncryptBody = cryptoClass.EncryptText(InputString, setup.EncryptionKey);
            #endregion

            #region Make Service Request
            // Same envelope shape as Transaction under GetStatusRequest keys, with the same rule
            // that trans_id and ChannelID must need no JSON escaping.
            string BodyStr = "{\"GetStatusRequest\": {" +
                   "\"SubHeader\": {" +
                   "\"requestUUID\": \"" + input.trans_id + "\"" +
                   ",\"serviceRequestId\": \"OpenAPI\"" +
                   ",\"serviceRequestVersion\": \"1.0\"" +
                   ",\"channelId\": \"" + setup.ChannelID + "\"" +
                   "},\"GetStatusRequestBodyEncrypted\": \"" + EncryptBody + "\"}}";
            AxisPayment.CertificateWebClient WebClient = new CertificateWebClient();
            string ReceivedResult = WebClient.CallWebRequest(url_type.Status, BodyStr, setup);
            #endregion

            // Same "Error" prefix and empty-reply handling as in Transaction.
            if (string.IsNullOrWhiteSpace(ReceivedResult))
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Blank Response");
            else if (ReceivedResult.StartsWith("Error"))
                return new IntegrationRetObject(IntegrationReturnCode.Error, ReceivedResult);

            #region Get the Encrypted part and Decrypt it
            dynamic obj = IntegrationConvert.JsonToDynamicObject(ReceivedResult);
            // The status reply carries its payload in GetStatusResponseBodyEncrypted.
            var FinalResult = cryptoClass.DecryptText((string)obj.GetStatusResponseBodyEncrypted, setup.EncryptionKey);
            #endregion

            IntegrationRetObject result = new IntegrationRetObject(IntegrationReturnCode.Ok, "");
            result.JsonDataTable = FinalResult;
            return result;
        }
        #endregion

        #region GetBalance

        [DataContract]
        public class PaymentTransactionGetBalanceInput
        {
            [DataMember]
            public string trans_id;
            /// <summary>
            /// The body has no constructor and no list; GetBalance reads channelId, corpCode and
            /// corpAccNum exactly as the caller set them.
            /// </summary>
            [DataMember]
            public PaymentTransactionGetBalance_Body TransferPaymentRequestBody;
            public PaymentTransactionGetBalanceInput()
            {
                this.TransferPaymentRequestBody = new PaymentTransactionGetBalance_Body();
            }
        }
        [DataContract]
        public class PaymentTransactionGetBalance_Body
        {
            [DataMember]
            public string channelId;
            [DataMember]
            public string corpCode;
            [DataMember]
            public string corpAccNum;
            [DataMember]
            public string checksum;
        }
        /// <summary>
        /// Requests an account balance through the same checksum, encrypt, post and decrypt
        /// sequence as Status. The checksum covers channelId, corpCode and corpAccNum.
        /// </summary>
        public static IntegrationRetObject GetBalance(PaymentTransactionGetBalanceInput input, Setup setup)
        {

            #region Calculate Checksum
            AdlerChecksum adlerChecksum = new Integration.AxisPayment.AdlerChecksum();
            string inputStringChecksum = input.TransferPaymentRequestBody.channelId + input.TransferPaymentRequestBody.corpCode + input.TransferPaymentRequestBody.corpAccNum;
            var checksum = adlerChecksum.getHashMD5(inputStringChecksum);
            #endregion

            // Set before serialization so the checksum is inside the encrypted body.
            input.TransferPaymentRequestBody.checksum = checksum;

            #region Body in Json
            string InputString = IntegrationConvert.ClassToJson(input.TransferPaymentRequestBody);
            #endregion

            #region Encrypt the Input Body
            AxisPayment.CryptoClass cryptoClass = new CryptoClass();
            string EncryptBody = cryptoClass.EncryptText(InputString, setup.EncryptionKey);
            #endregion

            #region Make Service Request
            // Same envelope shape under GetAccountBalanceRequest keys.
            string BodyStr = "{\"GetAccountBalanceRequest\": {" +
                   "\"SubHeader\": {" +
                   "\"requestUUID\": \"" + input.trans_id + "\"" +
                   ",\"serviceRequestId\": \"OpenAPI\"" +
                   ",\"serviceRequestVersion\": \"1.0\"" +
                   ",\"channelId\": \"" + setup.ChannelID + "\"" +
                   "},\"GetAccountBalanceRequestBodyEncrypted\": \"" + EncryptBody + "\"}}";
            AxisPayment.CertificateWebClient WebClient = new CertificateWebClient();
            string ReceivedResult = WebClient.CallWebRequest(url_type.GetBalance, BodyStr, setup);
            #endregion

            // Same "Error" prefix and empty-reply handling as in Transaction.
            if (string.IsNullOrWhiteSpace(ReceivedResult))
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Blank Response");
            else if (ReceivedResult.StartsWith("Error"))
                return new IntegrationRetObject(IntegrationReturnCode.Error, ReceivedResult);

            #region Get the Encrypted part and Decrypt it
            dynamic obj = IntegrationConvert.JsonToDynamicObject(ReceivedResult);
            // The balance reply carries its payload in GetAccountBalanceResponseBodyEncrypted.
            var FinalResult = cryptoClass.DecryptText((string)obj.GetAccountBalanceResponseBodyEncrypted, setup.EncryptionKey);
            #endregion

            IntegrationRetObject result = new IntegrationRetObject(IntegrationReturnCode.Ok, "");
            result.JsonDataTable = FinalResult;
            return result;
        }
        #endregion

        #region CryptoClass
        /// <summary>
        /// AES (Rijndael with its default 128-bit block) in CBC mode with PKCS7 padding. The key
        /// comes from a hex string, and the wire form is base64 of the 16-byte IV followed by the
        /// ciphertext.
        /// </summary>
        public class CryptoClass
        {
            #region singleton

            /// <summary>
            /// Transaction, Status and GetBalance each create their own CryptoClass instead of
            /// using this instance.
            /// </summary>
            protected static readonly CryptoClass _instance = new CryptoClass();

            #endregion

            #region attributes

            /// <summary>
            /// EncryptText and DecryptText each assign a new object here and dispose it when the
            /// call ends, so it only holds a live object during one of those calls.
            /// </summary>
            protected System.Security.Cryptography.RijndaelManaged myRijndael;

            #endregion

            #region properties
            public static CryptoClass Instance
            {
                get
                {
                    return _instance;
                }
            }

            #endregion

            #region methods

            /// <summary>
            /// Reverses EncryptText. For example, 48 decoded bytes split into a 16-byte IV and 32
            /// bytes of ciphertext, which are then decrypted with the hex key.
            /// </summary>
            public string DecryptText(string encryptedString, string encryptionKey)
            {
                using (myRijndael = new System.Security.Cryptography.RijndaelManaged())
                {
                    myRijndael.Key = HexStringToByte(encryptionKey);
                    myRijndael.Mode = System.Security.Cryptography.CipherMode.CBC;
                    myRijndael.Padding = System.Security.Cryptography.PaddingMode.PKCS7;
                    byte[] b = Convert.FromBase64String(encryptedString);
                    // BlockSize is 128 bits by default, so the IV is the first 16 bytes.
                    byte[] IV = new byte[myRijndael.BlockSize / 8];
                    // Decoded input shorter than 16 bytes makes this length negative, and creating
                    // the array throws.
                    byte[] cipherText = new byte[b.Length - IV.Length];
                    Array.Copy(b, IV, IV.Length);
                    Array.Copy(b, IV.Length, cipherText, 0, cipherText.Length);
                    myRijndael.IV = IV;
                    // Encoding to base64 and decoding again gives back the same bytes, so
                    // cipherText reaches DecryptStringFromBytes as split above.
                    encryptedString = Convert.ToBase64String(cipherText);
                    byte[] bArray = Convert.FromBase64String(encryptedString);
                    // DecryptStringFromBytes builds its own Rijndael object, whose default mode
                    // and padding are CBC and PKCS7, matching the settings above.
                    string originalString = DecryptStringFromBytes(bArray, myRijndael.Key, myRijndael.IV);
                    return originalString;
                }
            }
            /// <summary>
            /// Generates a random IV, encrypts the text, prefixes the IV and encodes the result as
            /// base64. For example, 20 bytes of UTF-8 text pad to 32 cipher bytes, plus 16 IV bytes
            /// gives 48 bytes, which is 64 base64 characters.
            /// </summary>
            public string EncryptText(string plainText, string encryptionKey)
            {
                using (myRijndael = new System.Security.Cryptography.RijndaelManaged())
                {
                    myRijndael.Key = HexStringToByte(encryptionKey);
                    myRijndael.GenerateIV();
                    byte[] IV = myRijndael.IV;
                    myRijndael.Mode = System.Security.Cryptography.CipherMode.CBC;
                    myRijndael.Padding = System.Security.Cryptography.PaddingMode.PKCS7;
                    byte[] bEncrypted = EncryptStringToBytes(plainText, myRijndael.Key, myRijndael.IV);
                    byte[] combinedIvCt = new byte[IV.Length + bEncrypted.Length];
                    Array.Copy(IV, 0, combinedIvCt, 0, IV.Length);
                    Array.Copy(bEncrypted, 0, combinedIvCt, IV.Length, bEncrypted.Length);
                    string encryptedString = Convert.ToBase64String(combinedIvCt);
                    return encryptedString;
                }
            }
            /// <summary>
            /// Empty text is rejected here, so EncryptText cannot encrypt an empty string.
            /// StreamWriter writes the text as UTF-8.
            /// </summary>
            protected byte[] EncryptStringToBytes(string plainText, byte[] Key, byte[] IV)
            {
                // Check arguments.
                if (plainText == null || !(plainText.Length > 0))
                    throw new ArgumentNullException("plainText");
                if (Key == null || Key.Length == 0)
                    throw new ArgumentNullException("Key");
                if (IV == null || IV.Length == 0)
                    throw new ArgumentNullException("Key");
                byte[] encrypted;

                // Create an RijndaelManaged object
                // with the specified key and IV.
                using (System.Security.Cryptography.RijndaelManaged rijAlg = new System.Security.Cryptography.RijndaelManaged())
                {
                    rijAlg.Key = Key;
                    rijAlg.IV = IV;
                    // Create an encryptor to perform the stream transform.
                    System.Security.Cryptography.ICryptoTransform encryptor = rijAlg.CreateEncryptor(rijAlg.Key, rijAlg.IV);
                    // Create the streams used for encryption.
                    using (System.IO.MemoryStream msEncrypt = new System.IO.MemoryStream())
                    {
                        using (System.Security.Cryptography.CryptoStream csEncrypt = new System.Security.Cryptography.CryptoStream(msEncrypt, encryptor, System.Security.Cryptography.CryptoStreamMode.Write))
                        {
                            using (System.IO.StreamWriter swEncrypt = new System.IO.StreamWriter(csEncrypt))
                            {

                                //Write all data to the stream.
                                swEncrypt.Write(plainText);
                            }
                            // Runs after the writer is disposed, which flushes the final padded
                            // block through the CryptoStream; MemoryStream.ToArray still works
                            // after the stream is closed.
                            encrypted = msEncrypt.ToArray();
                        }
                    }
                }
                // Return the encrypted bytes from the memory stream.
                return encrypted;
            }
            /// <summary>
            /// A wrong key or IV usually fails the PKCS7 padding check and throws instead of
            /// returning text. The reader decodes the plain bytes as UTF-8 unless a byte-order mark
            /// says otherwise.
            /// </summary>
            protected string DecryptStringFromBytes(byte[] cipherText, byte[] Key, byte[] IV)
            {
                // Check arguments.
                if (cipherText == null || cipherText.Length == 0)
                    throw new ArgumentNullException("cipherText");
                if (Key == null || Key.Length == 0)
                    throw new ArgumentNullException("Key");
                if (IV == null || IV.Length == 0)
                    throw new ArgumentNullException("Key");
                // Declare the string used to hold
                // the decrypted text.
                string plaintext = null;

                // Create an RijndaelManaged object
                // with the specified key and IV.
                using (System.Security.Cryptography.RijndaelManaged rijAlg = new System.Security.Cryptography.RijndaelManaged())
                {
                    rijAlg.Key = Key;
                    rijAlg.IV = IV;

                    // Create a decryptor to perform the stream transform.
                    System.Security.Cryptography.ICryptoTransform decryptor = rijAlg.CreateDecryptor(rijAlg.Key, rijAlg.IV);

                    // Create the streams used for decryption.
                    using (System.IO.MemoryStream msDecrypt = new System.IO.MemoryStream(cipherText))
                    {
                        using (System.Security.Cryptography.CryptoStream csDecrypt = new System.Security.Cryptography.CryptoStream(msDecrypt, decryptor, System.Security.Cryptography.CryptoStreamMode.Read))
                        {
                            using (System.IO.StreamReader srDecrypt = new System.IO.StreamReader(csDecrypt))
                            {

                                // Read the decrypted bytes from the decrypting stream
                                // and place them in a string.
                                plaintext = srDecrypt.ReadToEnd();
                            }
                        }
                    }
                }
                return plaintext;
            }

            #region Helper Methods
            /// <summary>
            /// Call it once to create Key and IV.
            /// </summary>
            public static void GenerateKeyAndIV()
            {
                System.Security.Cryptography.RijndaelManaged crypto = new System.Security.Cryptography.RijndaelManaged();
                crypto.Mode = System.Security.Cryptography.CipherMode.CBC;
                crypto.Padding = System.Security.Cryptography.PaddingMode.PKCS7;
                crypto.GenerateIV();
                // The default key size for RijndaelManaged is 256 bits, which ByteArrayToHexString
                // turns into 64 hex digits, the form HexStringToByte reads back.
                crypto.GenerateKey();
                string key = CryptoClass.ByteArrayToHexString(crypto.Key);
                string iv = CryptoClass.ByteArrayToHexString(crypto.IV);
            }

            /// <summary>
            /// Converts a string of hex digits to bytes, two digits per byte.
            /// </summary>
            protected static byte[] HexStringToByte(string hexString)
            {
                try
                {
                    // For example, "0aff" gives {0x0a, 0xff}, and either letter case is accepted.
                    // An odd length drops the last digit, non-hex text throws FormatException, and
                    // the catch rethrows it unchanged.
                    int NumberChars = hexString.Length / 2;
                    byte[] bytes = new byte[NumberChars];
                    for (int i = 0; i < NumberChars; i++)
                    {
                        bytes[i] = Convert.ToByte(hexString.Substring(i * 2, 2), 16);
                    }
                    return bytes;
                }
                catch
                {
                    throw;
                }
            }
            /// <summary>
            /// Convert a byte array to a string of hex digits using two digits per byte
            /// </summary>
            /// <param name="ba">The byte array</param>
            /// <returns>Hex string</returns>
            public static string ByteArrayToHexString(byte[] ba)
            {
                // Lowercase, two digits per byte; for example {0x0a, 0xff} gives "0aff".
                System.Text.StringBuilder hex = new System.Text.StringBuilder(ba.Length * 2);
                foreach (byte b in ba)
                    hex.AppendFormat("{0:x2}", b);
                return hex.ToString();
            }
            #endregion

            #endregion
        }
        #endregion

        #region AdlerChecksum
        /// <summary>
        /// Despite its name, it produces an MD5 digest as hex text; every operation's checksum
        /// comes from here.
        /// </summary>
        public class AdlerChecksum
        {
            public string getHashMD5(string text)
            {
                using (var md5Hash = System.Security.Cryptography.MD5.Create())
                {
                    // ASCII encoding turns each character outside ASCII into '?', so texts
                    // differing only in such characters give the same checksum.
                    byte[] data = System.Text.Encoding.ASCII.GetBytes(text);
                    byte[] hash = md5Hash.ComputeHash(data);
                    System.Text.StringBuilder sBuilder = new System.Text.StringBuilder();
                    for (int i = 0; i < hash.Length; i++)
                    {
                        sBuilder.Append(hash[i].ToString("X2"));
                    }
                    // The 16 hash bytes become 32 hex digits; they are formatted in uppercase and
                    // then lowered, so the result is always lowercase.
                    return sBuilder.ToString().ToLower();
                }
            }
        }

        #endregion

        #region CertificateWebClient
        /// <summary>
        /// Posts an envelope over mutual TLS with a client certificate and returns either the reply
        /// body or text starting with "Error"; it never throws.
        /// </summary>
        public class CertificateWebClient
        {
            /**
 * Function to call API
 **/
            public string CallWebRequest(url_type urltype, string BodyStr, Setup setup)
            {
                try
                {
                    var client_url = GetURL(urltype, setup.is_production);
                    // These ServicePointManager settings are process-wide and apply to later HTTP
                    // calls anywhere in the process; the protocol assignment allows TLS 1.2 only.
                    System.Net.ServicePointManager.Expect100Continue = true;
                    System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
                    string certificatePath = IntegrationConvert.GetServiceExecutionDirectory(AbFilePath.Configuration, false) + "\\" + setup.P12FilePath;
                    string certificatePassword = setup.P12FilePassword;
                    ABLogger.LogInfo(System.Reflection.MethodInfo.GetCurrentMethod(), "Step 4: certificatePath " + certificatePath, "Axis_");

                    // A missing certificate file is reported before any network call is made.
                    if (!System.IO.File.Exists(certificatePath))
                    {
                        return "Error: File not exist " + certificatePath;
                    }
                    ABLogger.LogInfo(System.Reflection.MethodInfo.GetCurrentMethod(), "Step 4.1: certificatePath Found ", "Axis_");
                    var client = new RestSharp.RestClient(client_url);
                    // A timeout of -1 lets a stalled call wait without a limit.
                    client.Timeout = -1;
                    client.ClientCertificates = new System.Security.Cryptography.X509Certificates.X509CertificateCollection {
                       new System.Security.Cryptography.X509Certificates.X509Certificate2(certificatePath,certificatePassword)
                    };
                    var request = new RestSharp.RestRequest(RestSharp.Method.POST);                    
                    request.AddHeader("X-IBM-Client-Id", setup.client_id);
                    request.AddHeader("X-IBM-Client-Secret", setup.client_secret);
                    // With ParameterType.RequestBody, the name "application/json" is used as the
                    // content type and BodyStr is sent as the raw body.
                    request.AddParameter("application/json", BodyStr, RestSharp.ParameterType.RequestBody);
                    ABLogger.LogInfo(System.Reflection.MethodInfo.GetCurrentMethod(), "Step 4.2: Before Execute ", "Axis_");                    
                    var response = client.Execute(request);
                    ABLogger.LogInfo(System.Reflection.MethodInfo.GetCurrentMethod(), "Step 4.3: After Execute response " + response.StatusCode.ToString() + " " + response.Content, "Axis_");        
                    // An error status carries the bank's reason in plain text, not an encrypted body.
                    if (!response.IsSuccessful)
                        return "Error: " + (int)response.StatusCode + " " + (response.ErrorMessage ?? response.Content);
                    // On success the raw, still-encrypted envelope is returned for the caller to
                    // parse and decrypt.
                    return response.Content;                    
                }
                catch (Exception ex)
                {
                    // Every exception becomes an "Error: " string, which is the form the
                    // operations check for.
                    return "Error: " + ex.Message;
                }
            }
        }
        #endregion
    }
    #endregion
}
