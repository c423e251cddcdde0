/*
 * Cryptography and message shapes for the bank's corporate API. Request text is RSA-encrypted with
 * the bank's certificate, replies are RSA-decrypted with the client's PKCS#12 key, and a statement
 * body encrypted with a session key is AES-decrypted into a return object. File names and the
 * password come from the thread-static fields, so they must be set on the calling thread before
 * any of these methods run, and each call rereads its key file. The DataContract classes give the
 * JSON shapes of registration, statement, offer and status messages.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Encodings;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.X509;

namespace Integration
{
    public static partial class BankIntegration
    {
        public static partial class ICICI
        {
            /// <summary>
            /// The corporate banking API; postData appends the API name.
            /// </summary>
            private static string BaseURL = "https://apibankingone.icicibank.com/api/Corporate/CIB/v1/";

            // The aggregator's identity, key and certificate files, set by setAggregator for the
            // calling thread only, so calls on other threads for another aggregator cannot change
            // them between the set and the request.
            [ThreadStatic] private static string AggrID;
            [ThreadStatic] private static string AggrName;
            [ThreadStatic] private static string APIKey;
            [ThreadStatic] private static string XForwardedFor;
            /// <summary>
            /// These hold bare file names appended to the Configuration folder, which comes back
            /// without a trailing separator, so each name must start with a directory separator to
            /// form a valid path.
            /// </summary>
            [ThreadStatic] private static string EncryptionFile;
            [ThreadStatic] private static string DecryptionFile;
            [ThreadStatic] private static string CertificatePassword;

            public enum EncryptionMode
            {
                Other
            }

            /// <summary>
            /// RSA (PKCS#1 v1.5) with the bank's public certificate in the Configuration folder, block
            /// by block for text longer than one block; the result is base64.
            /// </summary>
            private static string EncryptUsingCertificate(string data, EncryptionMode mode)
            {
                // ReadCertificate accepts a DER or PEM certificate; only its public key is used.
                X509Certificate certificate = new X509CertificateParser().ReadCertificate(File.ReadAllBytes(IntegrationConvert.GetServiceExecutionDirectory(AbFilePath.Configuration, false) + EncryptionFile));
                return Convert.ToBase64String(ProcessBlocks(true, certificate.GetPublicKey(), Encoding.UTF8.GetBytes(data)));
            }

            /// <summary>
            /// Decrypts base64 text with the private key of the client's .pfx in the Configuration folder.
            /// </summary>
            private static string DecryptUsingCertificate(string data, EncryptionMode mode)
            {
                Pkcs12Store store;
                using (Stream pfx = File.OpenRead(IntegrationConvert.GetServiceExecutionDirectory(AbFilePath.Configuration, false) + DecryptionFile))
                    store = new Pkcs12Store(pfx, CertificatePassword.ToCharArray());
                // Takes the first alias that holds a private key; a store with none makes First
                // throw.
                string alias = store.Aliases.Cast<string>().First(store.IsKeyEntry);
                return Encoding.UTF8.GetString(ProcessBlocks(false, store.GetKey(alias).Key, Convert.FromBase64String(data.Trim())));
            }

            private static byte[] ProcessBlocks(bool encrypt, ICipherParameters key, byte[] input)
            {
                // PKCS#1 v1.5 padding sets the block sizes. With a 2048-bit key, encryption takes
                // up to 245 bytes (255 minus a 10-byte padding header) and emits 256, while
                // decryption takes 256 and gives back the original chunk.
                IAsymmetricBlockCipher cipher = new Pkcs1Encoding(new RsaEngine());
                cipher.Init(encrypt, key);
                int size = cipher.GetInputBlockSize();
                using (MemoryStream output = new MemoryStream())
                {
                    // For example, 600 bytes of text split into chunks of 245, 245 and 110, giving
                    // three 256-byte blocks: 768 bytes, or 1024 base64 characters. Decrypting
                    // steps through those 768 bytes 256 at a time, so ciphertext whose length is
                    // not a multiple of the block fails. Empty input gives empty output.
                    for (int offset = 0; offset < input.Length; offset += size)
                    {
                        byte[] block = cipher.ProcessBlock(input, offset, Math.Min(size, input.Length - offset));
                        output.Write(block, 0, block.Length);
                    }
                    return output.ToArray();
                }
            }

            /// <summary>
            /// AES-CBC decryption of the statement with the session key the bank sent; the plain JSON
            /// comes back in JsonDataTable.
            /// </summary>
            private static IntegrationRetObject AESDecrypt(string encryptedData, string key, string iv)
            {
                using (Aes aes = Aes.Create())
                {
                    // The key text's UTF-8 bytes are the AES key, so they must come to 16, 24 or
                    // 32 bytes; any other length throws when set.
                    aes.Key = Encoding.UTF8.GetBytes(key);
                    // The IV is base64 text that must decode to exactly 16 bytes.
                    aes.IV = Convert.FromBase64String(iv);
                    byte[] data = Convert.FromBase64String(encryptedData);
                    IntegrationRetObject ret = new IntegrationRetObject(IntegrationReturnCode.Success, "");
                    // Decryption uses the default CBC mode with PKCS7 padding. A wrong key or IV
                    // usually throws a padding error here, and nothing in this method catches it.
                    ret.JsonDataTable = Encoding.UTF8.GetString(aes.CreateDecryptor().TransformFinalBlock(data, 0, data.Length));
                    return ret;
                }
            }

            /// <summary>
            /// With DataContract, Json.NET and DataContractSerializer both read and write only the
            /// DataMember fields, under their field names such as corp_id.
            /// </summary>
            [DataContract]
            public class PaymentRegistrationRequest
            {
                [DataMember(IsRequired = false)]
                public string Agregator;
                [DataMember]
                public string corp_id;
                [DataMember]
                public string user_id;
                [DataMember]
                public string urn;
                [DataMember(IsRequired = false)]
                public string alias_id;
            }

            [DataContract]
            public class PaymentGetStatement
            {
                [DataMember(IsRequired = false)]
                public string Agregator;
                [DataMember]
                public string corp_id;
                [DataMember]
                public string user_id;
                [DataMember]
                public string bank_acct_no;
                [DataMember]
                public string from_date;
                [DataMember]
                public string to_date;
                [DataMember]
                public string urn;
            }

            [DataContract]
            public class FetchOfferInput
            {
                [DataMember]
                public string urn;
                [DataMember]
                public string mobile_no;
            }

            [DataContract]
            public class PaymentTransactionStatusResponse
            {
                /// <summary>
                /// Json.NET writes this enum as its number unless a string converter is configured.
                /// </summary>
                [DataMember]
                public IntegrationReturnCode ReturnCode;
                [DataMember]
                public string transaction_id;
                [DataMember]
                public string error_message;
                [DataMember]
                public string utr_no;
            }

            [DataContract]
            public class BankStatement
            {
                [DataMember]
                public string id;
                [DataMember]
                public string trans_id;
                [DataMember]
                public string txn_date;
                [DataMember]
                public string value_date;
                [DataMember]
                public string cheque_no;
                [DataMember]
                public string remark;
                [DataMember]
                public string type;
                [DataMember]
                public int debit_credit;
                [DataMember]
                public double amount;
            }
        }
    }
}
