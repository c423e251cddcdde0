/*
 * Runs a four-step report workflow over HTTP: exchange an authorization code for a refresh token,
 * create a report, poll its status, then download the finished document. Each public method builds
 * its input and sends it through postData. postData picks the endpoint and HTTP verb from url_type
 * and returns the response body, or an empty string after a WebException. Each method then parses
 * the JSON and returns an IntegrationRetObject whose JsonDataTable carries the one value the next
 * step needs. ReportRequest gives a reportId, GetRequestStatus turns that into a reportDocumentId
 * once processing is DONE, and GetReport saves that document to disk.
 */
using System;
using System.Web;
using System.Net;
using Newtonsoft.Json;
using System.IO;
using Newtonsoft.Json.Linq;
using System.Linq;
using System.Reflection;
using System.Data.SqlClient;

namespace Integration
{
    public static class AmazonIntegrationNew
    {
        /// <summary>
        /// Maps each url_type to its endpoint. The status and document templates contain a brace
        /// placeholder that postData fills in, and any unmatched value yields an empty string.
        /// </summary>
        private static String GetURL(url_type urltype)
        {
            switch (urltype)
            {
                case url_type.GetRefreshToken: return "https://api.amazon.com/auth/o2/token";
                case url_type.MakeReportRequest: return "https://sellingpartnerapi-na.amazon.com/reports/2021-06-30/reports";
                case url_type.GetReportRequestStatus: return "https://sellingpartnerapi-na.amazon.com/reports/2021-06-30/reports/{reportId}";
                case url_type.GetReport: return "https://sellingpartnerapi-na.amazon.com/reports/2021-06-30/documents/{documentId}";
            }
            return "";
        }
        /// <summary>
        /// For the two GET types dataString is the id substituted into the URL; for the two POST
        /// types it is the JSON body. Only WebException is caught here, so other exceptions reach
        /// the caller.
        /// </summary>
        private static String postData(url_type urltype, String dataString)
        {
            var url = GetURL(urltype);
            if (urltype == url_type.GetReportRequestStatus)
            {
                url = url.Replace("{reportId}", dataString);
            }
            else if (urltype == url_type.GetReport)
            {
                url = url.Replace("{documentId}", dataString);
            }
            var strReturn = String.Empty;
            try
            {
                // ServicePointManager settings are static and process-wide, so this affects every
                // later connection in the process, not just this request.
                ServicePointManager.Expect100Continue = true;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                var request = WebRequest.Create(url);
                // WebRequest.Timeout is in milliseconds, so 12,000,000 allows 200 minutes.
                request.Timeout = 12000000;
                request.ContentType = "application/json";
                bool isPost;
                // Status and document lookups carry no body and use GET; token exchange and report
                // creation send JSON with POST.
                if (urltype == url_type.GetReportRequestStatus || urltype == url_type.GetReport)
                {
                    request.Method = "GET";
                    isPost = false;
                }
                else
                {
                    request.Method = "POST";
                    isPost = true;
                }

                if (isPost)
                    request.ContentLength = dataString.Length;
                if (isPost)
                {
                    // Disposing the writer closes the request stream, which has to happen before
                    // GetResponse sends the request.
                    using (StreamWriter writer = new StreamWriter(request.GetRequestStream()))
                    {
                        writer.Write(dataString);
                    }
                    strReturn = string.Empty;
                    using (StreamReader responseReader = new StreamReader(request.GetResponse().GetResponseStream()))
                    {
                        strReturn = responseReader.ReadToEnd();
                    }
                }
                else
                {
                    // GetResponse throws WebException for error status codes, so such replies end
                    // in the catch block and the caller receives an empty string.
                    WebResponse response = request.GetResponse();
                    if (response != null)
                    {
                        using (StreamReader responseReader = new StreamReader(response.GetResponseStream()))
                        {
                            strReturn = responseReader.ReadToEnd();
                        }
                    }
                }
                return strReturn;
            }
            catch (WebException httpEx)
            {
                // The failure is only logged; callers detect it through the blank return value.
                ABLogger.LogException(MethodInfo.GetCurrentMethod(), null, "Amazon Integration : Exception: " + urltype.ToString() + " " + httpEx.Message + ", Ex.Data: " + httpEx.Data.ToString(), "Amazon");
            }
            return strReturn;
        }
        /// <summary>
        /// On success JsonDataTable holds the refresh_token field of the reply as text.
        /// </summary>
        public static IntegrationRetObject GetRefreshToken(String auth_token, String client_id, String client_secret)
        {
            dynamic dataObject = new JObject();
            dataObject.grant_type = "authorization_code";
            dataObject.code = auth_token;
            dataObject.redirect_uri = "";
            dataObject.client_id = client_id;
            dataObject.client_secret = client_secret;
            String postDataString = dataObject.ToString(Formatting.None);
            String response = postData(url_type.GetRefreshToken, postDataString);
            // This catches both a genuinely empty body and the empty string postData returns after
            // a WebException.
            if (string.IsNullOrWhiteSpace(response))
            {
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Blank Response from Amazon GetRefreshToken");
            }
            //S/w unknown error
            dynamic responseObject = IntegrationConvert.JsonToDynamicObject(response);
            // A null result from JsonToDynamicObject is treated as unparseable, and the raw body
            // is logged and put into the error message.
            if ((responseObject) == null)
            {
                ABLogger.LogException(MethodInfo.GetCurrentMethod(), null, "Amazon GetRefreshToken Failure : " + response, "");
                return new IntegrationRetObject(IntegrationReturnCode.Error, "unable to cast in response, Response is " + response);
            }
            var retObject = new IntegrationRetObject(IntegrationReturnCode.Ok, "");
            retObject.JsonDataTable = IntegrationConvert.ToString(responseObject.refresh_token);
            return retObject;
        }

