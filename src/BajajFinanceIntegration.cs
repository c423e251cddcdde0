/*
 * Calls a lender's REST services through RestSharp. Each public call first gets an OAuth2
 * client-credentials bearer token using the credentials in IntegrationSetup. It then sends one API
 * request carrying that token and the subscription-key header, and maps the JSON reply into an
 * IntegrationRetObject. GetDORequest reads the DO details for a deal ID, and UploadInvoice posts
 * an FCAPOSBajajDocUploadInfo package; the data-contract classes mirror the JSON in both
 * directions, and GetURL picks each endpoint. No token is kept between calls, so every public call
 * makes two HTTP round trips, and every failure the code checks for comes back as an Error result.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.Serialization;
using System.Web;
using System.Web.Hosting;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.SessionState;
using RestSharp;

namespace Integration
{
    /// <summary>
    /// Has no fields of its own. The only shared state it touches is the process-wide
    /// ServicePointManager.SecurityProtocol, which GetAuthToken sets before any request is sent.
    /// </summary>
    public static class BajajFinanceIntegration
    {
        /// <summary>
        /// Picks which endpoint GetURL returns; the two API calls and the token call each use one
        /// value.
        /// </summary>
        public enum url_type { GetAuthToken, DORequest, UploadInvoice }

        /// <summary>
        /// The token URL is the same whatever IsProduction says, while the DO and upload URLs
        /// switch host on it. dealID and partner are used only for DORequest and are appended to
        /// the query as given, so dealID "D1" with partner "P1" ends in ?dealId=D1&amp;partner=P1.
        /// </summary>
        private static string GetURL(url_type urltype, bool IsProduction, string dealID = "", string partner = "")
        {
            switch (urltype)
            {
                case url_type.GetAuthToken:
                    return "https://login.microsoftonline.com/bajajfinance.in/oauth2/token";
                case url_type.DORequest:
                    if (IsProduction)
                        return "https://prodapitm.bajajfinserv.in/POSReinventDOVSWS/DODetails?dealId=" + dealID + "&partner=" + partner;
                    else
                        return "https://bfl-api-dev.azure-api.net/POSReinventDOWS/DODetails?dealId=" + dealID + "&partner=" + partner;
                case url_type.UploadInvoice:
                    if (IsProduction)
                        return "https://prodapitm.bajajfinserv.in/POSISDDocsUploadWS/SubmitDocument";
                    else
                        return "https://bfl-api-dev.azure-api.net/POSISDDocsUploadWS/SubmitDocument";
            }
            // Reached only for a value outside the three named cases, such as (url_type)5.
            return "";
        }

        #region Class Declaration
        /// <summary>
        /// client_id and client_secret go into the token request, ocp_apim_subs_key becomes the
        /// Ocp-Apim-Subscription-Key header of both API calls, and partner_code is used only in the
        /// DO query string.
        /// </summary>
        [DataContract]
        public class IntegrationSetup
        {
            [DataMember]
            public string client_id;
            [DataMember]
            public string client_secret;
            [DataMember]
            public string ocp_apim_subs_key;
            [DataMember]
            public string partner_code;
        }

        /// <summary>
        /// Reply envelope parsed by both public methods. ResponseCode "00" is the only value they
        /// treat as success, and on success DoDetails is turned back into JSON for the caller.
        /// </summary>
        [DataContract]
        public class FinanceApprovalMain
        {
            [DataMember(IsRequired = false)]
            public string ResponseCode;
            [DataMember(IsRequired = false)]
            public string ResponseMessage;
            [DataMember(IsRequired = false)]
            public FinanceApproval DoDetails;
        }

        /// <summary>
        /// Every member is optional, so a key missing from the reply leaves its default: 0 for the
        /// double fields and DUEDAY, null for the strings. Several money-like values, such as
        /// InvoiceAmount and TotalEMI, arrive as strings, and callers must parse them themselves.
        /// </summary>
        [DataContract]
        public class FinanceApproval
        {
            [DataMember(IsRequired = false)]
            public double NetLoanAmount;
            [DataMember(IsRequired = false)]
            public double OtherCharges;
            [DataMember(IsRequired = false)]
            public double SFDCLTV;
            [DataMember(IsRequired = false)]
            public double CoBrandCardCharges;
            [DataMember(IsRequired = false)]
            public double CustomerDownPayment;
            [DataMember(IsRequired = false)]
            public double Subvention;
            [DataMember(IsRequired = false)]
            public double MarginMoney;
            [DataMember(IsRequired = false)]
            public double NetDisbursement;
            [DataMember(IsRequired = false)]
            public double MFRSubvention;
            [DataMember(IsRequired = false)]
            public double BFLShare;
            [DataMember(IsRequired = false)]
            public double ProcessingFees;
            [DataMember(IsRequired = false)]
            public double SpecialCharges;
            [DataMember(IsRequired = false)]
            public double EMICardFee;
            [DataMember(IsRequired = false)]
            public double GrossLoanAmount;
            [DataMember(IsRequired = false)]
            public double EMICardLimit;
            [DataMember(IsRequired = false)]
            public string DONumber;
            [DataMember(IsRequired = false)]
            public string AdvanceEMI;
            [DataMember(IsRequired = false)]
            public string CreatedOn;
            [DataMember(IsRequired = false)]
            public string SchemeId;
            [DataMember(IsRequired = false)]
            public string Status;
            [DataMember(IsRequired = false)]
            public int DUEDAY;
            [DataMember(IsRequired = false)]
            public string CustomerName;
            [DataMember(IsRequired = false)]
            public string DealID;
            [DataMember(IsRequired = false)]
            public string CobrandCardLimit;
            [DataMember(IsRequired = false)]
            public string Tenure;
            [DataMember(IsRequired = false)]
            public string MAKE;
            [DataMember(IsRequired = false)]
            public string DealerCode;
            [DataMember(IsRequired = false)]
            public string CustomerPhoneNo;
            [DataMember(IsRequired = false)]
            public string DMEID;
            [DataMember(IsRequired = false)]
            public string SerialNo;
            [DataMember(IsRequired = false)]
            public string InvoiceAmount;
            [DataMember(IsRequired = false)]
            public string ParentID;
            [DataMember(IsRequired = false)]
            public string Field1;
            [DataMember(IsRequired = false)]
            public string Field2;
            [DataMember(IsRequired = false)]
            public string Field3;
            [DataMember(IsRequired = false)]
            public string Field4;
            [DataMember(IsRequired = false)]
            public string Field5;
            [DataMember(IsRequired = false)]
            public string Field6;
            [DataMember(IsRequired = false)]
            public string Field7;
            [DataMember(IsRequired = false)]
            public string Field8;
            [DataMember(IsRequired = false)]
            public string Field9;
            [DataMember(IsRequired = false)]
            public string Field10;
            [DataMember(IsRequired = false)]
            public string Field11;
            [DataMember(IsRequired = false)]
            public string Field12;
            [DataMember(IsRequired = false)]
            public string Field13;
            [DataMember(IsRequired = false)]
            public string Field14;
            [DataMember(IsRequired = false)]
            public string Field15;
            [DataMember(IsRequired = false)]
            public string VAN;
            [DataMember(IsRequired = false)]
            public string CustomerPAN;
            [DataMember(IsRequired = false)]
            public string PinCode;
            [DataMember(IsRequired = false)]
            public string CITY;
            [DataMember(IsRequired = false)]
            public string STATE;
            [DataMember(IsRequired = false)]
            public string customerGSTIN;
            [DataMember(IsRequired = false)]
            public string InvoiceExpiryDate;
            [DataMember(IsRequired = false)]
            public string assetCategory;
            [DataMember(IsRequired = false)]
            public string ManufacturerName;
            [DataMember(IsRequired = false)]
            public string DealerName;
            [DataMember(IsRequired = false)]
            public string CustomerFirstName;
            [DataMember(IsRequired = false)]
            public string CustomerMiddleName;
            [DataMember(IsRequired = false)]
            public string CustomerLastName;
            [DataMember(IsRequired = false)]
            public string CustomerEmailID;
            [DataMember(IsRequired = false)]
            public string AddressLine1;
            [DataMember(IsRequired = false)]
            public string AddressLine2;
            [DataMember(IsRequired = false)]
            public string AddressLine3;
            [DataMember(IsRequired = false)]
            public string Area;
            [DataMember(IsRequired = false)]
            public string Landmark;
            [DataMember(IsRequired = false)]
            public string CdLine;
            [DataMember(IsRequired = false)]
            public string AppliancesLine;
            [DataMember(IsRequired = false)]
            public string DigitalLine;
            [DataMember(IsRequired = false)]
            public string AddOnCardRequested;
            [DataMember(IsRequired = false)]
            public string AddOnCardCharges;
            [DataMember(IsRequired = false)]
            public string InstaCardActivationFees;
            [DataMember(IsRequired = false)]
            public string ModelNo;
            [DataMember(IsRequired = false)]
            public string ImpsCharges;
            [DataMember(IsRequired = false)]
            public string NetTenure;
            [DataMember(IsRequired = false)]
            public string SubventionPercentage;
            [DataMember(IsRequired = false)]
            public string TotalGSTOnDBD;
            [DataMember(IsRequired = false)]
            public string RiskPoolAmount;
            [DataMember(IsRequired = false)]
            public string TotalDeductions;
            [DataMember(IsRequired = false)]
            public string ProductEMI;
            [DataMember(IsRequired = false)]
            public string TotalEMI;
            [DataMember(IsRequired = false)]
            public string PromoPayableByBFLPrcent;
            [DataMember(IsRequired = false)]
            public string PromoPayableByRetailerPrcent;
            [DataMember(IsRequired = false)]
            public string PromoPayableByManufacturerPrcent;
            [DataMember(IsRequired = false)]
            public string PromoPayableByBFLValue;
            [DataMember(IsRequired = false)]
            public string PromoPayableByRetailerValue;
            [DataMember(IsRequired = false)]
            public string PromoPayableByManufacturerValue;
            [DataMember(IsRequired = false)]
            public string TotalPromoValue;
            [DataMember(IsRequired = false)]
            public string UpfrontInterest;
            [DataMember(IsRequired = false)]
            public string ServiceCharge;
            [DataMember(IsRequired = false)]
            public string TotalPromoPrcent;
            [DataMember(IsRequired = false)]
            public string TenderTypeID;
        }

        /// <summary>
        /// Request body for UploadInvoice. The whole object is turned into JSON by ClassToJson and
        /// posted as the body, with files carrying the attached documents.
        /// </summary>
        [DataContract]
        public class FCAPOSBajajDocUploadInfo
        {
            [DataMember]
            public string id;
            [DataMember]
            public List<FCAPOSBajajDocUploadFileInfo> files;
            [DataMember]
            public string opportunityName;
            [DataMember]
            public string invoiceNumber;
            [DataMember]
            public string invoiceDate;
            [DataMember]
            public string txt1;
            [DataMember]
            public string txt2;
            [DataMember]
            public string txt3;
            [DataMember]
            public double product_Invoice_Amount;
            [DataMember]
            public string customer_Address;
            [DataMember]
            public string imei_Serial_No;
            [DataMember]
            public string customer_Name;
            [DataMember]
            public string dealer_Name;
            [DataMember]
            public string model_Details;

            /// <summary>
            /// Starts files as an empty list, so callers can Add documents without a null check.
            /// </summary>
            public FCAPOSBajajDocUploadInfo()
            {
                files = new List<FCAPOSBajajDocUploadFileInfo>();
            }
        }

        /// <summary>
        /// One entry of the files list. All four fields are strings and are passed through as the
        /// caller set them.
        /// </summary>
        [DataContract]
        public class FCAPOSBajajDocUploadFileInfo
        {
            [DataMember]
            public string name;
            [DataMember]
            public string fileType;
            [DataMember]
            public string body;
            [DataMember]
            public string docType;
        }
        #endregion

        #region Supporting Functions
        /// <summary>
        /// On success, returns an Ok result whose JsonDataTable holds the bare access_token string,
        /// not a table; both public methods read the token from there. The checks run in order:
        /// blank body, body that is not JSON, then no usable access_token. Each failure gives an
        /// Error, and the last two also log the raw reply.
        /// </summary>
        private static IntegrationRetObject GetAuthToken(IntegrationSetup setup)
        {
            // The token URL ignores IsProduction, so the true passed here has no effect on the
            // result.
            var targeturl = GetURL(url_type.GetAuthToken, true);
            // This setting is process-wide. It is made before any client is built, so the
            // handshakes of this request and of the API request that follows it use TLS 1.2; the
            // two API methods do not set it themselves.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            var client = new RestClient(targeturl);
            client.Timeout = -1;
            var request = new RestRequest(Method.POST);
            // Matches the host part of the token URL returned by GetURL.
            request.AddHeader("Host", "login.microsoftonline.com");

            // With POST, RestSharp sends these as url-encoded form fields, with their own
            // Content-Type and length; the resource value selects the audience the issued token is
            // valid for.
            request.AddParameter("grant_type", "client_credentials");
            request.AddParameter("client_id", setup.client_id);
            request.AddParameter("client_secret", setup.client_secret);
            request.AddParameter("resource", "https://management.azure.com");

            IRestResponse response = client.Execute(request);
            string ret = response.Content;

            // An empty or whitespace body stops here before any parse, so the JSON helpers never
            // see blank input.
            if (string.IsNullOrWhiteSpace(ret))
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Blank Response from BajajFin : GetOTPForSignup: " + ret);

            // A null result means the body could not be read as JSON, for example an HTML error
            // page.
            var jsonret = IntegrationConvert.JsonToDynamicObject(ret);
            if (jsonret == null)
            {
                ABLogger.LogException(MethodBase.GetCurrentMethod(), null, "Bajaj Fin Signup Generate OTP Failure : " + ret, "BajajFin");
                return new IntegrationRetObject(IntegrationReturnCode.Error, "unable to cast in response, Response is " + ret);
            }
            // A reply without usable access_token text ends up in the next check, whose logged and
            // returned message carries the full reply for diagnosis.
            var authToken = IntegrationConvert.ToString(jsonret.access_token);
            if (string.IsNullOrWhiteSpace(authToken))
            {
                ABLogger.LogException(MethodBase.GetCurrentMethod(), null, "Bajaj Fin access_token Failure : " + ret, "BajajFin");
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Error: " + ret);
            }
            // Message stays empty on success; callers tell success from failure by ReturnCode
            // alone.
            var retval = new IntegrationRetObject(IntegrationReturnCode.Ok, "");
            retval.JsonDataTable = authToken;

            return retval;
        }

        #endregion

        /// <summary>
        /// Gets a token, then sends a GET with both auth headers. On success it reuses the token
        /// result object and overwrites JsonDataTable, so the caller gets the DO JSON, not the
        /// token. A reply of {"ResponseCode":"00",...} gives Ok with DoDetails as JSON, while
        /// {"ResponseCode":"01","ResponseMessage":"x"} gives Error with message "x".
        /// </summary>
        public static IntegrationRetObject GetDORequest(IntegrationSetup setup, string deal_id)
        {
            //generate Token
            var authTokenData = GetAuthToken(setup);
            // A failed token step is passed back unchanged, so the caller sees that step's own
            // message.
            if (authTokenData.ReturnCode != IntegrationReturnCode.Ok) return authTokenData;
            var authToken = authTokenData.JsonDataTable;

            // Always builds the production DO URL, because true is passed for IsProduction;
            // deal_id and partner_code end up in the query string.
            var targeturl = GetURL(url_type.DORequest, true, deal_id, setup.partner_code);
            var client = new RestClient(targeturl);
            client.Timeout = -1;
            var request = new RestRequest(Method.GET);
            // The bearer token and the subscription key travel as separate headers on every API
            // call.
            request.AddHeader("Authorization", "Bearer " + authToken);
            request.AddHeader("Ocp-Apim-Subscription-Key", setup.ocp_apim_subs_key);
            IRestResponse response = client.Execute(request);

            string ret = response.Content;
            if (string.IsNullOrWhiteSpace(ret))
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Blank Response from BajajFin : GetDORequest");

            // The as cast yields null both when parsing fails and when the helper returns some
            // other type, so one check covers both cases.
            var jsonret = IntegrationConvert.JsonToClass(typeof(FinanceApprovalMain), ret) as FinanceApprovalMain;
            if (jsonret == null)
            {
                ABLogger.LogException(MethodBase.GetCurrentMethod(), null, "Bajaj Fin GetDORequest Unable to cast response : " + ret, "BajajFin");
                return new IntegrationRetObject(IntegrationReturnCode.Error, "unable to cast in response, Response is " + ret);
            }
            // ToString makes a missing code compare as a non-match instead of failing. Only
            // exactly "00" succeeds, so "0" or "000" fall through to the error branch.
            if (IntegrationConvert.ToString(jsonret.ResponseCode) == "00")
            {
                // The ReturnCode and Message are reset explicitly even though the token step
                // already left them Ok and empty, so the success result does not depend on what
                // GetAuthToken put there.
                authTokenData.JsonDataTable = IntegrationConvert.ClassToJson(jsonret.DoDetails);
                authTokenData.Message = "";
                authTokenData.ReturnCode = IntegrationReturnCode.Ok;
                return authTokenData;
            }
            else
                return new IntegrationRetObject(IntegrationReturnCode.Error, IntegrationConvert.ToString(jsonret.ResponseMessage));
        }
        /// <summary>
        /// Same token-then-request shape as GetDORequest, but it POSTs info as JSON to the upload
        /// endpoint. The reply is read with the same FinanceApprovalMain envelope and the same "00"
        /// rule, and on success the caller gets DoDetails as JSON.
        /// </summary>
        public static IntegrationRetObject UploadInvoice(IntegrationSetup setup, FCAPOSBajajDocUploadInfo info)
        {
            //generate Token
            var authTokenData = GetAuthToken(setup);
            // Token failures are returned as they are, before any upload is attempted.
            if (authTokenData.ReturnCode != IntegrationReturnCode.Ok) return authTokenData;
            var authToken = authTokenData.JsonDataTable;
            if (string.IsNullOrWhiteSpace(authToken))
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Blank Token: ");
            // Logs only that a token arrived; the token value is not written.
            ABLogger.LogInfo(MethodBase.GetCurrentMethod(), "Token : received", "BajajFin");

            // Like the DO call, the upload always targets the production host, because true is
            // passed.
            var targeturl = GetURL(url_type.UploadInvoice, true);
            var client = new RestClient(targeturl);
            client.Timeout = -1;
            var request = new RestRequest(Method.POST);
            request.AddHeader("Authorization", "Bearer " + authToken);
            request.AddHeader("Ocp-Apim-Subscription-Key", setup.ocp_apim_subs_key);
            // Declares the body as JSON, matching the content type given to AddParameter below.
            request.AddHeader("Content-Type", "application/json");
            string json = IntegrationConvert.ClassToJson(info);
            // The full body, including every file's body string, is written to the log, so log
            // entries grow with the size of the attachments.
            ABLogger.LogInfo(MethodBase.GetCurrentMethod(), "Body : " + json, "BajajFin");

            // With ParameterType.RequestBody, RestSharp sends json as the raw request body and
            // uses the parameter name as its content type, instead of building form fields as it
            // does in GetAuthToken.
            request.AddParameter("application/json", json, ParameterType.RequestBody);

            IRestResponse response = client.Execute(request);
            string ret = response.Content;
            if (string.IsNullOrWhiteSpace(ret))
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Blank Response from BajajFin : UploadInvoice");

            // The upload reply is read into the same envelope as the DO reply, so the same three
            // outcomes apply: blank, unparseable, or coded.
            var jsonret = IntegrationConvert.JsonToClass(typeof(FinanceApprovalMain), ret) as FinanceApprovalMain;
            if (jsonret == null)
            {
                ABLogger.LogException(MethodBase.GetCurrentMethod(), null, "Bajaj Fin UploadInvoice Unable to cast response : " + ret, "BajajFin");
                return new IntegrationRetObject(IntegrationReturnCode.Error, "unable to cast in response, Response is " + ret);
            }
            // Success again needs exactly "00". The JsonDataTable returned is the JSON of whatever
            // DoDetails the upload reply carried, which may be empty when the reply has none.
            if (IntegrationConvert.ToString(jsonret.ResponseCode) == "00")
            {
                authTokenData.JsonDataTable = IntegrationConvert.ClassToJson(jsonret.DoDetails);
                authTokenData.Message = "";
                authTokenData.ReturnCode = IntegrationReturnCode.Ok;
                return authTokenData;
            }
            else
                return new IntegrationRetObject(IntegrationReturnCode.Error, IntegrationConvert.ToString(jsonret.ResponseMessage));
        }
    }
}
