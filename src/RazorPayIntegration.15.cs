/*
 * Fetches an account's statement from Razorpay through postData, parses the JSON reply and
 * flattens each entry of its items array into one row of a DataTable. The table is then serialized
 * into the JsonDataTable field of an Ok IntegrationRetObject. A blank reply, unparseable JSON or a
 * missing items array each yield an Error result instead.
 */
using Newtonsoft.Json.Linq;
using System.Data;
using System.Linq;

namespace Integration
{
    public static partial class RazorPayIntegration
    {
        #region "account API"
        public static IntegrationRetObject GetAccountStatement(string account_no)
        {
           
            dynamic xxx = new JObject();
            // The account number goes in the third argument slot of postData, and the remaining
            // slots are empty strings.
            string responsestr = postData(url_type.GetAccountStatement, "", account_no, "", "", "");
            // A blank or whitespace-only reply returns an error without logging, unlike the two
            // checks below.
            if (string.IsNullOrWhiteSpace(responsestr))
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Blank Response from Razorpay Get Account Statement");
            dynamic res_json = IntegrationConvert.JsonToDynamicObject(responsestr);
            if (res_json == null)
            {
                ABLogger.LogException(System.Reflection.MethodBase.GetCurrentMethod(), null, "Razorpay Get Account Statement Failure : " + responsestr, "");
                return new IntegrationRetObject(IntegrationReturnCode.Error, "unable to cast in response, Response is " + responsestr);
            }
            // A reply that parses but has no items field is treated as a failure rather than as an
            // empty statement.
            if (res_json.items == null)
            {
                ABLogger.LogException(System.Reflection.MethodBase.GetCurrentMethod(), null, "Razorpay Get Account Statement, Items is null", "");
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Razorpay Get Account Statement, Items is null");
            }

            DataTable ret = new DataTable();
            ret.Columns.Add("id");
            ret.Columns.Add("created_at");
            ret.Columns.Add("currency");
            // Only the three amount columns are typed as decimal; every other column holds
            // strings.
            ret.Columns.Add("credit",typeof(decimal));
            ret.Columns.Add("debit", typeof(decimal)); 
            ret.Columns.Add("balance", typeof(decimal));
            ret.Columns.Add("payer_name");
            ret.Columns.Add("payer_account");
            ret.Columns.Add("payer_ifsc");
            ret.Columns.Add("mode");
            ret.Columns.Add("fund_account_id");

            // The result stays Ok even when items is an empty array; the table then has columns
            // but no rows.
            IntegrationRetObject retObje = new IntegrationRetObject(IntegrationReturnCode.Ok, "");
            
            foreach (dynamic element in res_json.items) {
                DataRow dr = ret.NewRow();
                dr["id"]= IntegrationConvert.ToString(element.id);
                dr["created_at"] = IntegrationConvert.ToString(element.created_at);
                dr["currency"] = IntegrationConvert.ToString(element.currency);

                dr["credit"] = IntegrationConvert.ToDouble(element.credit);
                dr["debit"] = IntegrationConvert.ToDouble(element.debit);
                dr["balance"] = IntegrationConvert.ToDouble(element.balance);
                // Payer details are filled only for bank_transfer sources and fund_account_id only
                // for payout sources. Any other entity, or a null source, leaves those columns as
                // DBNull.
                if (element.source != null)
                {
                    if (IntegrationConvert.ToString(element.source.entity) == "bank_transfer")
                    {
                        dr["payer_name"] = IntegrationConvert.ToString(element.source.payer_name);
                        dr["payer_account"] = IntegrationConvert.ToString(element.source.payer_account);
                        dr["payer_ifsc"] = IntegrationConvert.ToString(element.source.payer_ifsc);
                        dr["mode"] = IntegrationConvert.ToString(element.source.mode);
                    }else if (IntegrationConvert.ToString(element.source.entity) == "payout")
                    {
                        dr["fund_account_id"] = IntegrationConvert.ToString(element.source.fund_account_id);                   
                    }
                }
                ret.Rows.Add(dr);
            }

            // The table is passed back as JSON text rather than as a DataTable object.
            retObje.JsonDataTable = IntegrationConvert.DataTableToJSon(ret);
            return retObje;
        }
        #endregion
    }
}
