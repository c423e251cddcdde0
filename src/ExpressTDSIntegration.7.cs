/*
 * Builds a JSON transaction record from a TransactionInfo, posts it to the Transaction endpoint
 * with the caller's login token, and turns the reply into an IntegrationRetObject. Amounts and
 * rates are sent as strings and dates as yyyy-MM-dd. The record always has challan_id null and
 * fixed zero or empty defaults for the remaining fields. A blank reply, an unreadable reply, a
 * status other than 1, or any exception gives an Error result.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Web;
using System.Xml;
using System.Xml.Serialization;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Reflection;

namespace Integration
{
    public static partial class ExpressTDSIntegration
    {
        
        public static IntegrationRetObject AddTransaction(TransactionInfo info, string LoginToken)
        {
            try
            {
                // A dynamic JObject lets each assignment below add a JSON property with that name.
                dynamic data = new JObject();
                data.deductor_id = info.deductor_id;
                data.deductee_id = info.deductee_id;
                data.challan_id = null;
                data.return_id = info.return_id;
                data.nature_of_payment_id = info.nature_of_payment_id;
                data.tds_rate_b100 = IntegrationConvert.ToString(info.tds_rate_b100);
                data.paid_amtp = IntegrationConvert.ToString(info.paid_amtp);
                // The date string is parsed and then rewritten as yyyy-MM-dd. A parse failure that
                // throws ends in the catch below.
                data.payment_date =  info.payment_date.ToDateTimeFromString().ToString("yyyy-MM-dd");
                data.deduction_date = info.deduction_date.ToDateTimeFromString().ToString("yyyy-MM-dd"); 
                data.tds_amtp = IntegrationConvert.ToString(info.tds_amtp);
                data.surcharge_paid_amtp = IntegrationConvert.ToString(info.surcharge_paid_amtp);
                data.education_cess_amtp = IntegrationConvert.ToString(info.education_cess_amtp);
                data.deduction_reason = info.deduction_reason;
                data.lower_deduction_certificate_no=  info.lower_deduction_certificate_no;
                // These properties take no value from info; they are sent as "0" or an empty
                // string.
                data.cash_withdrawal_amtp =  "0";
                data.cash_withdrawal_option = "";
                data.code = "";
                data.deductee_name = "";
                data.mapChallanVal = "0";
                data.purchase_amtp = "0" ;
                data.tds_challan_no = "";
                data.tds_liable = "";
                data.tds_payment_date = "";
                // Formatting.None produces compact one-line JSON for the request body.
                string strData = data.ToString(Newtonsoft.Json.Formatting.None);
                string result = postData(url_type.Transaction, strData, LoginToken);
                if (string.IsNullOrWhiteSpace(result))
                {
                    return new IntegrationRetObject(IntegrationReturnCode.Error, "Blank Response from ExpressTDS Transaction");
                }

                // A null result means the reply text could not be read as a JSON object.
                var ins = (IntegrationConvert.JsonToDynamicObject(result));
                if (ins == null)
                {
                    ABLogger.LogException(MethodBase.GetCurrentMethod(),null, "Express TDS Transaction Failure : " + result, "ExpressTDS");
                    return new IntegrationRetObject(IntegrationReturnCode.Error, "unable to cast in response, Response is " + result);
                }
              
                // Only status 1 counts as success. Any other value is logged, and the reply's
                // errors value is returned in the message.
                if (ins.status != 1)
                {
                     ABLogger.LogException(MethodBase.GetCurrentMethod(),null, "Express TDS Transaction Failure : " +result, "ExpressTDS");
                    return new IntegrationRetObject(IntegrationReturnCode.Error, "Error: " + ins.errors);
                }
                // On success the message is empty.
                var retObj = new IntegrationRetObject(IntegrationReturnCode.Ok, "");
                return retObj;
            }
            catch (Exception ex)
            {
                // Unlike the failures above, an exception is not logged; only its message is
                // returned.
                return new IntegrationRetObject(IntegrationReturnCode.Error, ex.Message);
            }
        }

    }

}
