using System;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Text;
using Xunit;
using static Integration.AmazonIntegration;

namespace Integration.Tests
{
    public class AmazonMwsTests
    {
        static IntegrationSetup Seller()
        {
            // The id comes from the clock ticks modulo 10,000,000; ticks ending in 1234567 give
            // "SELLER1234567".
            string seller = "SELLER" + DateTime.Now.Ticks % 10000000;
            StandIn.Post("amazon/developers/YOUR_MWS_ACCESS_KEY", @"{""secret_key"":""YOUR_MWS_SECRET_KEY""}");
            // Five orders are seeded: four in March 2024 (402-1 shipped, 402-2 canceled, 402-3
            // unshipped, 402-4 shipped) and 402-9 on 20 April, which is outside the March window
            // the tests ask for.
            StandIn.Post("amazon/sellers/" + seller, @"{""auth_token"":""amzn.mws.token1"",
                ""inventory"":[{""SellerSKU"":""SKU-RED"",""ASIN"":""B000RED"",""TotalSupplyQuantity"":12,""InStockSupplyQuantity"":10}],
                ""orders"":[" + Order("402-1", "2024-03-02T10:00:00Z", "Shipped") + "," + Order("402-2", "2024-03-03T10:00:00Z", "Canceled") + "," + Order("402-3", "2024-03-04T10:00:00Z", "Unshipped") + ","
                + Order("402-4", "2024-03-05T10:00:00Z", "Shipped") + "," + Order("402-9", "2024-04-20T10:00:00Z", "Shipped") + "]}");
            return new IntegrationSetup { seller_id = seller, auth_token = "amzn.mws.token1" };
        }

        /// <summary>
        /// Builds one order's JSON with a single 499.00 INR item of SKU-RED; the order id is reused
        /// in the buyer name and in the item id "I-" plus id.
        /// </summary>
        static string Order(string id, string date, string status) =>
            @"{""AmazonOrderId"":""" + id + @""",""PurchaseDate"":""" + date + @""",""OrderStatus"":""" + status + @""",""BuyerName"":""Buyer " + id + @""",""NumberOfItemsShipped"":1,
               ""OrderTotal"":{""CurrencyCode"":""INR"",""Amount"":""499.00""},""ShippingAddress"":{""AddressLine1"":""1 Road"",""City"":""Pune"",""PostalCode"":""411001""},
               ""items"":[{""ASIN"":""B000RED"",""SellerSKU"":""SKU-RED"",""OrderItemId"":""I-" + id + @""",""Title"":""Red shirt"",""QuantityOrdered"":1,""QuantityShipped"":1,""ItemPrice"":{""CurrencyCode"":""INR"",""Amount"":""499.00""}}]}";

        [Fact]
        public void GetOrderList_ReadsAllPagesAndSkipsCanceled()
        {
            var setup = Seller();
            var ret = GetOrderList(setup, new DateTime(2024, 3, 1), new DateTime(2024, 3, 31));

            Assert.True(ret.Success, ret.Message);
            // The message counts all four March orders, including the canceled one, while
            // lstOrders below holds only three, so the count is taken before canceled orders are
            // dropped.
            Assert.Equal("4 Order found", ret.Message);
            // 402-2 is missing because it is canceled, and 402-9 is missing because its April date
            // is outside the window. The remaining orders keep their seeded order.
            Assert.Equal(new[] { "402-1", "402-3", "402-4" }, ret.lstOrders.ConvertAll(o => o.ord.RefVNo));
            // The amount string "499.00" ends up as the number 499.
            Assert.Equal(499, ret.lstOrders[0].ord.OrderTotal);
            Assert.Equal("SKU-RED", ret.lstOrders[2].lstOrderItem[0].SellerSKU);
            // No order was seeded in January 2023, which gives this message rather than an empty
            // success.
            Assert.Equal("Order not found", GetOrderList(setup, new DateTime(2023, 1, 1), new DateTime(2023, 1, 2)).Message);

            setup.auth_token = "wrong";
            Assert.False(GetOrderList(setup, new DateTime(2024, 3, 1), new DateTime(2024, 3, 31)).Success);
        }

