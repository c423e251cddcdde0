/*
 * Builds a Razorpay payout request from a PayoutDetail, posts it as compact JSON through postData,
 * and turns the reply into an IntegrationRetObject. A blank reply, one that can't be parsed, a
 * non-empty failure_reason, or a rejected or cancelled status each return Error. Every other reply
 * returns Success with the payout id.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Linq;

namespace Integration
{
    public static partial class RazorPayIntegration
    {
        public static IntegrationRetObject Payout(PayoutDetail info)
        {
            dynamic data = new JObject();

            data.account_number = info.account_number;
            data.fund_account_id = info.fund_account_id;
            data.amount = info.amount_in_paisa;
            data.currency = info.currency;
            // The mode is cast from its hash code to PayoutMode, and the request carries that
            // member's name.
            data.mode = ((PayoutMode)info.mode.GetHashCode()).ToString();
            // Underscores in the PayoutPurpose name become spaces, so a member named A_B is sent
            // as "A B".
            data.purpose = ((PayoutPurpose)info.purpose.GetHashCode()).ToString().Replace("_", " ");
            // Razorpay queues the payout instead of failing it when the account balance is low.
            data.queue_if_low_balance = true;
            data.reference_id = info.reference_id;
            data.narration = info.narration;

            string json_data = data.ToString(Formatting.None);

            var output = postData(url_type.PayoutAPI, json_data);

            if (string.IsNullOrWhiteSpace(output))
            {
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Blank Response from Razorpay Payout");
            }

            dynamic Response = IntegrationConvert.JsonToDynamicObject(output);

            if (Response == null)
            {
                ABLogger.LogException(System.Reflection.MethodBase.GetCurrentMethod(), null, @"Razorpay Payout Failure : " + output);
                return new IntegrationRetObject(IntegrationReturnCode.Error, "unable to cast in response, Response is " + output);
            }

            // This check runs before the status check, so any failure reason gives an Error
            // whatever the status is.
            if (!string.IsNullOrWhiteSpace(IntegrationConvert.ToString(Response.failure_reason)))
            {
                ABLogger.LogException(System.Reflection.MethodBase.GetCurrentMethod(), null, @"Razorpay Payout Failure : " + Response.failure_reason, "");
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Error: " + Response.failure_reason);
            }

            string Status = IntegrationConvert.ToString(Response.status);

            // Any other status, even an empty one, falls through to Success.
            if (Status == "rejected" || Status == "cancelled")
            {
                ABLogger.LogException(System.Reflection.MethodBase.GetCurrentMethod(), null, @"Razorpay Payout Failure Status: " + Response.status, "");
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Error: Status: " + Response.status);
            }

            return new IntegrationRetObject(IntegrationReturnCode.Success, IntegrationConvert.ToString(Response.id));
        }
    }
}
