/*
 * Runs a lender's point-of-sale REST workflow, authenticating with client credentials and then
 * either fetching a delivery-order record or uploading an invoice file and pushing its invoice
 * details. Each public entry point first gets a fresh bearer token from GetAuthToken, then sends
 * JSON through RestSharp to an address that GetURL picks from the production or UAT set. Every
 * outcome, success or failure, comes back as an IntegrationRetObject. On success the payload
 * string sits in JsonDataTable. No state is kept between calls apart from the process-wide
 * ServicePointManager settings each request writes.
 */
using System;
using System.Net;
using RestSharp;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Web;
using System.Security.Cryptography;
using System.Linq;
using System.Security.Cryptography.Pkcs;
using System.Reflection;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using Newtonsoft.Json;

namespace Integration
{
    /// <summary>
    /// Stateless container: every public call repeats authentication, so no token is cached or
    /// reused across calls.
    /// </summary>
    public static class HDBFinanceIntegration
    {
        #region Setup
        /// <summary>
        /// Caller-supplied configuration. The first three fields go into the authentication body
        /// and headers, and is_production chooses the endpoint set.
        /// </summary>
        [DataContract]
        public class IntegrationSetup
        {
            [DataMember]
            public string client_identifier;
            [DataMember]
            public string client_secret;
            [DataMember]
            public string institutaion_name;
            /// <summary>
            /// True sends every request to the production hosts, false to the UAT hosts; GetURL is
            /// the only place this is read.
            /// </summary>
            [DataMember]
            public bool is_production;
        }

        /// <summary>
        /// Names the four remote operations; GetURL maps each to an address.
        /// </summary>
        public enum url_type
        {
            GetAuthToken,
            DORequest,
            UploadInvoiceImage,
            UploadInvoicePush
        }
        /// <summary>
        /// Returns the production or UAT address for the operation by a plain switch. The result
        /// depends only on urltype and IsProduction.
        /// </summary>
        private static string GetURL(url_type urltype, bool IsProduction, string dealID = "", string partner = "")
        {
            switch (urltype)
            {
                case url_type.GetAuthToken:
                    return IsProduction ? "https://api.lender.example/uam-hdb/authenticate-client" : "https://uat.lender.example/uam-api/authenticate-client";
                case url_type.DORequest:
                    return IsProduction ? "https://api.lender.example/gonogo/do-validation/pos/get-do-info" : "https://uat.lender.example/gonogo-api/do-validation/pos/get-do-info";
                case url_type.UploadInvoiceImage:
                    return IsProduction ? "https://api.lender.example/smart-interface/image-service/file-service" : "https://uat.lender.example/smart-interface/100/file-service";
                case url_type.UploadInvoicePush:
                    return IsProduction ? "https://api.lender.example/hubx/invoice-push" : "https://uat.lender.example/hubx/invoice-push";
                // Reached only for a value outside the four named members, such as an integer cast
                // to url_type. An empty base address then makes the request fail, and the callers'
                // catch blocks turn that into an Error result.
                default:
                    return "";
            }
        }

        #endregion

