/*
 * Sends a virtual account registration request for a corporate user to the bank and maps the reply
 * to an IntegrationRetObject. It sets the aggregator from the request and validates the IDs. It
 * then builds a compact JSON body from the aggregator and customer fields and posts it under the
 * "Registration" label. The raw reply is checked for error markers before it is decrypted with a
 * certificate and its Response and Message fields are read. setAggregator is called before the
 * body reads ICICI.AggrID and AggrName.
 */
using System;
using System.Web;
using System.Xml;
using System.Security;
using Newtonsoft.Json;
using System.Dynamic;
using System.Security.Cryptography;
using Newtonsoft.Json.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Reflection;

namespace Integration
{
    public static partial class BankIntegration
    {
        public static partial class ICICI
        {
            /// <summary>
            /// Registration Request for virtual Account
            /// </summary>
            public static IntegrationRetObject RegistrationRequest(PaymentRegistrationRequest info)
            {
                setAggregator(info.Agregator);

                string status = string.Empty;
                string message = string.Empty;

                // Both IDs are required; a null, empty or whitespace-only value returns an error
                // before any request is sent.
                if (string.IsNullOrWhiteSpace(info.corp_id) || string.IsNullOrWhiteSpace(info.user_id))
                {
                    ABLogger.LogInfo(MethodInfo.GetCurrentMethod(), "Invalid Corporate / User ID", "ICIC");
                    return new IntegrationRetObject(IntegrationReturnCode.Error, "Invalid Corporate / User ID");
                }

                dynamic postdata = new JObject();
                postdata.AGGRID = ICICI.AggrID;
                postdata.AGGRNAME = ICICI.AggrName;
                postdata.CORPID = info.corp_id;
                postdata.USERID = info.user_id;
                postdata.URN = info.urn;

                // ALIASID is sent only when an alias is given; otherwise the key is left out of
                // the body.
                if (string.IsNullOrWhiteSpace(info.alias_id) == false) postdata.ALIASID = info.alias_id;

                string data = postdata.ToString(Newtonsoft.Json.Formatting.None);

                string strRet = postData(data, "Registration");

                dynamic objret = IntegrationConvert.JsonToDynamicObject(strRet);
                // A reply that parses as an object with success false and an errormessage returns
                // that message; other failures fall through to the string checks below.
                if (objret != null && objret.success != null && objret.success == false && objret.errormessage != null)
                {
                    return new IntegrationRetObject(IntegrationReturnCode.Error, IntegrationConvert.ToString(objret.errormessage));
                }
                else if (strRet.Contains("POSTERROR:") || strRet.Contains("\"success\":false"))
                {
                    // A POSTERROR reply, or a success:false reply that was not handled above, is
                    // returned whole as the error message.
                    return new IntegrationRetObject(IntegrationReturnCode.Error, strRet);
                }
                else
                {
                    try
                    {
                        // Only replies without error markers reach decryption; a decryption or
                        // parse failure is logged and returned as an error.
                        string strJsonDec = DecryptUsingCertificate(strRet, EncryptionMode.Other);

                        var vdata = JsonConvert.DeserializeObject<dynamic>(strJsonDec);
                        status = IntegrationConvert.ToString(vdata.Response);
                        message = IntegrationConvert.ToString(vdata.Message);
                    }
                    catch (Exception ex)
                    {
                        ABLogger.LogInfo(MethodInfo.GetCurrentMethod(), "********ICICI Exception Deserialization " + ex.Message, "ICIC");
                        return new IntegrationRetObject(IntegrationReturnCode.Error, ex.Message);
                    }

                    // Status is compared case-insensitively to "Success". A message containing
                    // "ALREADY REGISTERED" also counts as Ok, so a repeat registration succeeds.
                    if (status.ToUpper() == "Success".ToUpper() || message.Contains("ALREADY REGISTERED"))
                    {
                        return new IntegrationRetObject(IntegrationReturnCode.Ok, "ICICI Registration Request Initiated with Bank !!!");
                    }
                    else
                    {
                        return new IntegrationRetObject(IntegrationReturnCode.Error, message);
                    }
                }
            }
        }
    }
}
