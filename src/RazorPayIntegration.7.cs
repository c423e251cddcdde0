/*
 * Both methods request Razorpay terms-and-conditions data for an account through postData and
 * parse the reply into a dynamic object. Blank, unparsable or non-active replies become Error
 * results, and the last two are also logged. FetchTermCondition copies the terms, privacy and
 * agreement content plus the accepted flag into a detail object and returns it serialized.
 * RazorpayTermConditionAction succeeds only when the reply's accepted flag equals the value passed
 * in.
 */
using System;
using System.Reflection;
using Newtonsoft.Json.Linq;
using RestSharp;

namespace Integration {
    public static partial class RazorPayIntegration {
        public static IntegrationRetObject FetchTermCondition(string account_id) {
            JObject json = new JObject();
            string response_string = postData(url_type.FetchTermCondition, "", account_id, "", "", "");
            // A blank reply is rejected before parsing and is not logged, unlike the later
            // failures.
            if (string.IsNullOrWhiteSpace(response_string)) {
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Blank Response from Razorpay Fetch Term & Condition");
            }

            dynamic jr = IntegrationConvert.JsonToDynamicObject(response_string);
            if (jr == null) {
                ABLogger.LogException(MethodBase.GetCurrentMethod(), null, "Razorpay Fetch Term & Condition Failure : " + response_string);
                return new IntegrationRetObject(IntegrationReturnCode.Error, "unable to cast in response, Response is " + response_string);
            }

            // Only the exact status "active" lets the call continue; the blank and parse checks
            // must come first because jr.status is resolved at runtime on the parsed object.
            if (jr.status != "active") {
                ABLogger.LogException(MethodBase.GetCurrentMethod(), null, "Razorpay Term & Condition Action, Account not active");
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Razorpay Term & Condition Action, Account not active");
            }

            FetchTermConditionDetail r = new FetchTermConditionDetail();
            IntegrationRetObject retObj = new IntegrationRetObject(IntegrationReturnCode.Ok);
            // Each text field comes from a nested content member of its section: terms, privacy or
            // agreement.
            r.terms = jr.terms.content;
            r.privacy = jr.privacy.content;
            r.agreement = jr.agreement.content;
            r.accepted = jr.accepted;
            // Callers get the detail as a JSON string in JsonDataTable, not as a typed object.
            retObj.JsonDataTable = IntegrationConvert.ClassToJson(r);
            return retObj;
        }

        public static IntegrationRetObject RazorpayTermConditionAction(string account_id, bool accepted) {
            JObject json = new JObject();
            string response_string = postData(url_type.AcceptTermCondition, "", account_id, "", "", "");
            if (string.IsNullOrWhiteSpace(response_string)) {
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Blank Response from Razorpay Term & Condition Action");
            }

            dynamic jr = IntegrationConvert.JsonToDynamicObject(response_string);
            if (jr == null) {
                ABLogger.LogException(MethodBase.GetCurrentMethod(), null, "Razorpay Term & Condition Action Failure : " + response_string);
                return new IntegrationRetObject(IntegrationReturnCode.Error, "unable to cast in response, Response is " + response_string);
            }

            if (jr.status != "active") {
                ABLogger.LogException(MethodBase.GetCurrentMethod(), null, "Razorpay Term & Condition Action, Account not active");
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Razorpay Term & Condition Action, Account not active");
            }

            // A mismatch returns the same message as a parse failure, so callers cannot tell the
            // two apart by message alone.
            if (jr.accepted != accepted) {
                ABLogger.LogException(MethodBase.GetCurrentMethod(), null, "Razorpay Term & Condition Action Failure : " + response_string);
                return new IntegrationRetObject(IntegrationReturnCode.Error, "unable to cast in response, Response is " + response_string);
            }

            return new IntegrationRetObject(IntegrationReturnCode.Ok);
        }
    }
}
