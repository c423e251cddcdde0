// Stand-in for Paytm's checksum library (no registry serves it): a keyed signature of what it is
// given, HMAC-SHA256 under the merchant key, in base64. The stand-in service checks it the same way.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Paytm
{
    public static class Checksum
    {
        public static string generateSignature(string body, string key)
        {
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(key ?? "")))
                return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(body ?? "")));
        }

        /// <summary>The values in the order of their names, joined with "|", then signed.</summary>
        public static string generateSignature(Dictionary<string, string> parameters, string key)
        {
            return generateSignature(string.Join("|", parameters.OrderBy(p => p.Key, StringComparer.Ordinal).Select(p => p.Value ?? "")), key);
        }
    }
}
