// Stand-in for the Amazon MWS client libraries (MarketplaceWebService, MarketplaceWebServiceOrders,
// FBAInventoryServiceMWS), which no registry serves: only the types and members the library calls.
// Each call is a signed MWS request (signature version 2, HmacSHA256) posted to the config's
// ServiceURL; the XML reply is read into the response classes by element name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;

namespace AmazonMws
{
    internal static class MwsConnection
    {
        public static string Timestamp(DateTime value) => value.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture);

        static string Encode(string value) => Uri.EscapeDataString(value ?? "");

        /// <summary>Posts the signed request and copies the reply into output; an MWS error reply throws.</summary>
        public static void Post(string serviceUrl, string path, string version, string accessKey, string secretKey, string userAgent, IDictionary<string, string> parameters, Stream output)
        {
            var all = new SortedDictionary<string, string>(parameters.Where(p => p.Value != null).ToDictionary(p => p.Key, p => p.Value), StringComparer.Ordinal)
            {
                ["AWSAccessKeyId"] = accessKey,
                ["SignatureMethod"] = "HmacSHA256",
                ["SignatureVersion"] = "2",
                ["Timestamp"] = Timestamp(DateTime.UtcNow),
                ["Version"] = version
            };
            Uri uri = new Uri(serviceUrl.TrimEnd('/') + path);
            string query = string.Join("&", all.Select(p => Encode(p.Key) + "=" + Encode(p.Value)));
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(secretKey)))
                query += "&Signature=" + Encode(Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes("POST\n" + uri.Host.ToLowerInvariant() + "\n" + uri.AbsolutePath + "\n" + query))));

            var request = (HttpWebRequest)WebRequest.Create(uri);
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded; charset=utf-8";
            request.UserAgent = userAgent;
            byte[] body = Encoding.UTF8.GetBytes(query);
            using (Stream requestStream = request.GetRequestStream())
                requestStream.Write(body, 0, body.Length);
            try
            {
                using (WebResponse response = request.GetResponse())
                using (Stream stream = response.GetResponseStream())
                    stream.CopyTo(output);
            }
            catch (WebException e) when (e.Response != null)
            {
                string text = new StreamReader(e.Response.GetResponseStream()).ReadToEnd();
                string message = text;
                try { message = XDocument.Parse(text).Descendants().First(x => x.Name.LocalName == "Message").Value; } catch (Exception) { }
                // This stub throws InvalidOperationException carrying the reply's Message element,
                // or the whole reply text. The real MWS client libraries instead throw their own
                // service exception types, which carry the error code and HTTP status.
                throw new InvalidOperationException(message, e);
            }
        }

        public static T Call<T>(string serviceUrl, string path, string version, string accessKey, string secretKey, string userAgent, IDictionary<string, string> parameters) where T : new()
        {
            using (var reply = new MemoryStream())
            {
                Post(serviceUrl, path, version, accessKey, secretKey, userAgent, parameters, reply);
                reply.Position = 0;
                return (T)Read(XDocument.Load(reply).Root, typeof(T));
            }
        }

        /// <summary>Reads an element into an object of the type, each property from the child element of its name.</summary>
        static object Read(XElement element, Type type)
        {
            object target = Activator.CreateInstance(type);
            foreach (PropertyInfo property in type.GetProperties())
            {
                Type itemType = property.PropertyType.IsGenericType && property.PropertyType.GetGenericTypeDefinition() == typeof(List<>) ? property.PropertyType.GetGenericArguments()[0] : null;
                if (itemType != null)
                {
                    var list = (IList)Activator.CreateInstance(property.PropertyType);
                    var named = element.Elements().Where(e => e.Name.LocalName == property.Name).ToList();
                    // Either a container of items (named after the item type, or "member"), or the items themselves repeated.
                    var items = named.Count == 1 && named[0].Elements().All(e => e.Name.LocalName == itemType.Name || e.Name.LocalName == "member") ? named[0].Elements() : named;
                    foreach (XElement item in items)
                        list.Add(itemType == typeof(string) ? item.Value : Read(item, itemType));
                    property.SetValue(target, list);
                    continue;
                }
                XElement child = element.Elements().FirstOrDefault(e => e.Name.LocalName == property.Name);
                if (child == null)
                    continue;
                Type valueType = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                if (valueType == typeof(string))
                    property.SetValue(target, child.Value);
                else if (valueType == typeof(DateTime))
                    property.SetValue(target, DateTime.Parse(child.Value, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal));
                else if (valueType.IsPrimitive || valueType == typeof(decimal))
                    property.SetValue(target, Convert.ChangeType(child.Value, valueType, CultureInfo.InvariantCulture));
                else
                    property.SetValue(target, Read(child, valueType));
            }
            return target;
        }

        /// <summary>Writes an object as XML, each property as an element of its name.</summary>
        public static string ToXml(object value) => Write(value.GetType().Name, value).ToString();

        static XElement Write(string name, object value)
        {
            var element = new XElement(name);
            foreach (PropertyInfo property in value.GetType().GetProperties())
            {
                object child = property.GetValue(value);
                if (child == null)
                    continue;
                if (child is IList list && !(child is string))
                    element.Add(new XElement(property.Name, list.Cast<object>().Select(item => item is string ? new XElement(property.Name, item) : Write(item.GetType().Name, item))));
                else if (child is string || child is DateTime || child.GetType().IsPrimitive || child is decimal)
                    element.Add(new XElement(property.Name, child is DateTime date ? Timestamp(date) : child is bool flag ? (flag ? "true" : "false") : Convert.ToString(child, CultureInfo.InvariantCulture)));
                else
                    element.Add(Write(property.Name, child));
            }
            return element;
        }

        public static void AddList(IDictionary<string, string> parameters, string prefix, IEnumerable<string> values)
        {
            int n = 1;
            foreach (string value in values ?? Enumerable.Empty<string>())
                parameters[prefix + "." + n++] = value;
        }

        public static string Optional(DateTime? value) => value.HasValue ? Timestamp(value.Value) : null;
    }
}

