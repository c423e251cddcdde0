using System;
using System.Net.Http;
using System.Text;
using Integration;

namespace Example
{
    /// <summary>
    /// Downloads a WooCommerce shop's orders from the stand-in (run stubs/start.sh first) and prints them.
    /// </summary>
    static class Program
    {
        static void Main()
        {
            // The shop's data, as a real site would hold it, goes into the stand-in first.
            using (var client = new HttpClient())
            {
                string shop = @"{""consumer_key"":""ck_example"",""consumer_secret"":""cs_example"",""orders"":[
                    {""id"":1001,""status"":""processing"",""date_created"":""2024-06-03T10:15:00"",""total"":""1499.00""},
                    {""id"":1002,""status"":""completed"",""date_created"":""2024-06-20T18:40:00"",""total"":""349.00""}]}";
                client.PostAsync("https://stand-in.example/_stand-in/woocommerce/erp.example", new StringContent(shop, Encoding.UTF8, "application/json")).Result.EnsureSuccessStatusCode();
            }

            IntegrationRetObject ret = WooCommerceIntegration.DownloadOrder("ck_example", "cs_example", "https://erp.example", "2024-06-01", "2024-06-10");
            Console.WriteLine("DownloadOrder 2024-06-01 .. 2024-06-10: " + ret.ReturnCode);
            Console.WriteLine(ret.Message);
            Console.WriteLine("GetDate(\"2024-06-03T10:15:00\"): " + WooCommerceIntegration.GetDate("2024-06-03T10:15:00"));
        }
    }
}
