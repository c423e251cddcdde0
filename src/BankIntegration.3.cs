/*
 * Asks ICICI for the status of payment transactions and turns each reply into a result object.
 * TransactionEnquiry builds a compact JSON request for one transaction, posts it, decrypts the
 * reply and maps it to Ok carrying the UTR number or to Error carrying a message.
 * Payment_TransactionStatus runs TransactionEnquiry once per request and collects every outcome
 * into a JSON table, so a failing item does not stop the rest. Each enquiry calls setAggregator
 * before reading AggrID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Integration;
using Newtonsoft.Json.Linq;

namespace Integration
{
    public static partial class BankIntegration
    {
        #region ICICI Bank Integration
        public static partial class ICICI
        {
            public static IntegrationRetObject TransactionEnquiry(PaymentTransactionRequest info)
            {
                setAggregator(info.Agregator);
                string Status = string.Empty;
                string Respond = string.Empty;
                string UTRNUMBER = string.Empty;
                dynamic reqMessage = new JObject();

                reqMessage.AGGRID = AggrID;
                reqMessage.CORPID = info.corp_id;
                reqMessage.USERID = info.user_id;
                reqMessage.URN = info.urn;
                // Hyphens are removed from the transaction id before sending, so "ab-12-cd" goes
                // out as "ab12cd".
                reqMessage.UNIQUEID = info.transaction_id.Replace("-", "");
                string txtRequestPayLoad = reqMessage.ToString(Newtonsoft.Json.Formatting.None);
                string strRetVal = postData(txtRequestPayLoad, "TransactionInquiry");
                // postData reports a transport failure by returning text that contains
                // "POSTERROR:"; that text is returned unchanged as the error message, and
                // decryption is skipped.
                if (strRetVal.Contains("POSTERROR:"))
                {
                    IntegrationRetObject objEr = new IntegrationRetObject(IntegrationReturnCode.Error, strRetVal);
                    return objEr;
                }
                try
                {
                    // A failed decryption or parse, or a missing RESPONSE, STATUS or UTRNUMBER
                    // field, throws here and ends up as a logged Error that carries the exception
                    // message.
                    strRetVal = DecryptUsingCertificate(strRetVal, EncryptionMode.Other);
                    dynamic objReqMessage = Newtonsoft.Json.JsonConvert.DeserializeObject(strRetVal);
                    // Status holds the RESPONSE field and Respond holds the STATUS field.
                    Status = objReqMessage.RESPONSE.ToString();
                    Respond = objReqMessage.STATUS.ToString();
                    UTRNUMBER = objReqMessage.UTRNUMBER.ToString();
                }
                catch (Exception ex)
                {
                    ABLogger.LogInfo(System.Reflection.MethodBase.GetCurrentMethod(), "********ICICI " + ex.Message, "ICIC");
                    IntegrationRetObject objEr = new IntegrationRetObject(IntegrationReturnCode.Error, ex.Message);
                    return objEr;
                }

                // Both fields must equal "success" regardless of case, so "SUCCESS" and "Success"
                // both pass; otherwise the STATUS value becomes the error message.
                if (Status.ToUpper() == "Success".ToUpper() && Respond.ToUpper() == "Success".ToUpper())
                {
                    ABLogger.LogInfo(System.Reflection.MethodBase.GetCurrentMethod(), "*****ICICI-Int : Transaction : Response Decrypted : " + strRetVal, "ICIC");
                    IntegrationRetObject objRetOk = new IntegrationRetObject(IntegrationReturnCode.Ok, UTRNUMBER);
                    return objRetOk;
                }
                else
                {
                    IntegrationRetObject objEr = new IntegrationRetObject(IntegrationReturnCode.Error, Respond);
                    return objEr;
                }
            }
            public static IntegrationRetObject Payment_TransactionStatus(List<PaymentTransactionRequest> lstInfo)
            {
                // A null or empty list returns Error without contacting the bank.
                if ((lstInfo == null) || !(lstInfo.Count > 0))
                {
                    return new IntegrationRetObject(IntegrationReturnCode.Error, "Invalid Input: lstInfo");
                }
                // Although objRet starts as Error, it is set to Ok after the loop; each item's
                // outcome lives only in JsonDataTable.
                IntegrationRetObject objRet = new IntegrationRetObject(IntegrationReturnCode.Error, "Error");
                List<PaymentTransactionStatusResponse> lstStatus = new List<PaymentTransactionStatusResponse>();
                foreach (PaymentTransactionRequest item in lstInfo)
                {
                    IntegrationRetObject objTr = TransactionEnquiry(item);
                    PaymentTransactionStatusResponse objStatus = new PaymentTransactionStatusResponse();
                    objStatus.ReturnCode = objTr.ReturnCode;
                    objStatus.transaction_id = item.transaction_id;
                    if (objTr.ReturnCode == IntegrationReturnCode.Ok)
                    {
                        objStatus.error_message = "Success";
                        // On success the enquiry's Message holds the UTR number, which is copied
                        // into utr_no.
                        objStatus.utr_no = objTr.Message;
                    }
                    else
                    {
                        objStatus.error_message = objTr.Message;
                    }
                    lstStatus.Add(objStatus);
                }
                objRet.JsonDataTable = IntegrationConvert.ClassToJson(lstStatus);
                objRet.Message = "";
                objRet.ReturnCode = IntegrationReturnCode.Ok;
                return objRet;
            }
        }
        #endregion
    }
}
