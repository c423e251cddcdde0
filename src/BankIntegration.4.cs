/*
 * Builds compact JSON request bodies with Newtonsoft's dynamic JObject, posts each one through
 * postData to a relative path, and wraps the raw response text in an IntegrationRetObject. The
 * three methods share no state and can be called in any order. Each one sets the return code to Ok
 * with an empty message whatever text postData returns, so callers have to read the outcome from
 * JsonDataTable.
 */
using Newtonsoft.Json;
using System.Web;

using System.Net.Sockets;

namespace Integration
{
    public static partial class BankIntegration
    {
        #region ICICI
        public static partial class ICICI
        {
            #region Process

            #region Offer Instant OD

            public static partial class InstaOD
            {
                public static IntegrationRetObject OfferFetch(FetchOfferInput input)
                {
                    string ret_string = "";
                    dynamic request = new Newtonsoft.Json.Linq.JObject();
                    request.URN = input.urn;
                    request.mobileNo = input.mobile_no;
                    // With the OTP flag set to "N", transactionIdentifier and OTP are still sent,
                    // but as empty strings.
                    request.isOTPRequired = "N";
                    request.productCD = "BLG-OLP";
                    request.transactionIdentifier = "";
                    request.OTP = "";
                    // Formatting.None makes the body a single line with no indentation.
                    ret_string = request.ToString(Newtonsoft.Json.Formatting.None);
                    string trn_return = postData(ret_string, "AcctDiscover/OfferFetch");

                    // The response is not parsed here; it is stored as an unparsed string.
                    IntegrationRetObject _ret_obj = new IntegrationRetObject(IntegrationReturnCode.Ok, "");
                    _ret_obj.JsonDataTable = trn_return;
                    return _ret_obj;
                }

                public static IntegrationRetObject FetchOfferLink(string account_no)
                {
                    dynamic request = new Newtonsoft.Json.Linq.JObject();
                    request.account = account_no;
                    request.sourceFlag = "Y";
                    string ret_string = request.ToString(Newtonsoft.Json.Formatting.None);
                    // This request goes to the same "IMSL" path as GuestLogin, so only the body
                    // fields tell the two requests apart.
                    string trn_return = postData(ret_string, "IMSL");

                    IntegrationRetObject _ret_obj = new IntegrationRetObject(IntegrationReturnCode.Ok, "");
                    _ret_obj.JsonDataTable = trn_return;
                    return _ret_obj;
                }

                public static IntegrationRetObject GuestLogin(string user_id, string password, string customer_id, string customer_code)
                {
                    dynamic request = new Newtonsoft.Json.Linq.JObject();
                    request.UserId = user_id;
                    request.Password = password;
                    request.CustomerId = customer_id;
                    request.CustomerCode = customer_code;
                    string ret_string = request.ToString(Newtonsoft.Json.Formatting.None);
                    // Credentials go in the body as plain JSON fields, and the response is
                    // returned unread.
                    string trn_return = postData(ret_string, "IMSL");

                    IntegrationRetObject _ret_obj = new IntegrationRetObject(IntegrationReturnCode.Ok, "");
                    _ret_obj.JsonDataTable = trn_return;
                    return _ret_obj;
                }

            }

            #endregion

            #endregion
        }

        #endregion
    }
}