        /// <summary>
        /// Posts the setup credentials and returns the access token in JsonDataTable with code Ok.
        /// Every failure path returns code Error instead, so callers need to check ReturnCode
        /// before reading the token.
        /// </summary>
        private static IntegrationRetObject GetAuthToken(IntegrationSetup setup)
        {
            try
            {
                RestClient client = new RestClient(GetURL(url_type.GetAuthToken, setup.is_production));
                // With RestSharp a timeout of -1 means an unlimited wait, so the call returns only
                // when the server answers or the connection fails.
                client.Timeout = -1;

                RestRequest request = new RestRequest(Method.POST);

                // These are static ServicePointManager settings, so forcing TLS 1.2 here affects
                // every later HTTP connection in the process, not just this client.
                ServicePointManager.Expect100Continue = true;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                request.AddHeader("Content-Type", "application/json");
                // The three setup fields become sClientIdentifier, sClientSecret and
                // sInstitutionName, inserted into the JSON text exactly as given.
                string body = "{\"sClientIdentifier\":\"" + setup.client_identifier + "\",\"sClientSecret\":\"" + setup.client_secret + "\",\"sInstitutionName\":\"" + setup.institutaion_name + "\"}";
                request.AddParameter("application/json", body, ParameterType.RequestBody);
                IRestResponse response = client.Execute(request);
                string result = response.Content;
                // An empty or whitespace body is rejected before parsing. This also covers a
                // failed connection, where RestSharp leaves Content empty.
                if (string.IsNullOrWhiteSpace(result))
                {
                    return new IntegrationRetObject(IntegrationReturnCode.Error, "Blank Response from HDB Finance : GetAuthToken: " + result);
                }

                dynamic dResult = IntegrationConvert.JsonToDynamicObject(result);

                if (dResult == null)
                {
                    ABLogger.LogException(MethodBase.GetCurrentMethod(), null, "HDB Fin Signup Generate OTP Failure : " + result, "HDBFin");
                    return new IntegrationRetObject(IntegrationReturnCode.Error, "unable to cast in response, Response is " + result);
                }

                string accessToken = "";
                // Success needs oStatus present with iStatus 200. The token is then read from
                // oBody.payLoad.oauthToken.access_token, and a missing member along that path
                // throws and is handled by the catch below.
                if (dResult.oStatus != null && dResult.oStatus.iStatus == 200)
                {
                    accessToken = IntegrationConvert.ToString(dResult.oBody.payLoad.oauthToken.access_token);
                }
                else
                {
                    return new IntegrationRetObject(IntegrationReturnCode.Error, result);
                }

                // A 200 status can still carry an empty token. That case is logged and reported as
                // an error, so Ok always means a non-blank token.
                if (string.IsNullOrWhiteSpace(accessToken))
                {
                    ABLogger.LogException(MethodBase.GetCurrentMethod(), null, "HDB Fin access_token Failure : " + result, "HDBFin");
                    return new IntegrationRetObject(IntegrationReturnCode.Error, "Error: " + result);
                }

                // JsonDataTable carries the raw token string here rather than JSON, and the
                // message is left empty.
                IntegrationRetObject goTranToken = new IntegrationRetObject(IntegrationReturnCode.Ok, "");
                goTranToken.JsonDataTable = accessToken;
                return goTranToken;
            }
            catch (Exception e)
            {
                // Any exception, including a runtime binder error from the dynamic member access
                // above, is logged and converted into an Error result rather than rethrown.
                ABLogger.LogException(MethodBase.GetCurrentMethod(), null, "HDB Fin access_token Failure : " + e.Message, "HDBFin");
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Error: " + e.Message);
            }
        }
        #region DO Request
        /// <summary>
        /// Shape of the hdbResponse object returned by the delivery-order lookup. JsonToClass fills
        /// it by DataMember name, so each field name must match the JSON key exactly. Several
        /// s-prefixed fields are double or int, so their JSON values must be numeric.
        /// </summary>
        [DataContract]
        public class RequestResponse
        {
            [DataMember]
            public string sRefID;
            [DataMember]
            public string sMopID;
            [DataMember]
            public string sDoNumber;
            [DataMember]
            public string sCustomerName;
            [DataMember]
            public string sResiAddress1;
            [DataMember]
            public string sResiAddress2;
            [DataMember]
            public string sResiAddress3;
            [DataMember]
            public string sBrand;
            [DataMember]
            public string sAssetCategory;
            [DataMember]
            public string sAssetQuantity;
            [DataMember]
            public string sProductType;
            [DataMember]
            public double sCostOfProduct;
            [DataMember]
            public double sNetLoanAmount;
            [DataMember]
            public double sProcessingFee;
            [DataMember]
            public string sDOStatus;
            [DataMember]
            public string sCreatedDate;
            [DataMember]
            public string sDealID;
            [DataMember]
            public string sSchemeName;
            [DataMember]
            public string sProduct;
            [DataMember]
            public string sTenure;
            [DataMember]
            public string sEmailId;
            [DataMember]
            public string sMobileNo;
            [DataMember]
            public string sDealerCode;
            [DataMember]
            public double sCustomerDownPayment;
            [DataMember]
            public double sSubvention;
            [DataMember]
            public double sMFRSubvention;
            [DataMember]
            public double sOtherCharges;
            [DataMember]
            public double sNetDisbursement;
            [DataMember]
            public double sMarginMoney;
            [DataMember]
            public double sGrossLoanAmount;
            [DataMember]
            public double sAdvanceEMI;
            [DataMember]
            public double sDbdPercentage;
            [DataMember]
            public int sNumAdvTenure;
            [DataMember]
            public string sLandmark;
            [DataMember]
            public string sCity;
            [DataMember]
            public string sState;
            [DataMember]
            public string sPincode;
            [DataMember]
            public string sHouseNo;
            [DataMember]
            public string sFloorNo;
            [DataMember]
            public string sWingNo;
            [DataMember]
            public string sBuildingname;
            [DataMember]
            public string sSocietyName;
            [DataMember]
            public string sPlotNo;
            [DataMember]
            public string sStreet;
            [DataMember]
            public string sSector;
            [DataMember]
            public string sArea;
            [DataMember]
            public string sGuid;
            [DataMember]
            public string sImeiNumber;
            [DataMember]
            public string sFiller1;
            [DataMember]
            public string sFiller2;
            [DataMember]
            public string sFiller3;
            [DataMember]
            public string sFiller4;
            [DataMember]
            public string sFiller5;
            [DataMember]
            public string sFiller6;
            [DataMember]
            public string sFiller7;

        }

