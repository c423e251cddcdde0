/*
 * Connects a shop to Shopify through OAuth and downloads its orders. getClientID writes the app
 * key and secret for a shop name into two static fields. AuthorizeShop, GetAuthToken and
 * DownloadOrder each call it first, so those fields hold that shop's pair when the call reads
 * them. AuthorizeShop requests the authorization page, GetAuthToken trades the returned code for
 * an access token, and DownloadOrder uses that token with the app key to fetch every page of
 * orders in a date range. GetDate rewrites an order timestamp as the string
 * IntegrationConvert.ToDateTimeString produces.
 */
using System;
using System.Net;
using System.Runtime.Serialization;
using RestSharp;
using RestSharp.Authenticators;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Linq;
using System.Text.RegularExpressions;

namespace Integration
{
    /// <summary>
    /// Static holder for the integration calls; it has no instance state, only the two key fields
    /// that getClientID overwrites on each call.
    /// </summary>
    public static class ShopifyIntegration
    {
        [SmartAssembly.Attributes.Integration.DoNotObfuscate]
        [SmartAssembly.Attributes.Integration.DoNotObfuscateType]
        public enum PostingOption {POSOrder, POSInvoice}


        /// <summary>
        /// Setup record for one shop; only the three DataMember fields take part in data contract
        /// serialization, under their field names as written.
        /// </summary>
        [DataContract]
        public class IntegrationSetup
        {
            [DataMember] public string shop_name;
            [DataMember] public string auth_token;
            /// <summary>
            /// Chooses which of the two PostingOption values applies to this shop.
            /// </summary>
            [DataMember] public PostingOption posting_option;            
        }