namespace MarketplaceWebServiceOrders
{
    using AmazonMws;
    using MarketplaceWebServiceOrders.Model;

    public class MarketplaceWebServiceOrdersConfig
    {
        public string ServiceURL { get; set; }
        internal string UserAgent = "MarketplaceWebServiceOrders";

        public void SetUserAgentHeader(string applicationName, string applicationVersion, string programmingLanguage)
        {
            UserAgent = applicationName + "/" + applicationVersion + " (Language=" + programmingLanguage + ")";
        }
    }

    public class MarketplaceWebServiceOrdersClient
    {
        readonly string accessKey, secretKey;
        readonly MarketplaceWebServiceOrdersConfig config;

        public MarketplaceWebServiceOrdersClient(string accessKey, string secretKey, MarketplaceWebServiceOrdersConfig config)
        {
            this.accessKey = accessKey;
            this.secretKey = secretKey;
            this.config = config;
        }

        T Call<T>(string action, string sellerId, string authToken, Dictionary<string, string> parameters) where T : new()
        {
            parameters["Action"] = action;
            parameters["SellerId"] = sellerId;
            parameters["MWSAuthToken"] = authToken;
            return MwsConnection.Call<T>(config.ServiceURL, "/Orders/2013-09-01", "2013-09-01", accessKey, secretKey, config.UserAgent, parameters);
        }

        public ListOrdersResponse ListOrders(ListOrdersRequest request)
        {
            var parameters = new Dictionary<string, string> { ["CreatedAfter"] = MwsConnection.Optional(request.CreatedAfter), ["CreatedBefore"] = MwsConnection.Optional(request.CreatedBefore) };
            MwsConnection.AddList(parameters, "MarketplaceId.Id", request.MarketplaceId);
            return Call<ListOrdersResponse>("ListOrders", request.SellerId, request.MWSAuthToken, parameters);
        }

