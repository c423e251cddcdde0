/*
 * Sends one payout request that carries the payout, contact and fund account details together, and
 * turns the reply into an IntegrationRetObject. PayoutComposite builds a nested JObject from the
 * three detail objects and posts it through postData. It then checks the reply for blank text,
 * text that won't parse, a failure_reason, or a rejected or cancelled status. Any of these gives
 * an Error result; otherwise it returns Success with the payout id.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using System.Net.Http;
using System.Net.Http.Headers;

namespace Integration
{
    public static partial class RazorPayIntegration
    {
        public static IntegrationRetObject PayoutComposite(ContactDetail contact_info, FundAccountDetail fund_info, PayoutDetail pay_info)
        {
            dynamic args = new JObject();
            args.account_number = pay_info.account_number;
            args.amount = pay_info.amount_in_paisa;
            args.currency = pay_info.currency;
            // The mode value is cast to PayoutMode through its hash code, and the enum member's
            // name is the string sent.
            args.mode = ((PayoutMode)pay_info.mode.GetHashCode()).ToString();
            // Underscores in the PayoutPurpose member name become spaces, so a name like a_b is
            // sent as "a b".
            args.purpose = ((PayoutPurpose)pay_info.purpose.GetHashCode()).ToString().Replace("_", " ");
            // Set to true on every call, whatever pay_info holds.
            args.queue_if_low_balance = true;
            args.reference_id = pay_info.reference_id;
            args.narration = pay_info.narration;

            args.contact = new JObject();
            args.contact.name = contact_info.name;
            args.contact.email = contact_info.email;
            args.contact.contact = contact_info.phone;
            args.contact.type = ((ContactType)contact_info.type.GetHashCode()).ToString();
            args.contact.reference_id = contact_info.reference_id;

            args.fund_account = new JObject();
            // Any account type other than bank_account takes the card branch, where account_no is
            // sent as the card number.
            if (fund_info.account_type == FundAccountType.bank_account)
            {
                args.fund_account.account_type = "bank_account";
                args.fund_account.bank_account = new JObject();
                args.fund_account.bank_account.name = fund_info.name;
                args.fund_account.bank_account.ifsc = fund_info.ifsc;
                args.fund_account.bank_account.account_number = fund_info.account_no;
            }
            else
            {
                args.fund_account.account_type = "card";
                args.fund_account.card = new JObject();
                args.fund_account.card.name = fund_info.name;
                args.fund_account.card.number = fund_info.account_no;
            }
            // Formatting.None serializes the request as compact JSON with no indentation.
            string data = args.ToString(Formatting.None);
            string ret = postData(url_type.PayoutCompositeAPI, data, "", "", "", "");

            if (string.IsNullOrWhiteSpace(ret))
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Blank Response from Razorpay Payout");

            var json_ret = IntegrationConvert.JsonToDynamicObject(ret);

            if (json_ret == null)
            {
                // When the reply can't be parsed, the raw reply text is both logged and put into
                // the error message.
                ABLogger.LogException(System.Reflection.MethodBase.GetCurrentMethod(), null, "Razorpay Payout Failure : " + ret, "");
                return new IntegrationRetObject(IntegrationReturnCode.Error, "unable to cast in response, Response is " + ret);
            }
            else if (string.IsNullOrWhiteSpace(IntegrationConvert.ToString(json_ret.failure_reason)) == false)
            {
                // A non-blank failure_reason makes the call an error, whatever the status says.
                ABLogger.LogException(System.Reflection.MethodBase.GetCurrentMethod(), null, "Razorpay Payout Failure : " + json_ret.failure_reason, "");
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Error: " + json_ret.failure_reason);
            }
            else
            {
                string status = IntegrationConvert.ToString(json_ret.status);
                // Only these two statuses count as failure; any other status, including an empty
                // one, falls through to Success.
                if (status == "rejected" || status == "cancelled")
                {
                    ABLogger.LogException(System.Reflection.MethodBase.GetCurrentMethod(), null, "Razorpay Payout Failure Status: " + json_ret.status, "");
                    return new IntegrationRetObject(IntegrationReturnCode.Error, "Error: Status: " + json_ret.status);
                }
                else
                {
                    // The Success result carries the id from the reply as its message.
                    IntegrationRetObject io = new IntegrationRetObject(IntegrationReturnCode.Success, IntegrationConvert.ToString(json_ret.id));
                    return io;
                }
            }
        }
    }
}