        /// <summary>
        /// Shared with every caller in the process: getClientID overwrites this field, and the
        /// caller reads it in the same method right after. It stays empty until the first
        /// getClientID call.
        /// </summary>
        private static string m_client_id_apikey = "";
        /// <summary>
        /// Paired with m_client_id_apikey; it is set in the same branch as the key, so the two
        /// always belong to the same shop entry.
        /// </summary>
        private static string m_client_id_apiSecrete = "";
        /// <summary>
        /// Picks the key and secret by an exact match on shop_name, checking branches from top to
        /// bottom and stopping at the first match. It returns nothing; its only effect is on the
        /// two static fields.
        /// </summary>
        private static void  getClientID(string shop_name)
        {
            // Default pair, kept for any shop name that matches no branch below, including null,
            // since null equals none of the literals.
            m_client_id_apikey = "<SHOPIFY_API_KEY>";
            m_client_id_apiSecrete = "<SHOPIFY_API_SECRET>";

            // String == is ordinal and case-sensitive, so a name differing only in letter case
            // falls through to the defaults.
            if(shop_name== "shop01.example" )
            {
                m_client_id_apikey = "<SHOPIFY_API_KEY_01>";
                m_client_id_apiSecrete = "<SHOPIFY_API_SECRET_01>";
            }
            else if (shop_name == "shop02.example")
            {
                m_client_id_apikey = "<SHOPIFY_API_KEY_02>";
                m_client_id_apiSecrete = "<SHOPIFY_API_SECRET_02>";
            }
            else if (shop_name == "shop03.example")
            {
                m_client_id_apikey = "<SHOPIFY_API_KEY_03>";
                m_client_id_apiSecrete = "<SHOPIFY_API_SECRET_03>";
            }
            else if (shop_name == "Shop04.example" || shop_name == "shop04.example")
            {
                m_client_id_apikey = "<SHOPIFY_API_KEY_04>";
                m_client_id_apiSecrete = "<SHOPIFY_API_SECRET_04>";
            }
            else if(shop_name == "shop05.example")
            {
                m_client_id_apikey = "<SHOPIFY_API_KEY_05>";
                m_client_id_apiSecrete = "<SHOPIFY_API_SECRET_05>";
            }
            else if(shop_name == "shop06.example")
            {
                m_client_id_apikey = "<SHOPIFY_API_KEY_06>";
                m_client_id_apiSecrete = "<SHOPIFY_API_SECRET_06>";
            }
            else if(shop_name == "shop07.example")
            {
                m_client_id_apikey = "<SHOPIFY_API_KEY_07>";
                m_client_id_apiSecrete = "<SHOPIFY_API_SECRET_07>";
            }
            else if(shop_name == "shop08.example")
            {
                m_client_id_apikey = "<SHOPIFY_API_KEY_08>";
                m_client_id_apiSecrete = "<SHOPIFY_API_SECRET_08>";
            }
            else if(shop_name == "shop09.example")
            {
                m_client_id_apikey = "<SHOPIFY_API_KEY_09>";
                m_client_id_apiSecrete = "<SHOPIFY_API_SECRET_09>";
            }
            else if(shop_name == "shop10.example")
            {
                m_client_id_apikey = "<SHOPIFY_API_KEY_10>";
                m_client_id_apiSecrete = "<SHOPIFY_API_SECRET_10>";
            }
            else if(shop_name == "shop11.example")
            {
                m_client_id_apikey = "<SHOPIFY_API_KEY_11>";
                m_client_id_apiSecrete = "<SHOPIFY_API_SECRET_11>";
            }
            else if(shop_name == "shop12.example")
            {
                m_client_id_apikey = "<SHOPIFY_API_KEY_12>";
                m_client_id_apiSecrete = "<SHOPIFY_API_SECRET_12>";
            }
            else if(shop_name == "shop13.example")
            {
                m_client_id_apikey = "<SHOPIFY_API_KEY_13>";
                m_client_id_apiSecrete = "<SHOPIFY_API_SECRET_13>";
            }
            else if(shop_name == "shop14.example")
            {
                m_client_id_apikey = "<SHOPIFY_API_KEY_14>";
                m_client_id_apiSecrete = "<SHOPIFY_API_SECRET_14>";
            }
            else if(shop_name == "shop15.example")
            {
                m_client_id_apikey = "<SHOPIFY_API_KEY_15>";
                m_client_id_apiSecrete = "<SHOPIFY_API_SECRET_15>";
            }
            else if(shop_name == "shop16.example")
            {
                m_client_id_apikey = "<SHOPIFY_API_KEY_16>";
                m_client_id_apiSecrete = "<SHOPIFY_API_SECRET_16>";
            }
            else if(shop_name == "shop17.example")
            {
                m_client_id_apikey = "<SHOPIFY_API_KEY_17>";
                m_client_id_apiSecrete = "<SHOPIFY_API_SECRET_17>";
            }
            else if(shop_name == "shop18.example")
            {
                m_client_id_apikey = "<SHOPIFY_API_KEY_18>";
                m_client_id_apiSecrete = "<SHOPIFY_API_SECRET_18>";
            }

            else if(shop_name == "shop19.example")
            {
                m_client_id_apikey = "<SHOPIFY_API_KEY_19>";
                m_client_id_apiSecrete = "<SHOPIFY_API_SECRET_19>";
            }
            else if(shop_name == "shop20.example")
            {
                m_client_id_apikey = "<SHOPIFY_API_KEY_20>";
                m_client_id_apiSecrete = "<SHOPIFY_API_SECRET_20>";
            }
            else if(shop_name == "shop21.example")
            {
                m_client_id_apikey = "<SHOPIFY_API_KEY_21>";
                m_client_id_apiSecrete = "<SHOPIFY_API_SECRET_21>";
            }
            else if(shop_name == "shop22.example")
            {
                m_client_id_apikey = "<SHOPIFY_API_KEY_22>";
                m_client_id_apiSecrete = "<SHOPIFY_API_SECRET_22>";
            }
            else if(shop_name == "shop23.example")
            {
                m_client_id_apikey = "<SHOPIFY_API_KEY_23>";
                m_client_id_apiSecrete = "<SHOPIFY_API_SECRET_23>";
            }
            else if(shop_name == "shop24.example")
            {
                m_client_id_apikey = "<SHOPIFY_API_KEY_24>";
                m_client_id_apiSecrete = "<SHOPIFY_API_SECRET_24>";
            }

            else if(shop_name == "shop25.example")
            {
                m_client_id_apikey = "<SHOPIFY_API_KEY_25>";
                m_client_id_apiSecrete = "<SHOPIFY_API_SECRET_25>";
            }
            else if (shop_name == "shop26.example")
            {
                m_client_id_apikey = "<SHOPIFY_API_KEY_26>";
                m_client_id_apiSecrete = "<SHOPIFY_API_SECRET_26>";
            }
            else if (shop_name == "shop27.example")
            {
                m_client_id_apikey = "<SHOPIFY_API_KEY_27>";
                m_client_id_apiSecrete = "<SHOPIFY_API_SECRET_27>";
            }
            else if (shop_name == "shop28.example")
            {
                m_client_id_apikey = "<SHOPIFY_API_KEY_28>";
                m_client_id_apiSecrete = "<SHOPIFY_API_SECRET_28>";
            }
            else if (shop_name == "shop29.example")
            {
                m_client_id_apikey = "<SHOPIFY_API_KEY_29>";
                m_client_id_apiSecrete = "<SHOPIFY_API_SECRET_29>";
            }
            else if (shop_name == "shop30.example")
            {
                m_client_id_apikey = "<SHOPIFY_API_KEY_30>";
                m_client_id_apiSecrete = "<SHOPIFY_API_SECRET_30>";
            }
            else if (shop_name == "shop31.example")
            {
                m_client_id_apikey = "<SHOPIFY_API_KEY_31>";
                m_client_id_apiSecrete = "<SHOPIFY_API_SECRET_31>";
            }
            else if (shop_name == "shop32.example")
            {
                m_client_id_apikey = "<SHOPIFY_API_KEY_32>";
                m_client_id_apiSecrete = "<SHOPIFY_API_SECRET_32>";
            }
            else if (shop_name == "shop33.example")
            {
                m_client_id_apikey = "<SHOPIFY_API_KEY_33>";
                m_client_id_apiSecrete = "<SHOPIFY_API_SECRET_33>";
            }
            else if (shop_name == "shop34.example")
            {
                m_client_id_apikey = "<SHOPIFY_API_KEY_34>";
                m_client_id_apiSecrete = "<SHOPIFY_API_SECRET_34>";
            }
            else if (shop_name == "shop35.example")
            {
                m_client_id_apikey = "<SHOPIFY_API_KEY_35>";
                m_client_id_apiSecrete = "<SHOPIFY_API_SECRET_35>";
            }
            else if (shop_name == "shop36.example")
            {
                m_client_id_apikey = "<SHOPIFY_API_KEY_36>";
                m_client_id_apiSecrete = "<SHOPIFY_API_SECRET_36>";
            }
            else if (shop_name == "shop37.example")
            {
                m_client_id_apikey = "<SHOPIFY_API_KEY_37>";
                m_client_id_apiSecrete = "<SHOPIFY_API_SECRET_37>";
            }
            else if (shop_name == "shop38.example")
            {
                m_client_id_apikey = "<SHOPIFY_API_KEY_38>";
                m_client_id_apiSecrete = "<SHOPIFY_API_SECRET_38>";
            }
            else if (shop_name == "shop39.example")
            {
                m_client_id_apikey = "<SHOPIFY_API_KEY_39>";
                m_client_id_apiSecrete = "<SHOPIFY_API_SECRET_39>";
            }
            else if (shop_name == "shop40.example")
            {
                m_client_id_apikey = "<SHOPIFY_API_KEY_40>";
                m_client_id_apiSecrete = "<SHOPIFY_API_SECRET_40>";
            }
            else if (shop_name == "shop41.example")
            {
                m_client_id_apikey = "<SHOPIFY_API_KEY_41>";
                m_client_id_apiSecrete = "<SHOPIFY_API_SECRET_41>";
            }
            else if (shop_name == "shop42.example")
            {
                m_client_id_apikey = "<SHOPIFY_API_KEY_42>";
                m_client_id_apiSecrete = "<SHOPIFY_API_SECRET_42>";
            }
            else if (shop_name == "shop43.example")
            {
                m_client_id_apikey = "<SHOPIFY_API_KEY_43>";
                m_client_id_apiSecrete = "<SHOPIFY_API_SECRET_43>";
            }
            else if (shop_name == "shop44.example")
            {
                m_client_id_apikey = "<SHOPIFY_API_KEY_44>";
                m_client_id_apiSecrete = "<SHOPIFY_API_SECRET_44>";
            }
            else if (shop_name == "shop45.example")
            {
                m_client_id_apikey = "<SHOPIFY_API_KEY_45>";
                m_client_id_apiSecrete = "<SHOPIFY_API_SECRET_45>";
            }

            else if (shop_name == "shop46.example")
            {
                m_client_id_apikey = "<SHOPIFY_API_KEY_46>";
                m_client_id_apiSecrete = "<SHOPIFY_API_SECRET_46>";
            }
            else if (shop_name == "shop47.example")
            {
                m_client_id_apikey = "<SHOPIFY_API_KEY_47>";
                m_client_id_apiSecrete = "<SHOPIFY_API_SECRET_47>";
            }
            else if (shop_name == "shop48.example")
            {
                m_client_id_apikey = "<SHOPIFY_API_KEY_48>";
                m_client_id_apiSecrete = "<SHOPIFY_API_SECRET_48>";
            }
            else if (shop_name == "shop49.example")
            {
                m_client_id_apikey = "<SHOPIFY_API_KEY_49>";
                m_client_id_apiSecrete = "<SHOPIFY_API_SECRET_49>";
            }
            else if (shop_name == "shop50.example")
            {
                m_client_id_apikey = "<SHOPIFY_API_KEY_50>";
                m_client_id_apiSecrete = "<SHOPIFY_API_SECRET_50>";
            }
            else if (shop_name == "shop51.example")
            {
                m_client_id_apikey = "<SHOPIFY_API_KEY_51>";
                m_client_id_apiSecrete = "<SHOPIFY_API_SECRET_51>";
            }
            else if (shop_name == "shop52.example")
            {
                m_client_id_apikey = "<SHOPIFY_API_KEY_52>";
                m_client_id_apiSecrete = "<SHOPIFY_API_SECRET_52>";
            }

        }

