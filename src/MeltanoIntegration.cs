/*
 * Sends a batch of ASN line items to a remote HTTP service in two steps. First a GET to the token
 * URL carries username, password and source headers, and the access_token in its JSON reply
 * becomes a bearer token. Then the items are reshaped into ASNInfo2, serialized to JSON and POSTed
 * with gstin and clientcode headers. SaveASN drives this order: validate input, GetToken (which
 * wraps postDataGetToken), convert items, postDataASN, then read the reply's status. The two HTTP
 * helpers catch exceptions and return an empty string, which the callers turn into an Error result
 * instead of letting it escape.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.Runtime.Serialization;

namespace Integration
{
    public static class MeltanoIntegration
    {

        /// <summary>
        /// Returns Ok only when the POST reply parses as JSON and its status converts to 1; the
        /// Message is then the raw response body. Any other outcome is Error, with either a fixed
        /// message or the raw body. Only user_name, password and lstInfo are validated; the URLs,
        /// source and client_code go out as given.
        /// </summary>
        public static IntegrationRetObject SaveASN(
            string token_url,
            string source,
            string asn_url,

            string user_name,
            string password,
            string client_code,

            List<ASNInfo> lstInfo)
        {

            if (string.IsNullOrWhiteSpace(user_name))
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Invalid input: user_name");

            if (string.IsNullOrWhiteSpace(password))
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Invalid input: password");

            // Rejecting an empty list here also guarantees that lstInfo[0] below exists.
            if (lstInfo == null || lstInfo.Count <= 0)
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Invalid input: lstInfo");


            // The token must be obtained before the POST, because it goes into the Authorization
            // header; a failed token result is handed back unchanged.
            IntegrationRetObject objTokenReturn = GetToken(token_url, user_name, password, source);
            if (objTokenReturn.ReturnCode != IntegrationReturnCode.Ok)
                return objTokenReturn;


            string token = objTokenReturn.Message;
            // The gstin header carries only the first item's Sup_Gstin; the other items' values
            // are not compared with it.
            string gstin = lstInfo[0].Sup_Gstin;

            List<ASNInfo2> lst = new List<ASNInfo2>();
            foreach (ASNInfo x in lstInfo)
                lst.Add(new ASNInfo2(x));

            string strDataString = IntegrationConvert.ClassToJson(lst);
            ABLogger.LogInfo(System.Reflection.MethodBase.GetCurrentMethod(), "Payload " + strDataString, "Meltano_");

            // An empty string here means either an exception inside postDataASN or an empty body,
            // and both end in the blank-response error below.
            string res = postDataASN(asn_url, strDataString, token, gstin, client_code);

            ABLogger.LogInfo(System.Reflection.MethodBase.GetCurrentMethod(), "response " + res, "Meltano_");

            if (string.IsNullOrWhiteSpace(res))
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Blank Response from Meltano Integration");

            // For example, a reply with status 1 gives Ok, while status 0 or an unparseable body
            // gives Error carrying the whole response text.
            dynamic retJson = IntegrationConvert.JsonToDynamicObject(res);
            if (retJson == null || IntegrationConvert.ToInt32(retJson.status) != 1)
                return new IntegrationRetObject(IntegrationReturnCode.Error, res);
            else
                return new IntegrationRetObject(IntegrationReturnCode.Ok, res);
        }



        /// <summary>
        /// Sends the credentials and source as request headers on a GET with no body. Returns the
        /// response body, or "" after logging the exception message when anything in the request
        /// fails.
        /// </summary>
        private static string postDataGetToken(string url,
string user_name,
string password,
string source)
        {
            string strJson = string.Empty;
            System.Net.WebResponse response = null;
            System.IO.Stream dataStream = null;

            try
            {
                // ServicePointManager is process-wide, so this restricts every later request in
                // the process to TLS 1.2, not just this one.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                WebRequest request = WebRequest.Create(url);
                // Timeout is in milliseconds: 12000000 ms is 12000 seconds, or 200 minutes.
                request.Timeout = 12000000;
                request.ContentType = "application/json";
                request.Method = "GET";

                request.Headers.Add("username", user_name);
                request.Headers.Add("password", password);
                request.Headers.Add("source", source);

                // For HTTP error statuses GetResponse throws WebException, so an error body is
                // never read here; control goes to the catch and the method returns "".
                response = request.GetResponse();

                if (response != null)
                {
                    using (System.IO.StreamReader streamReader = new System.IO.StreamReader(response.GetResponseStream()))
                    {
                        strJson = streamReader.ReadToEnd();
                    }
                }
                return strJson;
            }
            catch (Exception ex)
            {
                ABLogger.LogInfo(System.Reflection.MethodBase.GetCurrentMethod(), "postDataGetToken Exception: " + ex.Message, "Meltano_");
                return "";
            }
            finally
            {
                if (dataStream != null) dataStream.Close();
                // Closing the response in finally releases the connection whether the body was
                // read or an exception occurred.
                if (response != null) response.Close();
            }
        }


        /// <summary>
        /// POSTs the JSON payload with bearer token, gstin and clientcode headers and returns the
        /// response body. On any exception it returns "" without logging, so the only trace is the
        /// caller's "response" log line.
        /// </summary>
        private static string postDataASN(string url, string dataString, string token, string gstin, string clientcode)
        {
            string json = string.Empty;
            System.Net.WebResponse response = null;
            System.IO.Stream dataStream = null;

            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                WebRequest request = WebRequest.Create(url);
                request.Timeout = 12000000;
                request.ContentType = "application/json";
                request.Method = "POST";

                // ContentLength counts UTF-8 bytes, not characters, and matches what StreamWriter
                // writes, since its default encoding is UTF-8 without a byte-order mark. For
                // example, "é" is one character but two bytes.
                request.ContentLength = Encoding.UTF8.GetByteCount(dataString);
                request.Headers.Add("Authorization", "Bearer " + token);
                request.Headers.Add("gstin", gstin);
                request.Headers.Add("clientcode", clientcode);


                // The body has to be fully written and the request stream closed by this using
                // block before GetResponse is called.
                using (var streamWriter = new System.IO.StreamWriter(request.GetRequestStream()))
                    streamWriter.Write(dataString);

                json = string.Empty;

                // This response object is not stored in the response variable, so disposing the
                // StreamReader is what closes its stream.
                using (System.IO.StreamReader streamReader = new System.IO.StreamReader(request.GetResponse().GetResponseStream()))
                    json = streamReader.ReadToEnd();

                return json;
            }
            catch (Exception)
            {
            }
            finally
            {
                if (dataStream != null) dataStream.Close();
                if (response != null) response.Close();
            }
            // Reached only after an exception; json is still "" because it is assigned only once
            // ReadToEnd completes.
            return json;
        }

        /// <summary>
        /// Turns the raw token reply into a result whose Message is the access_token when
        /// statusCode is "SUCCESS". The three failure messages differ only in their trailing dots
        /// (one, two or three), which tells apart an empty reply, unparseable JSON and a
        /// non-success status.
        /// </summary>
        private static IntegrationRetObject GetToken(string url,
string user_name,
string password,
string source)

        {
            string token = postDataGetToken(url,
                user_name,
                password,
                source);



            // Covers both an exception in postDataGetToken, which is already logged there, and an
            // empty body; neither writes the raw reply to the log here.
            if (string.IsNullOrWhiteSpace(token))
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Unable to get token, see log file for detail.");


            dynamic retJson = IntegrationConvert.JsonToDynamicObject(token);
            if (retJson == null)
            {
                // The raw reply goes to the log only in these two cases, because the caller
                // receives only a fixed message.
                ABLogger.LogInfo(System.Reflection.MethodBase.GetCurrentMethod(), "Token response " + token, "Meltano_");
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Unable to get token, see log file for detail..");
            }
            else if (IntegrationConvert.ToString(retJson.statusCode) != "SUCCESS")
            {
                ABLogger.LogInfo(System.Reflection.MethodBase.GetCurrentMethod(), "Token response " + token, "Meltano_");
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Unable to get token, see log file for detail...");
            }


            return new IntegrationRetObject(IntegrationReturnCode.Ok, IntegrationConvert.ToString(retJson.access_token));
        }

        #region Class

        /// <summary>
        /// Caller-facing item shape: SlNo and the tax values and rates are numbers here, and
        /// SaveASN converts each item to ASNInfo2 before serializing.
        /// </summary>
        [DataContract]
        public class ASNInfo
        {
            [DataMember]
            public string PORefr;
            [DataMember]
            public int SlNo;
            [DataMember]
            public double Qty;
            [DataMember]
            public string Inv_No;
            [DataMember]
            public string Inv_Dt;
            [DataMember]
            public double UnitPrice;
            [DataMember]
            public double NetUnitPrice;
            [DataMember]
            public double TotAmt;
            [DataMember]
            public double AssAmt;
            [DataMember]
            public double SgstVal;
            [DataMember]
            public double CgstVal;
            [DataMember]
            public double IgstVal;
            [DataMember]
            public double SGstRt;
            [DataMember]
            public double CGstRt;
            [DataMember]
            public double IGstRt;
            [DataMember]
            public double TotItemVal;
            [DataMember]
            public string ForCur;
            [DataMember]
            public string Sup_Gstin;
            [DataMember]
            public string VehNo;
            [DataMember]
            public string Part_Rev;
            [DataMember]
            public string Buy_Gstin;
            [DataMember]
            public string VendorCode;
            [DataMember]
            public string Irn;
        }

        /// <summary>
        /// The shape actually serialized and sent: SlNo and the six tax fields are strings, so that
        /// zero tax can go out as an empty value; the remaining amounts stay doubles.
        /// </summary>
        [DataContract]
        public class ASNInfo2
        {
            [DataMember]
            public string PORefr;
            [DataMember]
            public string SlNo;
            [DataMember]
            public double Qty;
            [DataMember]
            public string Inv_No;
            [DataMember]
            public string Inv_Dt;
            [DataMember]
            public double UnitPrice;
            [DataMember]
            public double NetUnitPrice;
            [DataMember]
            public double TotAmt;
            [DataMember]
            public double AssAmt;
            [DataMember]
            public string SgstVal;
            [DataMember]
            public string CgstVal;
            [DataMember]
            public string IgstVal;
            [DataMember]
            public string SGstRt;
            [DataMember]
            public string CGstRt;
            [DataMember]
            public string IGstRt;
            [DataMember]
            public double TotItemVal;
            [DataMember]
            public string ForCur;
            [DataMember]
            public string Sup_Gstin;
            [DataMember]
            public string VehNo;
            [DataMember]
            public string Part_Rev;
            [DataMember]
            public string Buy_Gstin;
            [DataMember]
            public string VendorCode;
            [DataMember]
            public string Irn;

            /// <summary>
            /// Leaves every string field null and every number zero.
            /// </summary>
            public ASNInfo2()
            {
            }

            /// <summary>
            /// Copies field by field; a null copy_from throws NullReferenceException at the first
            /// access. For example, SlNo 3 becomes "3".
            /// </summary>
            public ASNInfo2(ASNInfo copy_from)
            {
                PORefr = copy_from.PORefr;
                SlNo = copy_from.SlNo.ToString();
                Qty = copy_from.Qty;
                Inv_No = copy_from.Inv_No;
                Inv_Dt = copy_from.Inv_Dt;
                UnitPrice = copy_from.UnitPrice;
                NetUnitPrice = copy_from.NetUnitPrice;
                TotAmt = copy_from.TotAmt;
                AssAmt = copy_from.AssAmt;
                // Zero tax values and rates go out as empty strings, and non-zero ones as
                // double.ToString() with a dot for the decimal separator, whatever the culture. For
                // example, 0 becomes "", 9 becomes "9", and 2.5 becomes "2.5".
                SgstVal = copy_from.SgstVal == 0 ? "" : copy_from.SgstVal.ToString(CultureInfo.InvariantCulture);
                CgstVal = copy_from.CgstVal == 0 ? "" : copy_from.CgstVal.ToString(CultureInfo.InvariantCulture);
                IgstVal = copy_from.IgstVal == 0 ? "" : copy_from.IgstVal.ToString(CultureInfo.InvariantCulture);
                SGstRt = copy_from.SGstRt == 0 ? "" : copy_from.SGstRt.ToString(CultureInfo.InvariantCulture);
                CGstRt = copy_from.CGstRt == 0 ? "" : copy_from.CGstRt.ToString(CultureInfo.InvariantCulture);
                IGstRt = copy_from.IGstRt == 0 ? "" : copy_from.IGstRt.ToString(CultureInfo.InvariantCulture);
                // TotItemVal and the other double amounts are copied as numbers, so their text
                // form is left to IntegrationConvert.ClassToJson.
                TotItemVal = copy_from.TotItemVal;
                ForCur = copy_from.ForCur;
                Sup_Gstin = copy_from.Sup_Gstin;
                VehNo = copy_from.VehNo;
                Part_Rev = copy_from.Part_Rev;
                Buy_Gstin = copy_from.Buy_Gstin;
                VendorCode = copy_from.VendorCode;
                Irn = copy_from.Irn;
            }
        }

        #endregion


    }
}
