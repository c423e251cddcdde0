/*
 * Tests the Shopify and Vinculum calls against data seeded over StandIn. For Shopify, the shop is
 * authorized, the recorded request's code is exchanged for a token, and orders are downloaded by
 * date window. For Vinculum, invoices are fetched by window and filtered by status. Each test
 * class seeds its data afresh before every test.
 */
using System.Linq;
using Xunit;

namespace Integration.Tests
{
    public class ShopifyTests
    {
        const string Shop = "shop01.example";

        /// <summary>
        /// xUnit builds a new instance for each test, so this seeds the shop every time. It holds
        /// one January order (5001), one February order (5002) and 251 March orders with ids 6001
        /// to 6251.
        /// </summary>
        public ShopifyTests()
        {
            StandIn.Post("shopify/" + Shop, @"{""client_id"":""<SHOPIFY_API_KEY_01>"",""client_secret"":""<SHOPIFY_API_SECRET_01>"",""orders"":[
                {""id"":5001,""created_at"":""2023-01-05T10:20:30+05:30"",""total_price"":""450.00""},
                {""id"":5002,""created_at"":""2023-02-11T08:00:00+05:30"",""total_price"":""75.00""},"
                + string.Join(",", Enumerable.Range(1, 251).Select(i => @"{""id"":" + (6000 + i) + @",""created_at"":""2023-03-01T10:00:00+05:30""}")) + "]}");
        }

        [Fact]
        public void AuthorizeThenTokenThenOrders()
        {
            ShopifyIntegration.AuthorizeShop("state-42", Shop);
            // AuthorizeShop's request is recorded by StandIn. The test reads it back to check
            // client_id and state and to obtain the authorization code.
            dynamic request = IntegrationConvert.JsonToDynamicObject(StandIn.Get("shopify/" + Shop + "/authorizations"))[0];
            Assert.Equal("<SHOPIFY_API_KEY_01>", (string)request.client_id);
            Assert.Equal("state-42", (string)request.state);

            string token = ShopifyIntegration.GetAuthToken(Shop, (string)request.code);
            Assert.StartsWith("shpat_", token);
            // A rejected code gives an empty string, not an exception.
            Assert.Equal("", ShopifyIntegration.GetAuthToken(Shop, "wrong-code"));

            // The January window returns only 5001, because 5002 was created in February.
            var ret = ShopifyIntegration.DownloadOrder("2023-01-01", "2023-01-31", Shop, token);
            Assert.Equal(IntegrationReturnCode.Ok, ret.ReturnCode);
            dynamic orders = IntegrationConvert.JsonToDynamicObject(ret.Message).orders;
            Assert.Equal(1, (int)orders.Count);
            Assert.Equal(5001, (int)orders[0].id);

            // 251 is one more than 250, the largest page Shopify's REST API returns. The count and
            // the last id, 6251, check that orders beyond the first page come back too.
            dynamic march = IntegrationConvert.JsonToDynamicObject(ShopifyIntegration.DownloadOrder("2023-03-01", "2023-03-31", Shop, token).Message).orders;
            Assert.Equal(251, (int)march.Count);
            Assert.Equal(6251, (int)march[250].id);

            // With a bad token, the call returns Error with the service's error text after a fixed
            // prefix.
            var refused = ShopifyIntegration.DownloadOrder("2023-01-01", "2023-01-31", Shop, "shpat_wrong");
            Assert.Equal(IntegrationReturnCode.Error, refused.ReturnCode);
            Assert.Equal("Response StatusCode is not OK :: [API] Invalid API key or access token (unrecognized login or wrong password)", refused.Message);
        }

        [Fact]
        public void GetDate_GivesTheLibrarysDateText()
        {
            Assert.Equal("2023-01-05T10:20:30", ShopifyIntegration.GetDate("2023-01-05T10:20:30"));
        }
    }

    /// <summary>
    /// Checks that FetchInvoice keeps only "Shipped complete" invoices whose dates fall inside the
    /// window, and that a wrong key is reported as an error.
    /// </summary>
    public class VinculumTests
    {
        [Fact]
        public void FetchInvoice_ReturnsShippedInvoicesOfTheWindow()
        {
            // Dates are day/month/year. SO-2 is dropped for its Pending status, and SO-3 is
            // dropped because 20/06 falls outside the May window. This leaves INV-1 and INV-4, in
            // seeded order.
            StandIn.Post("vinculum/erp.example", @"{""api_owner"":""owner1"",""api_key"":""key1"",""page_size"":1,""invoices"":[
                {""orderNo"":""SO-1"",""status"":""Shipped complete"",""invoiceDate"":""03/05/2024 11:00:00"",""invoice_no"":""INV-1"",""invoiceAmount"":1180.0,""items"":[{""lineno"":1}]},
                {""orderNo"":""SO-2"",""status"":""Pending"",""invoiceDate"":""04/05/2024 11:00:00"",""invoice_no"":""INV-2""},
                {""orderNo"":""SO-4"",""status"":""Shipped complete"",""invoiceDate"":""05/05/2024 11:00:00"",""invoice_no"":""INV-4""},
                {""orderNo"":""SO-3"",""status"":""Shipped complete"",""invoiceDate"":""20/06/2024 11:00:00"",""invoice_no"":""INV-3""}]}");
            var setup = new VinculumIntegration.IntegrationSetup { api_url = "https://erp.example", api_owner = "owner1", api_key = "key1" };

            var ret = VinculumIntegration.FetchInvoice(setup, "01/05/2024 00:00:00", "31/05/2024 23:59:59");

            Assert.Equal(IntegrationReturnCode.Ok, ret.ReturnCode);
            dynamic invoices = IntegrationConvert.JsonToDynamicObject(ret.JsonDataTable);
            Assert.Equal(2, (int)invoices.Count);
            Assert.Equal("INV-1", (string)invoices[0].invoice_no);
            Assert.Equal(1180.0, (double)invoices[0].invoiceAmount);
            Assert.Equal("INV-4", (string)invoices[1].invoice_no);

            // Only the key changes, so the failure below comes from the credentials check.
            setup.api_key = "wrong";
            var refused = VinculumIntegration.FetchInvoice(setup, "01/05/2024 00:00:00", "31/05/2024 23:59:59");
            Assert.Equal(IntegrationReturnCode.Error, refused.ReturnCode);
            Assert.Equal("Invalid ApiOwner or ApiKey", refused.Message);
        }
    }
}