        /// <summary>
        /// Asks the shop's authorize page for the scopes in the query and returns nothing. Any
        /// failure, including an error status, ends the call quietly, so the caller cannot tell
        /// whether the request went through.
        /// </summary>
        public static void AuthorizeShop(String state, String shop_name)
        {
            try
            {
                getClientID(shop_name);
                // Here shop_name is placed in front of the myshopify.com domain, while
                // GetAuthToken and DownloadOrder use shop_name as the whole host. The state value
                // is passed through unchanged, so the callback can tie the answer to this request.
                string step3_uri = "https://" + shop_name + ".myshopify.com/admin/oauth/authorize?client_id=" + m_client_id_apikey + "&scope=write_products,read_products,read_customers&redirect_uri=https://app.example/ABDataService/ShopifyFentemexIntergrationCallback&state=" + state;

                // ServicePointManager settings are process-wide, so this also forces TLS 1.2 for
                // every later HttpWebRequest in the process.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(step3_uri);
                request.UseDefaultCredentials = true;
                // NoCacheNoStore sends each authorize request to the server instead of answering
                // it from a local cache.
                request.CachePolicy = new System.Net.Cache.HttpRequestCachePolicy(System.Net.Cache.HttpRequestCacheLevel.NoCacheNoStore);
                // GetResponse throws a WebException on a 4xx or 5xx status; the catch below takes
                // it along with any other exception.
                HttpWebResponse webResponse = (HttpWebResponse)request.GetResponse();
                // The body is never read; closing the response frees the connection.
                webResponse.Close();

            }
            catch (Exception ex)
            {


            }

        }