        /// <summary>
        /// Authenticates and then looks up one delivery order by deal_id, returning it as JSON in
        /// JsonDataTable. The flow is token, then lookup request, status check, and finally typed
        /// deserialization and re-serialization.
        /// </summary>
        public static IntegrationRetObject GetDORequest(IntegrationSetup setup, string deal_id)
        {
            try
            {
                // An authentication failure is passed straight back, keeping its original message
                // and code.
                IntegrationRetObject tokenRet = GetAuthToken(setup);
                if (tokenRet.ReturnCode != IntegrationReturnCode.Ok)
                {
                    return tokenRet;
                }

                string token = tokenRet.JsonDataTable;

                RestClient client = new RestClient(GetURL(url_type.DORequest, setup.is_production, deal_id, setup.client_identifier));
                client.Timeout = -1;

                RestRequest request = new RestRequest(Method.POST);

                ServicePointManager.Expect100Continue = true;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                // The same token is sent twice, as a bearer Authorization header and as the sToken
                // header. The remaining headers are fixed values that do not depend on setup.
                request.AddHeader("Authorization", "Bearer " + token);
                request.AddHeader("sToken", token);
                request.AddHeader("sApplication", "GONOGO");
                request.AddHeader("sInstitutionName", "HDBFS");
                request.AddHeader("sSourceSystem", "POS");
                request.AddHeader("sProduct", "DPL");
                request.AddHeader("sVersion", "V2");

                // deal_id is sent as headerId, and secureKey is always the literal "0".
                string body = "{\"headerId\":\"" + deal_id + "\",\"secureKey\":\"0\"}";
                request.AddParameter("application/json", body, ParameterType.RequestBody);

                IRestResponse response = client.Execute(request);
                string result = response.Content;
                if (string.IsNullOrWhiteSpace(result))
                {
                    return new IntegrationRetObject(IntegrationReturnCode.Error, "Blank Response from HDBFin : GetDORequest DONNo: " + deal_id);
                }

                dynamic dResult = IntegrationConvert.JsonToDynamicObject(result);

                if (dResult == null)
                {
                    ABLogger.LogException(MethodBase.GetCurrentMethod(), null, "HDB Fin Get DO Request : " + result, "HDBFin");
                    return new IntegrationRetObject(IntegrationReturnCode.Error, "unable to cast in response, Response is " + result);
                }

                // This endpoint reports its status in a top-level statusCode. Anything other than
                // 200 returns the raw response text as the error message.
                if (dResult.statusCode != 200)
                {
                    return new IntegrationRetObject(IntegrationReturnCode.Error, result);
                }

                // hdbResponse is turned back into a JSON string and deserialized into
                // RequestResponse. A response that does not fit the class yields null, which is
                // handled next.
                var doRequest = IntegrationConvert.JsonToClass(typeof(RequestResponse), IntegrationConvert.ToString(dResult.hdbResponse)) as RequestResponse;

                if (doRequest == null)
                {
                    ABLogger.LogException(MethodBase.GetCurrentMethod(), null, "HDB Fin GetDORequest Unable to cast response : " + result, "HDBFin");
                    return new IntegrationRetObject(IntegrationReturnCode.Error, "unable to cast in response, Response is " + result);
                }

                // The token result object is reused as the return value. Its JsonDataTable is
                // overwritten with the order JSON, so the token itself is not returned to the
                // caller.
                tokenRet.JsonDataTable = IntegrationConvert.ClassToJson(doRequest);
                tokenRet.Message = "";
                tokenRet.ReturnCode = IntegrationReturnCode.Ok;

                return tokenRet;
            }
            catch (Exception e)
            {
                // Exceptions here are returned with only their message and are not logged, unlike
                // in GetAuthToken.
                return new IntegrationRetObject(IntegrationReturnCode.Error, e.Message);
            }
        }
        #endregion
        /// <summary>
        /// Input for the invoice upload. do_no serves as the reference id in both requests.
        /// file_data and file_name go into the image upload, and the remaining fields go into the
        /// invoice push.
        /// </summary>
        [DataContract]
        public class UploadInvoiceImageInfo
        {
            [DataMember]
            public string do_no;
            [DataMember]
            public string product;
            [DataMember]
            public string file_name;
            [DataMember]
            public string file_data;
            [DataMember]
            public string dealer_name;
            [DataMember]
            public string invoice_no;
            [DataMember]
            public string invoice_date;
            [DataMember]
            public string dealer_id;
            [DataMember]
            public string serial_imei_no;
            [DataMember]
            public string barcode_no;
        }
        /// <summary>
        /// Second stage of UploadInvoiceImage. It sends the invoice details together with the file
        /// location returned by the image upload, reusing the same token, and returns the
        /// acknowledgement id in JsonDataTable.
        /// </summary>
        private static IntegrationRetObject UploadInvoicePush(IntegrationSetup setup, UploadInvoiceImageInfo info, string path, string token)
        {
            ABLogger.LogInfo(MethodBase.GetCurrentMethod(), "Step 4 : UploadInvoicePush path " + path, "HDBFin");
            try
            {
                RestClient client = new RestClient(GetURL(url_type.UploadInvoicePush, setup.is_production));
                //Info: Production URL, or UAT when setup.is_production is false
                client.Timeout = -1;

                RestRequest request = new RestRequest(Method.POST);

                ServicePointManager.Expect100Continue = true;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                // do_no is sent as both sApplicationId and sApplication, and the login headers are
                // sent empty.
                request.AddHeader("Content-Type", "application/json");
                request.AddHeader("sLoginId", "");
                request.AddHeader("sPassword", "");
                request.AddHeader("sInstituteName", setup.institutaion_name);
                request.AddHeader("sApplicationId", info.do_no);
                request.AddHeader("sProduct", info.product);
                request.AddHeader("sApplication", info.do_no);
                request.AddHeader("Authorization", "Bearer " + token);

                // sInvoiceType, sShippingAddress and sInvoiceCategory are fixed literals, and path
                // is the single entry in aInvoiceImages. The Replace removes a " 00:00:00" suffix,
                // so a date-time value at midnight becomes just its date part, while a value
                // without that suffix passes through unchanged. A null invoice_date throws here
                // and ends in the catch below.
                string body = "{\"oData\":{\"sInvoiceType\":\"PRINTED\",\"sDealerName\":\"" + info.dealer_name + "\",\"sInvoiceDate\":\"" + info.invoice_date.Replace(" 00:00:00", "") + "\",\"sRefId\":\"" + info.do_no + "\",\"sShippingAddress\":\"RESIDENCE\",\"sInvoiceNumber\":\"" + info.invoice_no + "\",\"sDealerId\":\"" + info.dealer_id + "\",\"oAdditionalData\":{\"aInvoiceImages\":[\"" + path + "\"]},\"sSerialImeiNumber\":\"" + info.serial_imei_no + "\",\"sBarcodeNumber\":\"" + info.barcode_no + "\",\"sInvoiceCategory\":\"NORMAL\"}}";
                // The full body is logged, including every invoice field.
                ABLogger.LogInfo(MethodBase.GetCurrentMethod(), "Step 5 : UploadInvoicePush body " + body, "HDBFin");

                request.AddParameter("application/json", body, ParameterType.RequestBody);

                IRestResponse response = client.Execute(request);
                string result = response.Content;

                ABLogger.LogInfo(MethodBase.GetCurrentMethod(), "Step 6 : UploadInvoicePush response " + result, "HDBFin");
                if (string.IsNullOrWhiteSpace(result))
                {
                    return new IntegrationRetObject(IntegrationReturnCode.Error, "Blank Response from HDB Finance : UploadInvoicePush Body: " + body);
                }

                dynamic dResult = IntegrationConvert.JsonToDynamicObject(result);

                if (dResult == null)
                {
                    ABLogger.LogException(MethodBase.GetCurrentMethod(), null, "HDB Fin Upload Invoice Push : " + result, "HDBFin");
                    return new IntegrationRetObject(IntegrationReturnCode.Error, "unable to cast in response, Response is " + result);
                }

                // This endpoint uses iStatusCode, unlike the statusCode checked by the other two
                // calls.
                if (dResult.iStatusCode != 200)
                {
                    return new IntegrationRetObject(IntegrationReturnCode.Error, result);
                }

                ABLogger.LogInfo(MethodBase.GetCurrentMethod(), "Step 7 : UploadInvoicePush sAcknowledgementId " + dResult.sAcknowledgementId, "HDBFin");

                IntegrationRetObject integrationResponse = new IntegrationRetObject(IntegrationReturnCode.Ok, "");
                // The acknowledgement id is assigned through dynamic binding. A missing member
                // fails at run time and is reported through the catch.
                integrationResponse.JsonDataTable = dResult.sAcknowledgementId;
                return integrationResponse;
            }
            catch (Exception e)
            {
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Exception in UploadInvoicePush: " + e.Message);
            }
        }

