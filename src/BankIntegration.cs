/*
 * Two ICICI calls each build a compact JSON request from the incoming request and the aggregator
 * values, send it through postData with an operation name ("RegistrationStatus" or "Create"), and
 * turn the reply into an IntegrationRetObject. setAggregator runs first in each method, before
 * AggrID and AggrName are read. A reply containing "POSTERROR:" is returned as the error text
 * without decryption. Any other reply is decrypted, parsed and mapped to Ok or Error, and
 * exceptions during that step are logged and returned as Error.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Xml.Serialization;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Encodings;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.Security;

namespace Integration
{
    public static partial class BankIntegration
    {
        public static partial class ICICI
        {
            /// <summary>
            /// Only Status "Registered" gives Ok. "Pending for Self Approval", any other value and
            /// a missing Status all give Error with fixed text. These comparisons are exact and
            /// case-sensitive.
            /// </summary>
            public static IntegrationRetObject RegistrationStatus(PaymentRegistrationRequest info)
            {
                // Called before AggrID and AggrName are read below.
                setAggregator(info.Agregator);
                string ResponseCode = string.Empty;
                string ResponseMessage = string.Empty;
                string Status = string.Empty;
                dynamic ob = new JObject();

                ob.AGGRID = AggrID;
                ob.CORPID = info.corp_id;
                ob.USERID = info.user_id;
                ob.URN = info.urn;
                ob.AGGRNAME = AggrName;

                // Formatting.None gives single-line JSON with keys in assignment order, e.g.
                // {"AGGRID":...,"CORPID":...,"USERID":...}.
                string inputStr = ob.ToString(Formatting.None);
                string postData1 = postData(inputStr, "RegistrationStatus");
                // This is a substring test, so the marker counts anywhere in the reply, not just
                // at its start.
                if (!postData1.Contains("POSTERROR:"))
                {
                    try
                    {
                        #region Response

                        // Decryption and parsing share one try block, so a failure in either ends
                        // in the catch below.
                        postData1 = DecryptUsingCertificate(postData1, EncryptionMode.Other);
                        dynamic RetObj = JsonConvert.DeserializeObject(postData1);
                        ResponseCode = (string)RetObj.RESPONSE;
                        // A reply without a Status property leaves Status null, which falls
                        // through to the final else branch.
                        Status = (string)RetObj.Status;

                        #endregion
                    }
                    catch (Exception ex)
                    {
                        // Only the exception message is logged, and the same text becomes the
                        // returned error.
                        ABLogger.LogInfo(System.Reflection.MethodBase.GetCurrentMethod(),"********ICICI " + ex.Message,"ICIC");
                        return new IntegrationRetObject(IntegrationReturnCode.Error, ex.Message);
                    }
                    if (Status == "Registered")
                    {
                        return new IntegrationRetObject(IntegrationReturnCode.Ok, "Account Registered with ICICI Bank, You can now start Transaction with Bank ");
                    }
                    else if (Status == "Pending for Self Approval")
                    {
                        return new IntegrationRetObject(IntegrationReturnCode.Error, "Pending for Self Approval");
                    }
                    else
                    {
                        return new IntegrationRetObject(IntegrationReturnCode.Error, "Account not registered with bank, please contact your bank for reson");
                    }
                }
                else
                {
                    return new IntegrationRetObject(IntegrationReturnCode.Error, postData1);
                }
            }
            /// <summary>
            /// Asks the bank to create an OTP for the transaction. Ok carries an empty message, and
            /// Error carries the bank's MESSAGE or the failure text.
            /// </summary>
            public static IntegrationRetObject CreateOTPForTransaction(PaymentTransactionRequest info)
            {
                setAggregator(info.Agregator);
                string ResponseCode = string.Empty;
                string ResponseMessage = string.Empty;

                dynamic ob = new JObject();

                ob.URN = info.urn;
                ob.CORPID = info.corp_id;
                ob.USERID = info.user_id;
                ob.AGGRID = AggrID;
                ob.AGGRNAME = AggrName;
                // Hyphens are stripped, so "ab-12-cd" becomes "ab12cd". A null transaction_id
                // throws here, outside the try block, so this method does not catch it.
                ob.UNIQUEID = info.transaction_id.Replace("-", "");

                string inputStr = ob.ToString(Formatting.None);
                // The full request JSON is logged before it is sent.
                ABLogger.LogInfo(System.Reflection.MethodBase.GetCurrentMethod(),"********ICICI OTP Data " + inputStr,"ICIC");
                string postData1 = postData(inputStr, "Create");
                if (!postData1.Contains("POSTERROR:"))
                {
                    try
                    {
                        #region Response

                        postData1 = DecryptUsingCertificate(postData1, EncryptionMode.Other);
                        dynamic RetObj = JsonConvert.DeserializeObject<dynamic>(postData1);
                        // An empty reply or a literal JSON null deserializes to null. That case is
                        // logged and reported as "Response is null" instead of failing on property
                        // access.
                        if (RetObj == null)
                        {
                            ABLogger.LogInfo(System.Reflection.MethodBase.GetCurrentMethod(),"********ICICI OTP Response " + postData1,"ICIC");
                            return new IntegrationRetObject(IntegrationReturnCode.Error, "Response is null");
                        }
                        ResponseCode = IntegrationConvert.ToString(RetObj.RESPONSE);
                        // MESSAGE becomes the Error text when RESPONSE is not a success, and it
                        // may be null if the reply omits it.
                        ResponseMessage = (string)RetObj.MESSAGE;

                        #endregion
                    }
                    catch (Exception ex)
                    {
                        ABLogger.LogInfo(System.Reflection.MethodBase.GetCurrentMethod(),"********ICICI " + ex.Message,"ICIC");
                        return new IntegrationRetObject(IntegrationReturnCode.Error, ex.Message);
                    }
                    // Case-insensitive match, so "SUCCESS" or "success" both count. A missing
                    // RESPONSE leaves ResponseCode empty, which is an error.
                    if (ResponseCode.ToUpper() == "Success".ToUpper())
                    {
                        // The decrypted reply is logged only on success.
                        ABLogger.LogInfo(System.Reflection.MethodBase.GetCurrentMethod(),"*****ICICI-Int : Transaction OTP : Response Decrypted : " + postData1,"ICIC");
                        return new IntegrationRetObject(IntegrationReturnCode.Ok, string.Empty);
                    }
                    else
                    {
                        return new IntegrationRetObject(IntegrationReturnCode.Error, ResponseMessage);
                    }
                }
                else
                {
                    return new IntegrationRetObject(IntegrationReturnCode.Error, postData1);
                }
            }
        }
    }
}
