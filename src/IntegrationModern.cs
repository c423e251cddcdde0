/*
 * Downloads WooCommerce orders through the store's REST API using HTTP Basic credentials,
 * normalizes WooCommerce date strings, and declares enums for a RazorPay integration.
 * DownloadOrder widens the requested range to whole days, forces TLS 1.2, sends a GET with
 * after/before filters through RestSharp, and wraps the result in an IntegrationRetObject. That
 * result is Ok with the raw JSON body, or Error with a message. GetData fetches the unfiltered
 * order list through WebRequest and returns either the body or an "Error:" string.
 */
using Newtonsoft.Json;
using RestSharp;
using SmartAssembly.Attributes.Integration;
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Runtime.Serialization;
using System.Security;
using System.Text;
using Newtonsoft.Json.Converters;

namespace Integration
{
    public static class WooCommerceIntegration
    {
        /// <summary>
        /// Serializable connection settings: the consumer key and secret, the store base URL, and a
        /// PostingOption.
        /// </summary>
        [DataContract()]
        public class IntegrationSetup
        {
            [DataMember()]
            public string Consumer_Key;
            [DataMember()]
            public string Consumer_secret;
            [DataMember()]
            public string URL;
            [DataMember()]
            public PostingOption posting_option;
        }


        [DoNotObfuscateType]
        [DoNotObfuscate]
        public enum PostingOption
        {
            /// <summary>
            /// Explicit values keep the stored integers stable if members are reordered.
            /// </summary>
            POSOrder = 0,
            POSInvoice = 1
        }
        /// <summary>
        /// Tries DateTime.Parse first. If that throws, it splits on 'T', then the date on '-' and
        /// the time on ':'. For example, a time part "10:05:30" yields hour 10, minute 5 and second
        /// 30. The fallback needs a 'T' plus three date parts and three time parts; otherwise its
        /// exception reaches the caller.
        /// </summary>
        public static string GetDate(string WooCommerce_date)
        {
            DateTime dtDate = new DateTime();
            try
            {
                dtDate = DateTime.Parse(WooCommerce_date);
            }
            catch (Exception)
            {

                string[] date_array = WooCommerce_date.Split('T');
                string[] date = date_array[0].Split('-');
                string[] time = date_array[1].Split(':');

                dtDate = new DateTime(IntegrationConvert.ToInt32(date[0]), IntegrationConvert.ToInt32(date[1]), IntegrationConvert.ToInt32(date[2]), IntegrationConvert.ToInt32(time[0]), IntegrationConvert.ToInt32(time[1]), IntegrationConvert.ToInt32(time[2]));
            }

            return IntegrationConvert.ToDateTimeString(dtDate);
        }

        static string GetData(string Consumer_Key, string Consumer_Secret, string URL)
        {
            string str = string.Empty;

            try
            {
                WebResponse response = null;

                WebRequest request = WebRequest.Create(URL + "/wp-json/wc/v3/orders");
                // The timeout is in milliseconds, so 12000000 is 200 minutes.
                request.Timeout = 12000000;
                request.ContentType = "application/json; charset=UTF-8";

                request.Method = "GET";

                string cred = Consumer_Key + ":" + Consumer_Secret;
                // The Basic credential is the Base64 form of the UTF-8 bytes of "key:secret".
                request.Headers.Add("Authorization", "Basic " + IntegrationConvert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(cred)));

                response = request.GetResponse();
                if (response != null)
                {
                    using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                    {
                        str = reader.ReadToEnd();
                    }
                }

                return str;
            }
            catch (WebException ex)
            {
                // Only WebException is caught, and other exceptions propagate. If GetResponse
                // itself failed, str is still empty here.
                return "Error: " + ex.Message + " Resp: " + str;
            }

        }
        public static IntegrationRetObject DownloadOrder(string Consumer_Key, string Consumer_Secret, string URL, string created_at_min, string created_at_max)
        {
            // Both bounds pass through the day-start and day-end helpers before they are placed
            // directly into the query string.
            created_at_min = IntegrationConvert.ToDateTime_DayStart(created_at_min);
            created_at_max = IntegrationConvert.ToDateTime_DayEnd(created_at_max);
        // This setting is process-wide, so it also applies to every later connection made in the
        // process.
        System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            var client = new RestClient();
            client.Authenticator = new RestSharp.Authenticators.HttpBasicAuthenticator(Consumer_Key, Consumer_Secret);
            // Slashes are trimmed from both ends, then "//wp-json" is appended. A base URL ending
            // in '/' therefore becomes base + "//wp-json/wc/v3/orders?after=...".
            var request = new RestRequest(URL.TrimEnd('/').Trim('/') + "//wp-json/wc/v3/orders?after=" + created_at_min + "&before=" + created_at_max + "", Method.GET);
            IRestResponse response = client.Execute(request);


            // Only status 200 counts as success, so any other 2xx code is also reported as an
            // error.
            if (response.StatusCode != System.Net.HttpStatusCode.OK)
            {
                string err = "";
                if (!string.IsNullOrWhiteSpace(response.Content))
                {
                    dynamic dr = IntegrationConvert.JsonToDynamicObject(response.Content);

                    // The message comes from a top-level "errors" member of the JSON body when one
                    // is present. Otherwise err stays empty.
                    if (dr != null && dr.errors != null)
                        err = dr.errors;
                }
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Response StatusCode is not OK :: " + err);
            }
            else if (string.IsNullOrWhiteSpace(response.Content))
            {
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Response content is blank");
            }
            else

                return new IntegrationRetObject(IntegrationReturnCode.Ok, response.Content);
        }
    }
    public static partial class RazorPayIntegration
    {
        public enum ContactType
        {
            vendor,
            customer,
            employee,
            self
        }
        public enum FundAccountType
        {
            bank_account, card
        }
        public enum PayoutPurpose
        {
            refund, cashback, payout, salary, utility_bill, vendor_bill
        }
        public enum PayoutMode
        {
            NEFT, RTGS, IMPS
        }
        public enum PayoutTDSTaxType
        {
            TDS, TCS
        }

        public enum PayoutTDSTaxFor
        {
            CompanyDeductee,
            NonCompanyDeductee,
            Both
        }
        /// <summary>
        /// The leading underscore is needed because a C# identifier cannot start with a digit.
        /// </summary>
        public enum PayoutTDSPenaltyCode
        {
            _11C,
            _N11C
        }

        public enum StakeholderDocumentType
        {
            personal_pan,
            voter_id_back,
            voter_id_front,
            aadhar_front,
            aadhar_back,
            passport_front,
            passport_back
        }

        public enum AccountDocumentType
        {
            shop_establishment_certificate,
            gst_certificate,
            msme_certificate,
            business_proof_url,
            business_pan_url,
            form_12_a_url,
            form_80g_url,
            cancelled_cheque
        }

        public enum DocumentType
        {
            Account,
            Stakeholder1,
            Stakeholder2
        }
        public enum SavingType
        {
            CreateAccount,
            Stakeholder1,
            Stakeholder2,
            AddProduct,
            UploadDocument,
        }

        /// <summary>
        /// This enum is private, so only code inside the RazorPayIntegration class can use it.
        /// </summary>
        private enum url_type
        {
            GetIFSCDetail,
            CreateAccount,
            CreateStakeholder,
            AddProduct,
            UploadDocumentAccount,
            UploadDocumentStakeholder,
            FetchTermCondition,
            AcceptTermCondition,
            CreateContact,
            CreateFundAccount,
            PayoutAPI,
            PayoutCompositeAPI,
            PayoutLink,
            GetAccountStatement,
            GeneratePaymentLink
        }

    }
}
