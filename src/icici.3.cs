/*
 * Fetches an account statement for one account and date range, then decrypts the bank's reply.
 * GetBankStatement builds a compact JSON request from the PaymentGetStatement fields and posts it
 * to the "AccountStatement" operation through postData. It then decrypts the returned key with a
 * certificate and decrypts the payload with AES using that key and the returned iv. Every failure
 * comes back as an IntegrationRetObject with IntegrationReturnCode.Error rather than as an
 * exception. Two further methods build callback output objects whose encrypted fields are preset
 * values.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Web;

using RestSharp;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Integration
{
    public static partial class BankIntegration
    {
        #region Bank ICICI

        public static partial class ICICI
        {
            /// <summary>
            /// Parses the incoming string with IntegrationConvert and reformats it as day, month
            /// and four-digit year separated by dashes, with day and month zero-padded to two
            /// digits.
            /// </summary>
            static string GetDate(string strDate)
            {
                return IntegrationConvert.ToDateTimeFromString(strDate).ToString("dd-MM-yyyy");
            }

            public static IntegrationRetObject GetBankStatement(PaymentGetStatement info)
            {
                // Runs before AggrID is read into the request, so the aggregator chosen for this
                // call is set first.
                setAggregator(info.Agregator);
                string encryptedKey = string.Empty;
                string encryptedData = string.Empty;
                string iv = string.Empty;
                dynamic jData = new JObject();
                jData.AGGRID = AggrID;
                jData.CORPID = info.corp_id;
                jData.USERID = info.user_id;
                jData.ACCOUNTNO = info.bank_acct_no;
                jData.FROMDATE = GetDate(info.from_date);
                jData.TODATE = GetDate(info.to_date);
                jData.URN = info.urn;
                // Formatting.None serialises the request without indentation or line breaks before
                // it is posted.
                string body = jData.ToString(Newtonsoft.Json.Formatting.None);
                string retdata = postData(body, "AccountStatement");
                // postData reports a failed post through its returned text rather than by
                // throwing, so that text is passed back unchanged as the error message.
                if (retdata.Contains("POSTERROR:"))
                {
                    return new IntegrationRetObject(IntegrationReturnCode.Error, retdata);
                }
                else
                {
                    // Parsing the reply, reading its fields and both decryption steps all sit
                    // inside this try, so any exception is returned as an error result carrying
                    // only its message.
                    try
                    {
                        dynamic json = Newtonsoft.Json.JsonConvert.DeserializeObject(retdata);
                        encryptedKey = json.encryptedKey;
                        // A missing, empty or whitespace-only key stops here with an error, and no
                        // decryption is attempted.
                        if (!string.IsNullOrWhiteSpace(encryptedKey))
                        {
                            string decryptedKey = DecryptUsingCertificate(encryptedKey, EncryptionMode.Other);
                            encryptedData = json.encryptedData;
                            iv = json.iv;
                            // The result of AESDecrypt becomes the method's result as it is, so
                            // its return code and content decide success.
                            return AESDecrypt(encryptedData, decryptedKey, iv);
                        }
                        else
                        {
                            return new IntegrationRetObject(IntegrationReturnCode.Error, "Invalid Encrypt Key returned from Bank");
                        }
                    }
                    catch (Exception ex)
                    {
                        return new IntegrationRetObject(IntegrationReturnCode.Error, ex.Message);
                    }
                }
            }

            /// <summary>
            /// Each call builds a new callback output object with fixed encryptedKey, encryptedData
            /// and iv values, sets oaepHashingAlgorithm to "NONE" and leaves the remaining text
            /// fields as empty strings.
            /// </summary>
            public static Deposite_Callback_output_main Deposite_ReturnDuplicate()
            {
                Deposite_Callback_output_main data = new Deposite_Callback_output_main();
                data.requestId = "";
                data.encryptedKey = "gyu3WSst47T7u6gCb17X1/p6EQGzzUqNpAzDqTfxxoEfkTV4zE2h6VcWvVN6cLyvwaFNBjGoEawwxTKastMWptlj1mcfop74eOfzqH3ktbhdRloa88NgpTv5j6nwRF8fdP+KHZBUh9SR0czhSE4yBM4JhQx8rtAY9uuRrikwsWN4Qz5wxt2M1Ldy0q/WVfRTCwNaQSWH7HFFYHqS1FZHQvSkqguq8M2hzH46QtPSariB5XdgdUbNTzqBgNZB3hlj94mtzE/hkjSPrIgRp+9jczswBnNBvJHFZBa8ttlfc2oUngyiGSBpoadoWYZGMWPX3gS8hwm+tote9z17NksltIukNilWE/3PedxTRsT9Dt25RKnKC9vNMSGJSaI1pyYfhMJkyFR6EkEb+IivndAvsA1DLd3YSm9hbpgDtpdxPxIPiTf+HvejjmGaZTOzoXvCSZsN2kAT+geq/zHLwl4sPtVt6KQgJ6XNcE07ktEbJ2ZIeh7+b9DrWbKTqCHrTFCE9gYPt5E3DYVzoBm+ncgRZ4DiU8mDmuMBcQMKsJMXuD09OPPGvIr7XnQ4nbhEriYlA3JlQmEOPWAh5U0hq03NMOamf+7oa/iYG/FF7KyQm3wPAqiHxZO3isJZM03yXFHKB2drSLXHzim8szkZ8NNombX9mvk1T50kh8kDB89dIbM=";
                data.encryptedData = "VbW5DDg1b9PgP7q5p44CZu0MWu97NGJ9sVaGiX8LjTsJ3qeEaMZIv5aDUG2js34s";
                data.iv = "ODcyMjQ2NDEyMjcxNjg2MA==";
                data.oaepHashingAlgorithm = "NONE";
                data.service = "";
                data.clientInfo = "";
                data.optionalParam = "";
                return data;
            }

            /// <summary>
            /// Has the same shape as Deposite_ReturnDuplicate and differs only in its fixed
            /// encryptedKey, encryptedData and iv values.
            /// </summary>
            public static Deposite_Callback_output_main Deposite_ReturnOK()
            {
                Deposite_Callback_output_main data = new Deposite_Callback_output_main();
                data.requestId = "";
                data.encryptedKey = "V8d8LuzXP9PxDRZtJdmoUwG6snMDibctuLSFxHvlr+X9oP4tt35fuCXZYRXPUE1BsaWFMn9lGTHMD73KTGCLhaMGdY8hY6aTMnSGzMT9AV2TH5ShySR0lxUKyhhHdv88HHZPcBuqY+xIl1f+dbzQEtCloF/bNk57xEAZ7yEu6NpPGIvTs1LbY+rmHMQHq5iq+exRSmMX+4qPCWQUHWuf9MQazYDbOnVb54dCBapbp6UQmrfGSu7GMnqCDvCBk+q5cSKqh4qA8XcLoFDoUZ/cJZZGPyZS9iQToupcc8GAs3kAzu4BPn5jrmss0g29Oi8Vx72AkNrx9U/yZgO7ZSJvQ5bG2wkCviMiCzpTwpVko/VrNz0x55N0f9QP+7jRjMVXwYVYGAfHgnuXiDgO0hN0tos89TmH0Q+Grdn0t6QyGGrfhKTn9QdQLdwOb/q6UO8ydWMZpBslY9ClVGIclrEEHEmxeQVkOQOKct0bB3vMLfM30cRWMWKeOeQys+NzK+Awfa8Yyic0d0W27VI2ip5fd/rvKsLc2AHh5/AIbzrKq9r9J64YYX8RsmmHjImc8SZZqrL2tdHzXXHO6giI0MCIHz48IhcVyB3N43a8xUDv1vUwfOGACIDGUWrXEpUu5C+dLNolM8RCQEItSUbIo7jSbXn3XVNlOTlyIbyRWvtIwqg=";
                data.encryptedData = "YoeQHdZ9/pKylbG+3oDGA7a2GKdH5r2xTQBn68eXSkFjzbnYYBGoo/F504+Jk0DR";
                data.iv = "MjkxNjY0OTk2Njc0MjE5MQ==";
                data.oaepHashingAlgorithm = "NONE";
                data.service = "";
                data.clientInfo = "";
                data.optionalParam = "";
                return data;
            }
        }

        #endregion
    }
}