        /// <summary>
        /// Returns the access token, or an empty string if the status is not OK, the body is blank,
        /// or any exception is thrown. Callers must treat an empty result as failure.
        /// </summary>
        public static string GetAuthToken(string shop_name, string code)
        {
            string auth_token = "";
            try
            {
                getClientID(shop_name);
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                // Unlike AuthorizeShop, shop_name is the whole host here, so it must already
                // include the domain.
                IRestClient restClient = new RestClient(string.Format("https://{0}", shop_name));
                // The key, secret and one-time code go in the query string of an empty POST. Each
                // part is appended as given, so the code must already be URL-safe.
                var request = new RestRequest("/admin/oauth/access_token/?client_id=" + m_client_id_apikey + "&client_secret=" + m_client_id_apiSecrete + "&code=" + code, Method.POST);


                IRestResponse response = restClient.Execute(request);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    if (!string.IsNullOrWhiteSpace(response.Content))
                    {
                        dynamic dyn_data = IntegrationConvert.JsonToDynamicObject(response.Content);
                        // Reads access_token from the parsed JSON body, and that value becomes the
                        // method's result.
                        auth_token = dyn_data.access_token;
                    }
                }
            }
            catch (Exception ex)
            {

            }
            return auth_token;

        }

        /// <summary>
        /// Parses a timestamp, normalizes it and returns it as text. The result format comes from
        /// IntegrationConvert.ToDateTimeString.
        /// </summary>
        public static string GetDate(string shopify_date)
        {
            DateTime dt_shopify;
            // Starts at DateTime's default value; both paths below replace it or throw, so the
            // default is never returned as it stands.
            dt_shopify = new DateTime();
            try
            {
                // DateTime.Parse follows the current culture, and it turns a value with a zone
                // offset into local time.
                dt_shopify = DateTime.Parse(shopify_date);
            }
            catch (Exception ex)
            {
                // Fallback for text that Parse rejects. It reads the year, month and day before
                // 'T' and the hour, minute and second after it. With no 'T', a1[1] throws, and
                // because this catch has no guard, that exception reaches the caller.
                string[] a1 = shopify_date.Split('T');
                string[] a2 = a1[0].Split('-');
                string[] a3 = a1[1].Split(':');
                // The DateTime constructor throws if any part is out of range, for example a month
                // of 13, and that exception also goes to the caller.
                dt_shopify = new DateTime(IntegrationConvert.ToInt32(a2[0]), IntegrationConvert.ToInt32(a2[1]), IntegrationConvert.ToInt32(a2[2]),
                                          IntegrationConvert.ToInt32(a3[0]), IntegrationConvert.ToInt32(a3[1]), IntegrationConvert.ToInt32(a3[2]));
            }
            // Both parse paths end here, so the output format is the same whichever one succeeded.
            return IntegrationConvert.ToDateTimeString(dt_shopify);
        }