        public ListOrdersByNextTokenResponse ListOrdersByNextToken(ListOrdersByNextTokenRequest request) =>
            Call<ListOrdersByNextTokenResponse>("ListOrdersByNextToken", request.SellerId, request.MWSAuthToken, new Dictionary<string, string> { ["NextToken"] = request.NextToken });

        public ListOrderItemsResponse ListOrderItems(ListOrderItemsRequest request) =>
            Call<ListOrderItemsResponse>("ListOrderItems", request.SellerId, request.MWSAuthToken, new Dictionary<string, string> { ["AmazonOrderId"] = request.AmazonOrderId });
    }
}

namespace MarketplaceWebServiceOrders.Model
{
    public class ListOrdersRequest
    {
        public ListOrdersRequest() { }
        public ListOrdersRequest(string sellerId, List<string> marketplaceId) { SellerId = sellerId; MarketplaceId = marketplaceId; }
        public string SellerId { get; set; }
        public List<string> MarketplaceId { get; set; }
        public string MWSAuthToken { get; set; }
        public DateTime? CreatedAfter { get; set; }
        public DateTime? CreatedBefore { get; set; }
    }

    public class ListOrdersByNextTokenRequest
    {
        public ListOrdersByNextTokenRequest() { }
        public ListOrdersByNextTokenRequest(string sellerId, string nextToken) { SellerId = sellerId; NextToken = nextToken; }
        public string SellerId { get; set; }
        public string NextToken { get; set; }
        public string MWSAuthToken { get; set; }
    }

    public class ListOrderItemsRequest
    {
        public ListOrderItemsRequest() { }
        public ListOrderItemsRequest(string sellerId, string amazonOrderId) { SellerId = sellerId; AmazonOrderId = amazonOrderId; }
        public string SellerId { get; set; }
        public string AmazonOrderId { get; set; }
        public string MWSAuthToken { get; set; }
    }

    public class ListOrdersResponse { public ListOrdersResult ListOrdersResult { get; set; } }
    public class ListOrdersResult { public string NextToken { get; set; } public List<Order> Orders { get; set; } }
    public class ListOrdersByNextTokenResponse { public ListOrdersByNextTokenResult ListOrdersByNextTokenResult { get; set; } }
    public class ListOrdersByNextTokenResult { public string NextToken { get; set; } public List<Order> Orders { get; set; } }
    public class ListOrderItemsResponse { public ListOrderItemsResult ListOrderItemsResult { get; set; } }
    public class ListOrderItemsResult { public string AmazonOrderId { get; set; } public List<OrderItem> OrderItems { get; set; } }

    public class Order
    {
        public string AmazonOrderId { get; set; }
        public DateTime PurchaseDate { get; set; }
        public string OrderStatus { get; set; }
        public string OrderType { get; set; }
        public string BuyerName { get; set; }
        public string BuyerEmail { get; set; }
        public string MarketplaceId { get; set; }
        public string PaymentMethod { get; set; }
        public decimal NumberOfItemsShipped { get; set; }
        public Money OrderTotal { get; set; }
        public Address ShippingAddress { get; set; }
    }

    public class OrderItem
    {
        public string ASIN { get; set; }
        public string SellerSKU { get; set; }
        public string OrderItemId { get; set; }
        public string Title { get; set; }
        public decimal QuantityOrdered { get; set; }
        public decimal QuantityShipped { get; set; }
        public Money ItemPrice { get; set; }
        public Money ItemTax { get; set; }
        public Money PromotionDiscount { get; set; }
        public string DestinationType { get; set; }
    }

    public class Money { public string CurrencyCode { get; set; } public string Amount { get; set; } }

    public class Address
    {
        public string Name { get; set; }
        public string AddressLine1 { get; set; }
        public string AddressLine2 { get; set; }
        public string AddressLine3 { get; set; }
        public string City { get; set; }
        public string County { get; set; }
        public string StateOrRegion { get; set; }
        public string PostalCode { get; set; }
        public string Phone { get; set; }
    }
}