        [Fact]
        public void ReportCycle_RequestStatusReportAndLists()
        {
            var setup = Seller();
            // Each of the three report modes is accepted for the same March range.
            foreach (var mode in new[] { AmazonReportRequestMode.B2B_SalesReport, AmazonReportRequestMode.B2C_SalesReport, AmazonReportRequestMode.Payment_SettlementReport })
                Assert.Equal(IntegrationReturnCode.Ok, ReportRequest(setup, mode, "2024-03-01", "2024-03-31").ReturnCode);
            var request = ReportRequest(setup, AmazonReportRequestMode.B2B_SalesReport, "2024-03-01", "2024-03-31");
            // A successful request carries its AmazonReportRequestInfo as JSON in Message.
            var info = (AmazonReportRequestInfo)IntegrationConvert.JsonToClass(typeof(AmazonReportRequestInfo), request.Message);
            Assert.Equal("GET_GST_MTR_B2B_CUSTOM", info.ReportType);

            // An unfinished report is reported as Error, with the raw status "_IN_PROGRESS_" in
            // JsonDataTable, so callers must tell "not ready" apart from a failure by that text.
            var pending = GetRequestStatus(info.ReportRequestId);
            Assert.Equal(IntegrationReturnCode.Error, pending.ReturnCode);
            Assert.Equal("_IN_PROGRESS_", pending.JsonDataTable);

            StandIn.Post("amazon/requests/" + info.ReportRequestId + "/done", @"{""content"":""Seller Gstin,Invoice Number\n27AAA,INV-1\n""}");
            var done = GetRequestStatus(info.ReportRequestId);
            Assert.Equal(IntegrationReturnCode.Ok, done.ReturnCode);
            // After the report is done, Message holds what GetReport needs. The report is written
            // to a file, and its path is returned in JsonDataTable.
            var report = GetReport(done.Message, "csv");
            Assert.Equal(IntegrationReturnCode.Ok, report.ReturnCode);
            // The file content matches the seeded CSV exactly, line breaks included.
            Assert.Equal("Seller Gstin,Invoice Number\n27AAA,INV-1\n", File.ReadAllText(report.JsonDataTable));

            // GetReportList returns the raw XML. It lists the B2C request made in the loop above
            // and reports HasNext as true, so the first page does not hold every request.
            string list = GetReportList(setup);
            Assert.Contains("<ReportType>GET_GST_MTR_B2C_CUSTOM</ReportType>", list);
            Assert.Contains("<HasNext>true</HasNext>", list);
            Assert.Contains("<SellerSKU>SKU-RED</SellerSKU>", GetFullInventory(setup));
        }

        [Fact]
        public void GenerateSettlementReport_SkipsKnownReportsAndSumsOrders()
        {
            var setup = Seller();
            // These are the tab-separated settlement columns. The order id, amount type and amount
            // are the ones the summing reads.
            string header = "settlement-id\tsettlement-start-date\tsettlement-end-date\tdeposit-date\ttotal-amount\tcurrency\torder-id\tamount-type\tamount-description\tamount";
            // The first row carries the settlement period (1 to 15 March) and a total. The next
            // three rows book order 402-1 as principal 1000, commission -80 and TCS -20.
            string rows = header + "\n9001\t01.03.2024 00:00:00 UTC\t15.03.2024 00:00:00 UTC\t17.03.2024 00:00:00 UTC\t900\tINR\t\t\t\t0"
                + "\n9001\t\t\t\t\tINR\t402-1\tItemPrice\tPrincipal\t1000\n9001\t\t\t\t\tINR\t402-1\tItemFees\tCommission\t-80\n9001\t\t\t\t\tINR\t402-1\tItemTCS\tTCS\t-20";
            // This first report has only a header. Its id is kept in `known` and listed in
            // dsReport below, so the library should pass over it.
            string known = StandIn.Post("amazon/sellers/" + setup.seller_id + "/reports", "{\"report_type\":\"GET_V2_SETTLEMENT_REPORT_DATA_FLAT_FILE_V2\",\"start\":\"2024-03-01T00:00:00Z\",\"end\":\"2024-03-15T00:00:00Z\",\"content\":\"" + header.Replace("\t", "\\t") + "\"}");
            StandIn.Post("amazon/sellers/" + setup.seller_id + "/reports", "{\"report_type\":\"GET_V2_SETTLEMENT_REPORT_DATA_FLAT_FILE_V2\",\"start\":\"2024-03-01T00:00:00Z\",\"end\":\"2024-03-15T00:00:00Z\",\"content\":\"" + rows.Replace("\t", "\\t").Replace("\n", "\\n") + "\"}");
            var dsReport = new DataSet();
            // GenerateSettlementReport is given a table with one report_id column listing the
            // reports already handled.
            dsReport.Tables.Add().Columns.Add("report_id");
            dsReport.Tables[0].Rows.Add(known);

            string today = DateTime.Today.ToString("yyyy-MM-dd");
            // Today is passed as both from and to. The reports seeded in this test are still
            // picked up, even though their settlement period is in March 2024.
            var ret = GenerateSettlementReport(setup, today, today, dsReport);

            Assert.Equal(IntegrationReturnCode.Ok, ret.ReturnCode);
            var list = (System.Collections.Generic.List<amazon_generate_settlement_response>)IntegrationConvert.JsonToClass(typeof(System.Collections.Generic.List<amazon_generate_settlement_response>), ret.Message);
            // Only the second report is returned, because the known one is skipped.
            Assert.Single(list);
            var detail = Assert.Single(list[0].detail);
            Assert.Equal("402-1", detail.order_id);
            Assert.Equal("9001", detail.settlement_id);
            // Amounts are split by amount-type: ItemPrice goes to amount (1000), ItemFees to
            // charges (-80) and ItemTCS to tcs (-20). All three come from one order's rows.
            Assert.Equal(1000, detail.amount);
            Assert.Equal(-80, detail.charges);
            Assert.Equal(-20, detail.tcs);
        }