        /// <summary>
        /// Fetches orders created between the two bounds and returns the combined orders JSON as
        /// text inside an Ok result, or an Error result with a message. Network and parse
        /// exceptions are not caught here.
        /// </summary>
        public static IntegrationRetObject DownloadOrder(string created_at_min, string created_at_max, string shop_name, string auth_token)
        {
            // Both bounds pass through IntegrationConvert helpers before they are put into the
            // query string unescaped.
            created_at_min = IntegrationConvert.ToDateTime_DayStart(created_at_min);
            created_at_max = IntegrationConvert.ToDateTime_DayEnd(created_at_max);

            getClientID(shop_name);
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            IRestClient restClient       = new RestClient(string.Format("https://{0}", shop_name));
            // Basic authentication uses the app key as the user name and the shop's access token
            // as the password.
            restClient.Authenticator     = new HttpBasicAuthenticator(m_client_id_apikey, auth_token);
            // 250 is the largest page size the query asks for. Larger ranges come back as several
            // pages, which the loop below gathers.
            string request_url = "/admin/api/2023-01/orders.json?created_at_min=" + created_at_min + "&created_at_max=" + created_at_max + "&limit=250";
            RestRequest request          = new RestRequest(request_url, Method.GET);
            IRestResponse response       = restClient.Execute(request);
            if (response.StatusCode != HttpStatusCode.OK)
            {
                string ret_msg = "";
                if (!string.IsNullOrWhiteSpace(response.Content))
                {
                    dynamic dynamicObject  = IntegrationConvert.JsonToDynamicObject(response.Content);
                    // The errors value from the body, if there is one, becomes the message;
                    // otherwise the message ends with an empty suffix.
                    if (dynamicObject != null && dynamicObject.errors != null)
                        ret_msg = dynamicObject.errors;
                }
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Response StatusCode is not OK :: " + ret_msg);
            }

            else if (string.IsNullOrWhiteSpace(response.Content))
                return new IntegrationRetObject(IntegrationReturnCode.Error, "Response content is blank");

            else
            {
                // Shopify gives at most 250 orders a page and names the next page in the Link
                // header, so the orders of the pages that follow are added to the first page's list.
                // A single page is returned as it came.
                JObject all = null;
                // Each pass reads the Link header of the page just fetched, so the loop follows
                // the chain of pages until one has no next link.
                for (IRestResponse page = response; ;)
                {
                    // The regex takes the URL inside angle brackets that is directly followed by
                    // rel="next". If the header also names a previous page first, the match at
                    // that entry fails and the search moves on to the next entry.
                    Match next = Regex.Match(IntegrationConvert.ToString(page.Headers.FirstOrDefault(h => string.Equals(h.Name, "Link", StringComparison.OrdinalIgnoreCase))?.Value), "<([^>]+)>;\\s*rel=\"next\"");
                    // No Link header, or no next entry, ends the loop. The first page always
                    // passes through this check.
                    if (!next.Success) break;
                    // Only the path and query of the next URL are sent, because restClient already
                    // holds the host and the authenticator.
                    page = restClient.Execute(new RestRequest(new Uri(next.Groups[1].Value).PathAndQuery, Method.GET));
                    // A failed later page discards every page already gathered and returns only an
                    // error.
                    if (page.StatusCode != HttpStatusCode.OK || string.IsNullOrWhiteSpace(page.Content))
                        return new IntegrationRetObject(IntegrationReturnCode.Error, "Response StatusCode is not OK :: " + page.Content);
                    // Parses the first page lazily, only once a second page exists. It uses
                    // response rather than page, because page now holds the later page.
                    if (all == null) all = JObject.Parse(response.Content);
                    ((JArray)all["orders"]).Merge(JObject.Parse(page.Content)["orders"]);
                }
                // Example: pages of 250, 250 and 40 orders give one compact JSON document whose
                // orders array holds 540 entries. With a single page, the original content is
                // returned unchanged.
                return new IntegrationRetObject(IntegrationReturnCode.Ok, all == null ? response.Content : all.ToString(Formatting.None));
            }
        }


    }
}
