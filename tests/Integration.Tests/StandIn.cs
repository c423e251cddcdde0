using System.Net.Http;
using System.Text;

namespace Integration.Tests
{
    /// <summary>
    /// Reaches the stand-in's control routes, where tests put in the data a real service would hold.
    /// </summary>
    static class StandIn
    {
        static readonly HttpClient Client = new HttpClient();

        public static string Post(string path, string json)
        {
            var response = Client.PostAsync("https://stand-in.example/_stand-in/" + path, new StringContent(json, Encoding.UTF8, "application/json")).Result;
            string body = response.Content.ReadAsStringAsync().Result;
            response.EnsureSuccessStatusCode();
            return body;
        }

        public static string Get(string path)
        {
            return Client.GetStringAsync("https://stand-in.example/_stand-in/" + path).Result;
        }
    }
}
