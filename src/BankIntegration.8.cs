/*
 * Holds the SBI bank API pieces: the urltype choice, data contracts for a payment request and its
 * reply, and postData, which sends a JSON body to an endpoint. GetURL turns a urltype into a full
 * address by appending a relative path to BaseURL, and postData calls it before posting. postData
 * takes the body as an already serialized string, posts it with RestSharp, parses the reply into a
 * dynamic object and maps it to an IntegrationRetObject. Only a parsed reply whose status is
 * SUCCESS yields Ok, with the raw reply kept in JsonDataTable; every other outcome yields Error
 * with a message.
 */
using System;
using System.Runtime.Serialization;
using RestSharp;

namespace Integration
{
     public static partial class BankIntegration
    {
        #region "SBI"
        public static partial class SBI
        {

          

            /// <summary>
            /// Selects the relative path that GetURL appends to BaseURL.
            /// </summary>
            public enum urltype
            {
                Payment,
                OTP,
            }



            /// <summary>
            /// Only fields marked DataMember take part in data contract serialization, and each
            /// keeps its field name, casing included, as its member name.
            /// </summary>
            [DataContract]
            public class PaymentTransactionRequest
            {
                [DataMember]
                public string aggregator_id;
                [DataMember]
                public string payment_Type;
                [DataMember]
                public string debit_Account_Number;
                /// <summary>
                /// The amount is text, so it goes out in whatever format the caller writes into it.
                /// </summary>
                [DataMember]
                public string credit_Amount;
                [DataMember]
                public string remarks;
                [DataMember]
                public string req_Refno;
                [DataMember]
                public string aPI_Req_RefNo;
                [DataMember]
                public string OTP_Refno;
                [DataMember]
                public string corp_otp_refno;
                [DataMember]
                public string otp;
                [DataMember]
                public string corp_otp_mobile;
                [DataMember]
                public string creditMap;
                /// <summary>
                /// otp_enabled is the only field of this request that is not a string.
                /// </summary>
                [DataMember]
                public bool otp_enabled;
                [DataMember]
                public string payment_Date;
                [DataMember]
                public string schedule_status;
                [DataMember]
                public string instruction_priority;
                [DataMember]
                public string gstin;
                [DataMember]
                public string credit_Account_Number;
                [DataMember]
                public string IFSC;
                [DataMember]
                public string purpose_Code;
                [DataMember]
                public string other_Purpose_Code;
                [DataMember]
                public string mmid;
                [DataMember]
                public string beneficiary_Mobile;
                [DataMember]
                public string beneficiary_Name;
            }



            [DataContract]
            public class PaymentTransactionRequestResponse
            {
                [DataMember]
                public string req_resno;
                [DataMember]
                public string message;
                /// <summary>
                /// status_Code is read as a number, while status carries the SUCCESS text that
                /// postData checks.
                /// </summary>
                [DataMember]
                public double status_Code;
                [DataMember]
                public string status;
                [DataMember]
                public string data;
                [DataMember]
                public string api_res_refno;
                [DataMember]
                public string api_req_refno;
            }


            /// <summary>
            /// Every endpoint address is built by appending a relative path to this value; it is
            /// static but not readonly, so it can be reassigned at run time.
            /// </summary>
            private static string BaseURL = "https://apihub.yonobussiness.sbi/apisandbox/apis/";

            /// <summary>
            /// For example, urltype.OTP gives BaseURL followed by payments/otp; a value outside the
            /// two cases gives an empty string rather than throwing.
            /// </summary>
            private static string GetURL(urltype ApiName)
            {
                switch (ApiName)
                {
                    case urltype.Payment:
                        return BaseURL + "payments/fundsTransfer";
                    case urltype.OTP:
                        return BaseURL + "payments/otp";
                    default:
                        return "";
                }
            }


            /// <summary>
            /// Posts an already serialized JSON string and reports success only when the reply's
            /// status is SUCCESS.
            /// </summary>
            private static IntegrationRetObject postData(string dataString, urltype ApiName)
            {
                string URL = GetURL(ApiName);
                try
                {
                    var client = new RestClient(URL);
                    // A timeout of -1 sets no client-side limit, so the call waits until the
                    // server answers or the connection fails.
                    client.Timeout = -1;
                    var request = new RestRequest(Method.POST);
                    request.AddHeader("Accept", "application/json");
                    request.AddHeader("content-type", "application/json");
                    // The string is sent unchanged as the raw request body with a JSON content
                    // type.
                    request.AddParameter("application/json", dataString, ParameterType.RequestBody);
                    // HTTP error status codes do not throw here; whatever body comes back goes on
                    // to the parser below.
                    IRestResponse response = client.Execute(request);

                    // The null check that follows handles a body that does not parse into an
                    // object, and it puts the raw content into the error text.
                    dynamic responseData = IntegrationConvert.JsonToDynamicObject(response.Content);
                    if (responseData == null)
                        return new IntegrationRetObject(IntegrationReturnCode.Error, "unable to cast in response, Response is " + response.Content);

                    // A reply whose status is not SUCCESS counts as failure even if it parsed, and
                    // its errors member, or else its message, goes into the message.
                    if (IntegrationConvert.ToString(responseData.status) != "SUCCESS")
                    {
                        return new IntegrationRetObject(IntegrationReturnCode.Error, "Error: " + (responseData.errors ?? responseData.message));
                    }
                    else
                    {
                        IntegrationRetObject varReturn = new IntegrationRetObject(IntegrationReturnCode.Ok, "");
                        // On success callers read the bank's reply from JsonDataTable.
                        varReturn.JsonDataTable = response.Content;
                        return varReturn;
                    }

                }
                catch (Exception ex)
                {
                    // Any exception raised while sending or reading the reply becomes an Error
                    // result that carries only the exception message.
                    return new IntegrationRetObject(IntegrationReturnCode.Error, ex.Message);
                }
            }


        }
        #endregion

    }
}
