/*
 * Builds a payout-link request from a PayoutLinkDetail, posts it with postData and turns the reply
 * into an IntegrationRetObject. A blank reply, an unparseable reply, a non-blank failure_reason or
 * a status of rejected or cancelled each give an Error result. Any other reply gives Ok, carrying
 * the returned id.
 */
using System;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net.Mail;

namespace Integration
{
    public static partial class RazorPayIntegration
    {
        public static IntegrationRetObject PayoutLink(PayoutLinkDetail info)
        {
            dynamic postditems = new JObject();
            postditems.account_number = info.account_number;
            postditems.contact = new JObject();
            postditems.contact.name = info.contact.name;
            postditems.contact.email = info.contact.email;
            postditems.contact.contact = info.contact.phone;
            // The type's hash code is cast to ContactType, and that enum member's name is sent as
            // the contact type.
            postditems.contact.type = ((ContactType)info.contact.type.GetHashCode()).ToString();
            postditems.amount = info.amount_in_paisa;
            postditems.currency = info.currency;
            // The purpose's enum name has underscores turned into spaces, so a member named a_b is
            // sent as "a b".
            postditems.purpose = ((PayoutPurpose)info.purpose.GetHashCode()).ToString().Replace("_", " ");
            postditems.description = info.description;
            postditems.receipt = info.receipt_no;
            // SMS is requested only when a non-blank phone is given.
            if (!String.IsNullOrWhiteSpace(info.contact.phone))
            {
                postditems.send_sms = true;
            }
            else
            {
                postditems.send_sms = false;
            }
            // Email notification is requested only when a non-blank email is given.
            if (!String.IsNullOrWhiteSpace(info.contact.email))
            {
                postditems.send_email = true;
            }
            else
            {
                postditems.send_email = false;
            }
            // The JSON is sent compact, on one line.
            string data = postditems.ToString(Formatting.None);

            string s = postData(url_type.PayoutLink, data, "", "", "", "");
            if (string.IsNullOrWhiteSpace(s))
            {
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Blank Response from Razorpay Payout");
            }
            dynamic ret = IntegrationConvert.JsonToDynamicObject(s);
            if (ret == null)
            {
                ABLogger.LogException(MethodBase.GetCurrentMethod(), null, "Razorpay Payout Failure : " + s, "");
                return new IntegrationRetObject(IntegrationReturnCode.Error, "unable to cast in response, Response is " + s);
            }
            else if (string.IsNullOrWhiteSpace(IntegrationConvert.ToString(ret.failure_reason)) == false)
            {
                ABLogger.LogException(MethodBase.GetCurrentMethod(), null, "Razorpay Payout Failure : " + ret.failure_reason, "");
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Error: " + ret.failure_reason);
            }
            string status = IntegrationConvert.ToString(ret.status);
            // Only these two statuses count as failure, so any other status, even an unknown one,
            // reaches the Ok path.
            if ((status == "rejected") || (status == "cancelled"))
            {
                ABLogger.LogException(MethodBase.GetCurrentMethod(), null, "Razorpay Payout Failure Status: " + ret.status, "");
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Error: Status: " + ret.status);
            }
            // On success the message field holds the payout link id, not a text message.
            return new IntegrationRetObject(IntegrationReturnCode.Ok, IntegrationConvert.ToString(ret.id));
        }
    }
}
