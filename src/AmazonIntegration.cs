/*
 * Pulls orders from the marketplace order service, requests and downloads reports, and turns
 * settlement report files into per-order totals. Every call builds a fresh client from the static
 * settings, but seller id and auth token live in static fields that any method given a non-null
 * setup overwrites. GetRequestStatus and GetReport take no setup, so they use whatever an earlier
 * call stored. Orders flow from GetOrderList through GetOrderHeader and the two GetOrderDetail
 * overloads into the DataContract types declared here. Reports go from ReportRequest (request id)
 * to GetRequestStatus (generated report id) to GetReport (file on disk) to GetExcelData or
 * GetDataTableFromCSV, while GenerateSettlementReport runs listing, download, parsing and
 * GetSettlementInfo in one call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Security.Cryptography.X509Certificates;
using System.Web.Security;
using System.Security.Cryptography;
using System.IO;
using System.Security.AccessControl;
using Newtonsoft.Json.Linq;
using MarketplaceWebService;
using MarketplaceWebServiceOrders;
using MarketplaceWebServiceOrders.Model;
using FBAInventoryServiceMWS;
using FBAInventoryServiceMWS.Model;
using Newtonsoft.Json;

namespace Integration
{
    /// <summary>
    /// Holds no instance state; everything shared lives in the public static fields below, which
    /// are not readonly, so any caller inside or outside this class can change them between calls.
    /// </summary>
    public static class AmazonIntegration
    {
        /// <summary>
        /// Endpoint given to every config object built in this class, for orders, reports and
        /// inventory alike.
        /// </summary>
        static public string m_ServiceURL = "https://mws.amazonservices.in";
        /// <summary>
        /// Sent as the only marketplace on ListOrders and as the marketplace of the inventory
        /// request; report requests do not send it.
        /// </summary>
        static public string m_MarketPlaceID = "A21TJRUUN4KGV";
        /// <summary>
        /// Together with the secret key below, passed to every client constructor, so all requests
        /// are signed with this one pair whatever seller is set.
        /// </summary>
        static public string m_DeveleoperAccessKey = "YOUR_MWS_ACCESS_KEY";
        static public string m_DeveleoperSecretKey = "YOUR_MWS_SECRET_KEY";
        /// <summary>
        /// Used in every user agent header and as the application name of the inventory client.
        /// </summary>
        static public string m_ApplicationName = "FenteMexIntegration";
        /// <summary>
        /// Replaced by setup.seller_id whenever a method receives a non-null setup; methods without
        /// a setup parameter read the last value stored here.
        /// </summary>
        static public string m_SellerID = "YOUR_SELLER_ID";
        /// <summary>
        /// Sent as MWSAuthToken on every request; replaced by setup.auth_token together with
        /// m_SellerID.
        /// </summary>
        static public string m_AuthTokenForABSellerToABDeveloper = "YOUR_MWS_AUTH_TOKEN";

        /// <summary>
        /// Serializable totals, with counts as int and amounts as double, all starting at zero so
        /// an unfilled instance serializes as zeros.
        /// </summary>
        [DataContract]
        public class AmazonStatstics
        {
            [DataMember]
            public int TotalInvMTD_Count = 0;
            [DataMember]
            public double TotalInvMTD_Amount = 0;
            [DataMember]
            public int BookedInvMTD_Count = 0;
            [DataMember]
            public double BookedInvMTD_Amount = 0;
            [DataMember]
            public int TotalReturnMTD_Count = 0;
            [DataMember]
            public double TotalReturnMTD_Amount = 0;
            [DataMember]
            public int BookedReturnMTD_Count = 0;
            [DataMember]
            public double BookedReturnMTD_Amount= 0;
            [DataMember]
            public double PendingCollectionMTD = 0;
            [DataMember]
            public double CollectionMTD = 0;
            [DataMember]
            public double ChargesMTD = 0;
            [DataMember]
            public double TCSMTD = 0;
        }
        /// <summary>
        /// Filled by ReportRequest from the service's reply and returned as JSON; its
        /// ReportRequestId is the value GetRequestStatus expects.
        /// </summary>
        [DataContract]
        public class AmazonReportRequestInfo
        {
            [DataMember]
            public string ReportRequestId;
            [DataMember]
            public string ReportType;
            [DataMember]
            public DateTime StartDate;
            [DataMember]
            public DateTime EndDate;
        }
        /// <summary>
        /// Only seller_id and auth_token are read by this class; they are copied into the static
        /// fields before each request that accepts a setup.
        /// </summary>
        [DataContract]
        public class IntegrationSetup
        {
            [DataMember]
            public string seller_id;
            [DataMember]
            public string auth_token;
            [DataMember]
            public string party_id;
            [DataMember]
            public string auth_token_spapi;
        }

        /// <summary>
        /// Result of GetSettlementInfo for one generated settlement report: report type, the
        /// request's start and end dates as strings, the report id and one detail row per order id.
        /// </summary>
        [DataContract]
        public class amazon_generate_settlement_response
        {
            [DataMember]
            public string report_type;
            [DataMember]
            public string start_date;
            [DataMember]
            public string end_date;
            [DataMember]
            public string generated_report_id;
            [DataMember]
            public List<amazon_generate_settlement_response_detail> detail;
        }
        /// <summary>
        /// One order's summed settlement lines; the settlement fields repeat the report's header
        /// row, so every detail of one report carries the same settlement id, dates and total.
        /// </summary>
        [DataContract]
        public class amazon_generate_settlement_response_detail
        {
            [DataMember]
            public string settlement_id;
            [DataMember]
            public string settlement_start_date;
            [DataMember]
            public string settlement_end_date;
            [DataMember]
            public string settlement_deposite_date;
            /// <summary>
            /// Copied from the header row's total-amount, not summed from the detail rows.
            /// </summary>
            [DataMember]
            public double total_amount;
            [DataMember]
            public string order_id;
            [DataMember]
            public double amount;
            [DataMember]
            public double tcs;
            [DataMember]
            public double charges;
            [DataMember]
            public double promo;
            /// <summary>
            /// Sum of amount, tcs, charges and promo as read, with no sign change, so fees and
            /// discounts reduce it only if the report stores them as negative values.
            /// </summary>
            [DataMember]
            public double net_pay;
            /// <summary>
            /// Filled only for the group of rows with a blank order id, where each line's type,
            /// description and amount are listed.
            /// </summary>
            [DataMember]
            public string narration;
        }
        /// <summary>
        /// One order header plus its line items, as built by GetOrderList.
        /// </summary>
        [DataContract]
        public class AmazonOrder
        {
            [DataMember]
            public AmazonOrderHeader ord;
            [DataMember]
            public List<AmazonOrderDetail> lstOrderItem;
        }
        /// <summary>
        /// Success false comes with a Message and a null lstOrders, both when no orders are found
        /// and when an exception is caught.
        /// </summary>
        [DataContract]
        public class AmazonOrderResp
        {
            [DataMember]
            public List<AmazonOrder> lstOrders;

            [DataMember]
            public string Message;
            [DataMember]
            public bool Success;
        }
        /// <summary>
        /// Flattened copy of the service's order; numeric fields default to zero when the service
        /// omits them.
        /// </summary>
        [DataContract]
        public class AmazonOrderHeader
        {
            [DataMember]
            public string BuyerName;
            [DataMember]
            public string BuyerEmail;
            [DataMember]
            public string MarketplaceId;
            [DataMember]
            public string PaymentMethod;
            [DataMember]
            public double NumberOfItemsShipped = 0;
            [DataMember]
            public double OrderTotal = 0;
            /// <summary>
            /// Left null when the order has no shipping address; otherwise a multi-line text built
            /// in GetOrderHeader.
            /// </summary>
            [DataMember]
            public string ShippingAddress;
            [DataMember]
            public string OrderStatus;
            [DataMember]
            public string PurchaseDate;
            [DataMember]
            public string PurchaseOrderNumber;
            [DataMember]
            public string OrderType;
            /// <summary>
            /// Holds the marketplace order id, the same value as PurchaseOrderNumber.
            /// </summary>
            [DataMember]
            public string RefVNo;
        }
        /// <summary>
        /// Flattened copy of one order item; money fields stay zero when the service sends no
        /// amount for them.
        /// </summary>
        [DataContract]
        public class AmazonOrderDetail
        {
            [DataMember]
            public string ASIN;
            [DataMember]
            public string SellerSKU;
            [DataMember]
            public string Title;
            [DataMember]
            public double QuantityShipped = 0;
            [DataMember]
            public double QuantityOrdered = 0;
            [DataMember]
            public double ItemPrice = 0;
            [DataMember]
            public double PromotionDiscount = 0;
            [DataMember]
            public double ItemTax = 0;
            [DataMember]
            public string OrderItemId;
            [DataMember]
            public string DestinationType;
        }

        /// <summary>
        /// Lists orders created between the two times, follows next tokens until the service
        /// returns no token or an empty page, drops canceled orders and fetches each remaining
        /// order's items with one extra request per order. All exceptions are caught and returned
        /// as Success false with the exception message.
        /// </summary>
        public static AmazonOrderResp GetOrderList(IntegrationSetup setup, DateTime CreatedAfter, DateTime CreatedBefore)
        {
            AmazonOrderResp ret = new AmazonOrderResp();
            try
            {
                // A null setup keeps the seller id and token from the previous call instead of
                // failing.
                if (setup != null)
                {
                    m_SellerID = setup.seller_id;
                    m_AuthTokenForABSellerToABDeveloper = setup.auth_token;
                }
                MarketplaceWebServiceOrdersConfig config = new MarketplaceWebServiceOrdersConfig();
                config.ServiceURL = m_ServiceURL;
                config.SetUserAgentHeader(m_ApplicationName, "1", "C#");
                ListOrdersRequest listOrdersRequest = new ListOrdersRequest(m_SellerID, new List<string> { m_MarketPlaceID });
                listOrdersRequest.MWSAuthToken = m_AuthTokenForABSellerToABDeveloper;
                listOrdersRequest.CreatedAfter = CreatedAfter;
                listOrdersRequest.CreatedBefore = CreatedBefore;
                MarketplaceWebServiceOrdersClient client = new MarketplaceWebServiceOrdersClient(m_DeveleoperAccessKey, m_DeveleoperSecretKey, config);
                // Call the service.  
                ListOrdersResponse response = client.ListOrders(listOrdersRequest);
                // An empty first page is reported as a failure with "Order not found", not as a
                // successful empty list.
                if (response == null || response.ListOrdersResult == null || response.ListOrdersResult.Orders == null || response.ListOrdersResult.Orders.Count == 0)
                {
                    ret.Success = false;
                    ret.Message = "Order not found";
                    return ret;
                }
                List<MarketplaceWebServiceOrders.Model.Order> lstOrders = new List<Order>();
                // The list object of the first response is reused and later pages are appended to
                // it directly.
                lstOrders = response.ListOrdersResult.Orders;
                string cNextToken = "";
                if (!string.IsNullOrWhiteSpace(response.ListOrdersResult.NextToken))
                {
                    cNextToken = response.ListOrdersResult.NextToken;
                    // Each loop makes one ListOrdersByNextToken call; a null or empty page ends
                    // paging even if the service still has a token.
                    while (cNextToken != "")
                    {
                        ListOrdersByNextTokenRequest listOrdersByNextTokenRequest = new ListOrdersByNextTokenRequest(m_SellerID, cNextToken);
                        listOrdersByNextTokenRequest.MWSAuthToken = m_AuthTokenForABSellerToABDeveloper;
                        ListOrdersByNextTokenResponse responseByNextToken = client.ListOrdersByNextToken(listOrdersByNextTokenRequest);
                        if (responseByNextToken == null || responseByNextToken.ListOrdersByNextTokenResult == null || responseByNextToken.ListOrdersByNextTokenResult.Orders == null || responseByNextToken.ListOrdersByNextTokenResult.Orders.Count == 0)
                            break;
                        lstOrders.AddRange(responseByNextToken.ListOrdersByNextTokenResult.Orders);
                        if (!string.IsNullOrWhiteSpace(responseByNextToken.ListOrdersByNextTokenResult.NextToken))
                            cNextToken = responseByNextToken.ListOrdersByNextTokenResult.NextToken;
                        else
                            cNextToken = "";
                    }
                }
                ret.lstOrders = new List<AmazonOrder>();
                foreach (Order oo in lstOrders)
                {
                    // The comparison is exact and case-sensitive, so only the status string
                    // "Canceled" is skipped.
                    if (oo.OrderStatus == "Canceled")
                        continue;
                    AmazonOrder order = new AmazonOrder();
                    order.ord = GetOrderHeader(oo);
                    // The inner call is the string overload, which calls the service and retries
                    // once; the outer call converts its OrderItem list into AmazonOrderDetail
                    // objects.
                    order.lstOrderItem = GetOrderDetail(GetOrderDetail(oo.AmazonOrderId, true));
                    ret.lstOrders.Add(order);
                }
                ret.Success = true;
                // The count is taken from all fetched orders, canceled ones included, so it can be
                // larger than lstOrders in the result.
                ret.Message = lstOrders.Count + " Order found";
                return ret;
            }
            catch (Exception ex)
            {
                // Any failure, including one while fetching a single order's header, discards the
                // orders gathered so far.
                ret.Success = false;
                ret.Message = ex.Message;

                return ret;
            }
        }
        /// <summary>
        /// Copies one service order into the flat header type; an exception part-way is swallowed
        /// and the partly filled object is still returned.
        /// </summary>
        static AmazonOrderHeader GetOrderHeader(Order o)
        {
            AmazonOrderHeader ret = new AmazonOrderHeader();
            try
            {
                ret.BuyerName = IntegrationConvert.ToString(o.BuyerName);
                ret.BuyerEmail = IntegrationConvert.ToString(o.BuyerEmail);
                ret.MarketplaceId = IntegrationConvert.ToString(o.MarketplaceId);
                ret.PaymentMethod = IntegrationConvert.ToString(o.PaymentMethod);
                ret.NumberOfItemsShipped = IntegrationConvert.ToDouble(o.NumberOfItemsShipped);
                ret.RefVNo = IntegrationConvert.ToString(o.AmazonOrderId);
                // OrderTotal is a money object that can be absent; absence gives a total of zero.
                if (o.OrderTotal != null)
                {
                    ret.OrderTotal = IntegrationConvert.ToDouble(o.OrderTotal.Amount);
                }
                else
                    ret.OrderTotal = 0;
                if (o.ShippingAddress != null)
                {
                    ret.ShippingAddress = IntegrationConvert.ToString(o.ShippingAddress.AddressLine1) + " " + IntegrationConvert.ToString(o.ShippingAddress.AddressLine2) + " " + IntegrationConvert.ToString(o.ShippingAddress.AddressLine3) + Environment.NewLine + IntegrationConvert.ToString(o.ShippingAddress.City) + " " + IntegrationConvert.ToString(o.ShippingAddress.StateOrRegion) + " " + IntegrationConvert.ToString(o.ShippingAddress.PostalCode) + Environment.NewLine + IntegrationConvert.ToString(o.ShippingAddress.County) + Environment.NewLine + "Ph: " + IntegrationConvert.ToString(o.ShippingAddress.Phone);
                }
                ret.OrderStatus = IntegrationConvert.ToString(o.OrderStatus);
                ret.PurchaseDate = IntegrationConvert.ToDateTimeString(o.PurchaseDate);
                ret.PurchaseOrderNumber = IntegrationConvert.ToString(o.AmazonOrderId);
                ret.OrderType = IntegrationConvert.ToString(o.OrderType);
            }
            catch (Exception ex)
            {
                // The message is read into a local and dropped, so the caller cannot tell a failed
                // copy from a complete one.
                string s = ex.Message;
            }
            return ret;
        }
        /// <summary>
        /// Maps service order items one by one into AmazonOrderDetail; an empty input gives an
        /// empty list, and a null input would throw in the foreach.
        /// </summary>
        static List<AmazonOrderDetail> GetOrderDetail(List<OrderItem> lst_odet)
        {
            List<AmazonOrderDetail> ret = new List<AmazonOrderDetail>();
            foreach (OrderItem oi in lst_odet)
            {
                AmazonOrderDetail od = new AmazonOrderDetail();
                od.ASIN = oi.ASIN;
                od.SellerSKU = oi.SellerSKU;
                od.Title = oi.Title;
                od.QuantityShipped = IntegrationConvert.ToDouble(oi.QuantityShipped);
                od.QuantityOrdered = IntegrationConvert.ToDouble(oi.QuantityOrdered);
                // Each money object is checked before reading Amount, so an item without a price,
                // discount or tax keeps the zero default.
                if(oi.ItemPrice!=null)
                    od.ItemPrice = IntegrationConvert.ToDouble(oi.ItemPrice.Amount);
                if(oi.PromotionDiscount!=null)
                    od.PromotionDiscount = IntegrationConvert.ToDouble(oi.PromotionDiscount.Amount);
                if(oi.ItemTax!=null)
                    od.ItemTax = IntegrationConvert.ToDouble(oi.ItemTax.Amount);
                od.OrderItemId = oi.OrderItemId;
                od.DestinationType = oi.DestinationType;
                ret.Add(od);
            }
            return ret;
        }
        /// <summary>
        /// Fetches the items of one order. When Retry is true an exception leads to one more
        /// attempt after five seconds with Retry false, so at most two requests are made; a second
        /// failure, like a null or empty response, yields an empty list.
        /// </summary>
        static List<OrderItem> GetOrderDetail(string order_id, bool Retry)
        {
            try
            {
                MarketplaceWebServiceOrdersConfig config = new MarketplaceWebServiceOrdersConfig();
                config.ServiceURL = m_ServiceURL;
                config.SetUserAgentHeader(m_ApplicationName, "1", "C#");
                ListOrderItemsRequest listOrderItemsRequest = new ListOrderItemsRequest(m_SellerID, order_id);
                listOrderItemsRequest.MWSAuthToken = m_AuthTokenForABSellerToABDeveloper;
                MarketplaceWebServiceOrdersClient client = new MarketplaceWebServiceOrdersClient(m_DeveleoperAccessKey, m_DeveleoperSecretKey, config);
                ListOrderItemsResponse listOrderItemsResponse = client.ListOrderItems(listOrderItemsRequest);
                if (listOrderItemsResponse == null || listOrderItemsResponse.ListOrderItemsResult == null || listOrderItemsResponse.ListOrderItemsResult.OrderItems == null || listOrderItemsResponse.ListOrderItemsResult.OrderItems.Count == 0)
                {
                    return new List<OrderItem>();
                }
                else
                {
                    return listOrderItemsResponse.ListOrderItemsResult.OrderItems;
                }
            }
            catch (Exception ex)
            {
                // The recursive call passes false, which is what stops a third attempt.
                if (Retry)
                {
                    System.Threading.Thread.Sleep(5000);
                    return GetOrderDetail(order_id, false);
                }
                else
                    return new List<OrderItem>();
            }
        }

        /// <summary>
        /// Returns a map from identifier-style keys to display headers for the GST sales report.
        /// Every mode gets the shared columns, and B2B_SalesReport adds seven more bill-to and
        /// buyer columns at the end. A fresh dictionary is built on each call, and Add throws on a
        /// repeated key, so every key listed must stay unique.
        /// </summary>
        public static Dictionary<string,string> GetReportColumn(AmazonReportRequestMode mode)
        {
            Dictionary<string,string> dicColumn = new Dictionary<string,string>();
            dicColumn.Add("Seller_Gstin","Seller Gstin");
            dicColumn.Add("Invoice_Number","Invoice Number");
            dicColumn.Add("Invoice_Date","Invoice Date");
            dicColumn.Add("Transaction_Type","Transaction Type");
            dicColumn.Add("Order_Id","Order Id");
            dicColumn.Add("Shipment_Id","Shipment Id");
            dicColumn.Add("Shipment_Date","Shipment Date");
            dicColumn.Add("Order_Date", "Order Date");
            dicColumn.Add("Shipment_Item_Id", "Shipment Item Id");
            dicColumn.Add("Quantity", "Quantity");
            dicColumn.Add("Item_Description", "Item Description");
            dicColumn.Add("Asin", "Asin");
            // The display text contains a slash while the key is "hsn", so this entry does not
            // follow the pattern of replacing spaces with underscores.
            dicColumn.Add("hsn", "Hsn/sac");
            dicColumn.Add("sku", "sku");
            dicColumn.Add("Item_Serial_No", "Item Serial No.");
            dicColumn.Add("Product_Tax_Code", "Product Tax Code");
            dicColumn.Add("Bill_From_City", "Bill From City");
            dicColumn.Add("Bill_From_State", "Bill From State");
            dicColumn.Add("Bill_From_Country", "Bill From Country");
            dicColumn.Add("Bill_From_Postal_Code", "Bill From Postal Code");
            dicColumn.Add("Ship_From_City", "Ship From City");
            dicColumn.Add("Ship_From_State", "Ship From State");
            dicColumn.Add("Ship_From_Country", "Ship From Country");
            dicColumn.Add("Ship_From_Postal_Code", "Ship From Postal Code");
            dicColumn.Add("Ship_To_City", "Ship To City");
            dicColumn.Add("Ship_To_State", "Ship To State");
            dicColumn.Add("Ship_To_Country", "Ship To Country");
            dicColumn.Add("Ship_To_Postal_Code", "Ship To Postal Code");
            dicColumn.Add("Invoice_Amount", "Invoice Amount");
            dicColumn.Add("Tax_Exclusive_Gross", "Tax Exclusive Gross");
            dicColumn.Add("Total_Tax_Amount", "Total Tax Amount");
            dicColumn.Add("Cgst_Rate", "Cgst Rate");
            dicColumn.Add("Sgst_Rate", "Sgst Rate");
            dicColumn.Add("Utgst_Rate", "Utgst Rate");
            dicColumn.Add("Igst_Rate", "Igst Rate");
            dicColumn.Add("Compensatory_Cess_Rate", "Compensatory Cess Rate");
            dicColumn.Add("Principal_Amount", "Principal Amount");
            dicColumn.Add("Principal_Amount_Basis", "Principal Amount Basis");
            dicColumn.Add("Cgst_Tax", "Cgst Tax");
            dicColumn.Add("Sgst_Tax", "Sgst Tax");
            dicColumn.Add("Igst_Tax", "Igst Tax");
            dicColumn.Add("Utgst_Tax", "Utgst Tax");
            dicColumn.Add("Compensatory_Cess_Tax", "Compensatory Cess Tax");
            dicColumn.Add("Shipping_Amount", "Shipping Amount");
            dicColumn.Add("Shipping_Amount_Basis", "Shipping Amount Basis");
            dicColumn.Add("Shipping_Cgst_Tax", "Shipping Cgst Tax");
            dicColumn.Add("Shipping_Sgst_Tax", "Shipping Sgst Tax");
            dicColumn.Add("Shipping_Utgst_Tax", "Shipping Utgst Tax");
            dicColumn.Add("Shipping_Igst_Tax", "Shipping Igst Tax");
            dicColumn.Add("Shipping_Cess_Tax_Amount", "Shipping Cess Tax Amount");
            dicColumn.Add("Gift_Wrap_Amount", "Gift Wrap Amount");
            dicColumn.Add("Gift_Wrap_Amount_Basis", "Gift Wrap Amount Basis");
            dicColumn.Add("Gift_Wrap_Cgst_Tax", "Gift Wrap Cgst Tax");
            dicColumn.Add("Gift_Wrap_Sgst_Tax", "Gift Wrap Sgst Tax");
            dicColumn.Add("Gift_Wrap_Utgst_Tax", "Gift Wrap Utgst Tax");
            dicColumn.Add("Gift_Wrap_Igst_Tax", "Gift Wrap Igst Tax");
            dicColumn.Add("Gift_Wrap_Compensatory_Cess_Tax", "Gift Wrap Compensatory Cess Tax");
            dicColumn.Add("Item_Promo_Discount", "Item Promo Discount");
            dicColumn.Add("Item_Promo_Discount_Basis", "Item Promo Discount Basis");
            dicColumn.Add("Item_Promo_Tax", "Item Promo Tax");
            dicColumn.Add("Shipping_Promo_Discount", "Shipping Promo Discount");
            dicColumn.Add("Shipping_Promo_Discount_Basis", "Shipping Promo Discount Basis");
            dicColumn.Add("Shipping_Promo_Tax", "Shipping Promo Tax");
            dicColumn.Add("Gift_Wrap_Promo_Discount", "Gift Wrap Promo Discount");
            dicColumn.Add("Gift_Wrap_Promo_Discount_Basis", "Gift Wrap Promo Discount Basis");
            dicColumn.Add("Gift_Wrap_Promo_Tax", "Gift Wrap Promo Tax");
            dicColumn.Add("Tcs_Cgst_Rate", "Tcs Cgst Rate");
            dicColumn.Add("Tcs_Cgst_Amount", "Tcs Cgst Amount");
            dicColumn.Add("Tcs_Sgst_Rate", "Tcs Sgst Rate");
            dicColumn.Add("Tcs_Sgst_Amount", "Tcs Sgst Amount");
            dicColumn.Add("Tcs_Utgst_Rate", "Tcs Utgst Rate");
            dicColumn.Add("Tcs_Utgst_Amount", "Tcs Utgst Amount");
            dicColumn.Add("Tcs_Igst_Rate", "Tcs Igst Rate");
            dicColumn.Add("Tcs_Igst_Amount", "Tcs Igst Amount");
            dicColumn.Add("Warehouse_Id", "Warehouse Id");
            dicColumn.Add("Fulfillment_Channel", "Fulfillment Channel");
            dicColumn.Add("Payment_Method_Code", "Payment Method Code");
            dicColumn.Add("Credit_Note_No", "Credit Note No");
            dicColumn.Add("Credit_Note_Date", "Credit Note Date");
            dicColumn.Add("Irn_Number", "Irn Number");
            dicColumn.Add("Irn_Filing_Status", "Irn Filing Status");
            dicColumn.Add("Irn_Date", "Irn Date");
            dicColumn.Add("Irn_Error_Code", "Irn Error Code");

            // B2C and settlement modes return only the shared columns.
            if (mode == AmazonReportRequestMode.B2B_SalesReport)
            {
                dicColumn.Add("Bill_To_City", "Bill To City");
                dicColumn.Add("Bill_To_State", "Bill To State");
                dicColumn.Add("Bill_To_Country", "Bill To Country");
                dicColumn.Add("Bill_To_Postalcode", "Bill To Postalcode");
                dicColumn.Add("Customer_Bill_To_Gstid", "Customer Bill To Gstid");
                dicColumn.Add("Customer_Ship_To_Gstid", "Customer Ship To Gstid");
                dicColumn.Add("Buyer_Name", "Buyer Name");
            }
            return dicColumn;
        }

        
        /// <summary>
        /// Returns the raw XML of the seller's report request list starting from a fixed date, or
        /// an empty string on any exception.
        /// </summary>
        public static string GetReportList(IntegrationSetup setup)
        {
            try
            {
                if (setup != null)
                {
                    m_SellerID = setup.seller_id;
                    m_AuthTokenForABSellerToABDeveloper = setup.auth_token;
                }
                MarketplaceWebService.MarketplaceWebServiceConfig config = new MarketplaceWebService.MarketplaceWebServiceConfig();
                config.ServiceURL = m_ServiceURL;
                config.SetUserAgentHeader(m_ApplicationName, "1", "C#");

                MarketplaceWebService.Model.GetReportRequestListRequest request = new MarketplaceWebService.Model.GetReportRequestListRequest();
                request.Merchant = m_SellerID;
                request.MWSAuthToken = m_AuthTokenForABSellerToABDeveloper;
                // The start date is fixed in code, so the result does not depend on any parameter
                // other than setup.
                request.RequestedFromDate = new DateTime(2020, 1, 24);
                MarketplaceWebService.MarketplaceWebServiceClient client = new MarketplaceWebService.MarketplaceWebServiceClient(m_DeveleoperAccessKey, m_DeveleoperSecretKey, config);
                MarketplaceWebService.Model.GetReportRequestListResponse response = client.GetReportRequestList(request);
                // The response is serialized back to XML unchanged; callers must parse it
                // themselves.
                string s = response.ToXML();
                return s;
            }
            catch (Exception ex)
            {
                return "";
            }
        }

        
        /// <summary>
        /// Returns the raw XML of the fulfilment inventory supply list for the configured
        /// marketplace, or an empty string on any exception.
        /// </summary>
        public static string GetFullInventory(IntegrationSetup setup)
        {
            try
            {
                if (setup != null)
                {
                    m_SellerID = setup.seller_id;
                    m_AuthTokenForABSellerToABDeveloper = setup.auth_token;
                }
                FBAInventoryServiceMWS.FBAInventoryServiceMWSConfig config = new FBAInventoryServiceMWS.FBAInventoryServiceMWSConfig();
                config.ServiceURL = m_ServiceURL;
                // This client takes the application name and version in its constructor instead of
                // through SetUserAgentHeader.
                FBAInventoryServiceMWS.FBAInventoryServiceMWSClient client = new FBAInventoryServiceMWS.FBAInventoryServiceMWSClient(m_DeveleoperAccessKey, m_DeveleoperSecretKey, m_ApplicationName, "1.0", config);
                FBAInventoryServiceMWS.Model.ListInventorySupplyRequest request  = new ListInventorySupplyRequest();
                request.SellerId = m_SellerID;
                request.MarketplaceId = m_MarketPlaceID;
                request.MWSAuthToken = m_AuthTokenForABSellerToABDeveloper;
                // The query start is fixed in code, like the report list above.
                request.QueryStartDateTime = new DateTime(2020, 1, 24);
                var response = client.ListInventorySupply(request);
                string s = response.ToXML();
                return s;
            }
            catch (Exception ex)
            {
                return "";
            }
        }
        /// <summary>
        /// Asks the report service to generate one report of the kind given by mode for the date
        /// range, and returns the request details as JSON when the service accepts it. Unlike the
        /// other entry points, a null setup is rejected with an error instead of reusing the stored
        /// seller.
        /// </summary>
        public static IntegrationRetObject ReportRequest(IntegrationSetup setup, AmazonReportRequestMode mode, string from_date, string to_date)
        {
            try
            {
                if (setup != null)
                {
                    m_SellerID = setup.seller_id;
                    m_AuthTokenForABSellerToABDeveloper = setup.auth_token;
                }
                else
                    return (new IntegrationRetObject(IntegrationReturnCode.Error, "Amazon Integration not configured, please configure in company setup-Integration option"));

                MarketplaceWebService.MarketplaceWebServiceConfig config = new MarketplaceWebService.MarketplaceWebServiceConfig();
                config.ServiceURL = m_ServiceURL;
                config.SetUserAgentHeader(m_ApplicationName, "1", "C#");
                MarketplaceWebService.Model.RequestReportRequest request = new MarketplaceWebService.Model.RequestReportRequest();
                request.Merchant = m_SellerID;
                request.MWSAuthToken = m_AuthTokenForABSellerToABDeveloper;
                // The dates arrive as strings and are converted by IntegrationConvert; the range
                // is sent as given, without day-start or day-end adjustment.
                request.StartDate = IntegrationConvert.ToDateTimeFromString(from_date);
                request.EndDate = IntegrationConvert.ToDateTimeFromString(to_date);
                // An unknown mode produces an empty report type, which is still sent to the
                // service.
                request.ReportType = GetReportType(mode);
                MarketplaceWebService.MarketplaceWebServiceClient client = new MarketplaceWebService.MarketplaceWebServiceClient(m_DeveleoperAccessKey, m_DeveleoperSecretKey, config);
                MarketplaceWebService.Model.RequestReportResponse response = client.RequestReport(request);
                if (response == null)
                    return (new IntegrationRetObject(IntegrationReturnCode.Error, "Request Response is null"));
                // Only the status "_SUBMITTED_" counts as success; a missing result object throws
                // here and is turned into the error message by the catch block.
                if (response.RequestReportResult.ReportRequestInfo.ReportProcessingStatus != "_SUBMITTED_")
                    return (new IntegrationRetObject(IntegrationReturnCode.Error, "Request Response status is " + response.RequestReportResult.ReportRequestInfo.ReportProcessingStatus));
                AmazonReportRequestInfo info = new AmazonReportRequestInfo();
                info.ReportRequestId = response.RequestReportResult.ReportRequestInfo.ReportRequestId;
                info.ReportType = response.RequestReportResult.ReportRequestInfo.ReportType;
                info.StartDate = response.RequestReportResult.ReportRequestInfo.StartDate;
                info.EndDate = response.RequestReportResult.ReportRequestInfo.EndDate;
                // The JSON text is carried in the return object for the caller to deserialize as
                // AmazonReportRequestInfo.
                return new IntegrationRetObject(IntegrationReturnCode.Ok, IntegrationConvert.ClassToJson(info));
            }
            catch (Exception ex)
            {
                return (new IntegrationRetObject(IntegrationReturnCode.Error, "Erro in Request " + ex.Message));
            }
        }
        /// <summary>
        /// Maps each mode to the service's report type name; any value outside the three cases
        /// returns an empty string.
        /// </summary>
        public static string GetReportType(AmazonReportRequestMode mode)
        {
            switch (mode)
            {
                case AmazonReportRequestMode.B2B_SalesReport:
                    return "GET_GST_MTR_B2B_CUSTOM";
                case AmazonReportRequestMode.B2C_SalesReport:
                    return "GET_GST_MTR_B2C_CUSTOM";
                case AmazonReportRequestMode.Payment_SettlementReport:
                    return "GET_V2_SETTLEMENT_REPORT_DATA_FLAT_FILE_V2";
            }
            return "";
        }
        /// <summary>
        /// Lists settlement report requests made between the start of from_date and the end of
        /// to_date, pages through them, skips those whose generated report id already appears in
        /// dsReport, downloads each remaining one as a tab-separated file and summarises it.
        /// Reports that fail to download, parse or yield a header row are skipped silently, and the
        /// result is the JSON list of summaries.
        /// </summary>
        public static IntegrationRetObject GenerateSettlementReport(IntegrationSetup setup, string from_date, string to_date, DataSet dsReport)
        {
            try
            {
                MarketplaceWebService.MarketplaceWebServiceConfig config = new MarketplaceWebService.MarketplaceWebServiceConfig();
                config.ServiceURL = m_ServiceURL;
                config.SetUserAgentHeader(m_ApplicationName, "1", "C#");

                if (setup != null)
                {
                    m_SellerID = setup.seller_id;
                    m_AuthTokenForABSellerToABDeveloper = setup.auth_token;
                }

                MarketplaceWebService.Model.GetReportRequestListRequest request = new MarketplaceWebService.Model.GetReportRequestListRequest();
                request.Merchant = m_SellerID;
                request.MWSAuthToken = m_AuthTokenForABSellerToABDeveloper;
                // Day start and day end widen the range to whole days, so the same date for both
                // arguments covers that full day.
                request.RequestedFromDate = IntegrationConvert.ToDateTime_DayStart(IntegrationConvert.ToDateTimeFromString(from_date));
                request.RequestedToDate = IntegrationConvert.ToDateTime_DayEnd(IntegrationConvert.ToDateTimeFromString(to_date));

                MarketplaceWebService.Model.TypeList list=new MarketplaceWebService.Model.TypeList();
                list.Type=new List<string>();
                // Only settlement reports are listed, whatever other report requests exist for the
                // seller.
                list.Type.Add(GetReportType(AmazonReportRequestMode.Payment_SettlementReport));
                request.ReportTypeList = list;
                MarketplaceWebService.MarketplaceWebServiceClient client = new MarketplaceWebService.MarketplaceWebServiceClient(m_DeveleoperAccessKey, m_DeveleoperSecretKey, config);
                MarketplaceWebService.Model.GetReportRequestListResponse response = client.GetReportRequestList(request);
                if (response == null)
                    return (new IntegrationRetObject(IntegrationReturnCode.Error, "Get Settlement response is null"));
                // An empty first page is an error here, while an empty later page simply adds
                // nothing.
                if (response.GetReportRequestListResult.ReportRequestInfo.Count == 0)
                    return (new IntegrationRetObject(IntegrationReturnCode.Error, "Get Settlement response is blank"));
                List<MarketplaceWebService.Model.ReportRequestInfo> lst = response.GetReportRequestListResult.ReportRequestInfo;
                string token = response.GetReportRequestListResult.NextToken;
                // Paging continues while a non-blank token comes back; a null page or a null list
                // ends it early.
                while (!string.IsNullOrWhiteSpace(token))
                {
                    MarketplaceWebService.Model.GetReportRequestListByNextTokenRequest requestByNextToken = new MarketplaceWebService.Model.GetReportRequestListByNextTokenRequest();
                    requestByNextToken.NextToken = token;
                    requestByNextToken.Merchant = m_SellerID;
                    requestByNextToken.MWSAuthToken = m_AuthTokenForABSellerToABDeveloper;
                    MarketplaceWebService.Model.GetReportRequestListByNextTokenResponse responseByNextToken = client.GetReportRequestListByNextToken(requestByNextToken);
                    if (responseByNextToken == null || responseByNextToken.GetReportRequestListByNextTokenResult == null || responseByNextToken.GetReportRequestListByNextTokenResult.ReportRequestInfo == null)
                        break;
                    lst.AddRange(responseByNextToken.GetReportRequestListByNextTokenResult.ReportRequestInfo);
                    token = responseByNextToken.GetReportRequestListByNextTokenResult.NextToken;
                }
                    
                List<amazon_generate_settlement_response> lstret = new List<amazon_generate_settlement_response>();
                foreach (MarketplaceWebService.Model.ReportRequestInfo ri in lst)
                {
                    // dsReport's first table is expected to have a report_id column; a null
                    // dataset or an empty first table disables the skip.
                    if (dsReport != null && dsReport.Tables[0].Rows.Count > 0)
                    {
                        // Single quotes are doubled for the filter expression, so an id like A'1
                        // is matched as 'A''1' rather than breaking the expression.
                        DataRow[] dr = dsReport.Tables[0].Select("report_id = '" + IntegrationConvert.ToString(ri.GeneratedReportId).Replace("'", "''") + "'");
                        if (dr != null && dr.Length > 0)
                            continue;
                    }
                    // The extension "csv" only names the saved file; the content is whatever the
                    // service returns.
                    IntegrationRetObject ret_fetch = GetReport(ri.GeneratedReportId,"csv");
                    if (ret_fetch.ReturnCode != IntegrationReturnCode.Ok)
                        continue;
                    // GetReport puts the saved path in JsonDataTable, which is why the path is
                    // read from there.
                    string file_path = ret_fetch.JsonDataTable;
                    // Settlement files are parsed with a tab separator, unlike the comma-separated
                    // sales files in GetExcelData.
                    DataTable dtRpt = GetDataTableFromCSV(file_path,'\t');
                    
                    if (dtRpt == null || dtRpt.Rows.Count == 0)
                        continue;
                    // The request's start and end times become the summary's dates; the settlement
                    // dates come from the file's header row instead.
                    amazon_generate_settlement_response s = GetSettlementInfo(dtRpt, IntegrationConvert.ToDateTimeString(ri.StartDate), IntegrationConvert.ToDateTimeString(ri.EndDate), ri.GeneratedReportId);
                    if (s != null)
                        lstret.Add(s);
                }

                return new IntegrationRetObject(IntegrationReturnCode.Ok, IntegrationConvert.ClassToJson(lstret));
            }
            catch (Exception ex)
            {
                return (new IntegrationRetObject(IntegrationReturnCode.Error, "Error in Get Settlement " + ex.Message));
            }
        }

        /// <summary>
        /// Summarises one settlement report table. It first finds the header row, the first row
        /// with blank amount-type, blank order-id and zero amount, and returns null if none exists.
        /// It then groups the other rows by order-id, sums amounts into sales, tcs, charges and
        /// promo by amount-type, and emits one detail per group with a non-zero sum. The table must
        /// have the columns amount-type, order-id, amount, amount-description and the header
        /// columns, or the indexers throw.
        /// </summary>
        public static amazon_generate_settlement_response GetSettlementInfo(DataTable dt, string from_date, string to_date, string generated_report_id)
        {
            amazon_generate_settlement_response resp = new amazon_generate_settlement_response();
            resp.report_type = GetReportType(AmazonReportRequestMode.Payment_SettlementReport);
            resp.start_date = from_date;
            resp.end_date = to_date;
            resp.generated_report_id = generated_report_id;
            resp.detail = new List<amazon_generate_settlement_response_detail>();

            DataRow drHeader = null;
            int IndexHeader = -1;
            // Only the first matching row is taken as the header; later rows of the same shape are
            // treated as ordinary lines.
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                DataRow dr = dt.Rows[i];
                if (IntegrationConvert.ToString(dr["amount-type"]) == "" && IntegrationConvert.ToString(dr["order-id"]) == "" && IntegrationConvert.ToDouble(dr["amount"]) == 0)
                {
                    drHeader = dr;
                    IndexHeader = i;
                    break;
                }
            }
            if (drHeader == null)
                return null;
            List<string> lstOrderNo = new List<string>();
            // The outer loop visits rows only to find each distinct order-id once; the actual
            // summing is done over the Select result.
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                if (i == IndexHeader)
                {
                    // Skipping by index leaves the header row out of this loop, but it still
                    // matches the blank order-id filter below and so adds zero to sales and one
                    // near-empty entry to the narration.
                    continue;
                }
                DataRow dr = dt.Rows[i];
                string order_id = IntegrationConvert.ToString(dr["order-id"]);
                // lstOrderNo records order ids already summed, so later rows of the same order are
                // skipped.
                if (lstOrderNo.Contains(order_id))
                    continue;
                lstOrderNo.Add(order_id);
                // Quotes in the order id are doubled for the filter, and the column name is
                // bracketed because it contains a hyphen.
                DataRow[] dr_l = dt.Select("[order-id] = '" + order_id.Replace("'", "''") + "'");
                double sales = 0, tcs = 0, charges = 0, promo = 0;
                string narr = "";
                foreach (DataRow dn in dr_l)
                {
                    // Exact, case-sensitive type matches decide the bucket; any other type,
                    // shipping for instance, is added to sales. For rows ItemPrice 500, ItemTCS
                    // -5, ItemFees -40 and Promotion -20 the buckets become 500, -5, -40 and -20.
                    if(IntegrationConvert.ToString(dn["amount-type"])=="ItemPrice")
                        sales += IntegrationConvert.ToDouble(dn["amount"]);
                    else if (IntegrationConvert.ToString(dn["amount-type"]) == "ItemTCS")
                        tcs += IntegrationConvert.ToDouble(dn["amount"]);
                    else if (IntegrationConvert.ToString(dn["amount-type"]) == "ItemFees")
                        charges += IntegrationConvert.ToDouble(dn["amount"]);
                    else if (IntegrationConvert.ToString(dn["amount-type"]) == "Promotion")
                        promo += IntegrationConvert.ToDouble(dn["amount"]);
                    else
                        sales += IntegrationConvert.ToDouble(dn["amount"]);
                    // Only the group with a blank order id collects a narration, since its lines
                    // cannot be tied to an order.
                    if (string.IsNullOrWhiteSpace(order_id))
                    {
                        narr += IntegrationConvert.ToString(dn["amount-type"]) + " " + IntegrationConvert.ToString(dn["amount-description"]) + " " + IntegrationConvert.ToDouble(dn["amount"]) + ", ";
                    }
                }
                // A group whose four sums are all zero produces no detail, which also drops groups
                // whose lines cancel out exactly.
                if (sales == 0 && tcs == 0 && charges == 0 && promo==0)
                    continue;
                amazon_generate_settlement_response_detail r_detail = new amazon_generate_settlement_response_detail();
                r_detail.settlement_id = IntegrationConvert.ToString(drHeader["settlement-id"]); ;
                // Header dates are parsed from their first ten characters as dd.MM.yyyy before
                // being formatted back to strings.
                r_detail.settlement_start_date = IntegrationConvert.ToDateTimeString(ToDateTimeFromStringTenDigit(IntegrationConvert.ToString(drHeader["settlement-start-date"])));
                r_detail.settlement_end_date = IntegrationConvert.ToDateTimeString(ToDateTimeFromStringTenDigit(IntegrationConvert.ToString(drHeader["settlement-end-date"])));
                r_detail.settlement_deposite_date = IntegrationConvert.ToDateTimeString(ToDateTimeFromStringTenDigit(IntegrationConvert.ToString(drHeader["deposit-date"])));
                r_detail.total_amount = IntegrationConvert.ToDouble(drHeader["total-amount"]);
                // The blank-order group is reported under the order id "OthAmount".
                r_detail.order_id = order_id == "" ? "OthAmount" : order_id;
                r_detail.amount = sales;
                r_detail.tcs = tcs;
                r_detail.charges = charges;
                r_detail.promo = promo;
                // With the example buckets above, net_pay is 500 - 5 - 40 - 20 = 435.
                r_detail.net_pay = sales + tcs + charges + promo;
                r_detail.narration = narr;
                resp.detail.Add(r_detail);
            }
            return resp;
        }
        /// <summary>
        /// Looks up one report request by id using the stored seller and token, so it depends on an
        /// earlier call having set them. It returns Ok with the generated report id only when the
        /// status is "_DONE_" and the id is non-blank; otherwise it returns Error with a message.
        /// </summary>
        public static IntegrationRetObject GetRequestStatus(string request_id)
        {
            try
            {
                MarketplaceWebService.MarketplaceWebServiceConfig config = new MarketplaceWebService.MarketplaceWebServiceConfig();
                config.ServiceURL = m_ServiceURL;
                config.SetUserAgentHeader(m_ApplicationName, "1", "C#");
                MarketplaceWebService.Model.GetReportRequestListRequest request = new MarketplaceWebService.Model.GetReportRequestListRequest();
                request.Merchant = m_SellerID;
                request.MWSAuthToken = m_AuthTokenForABSellerToABDeveloper;
                request.ReportRequestIdList = new MarketplaceWebService.Model.IdList();
                request.ReportRequestIdList.Id = new List<string>();
                request.ReportRequestIdList.Id.Add(request_id);
                MarketplaceWebService.MarketplaceWebServiceClient client = new MarketplaceWebService.MarketplaceWebServiceClient(m_DeveleoperAccessKey, m_DeveleoperSecretKey, config);
                MarketplaceWebService.Model.GetReportRequestListResponse response = client.GetReportRequestList(request);
                if (response == null)
                    return (new IntegrationRetObject(IntegrationReturnCode.Error, "Get Request Status response is null"));
                // A missing result object throws and is reported by the catch block rather than
                // here.
                if (response.GetReportRequestListResult.ReportRequestInfo.Count == 0)
                    return (new IntegrationRetObject(IntegrationReturnCode.Error, "Get Request Status response is blank for request id " + request_id));
                // Only the first entry is checked, since the request is filtered to a single id.
                MarketplaceWebService.Model.ReportRequestInfo ri = response.GetReportRequestListResult.ReportRequestInfo[0];
                IntegrationRetObject ret = new IntegrationRetObject(IntegrationReturnCode.Error, "Error");
                if (ri.ReportProcessingStatus != "_DONE_")
                {
                    ret.ReturnCode = IntegrationReturnCode.Error;
                    ret.Message = "Get Request Status: Status is " + ri.ReportProcessingStatus;
                    // For a not-done status, the raw status is also put in JsonDataTable so a
                    // caller can tell a still-running request from other errors.
                    ret.JsonDataTable = ri.ReportProcessingStatus;
                    return ret;
                }
                if (IntegrationConvert.ToString(ri.GeneratedReportId) == "")
                {
                    return (new IntegrationRetObject(IntegrationReturnCode.Error, "Get Request Status: Report ID is blank"));
                }
                return (new IntegrationRetObject(IntegrationReturnCode.Ok, ri.GeneratedReportId));
            }
            catch (Exception ex)
            {
                return (new IntegrationRetObject(IntegrationReturnCode.Error, "Error in Get Request Status " + ex.Message));
            }
        }
        /// <summary>
        /// Downloads one report into a file named after the report id and extension in the
        /// service's report directory, using the stored seller and token. On success both the
        /// message and JsonDataTable hold the file path, and any exception is returned as an Error
        /// with its message.
        /// </summary>
        public static IntegrationRetObject GetReport(string report_id, string ext="zip")
        {
            try
            {
                MarketplaceWebService.MarketplaceWebServiceConfig config = new MarketplaceWebService.MarketplaceWebServiceConfig();
                config.ServiceURL = m_ServiceURL;
                config.SetUserAgentHeader(m_ApplicationName, "1", "C#");
                MarketplaceWebService.Model.GetReportRequest request = new MarketplaceWebService.Model.GetReportRequest();
                request.Merchant = m_SellerID;
                request.MWSAuthToken = m_AuthTokenForABSellerToABDeveloper;
                request.ReportId = report_id;
                // Reusing the report id as the file name means a second download of the same
                // report opens the same file.
                string file_name = IntegrationConvert.GetServiceExecutionDirectory(AbFilePath.AmazonReport, false) + "\\" + report_id + "." + ext;
                // The service client writes the report body into this stream, and the stream is
                // closed below after the call returns.
                request.Report = System.IO.File.Open(file_name, System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.ReadWrite);
                MarketplaceWebService.MarketplaceWebServiceClient client = new MarketplaceWebService.MarketplaceWebServiceClient(m_DeveleoperAccessKey, m_DeveleoperSecretKey, config);
                MarketplaceWebService.Model.GetReportResponse response = client.GetReport(request);
                System.Threading.Thread.Sleep(3000);
                request.Report.Close();
                // The path is returned through JsonDataTable, which is the field
                // GenerateSettlementReport reads.
                if (System.IO.File.Exists(file_name))
                {
                    IntegrationRetObject ret = new IntegrationRetObject(IntegrationReturnCode.Ok, file_name);
                    ret.JsonDataTable = file_name;
                    return ret;
                }
                else
                    return (new IntegrationRetObject(IntegrationReturnCode.Error, "Error in file generating"));
            }
            catch (Exception ex)
            {
                return (new IntegrationRetObject(IntegrationReturnCode.Error, "Error in generating report: " + ex.Message));
            }
        }
        /// <summary>
        /// Parses the first eight characters, as taken by LeftString, with the exact pattern
        /// dd/MM/yy under en-US rules; two-digit years are expanded by that calendar's century
        /// rule. Blank input returns DBMinimumDate, but a failed parse overwrites dtDefaultDate
        /// through the out argument, so the result is then DateTime.MinValue.
        /// </summary>
        public static DateTime ToDateTimeFromString(string strDate)
        {
            DateTime dtDefaultDate = Integration.IntegrationConvert.DBMinimumDate;
            if (string.IsNullOrWhiteSpace(strDate))
            {
                return dtDefaultDate;
            }
            bool parsed = false;
            System.Globalization.CultureInfo provider = new System.Globalization.CultureInfo("en-US", true);
            parsed = DateTime.TryParseExact(IntegrationConvert.LeftString(strDate,8), "dd/MM/yy", provider, System.Globalization.DateTimeStyles.None, out dtDefaultDate);
            if (parsed)
            {
                return dtDefaultDate;
            }
            return dtDefaultDate;
        }
        /// <summary>
        /// Same scheme as ToDateTimeFromString with ten characters and the pattern dd.MM.yyyy,
        /// which is how GetSettlementInfo reads the settlement header dates. Blank input gives
        /// DBMinimumDate and a failed parse gives DateTime.MinValue.
        /// </summary>
        public static DateTime ToDateTimeFromStringTenDigit(string strDate)
        {
            DateTime dtDefaultDate = Integration.IntegrationConvert.DBMinimumDate;
            if (string.IsNullOrWhiteSpace(strDate))
            {
                return dtDefaultDate;
            }
            bool parsed = false;
            System.Globalization.CultureInfo provider = new System.Globalization.CultureInfo("en-US", true);
            parsed = DateTime.TryParseExact(IntegrationConvert.LeftString(strDate, 10), "dd.MM.yyyy", provider, System.Globalization.DateTimeStyles.None, out dtDefaultDate);
            if (parsed)
            {
                return dtDefaultDate;
            }
            return dtDefaultDate;
        }
        /// <summary>
        /// Appends one row holding response to dtResult. A "description" column is added only when
        /// the table has no columns at all, so a table that already has columns must include
        /// "description" or the assignment throws.
        /// </summary>
        public static void AddErrorResponse(DataTable dtResult, string response)
        {
            if (dtResult.Columns.Count == 0)
            {
                dtResult.Columns.Add("description");
            }
            DataRow dr = dtResult.NewRow();
            dr["description"] = response;
            dtResult.Rows.Add(dr);
        }
        /// <summary>
        /// Extracts a downloaded sales report zip next to itself and loads the CSV whose name
        /// follows the report's pattern: directory, then GST_MTR_B2B_CUSTOM- or GST_MTR_B2C_CUSTOM-
        /// by mode, the seller id, and both dates as yyyy_MM_dd joined by a hyphen, with a .csv
        /// extension. Error is set when that file is missing, and the return value is null whenever
        /// parsing fails.
        /// </summary>
        public static DataTable GetExcelData(string ReportZipFilePath, AmazonReportRequestMode mode, string SellerID, DateTime FromDate, DateTime ToDate, out string Error)
        {
            Error = "";
            try
            {
                // Extraction failures are ignored; ExtractToDirectory throws when a target file
                // already exists, so a repeated call over an already extracted archive still goes
                // on to read the CSV.
                System.IO.Compression.ZipFile.ExtractToDirectory(ReportZipFilePath, System.IO.Path.GetDirectoryName(ReportZipFilePath));
            }
            catch (Exception ex)
            {
            }
            string file_path = System.IO.Path.GetDirectoryName(ReportZipFilePath) + "/";
            if (mode == AmazonReportRequestMode.B2B_SalesReport)
            {
                // Payment_SettlementReport adds no prefix, so for that mode the name starts
                // directly with the seller id.
                file_path += "GST_MTR_B2B_CUSTOM-";
            }
            else if (mode == AmazonReportRequestMode.B2C_SalesReport)
            {
                file_path += "GST_MTR_B2C_CUSTOM-";
            }
            file_path += SellerID + "-";
            file_path += FromDate.ToString("yyyy_MM_dd") + "-" + ToDate.ToString("yyyy_MM_dd");
            file_path += ".csv";
            // The parse below runs even when the file is missing; GetDataTableFromCSV then returns
            // null, so a caller sees both a null table and this message.
            if (!System.IO.File.Exists(file_path))
            {
                Error = "Unable to extract zip file " + ReportZipFilePath + " into " + file_path;
            }
            DataTable dt = GetDataTableFromCSV(file_path, ',');
            return dt;
        }
        /// <summary>
        /// Reads the whole file and builds a table whose columns come from the first line, with
        /// quotes removed and slashes turned into underscores. Each later line is split on the
        /// separator and its values, stripped of quotes, fill the columns in order. It returns null
        /// for an empty file, and any exception, such as a missing file, a repeated column name or
        /// a line with fewer fields than the header, makes the whole call return null.
        /// </summary>
        public static DataTable GetDataTableFromCSV(string CSVFilePath, char seperator)
        {
            try
            {
                DataTable dt = new DataTable();
                string[] lines = System.IO.File.ReadAllLines(CSVFilePath);
                if (lines == null || lines.Length == 0)
                {
                    return null; ;
                }
                string[] header = lines[0].Split(seperator);
                foreach (string col in header)
                {
                    // Column names are cleaned the same way here and when rows are filled below,
                    // so both refer to the same column.
                    dt.Columns.Add(col.Replace("\"", "").Replace("/", "_"));
                }
                // Starting at one skips the header line; blank lines are not skipped and are
                // parsed as rows.
                for (int i = 1; i < lines.Length; i++)
                {
                    DataRow dr = dt.NewRow();
                    string[] values = lines[i].Split(seperator);
                    int j = 0;
                    foreach (var col in header)
                    {
                        // Values are matched to columns by position, and extra fields beyond the
                        // header count are ignored.
                        dr[col.Replace("\"", "").Replace("/", "_")] = IntegrationConvert.ToString(values[j]).Replace("\"","");
                        j += 1;
                    }
                    dt.Rows.Add(dr);
                }
                return dt;
            }
            catch (Exception ex)
            {
                return null;
            }
        }
        /// <summary>
        /// Explicit numbers fix each stage's integer value, so adding or reordering members does
        /// not change the value of an existing stage.
        /// </summary>
        public enum RequestStatus
        {
            Request_Generated = 0,
            Request_Done = 1,
            Report_Generated = 2,
            Report_Fetched = 3,
            Report_Cancelled = 4
        }
        /// <summary>
        /// Chooses the report kind: GetReportType maps it to the service's type name,
        /// GetReportColumn adds the B2B columns for B2B_SalesReport, and GetExcelData picks the
        /// file name prefix from it.
        /// </summary>
        [SmartAssembly.Attributes.Integration.DoNotObfuscateType]
        [SmartAssembly.Attributes.Integration.DoNotObfuscate]
        public enum AmazonReportRequestMode
        {
            B2B_SalesReport,
            B2C_SalesReport,
            Payment_SettlementReport,
        }
    }
   
}