namespace MarketplaceWebService
{
    using AmazonMws;
    using MarketplaceWebService.Model;

    public class MarketplaceWebServiceConfig
    {
        public string ServiceURL { get; set; }
        internal string UserAgent = "MarketplaceWebService";

        public void SetUserAgentHeader(string applicationName, string applicationVersion, string programmingLanguage)
        {
            UserAgent = applicationName + "/" + applicationVersion + " (Language=" + programmingLanguage + ")";
        }
    }

    public class MarketplaceWebServiceClient
    {
        readonly string accessKey, secretKey;
        readonly MarketplaceWebServiceConfig config;

        public MarketplaceWebServiceClient(string accessKey, string secretKey, MarketplaceWebServiceConfig config)
        {
            this.accessKey = accessKey;
            this.secretKey = secretKey;
            this.config = config;
        }

        Dictionary<string, string> Parameters(string action, string merchant, string authToken) =>
            new Dictionary<string, string> { ["Action"] = action, ["Merchant"] = merchant, ["MWSAuthToken"] = authToken };

        T Call<T>(Dictionary<string, string> parameters) where T : new() =>
            MwsConnection.Call<T>(config.ServiceURL, "/", "2009-01-01", accessKey, secretKey, config.UserAgent, parameters);

        public GetReportRequestListResponse GetReportRequestList(GetReportRequestListRequest request)
        {
            var parameters = Parameters("GetReportRequestList", request.Merchant, request.MWSAuthToken);
            parameters["RequestedFromDate"] = MwsConnection.Optional(request.RequestedFromDate);
            parameters["RequestedToDate"] = MwsConnection.Optional(request.RequestedToDate);
            MwsConnection.AddList(parameters, "ReportTypeList.Type", request.ReportTypeList?.Type);
            MwsConnection.AddList(parameters, "ReportRequestIdList.Id", request.ReportRequestIdList?.Id);
            return Call<GetReportRequestListResponse>(parameters);
        }

        public GetReportRequestListByNextTokenResponse GetReportRequestListByNextToken(GetReportRequestListByNextTokenRequest request)
        {
            var parameters = Parameters("GetReportRequestListByNextToken", request.Merchant, request.MWSAuthToken);
            parameters["NextToken"] = request.NextToken;
            return Call<GetReportRequestListByNextTokenResponse>(parameters);
        }

        public RequestReportResponse RequestReport(RequestReportRequest request)
        {
            var parameters = Parameters("RequestReport", request.Merchant, request.MWSAuthToken);
            parameters["ReportType"] = request.ReportType;
            parameters["StartDate"] = MwsConnection.Optional(request.StartDate);
            parameters["EndDate"] = MwsConnection.Optional(request.EndDate);
            return Call<RequestReportResponse>(parameters);
        }

        /// <summary>Writes the report body into the request's Report stream.</summary>
        public GetReportResponse GetReport(GetReportRequest request)
        {
            var parameters = Parameters("GetReport", request.Merchant, request.MWSAuthToken);
            parameters["ReportId"] = request.ReportId;
            MwsConnection.Post(config.ServiceURL, "/", "2009-01-01", accessKey, secretKey, config.UserAgent, parameters, request.Report);
            request.Report.Flush();
            // This stub returns an empty GetReportResponse, unlike the real client, whose response
            // carries a GetReportResult.
            return new GetReportResponse();
        }
    }
}

namespace MarketplaceWebService.Model
{
    using AmazonMws;

    public class TypeList { public List<string> Type { get; set; } }
    public class IdList { public List<string> Id { get; set; } }

    public class GetReportRequestListRequest
    {
        public string Merchant { get; set; }
        public string MWSAuthToken { get; set; }
        public DateTime? RequestedFromDate { get; set; }
        public DateTime? RequestedToDate { get; set; }
        public TypeList ReportTypeList { get; set; }
        public IdList ReportRequestIdList { get; set; }
    }