        [Fact]
        public void GetExcelData_ReadsTheReportInTheZip()
        {
            // Each run gets its own temp folder, so the zip path never clashes with an earlier
            // run.
            string folder = Path.Combine(Path.GetTempPath(), "mtr-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string zip = Path.Combine(folder, "report.zip");
            // The zip holds one CSV whose entry name has the report type, the seller and both
            // dates with underscores. These match the mode, seller and dates passed to
            // GetExcelData below.
            using (var archive = ZipFile.Open(zip, ZipArchiveMode.Create))
            using (var writer = new StreamWriter(archive.CreateEntry("GST_MTR_B2B_CUSTOM-SELLER1-2024_03_01-2024_03_31.csv").Open(), Encoding.UTF8))
                writer.Write("\"Seller Gstin\",\"Invoice Number\",\"Hsn/sac\"\n\"27AAA\",\"INV-7\",\"6109\"\n");

            string error;
            DataTable table = GetExcelData(zip, AmazonReportRequestMode.B2B_SalesReport, "SELLER1", new DateTime(2024, 3, 1), new DateTime(2024, 3, 31), out error);

            // A successful read leaves error as an empty string.
            Assert.Equal("", error);
            Assert.Equal("INV-7", table.Rows[0]["Invoice Number"]);
            // The header "Hsn/sac" becomes the column "Hsn_sac", so a slash in a header name is
            // turned into an underscore.
            Assert.Equal("6109", table.Rows[0]["Hsn_sac"]);
        }
    }

    public class AmazonSellingPartnerTests
    {
        [Fact]
        public void RefreshTokenAndReportCycle()
        {
            // A login code is registered with the client id and secret it may be exchanged with.
            StandIn.Post("amazon/lwa/codes/ANcode1", @"{""client_id"":""amzn1.app.client"",""client_secret"":""sp-secret""}");
            var token = AmazonIntegrationNew.GetRefreshToken("ANcode1", "amzn1.app.client", "sp-secret");
            // A refresh token from the exchange starts with "Atzr|".
            Assert.StartsWith("Atzr|", token.JsonDataTable);
            // Exchanging the same code a second time fails, so a code is good for one exchange
            // only.
            Assert.Equal(IntegrationReturnCode.Error, AmazonIntegrationNew.GetRefreshToken("ANcode1", "amzn1.app.client", "sp-secret").ReturnCode);

            // ReportRequest, GetRequestStatus and GetReport take no credentials. In this test they
            // run only after GetRefreshToken has succeeded.
            var report = AmazonIntegrationNew.ReportRequest(AmazonReportRequestMode.B2C_SalesReport, "2024-03-01T00:00:00Z", "2024-03-31T23:59:59Z");
            Assert.False(string.IsNullOrEmpty(report.JsonDataTable));
            // The status text here is "IN_PROGRESS", without the underscores used by the older
            // API's "_IN_PROGRESS_".
            Assert.Equal("IN_PROGRESS", AmazonIntegrationNew.GetRequestStatus(report.JsonDataTable).Message);

            StandIn.Post("amazon/spapi/reports/" + report.JsonDataTable + "/done", @"{""content_base64"":""" + Convert.ToBase64String(Encoding.UTF8.GetBytes("zip bytes")) + @"""}");
            var done = AmazonIntegrationNew.GetRequestStatus(report.JsonDataTable);
            // The finished status carries the document id in JsonDataTable, and GetReport takes
            // that id.
            var file = AmazonIntegrationNew.GetReport(done.JsonDataTable);
            Assert.Equal(IntegrationReturnCode.Ok, file.ReturnCode);
            // The downloaded file holds the base64-decoded content, "zip bytes".
            Assert.Equal("zip bytes", File.ReadAllText(file.JsonDataTable));
        }
    }
}
