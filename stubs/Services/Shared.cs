// Helpers the stand-in's service files share: reading bodies and Basic credentials.
using System.Text;
using System.Text.Json.Nodes;

namespace StandIn
{
    public static class Shared
    {
        public static async Task<JsonNode> ReadJson(HttpRequest request)
        {
            using var reader = new StreamReader(request.Body);
            string text = await reader.ReadToEndAsync();
            try { return JsonNode.Parse(text); } catch { return null; }
        }

        /// <summary>The user and password of a Basic Authorization header, or null.</summary>
        public static (string user, string password)? BasicCredentials(HttpRequest request)
        {
            string header = request.Headers.Authorization.ToString();
            if (!header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
                return null;
            try
            {
                string text = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6).Trim()));
                int colon = text.IndexOf(':');
                return colon < 0 ? null : (text.Substring(0, colon), text.Substring(colon + 1));
            }
            catch (FormatException) { return null; }
        }

        /// <summary>A file that stubs/start.sh made in the stand-in's state folder.</summary>
        public static string StatePath(string name) => Path.Combine(Environment.GetEnvironmentVariable("STAND_IN_STATE"), name);

        public static string NewId(string prefix) => prefix + Guid.NewGuid().ToString("N").Substring(0, 14);
    }
}
