/*
 * Sends one ICICI fund transfer and turns the bank's reply into an IntegrationRetObject.
 * Transaction builds a flat JSON payload from the request, picks an endpoint key (plain, OTP or
 * token), posts it through postData, then decrypts and parses the reply. Success is judged only by
 * the RESPONSE field, and the UTR number is handed back on success.
 */
using System;
using System.Data.SqlClient;
using System.Security.Cryptography;
using System.Web;
using System.Net.Http;
using System.Web.Script.Serialization;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Pkcs;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using System.Linq;
using System.Xml;
using System.Xml.XPath;

namespace Integration
{
    public static partial class BankIntegration
    {
        /////ICICI-Int///

            public static partial class ICICI
            {

                public static IntegrationRetObject Transaction(
                    ICICI.PaymentTransactionRequest info
                )
                {
                    // Runs before AggrID and AggrName are copied into the payload below.
                    setAggregator(info.Agregator);
                    string errorCode = string.Empty;
                    string errorMessage = string.Empty;
                    var EWorD = "Transaction";
                    dynamic data = new Newtonsoft.Json.Linq.JObject();
                    data.CORPID = info.corp_id;
                    data.URN = info.urn;
                    data.AGGRID = AggrID;
                    data.AGGRNAME = AggrName;
                    data.USERID = info.user_id;
                    data.DEBITACC = info.debit_account;
                    if (!string.IsNullOrWhiteSpace(info.bank_otp))
                    {
                        data.OTP = info.bank_otp;
                        EWorD = "TransactionOTP";
                        data.CUSTOMERINDUCED = "Y";
                    }
                    data.CREDITACC = info.credit_account;
                    data.PAYEENAME = info.payee_name;
                    data.IFSC = info.ifsc_code;
                    // Hyphens are stripped, so "ab-12-cd" is sent as "ab12cd".
                    data.UNIQUEID = info.transaction_id.Replace("-", "");
                    // This is checked after the OTP branch, so when both OTP and token are present
                    // the key becomes "tokentransaction" while OTP and CUSTOMERINDUCED stay in the
                    // payload.
                    if (!string.IsNullOrWhiteSpace(info.token) && info.token != "null")
                    {
                        data.BENE_EMAILID = "";
                        data.ADDITIONALDETAILS = "";
                        data.TOKEN = info.token;
                        data.REMARKS = "CalveRia";
                        EWorD = "tokentransaction";
                    }
                    data.AMOUNT = info.amount.ToString();
                    data.CURRENCY = "INR";
                    // Any ICIC-prefixed IFSC is sent as an internal transfer with a fixed IFSC.
                    // The caller's info.ifsc_code is overwritten too.
                    if (info.ifsc_code.ToUpper().StartsWith("ICIC"))
                    {
                        data.TXNTYPE = "TPA";
                        info.ifsc_code = "ICIC0000011";
                        data.IFSC = info.ifsc_code;
                    }
                    else
                    {
                        // An explicit transfer_through wins. Otherwise 150000 or exactly 200000
                        // gives "RGS", and 250000 gives "RTG".
                        if (!string.IsNullOrWhiteSpace(info.transfer_through))
                            data.TXNTYPE = info.transfer_through;
                        else if (info.amount <= 200000)
                            data.TXNTYPE = "RGS";
                        else
                            data.TXNTYPE = "RTG";
                    }

                    string data1 = data.ToString(Newtonsoft.Json.Formatting.None);
                    string responseData = postData(data1, EWorD);

                    string tdoc = "";
                    // A POSTERROR marker is returned unchanged as the error message, before any
                    // decryption is tried.
                    if (responseData.Contains("POSTERROR:"))
                    {
                        return new IntegrationRetObject(IntegrationReturnCode.Error, responseData);
                    }
                    try
                    {
                        // RESPONSE, MESSAGE and UTRNUMBER are all read here. If decryption or any
                        // read throws, the catch logs the exception and returns Error with its
                        // message.
                        responseData = DecryptUsingCertificate(responseData, ICICI.EncryptionMode.Other);
                        dynamic res = JsonConvert.DeserializeObject<dynamic>(responseData);
                        errorCode = res.RESPONSE.ToString();
                        errorMessage = res.MESSAGE.ToString();
                        tdoc = res.UTRNUMBER.ToString();

                    }
                    catch (Exception ex)
                    {
                        ABLogger.LogInfo(System.Reflection.MethodBase.GetCurrentMethod(), "********ICICI " + ex.Message, "ICIC");
                        return new IntegrationRetObject(IntegrationReturnCode.Error, ex.Message);
                    }
                    // The comparison ignores case, so "SUCCESS" and "success" both pass.
                    if (errorCode.ToUpper() == "Success".ToUpper())
                    {
                        var iret = new IntegrationRetObject(IntegrationReturnCode.Ok, "Success");
                        // The UTR number travels back in JsonDataTable.
                        iret.JsonDataTable = tdoc;
                        ABLogger.LogInfo(System.Reflection.MethodBase.GetCurrentMethod(), "*****ICICI-Int : Transaction : Response Decrypted : " + responseData, "ICIC");
                        return iret;
                    }
                    else
                    {
                        // Any other RESPONSE value returns Error carrying the bank's MESSAGE text.
                        return new IntegrationRetObject(IntegrationReturnCode.Error, errorMessage);
                    }
                }
            }
    }
}