        /// <summary>
        /// Asks for a report of the type mapped from ReportRequestMode. Start and end times are
        /// optional and are left out of the JSON when blank or whitespace.
        /// </summary>
        public static IntegrationRetObject ReportRequest(AmazonIntegration.AmazonReportRequestMode ReportRequestMode, String dataStartTime, String dataEndTime)
        {
            dynamic dataObject = new JObject();            
            dataObject.reportType = AmazonIntegration.GetReportType(ReportRequestMode);
			if (!string.IsNullOrWhiteSpace(dataStartTime))
                dataObject.dataStartTime = dataStartTime;
			if (!string.IsNullOrWhiteSpace(dataEndTime))
                dataObject.dataEndTime = dataEndTime;
            // marketplaceIds is sent as a one-element array built from the value held on
            // AmazonIntegration.
            dataObject.marketplaceIds = new JArray(AmazonIntegration.m_MarketPlaceID);
            String postDataString = dataObject.ToString(Formatting.None);
            String response = postData(url_type.MakeReportRequest, postDataString);
            if (string.IsNullOrWhiteSpace(response))
            {
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Blank Response from Amazon ReportRequest");
            }
            //S/w unknown error
            dynamic responseObject = IntegrationConvert.JsonToDynamicObject(response);
            if ((responseObject) == null)
            {
                ABLogger.LogException(MethodInfo.GetCurrentMethod(), null, "Amazon ReportRequest Failure : " + response, "");
                return new IntegrationRetObject(IntegrationReturnCode.Error, "unable to cast in response, Response is " + response);
            }
            var retObject = new IntegrationRetObject(IntegrationReturnCode.Ok, "");
            // The reportId returned here is the input GetRequestStatus expects.
            retObject.JsonDataTable = IntegrationConvert.ToString(responseObject.reportId);
            return retObject;
        }
        /// <summary>
        /// Both outcomes below return Ok. While processing is not finished, the message holds the
        /// status text and JsonDataTable is left unset. Only a DONE status puts reportDocumentId
        /// into JsonDataTable, so callers must check which one they got before calling GetReport.
        /// </summary>
        public static IntegrationRetObject GetRequestStatus(String request_id)
		{
			String response = postData(url_type.GetReportRequestStatus, request_id);
            if (string.IsNullOrWhiteSpace(response))
            {
			    return new IntegrationRetObject(IntegrationReturnCode.Error, "Blank Response from Amazon GetRequestStatus for request_id " + request_id);
            }
			//S/w unknown error
			dynamic responseObject = IntegrationConvert.JsonToDynamicObject(response);
			if ((responseObject) == null)
			{
				ABLogger.LogException(MethodInfo.GetCurrentMethod(), null, "Amazon ReportRequest Failure : " + response, "");
				return new IntegrationRetObject(IntegrationReturnCode.Error, "unable to cast in response, Response is " + response);
			}
            // An exact, case-sensitive comparison; any other status, including a missing one,
            // counts as not finished.
            if (IntegrationConvert.ToString(responseObject.processingStatus) != "DONE")
            {
                return new IntegrationRetObject(IntegrationReturnCode.Ok, IntegrationConvert.ToString(responseObject.processingStatus));
            }
            var retObject = new IntegrationRetObject(IntegrationReturnCode.Ok, "");
            retObject.JsonDataTable = IntegrationConvert.ToString(responseObject.reportDocumentId);
            return retObject;
        }
        /// <summary>
        /// The argument is the reportDocumentId from GetRequestStatus. The document reply supplies
        /// the url that is downloaded.
        /// </summary>
        public static IntegrationRetObject GetReport(String report_id)
        {
            String response = postData(url_type.GetReport, report_id);
            if (string.IsNullOrWhiteSpace(response))
            {
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Blank Response from Amazon GetReport for request_id " + report_id);
            }
            //S/w unknown error
            dynamic responseObject = IntegrationConvert.JsonToDynamicObject(response);
            if ((responseObject) == null)
            {
                ABLogger.LogException(MethodInfo.GetCurrentMethod(), null, "Amazon GetReport Failure : " + response, "");
                return new IntegrationRetObject(IntegrationReturnCode.Error, "unable to cast in response, Response is " + response);
            }
            String downloadfile = IntegrationConvert.ToString(responseObject.url);
            // The file is named after the id with a .zip extension in the service directory; for
            // id abc the path is that directory plus \abc.zip.
            var data = IntegrationConvert.GetServiceExecutionDirectory(AbFilePath.AmazonReport, false) + "\\" + report_id + ".zip";
            using (WebClient client = new WebClient())
            {
                // WebClient.DownloadFile replaces an existing file of the same name and throws on
                // failure. That exception is not caught here.
                client.DownloadFile(downloadfile, data);
            }
            if (!System.IO.File.Exists(data))
            {
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Unable to download file from url : " + downloadfile);
            }
            var retObject = new IntegrationRetObject(IntegrationReturnCode.Ok, "");
            // On success JsonDataTable carries the local file path rather than JSON.
            retObject.JsonDataTable = data;
            return retObject;
        }        
        /// <summary>
        /// In postData each value selects both the endpoint and the HTTP verb.
        /// </summary>
        private enum url_type
        {
            GetRefreshToken = 0,
            MakeReportRequest = 1,
            GetReportRequestStatus = 2,
            GetReport = 3
        }
    };
}