        /// <summary>
        /// Public entry for invoice submission. It gets a token, uploads the file, and then passes
        /// the returned file URL to UploadInvoicePush, whose result becomes this method's result. A
        /// failure at any step stops the chain, so no push is sent without a successful upload.
        /// </summary>
        public static IntegrationRetObject UploadInvoiceImage(IntegrationSetup setup, UploadInvoiceImageInfo info)
        {
            try
            {
                // Serializes the whole info object to the log, file_data included.
                ABLogger.LogInfo(MethodBase.GetCurrentMethod(), "Step 1 : setup " + setup.client_identifier + ", " + setup.institutaion_name + ", info: " + IntegrationConvert.ClassToJson(info), "HDBFin");
                IntegrationRetObject tokenRet = GetAuthToken(setup);
                if (tokenRet.ReturnCode != IntegrationReturnCode.Ok)
                {
                    return tokenRet;
                }

                string token = tokenRet.JsonDataTable;

                // Repeats the blank-token rule that GetAuthToken already applies to Ok results.
                if (string.IsNullOrWhiteSpace(token))
                {
                    return new IntegrationRetObject(IntegrationReturnCode.Error, "Blank Token: ");
                }

                ABLogger.LogInfo(MethodBase.GetCurrentMethod(), "Step 2 Token : received", "HDBFin");

                RestClient client = new RestClient(GetURL(url_type.UploadInvoiceImage, setup.is_production));
                //Info: Production URL, or UAT when setup.is_production is false
                client.Timeout = -1;

                RestRequest request = new RestRequest(Method.POST);

                ServicePointManager.Expect100Continue = true;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                // sApplication here is the fixed value HOTSPOT, whereas the push step sends do_no
                // under that header.
                request.AddHeader("Content-Type", "application/json");
                request.AddHeader("sInstituteName", setup.institutaion_name);
                request.AddHeader("sLoginId", "YOUR_LOGIN_ID");
                request.AddHeader("sPassword", "YOUR_PASSWORD");
                request.AddHeader("sApplicationId", info.do_no);
                request.AddHeader("sProduct", info.product);
                request.AddHeader("Authorization", "Bearer " + token);
                request.AddHeader("sApplication", "HOTSPOT");

                // extension and type are fixed literals regardless of file_name. file_data is
                // inserted into the JSON text as given.
                string body = "{\"extension\":\"pdf\",\"type\":\"perfios\",\"referenceId\":\"" + info.do_no + "\",\"filename\":\"" + info.file_name + "\",\"fileData\":\"" + info.file_data + "\"}";
                request.AddParameter("application/json", body, ParameterType.RequestBody);

                IRestResponse response = client.Execute(request);
                string result = response.Content;
                ABLogger.LogInfo(MethodBase.GetCurrentMethod(), "Step 3 : response " + result, "HDBFin");
                if (string.IsNullOrWhiteSpace(result))
                {
                    return new IntegrationRetObject(IntegrationReturnCode.Error, "Blank Response from HDB Finance : UploadInvoiceImage");
                }

                dynamic dResult = IntegrationConvert.JsonToDynamicObject(result);

                if (dResult == null)
                {
                    ABLogger.LogException(MethodBase.GetCurrentMethod(), null, "HDB Fin Upload Invoice Image : " + result, "HDBFin");
                    return new IntegrationRetObject(IntegrationReturnCode.Error, "unable to cast in response, Response is " + result);
                }

                // A status other than 200 returns the raw response and skips the push step.
                if (dResult.statusCode != 200)
                {
                    return new IntegrationRetObject(IntegrationReturnCode.Error, result);
                }

                // payload.url is the stored file's location and becomes the only image path in the
                // push body.
                string urlPath = dResult.payload.url;

                return UploadInvoicePush(setup, info, urlPath, token);
            }
            catch (Exception e)
            {
                // Exceptions from this stage are returned without logging. Exceptions from the
                // push stage are already caught inside UploadInvoicePush.
                return new IntegrationRetObject(IntegrationReturnCode.Error, e.Message);
            }
        }
    }
}
