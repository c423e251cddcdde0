/*
 * Tests WooCommerce order download against a site seeded over StandIn with two orders, covering
 * the date window, a wrong secret, and the date text helper.
 */
using Xunit;

namespace Integration.Tests
{
    public class WooCommerceTests
    {
        const string Site = "shop.example";

        /// <summary>
        /// Runs before each test. It seeds order 101 in March and order 102 in April.
        /// </summary>
        public WooCommerceTests()
        {
            StandIn.Post("woocommerce/" + Site, @"{""consumer_key"":""ck_test"",""consumer_secret"":""cs_test"",""orders"":[
                {""id"":101,""date_created"":""2020-03-05T14:07:09"",""total"":""250.00""},
                {""id"":102,""date_created"":""2020-04-20T09:00:00"",""total"":""99.00""}]}");
        }

        [Fact]
        public void DownloadOrder_ReturnsTheOrdersInsideTheWindow()
        {
            // Order 101 was created at 14:07 on 2020-03-05, so its inclusion shows that the end
            // date covers the whole last day.
            var ret = WooCommerceIntegration.DownloadOrder("ck_test", "cs_test", "https://" + Site + "/", "2020-03-01", "2020-03-05");

            Assert.True(ret.ReturnCode == IntegrationReturnCode.Ok, ret.Message);
            dynamic orders = IntegrationConvert.JsonToDynamicObject(ret.Message);
            Assert.Equal(1, (int)orders.Count);
            Assert.Equal(101, (int)orders[0].id);
        }

        [Fact]
        public void DownloadOrder_WrongSecretIsAnError()
        {
            // A wrong consumer secret gives Error with a Message starting with the status-code
            // prefix.
            var ret = WooCommerceIntegration.DownloadOrder("ck_test", "wrong", "https://" + Site, "2020-03-01", "2020-03-31");

            Assert.Equal(IntegrationReturnCode.Error, ret.ReturnCode);
            Assert.StartsWith("Response StatusCode is not OK", ret.Message);
        }

        [Fact]
        public void GetDate_GivesTheLibrarysDateText()
        {
            Assert.Equal("2020-03-05T14:07:09", WooCommerceIntegration.GetDate("2020-03-05T14:07:09"));
        }
    }
}