    public class GetReportRequestListByNextTokenRequest
    {
        public string Merchant { get; set; }
        public string MWSAuthToken { get; set; }
        public string NextToken { get; set; }
    }

    public class RequestReportRequest
    {
        public string Merchant { get; set; }
        public string MWSAuthToken { get; set; }
        public string ReportType { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
    }

    public class GetReportRequest
    {
        public string Merchant { get; set; }
        public string MWSAuthToken { get; set; }
        public string ReportId { get; set; }
        public Stream Report { get; set; }
    }

    public class GetReportRequestListResponse
    {
        public GetReportRequestListResult GetReportRequestListResult { get; set; }
        public string ToXML() => MwsConnection.ToXml(this);
    }

    public class GetReportRequestListResult { public string NextToken { get; set; } public bool HasNext { get; set; } public List<ReportRequestInfo> ReportRequestInfo { get; set; } }
    public class GetReportRequestListByNextTokenResponse { public GetReportRequestListByNextTokenResult GetReportRequestListByNextTokenResult { get; set; } }
    public class GetReportRequestListByNextTokenResult { public string NextToken { get; set; } public bool HasNext { get; set; } public List<ReportRequestInfo> ReportRequestInfo { get; set; } }
    public class RequestReportResponse { public RequestReportResult RequestReportResult { get; set; } }
    public class RequestReportResult { public ReportRequestInfo ReportRequestInfo { get; set; } }
    public class GetReportResponse { }

    public class ReportRequestInfo
    {
        public string ReportRequestId { get; set; }
        public string ReportType { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public DateTime SubmittedDate { get; set; }
        public string ReportProcessingStatus { get; set; }
        public string GeneratedReportId { get; set; }
    }
}

namespace FBAInventoryServiceMWS
{
    using AmazonMws;
    using FBAInventoryServiceMWS.Model;

    public class FBAInventoryServiceMWSConfig
    {
        public string ServiceURL { get; set; }
    }

    public class FBAInventoryServiceMWSClient
    {
        readonly string accessKey, secretKey, userAgent;
        readonly FBAInventoryServiceMWSConfig config;

        public FBAInventoryServiceMWSClient(string accessKey, string secretKey, string applicationName, string applicationVersion, FBAInventoryServiceMWSConfig config)
        {
            this.accessKey = accessKey;
            this.secretKey = secretKey;
            this.config = config;
            userAgent = applicationName + "/" + applicationVersion;
        }

        public ListInventorySupplyResponse ListInventorySupply(ListInventorySupplyRequest request) =>
            MwsConnection.Call<ListInventorySupplyResponse>(config.ServiceURL, "/FulfillmentInventory/2010-10-01", "2010-10-01", accessKey, secretKey, userAgent, new Dictionary<string, string>
            {
                ["Action"] = "ListInventorySupply",
                ["SellerId"] = request.SellerId,
                ["MarketplaceId"] = request.MarketplaceId,
                ["MWSAuthToken"] = request.MWSAuthToken,
                ["QueryStartDateTime"] = MwsConnection.Optional(request.QueryStartDateTime)
            });
    }
}

namespace FBAInventoryServiceMWS.Model
{
    using AmazonMws;

    public class ListInventorySupplyRequest
    {
        public string SellerId { get; set; }
        public string MarketplaceId { get; set; }
        public string MWSAuthToken { get; set; }
        public DateTime? QueryStartDateTime { get; set; }
    }

    public class ListInventorySupplyResponse
    {
        public ListInventorySupplyResult ListInventorySupplyResult { get; set; }
        public string ToXML() => MwsConnection.ToXml(this);
    }

    public class ListInventorySupplyResult { public string NextToken { get; set; } public List<InventorySupply> InventorySupplyList { get; set; } }

    public class InventorySupply
    {
        public string SellerSKU { get; set; }
        public string FNSKU { get; set; }
        public string ASIN { get; set; }
        public decimal TotalSupplyQuantity { get; set; }
        public decimal InStockSupplyQuantity { get; set; }
    }
}
