/*
 * Fetches an exchange rate between two currency codes from a remote conversion service over HTTPS
 * and turns it into a double. GetCurrencyConversion checks the codes, gets the raw response text
 * from postData, then takes the number after the first colon. When the input or the response does
 * not fit that shape, it falls back to a rate of 1.
 */
using Newtonsoft.Json;
using System;
using System.Net;
using System.IO;

namespace Integration
{
    public static class CurrencyConv
    {
        /// <summary>
        /// Returns the raw response body. On a WebException it returns the error message parsed
        /// from the error response's JSON instead, and stays empty if reading that error fails
        /// before the message is taken.
        /// </summary>
        private static string postData(string from_cur_code, string to_cur_code)
        {
            string apiKey = "YOUR_API_KEY";
                  string URL = "https://free.currconv.com/api/v7/convert?q=" + from_cur_code + "_" + to_cur_code + "&compact=ultra&apiKey=" + apiKey;
            string result = string.Empty;
            WebResponse response = null;
            Stream stream = null;
            try
            {
                // This sets TLS 1.2 process-wide through ServicePointManager, so it also affects
                // every later connection.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                WebRequest req = WebRequest.Create(URL);
                req.Timeout = 12000000;
                req.ContentType = "application/json";
                req.Method = "GET";
                response = req.GetResponse();
                if (response != null)
                {
                    using (StreamReader sr = new StreamReader(response.GetResponseStream()))
                    {
                        result = sr.ReadToEnd();
                    }
                }
            }
            catch (System.Net.WebException ex)
            {
                try
                {
                    string responseText;
                    using (var reader = new StreamReader(ex.Response.GetResponseStream()))
                        responseText = reader.ReadToEnd();
                    dynamic responseMSG = JsonConvert.DeserializeObject(responseText);
                    result = IntegrationConvert.ToString(responseMSG.error.message);
                    ABLogger.LogException(System.Reflection.MethodBase.GetCurrentMethod(), ex, IntegrationConvert.ToString(responseMSG.error.message), "");
                }
                catch (Exception exLOG)
                {
                    // The key is masked so it does not appear in the logged URL.
                    ABLogger.LogException(System.Reflection.MethodBase.GetCurrentMethod(), exLOG, exLOG.Message + " postData: url " + URL.Replace(apiKey, "****"), "");
                }

            }
            finally
            {
                if (stream != null)
                    stream.Close();
                if (response != null)
                    response.Close();
            }
            return result;
        }
        public static double GetCurrencyConversion(string from_cur_code, string to_cur_code)
        {
            // A rate of 1 leaves amounts unchanged, so it serves as the fallback for blank codes,
            // equal codes and unusable responses.
            double cURRENCY_RATE = 1;
            if (string.IsNullOrWhiteSpace(from_cur_code) || string.IsNullOrWhiteSpace(to_cur_code))
                return cURRENCY_RATE;
            else if (from_cur_code == to_cur_code)
                return cURRENCY_RATE;
            var rtnData = postData(from_cur_code, to_cur_code);
            // Requiring the pair key and a colon rejects error text that postData may have
            // returned instead of a rate.
            if (string.IsNullOrWhiteSpace(rtnData) || rtnData.Contains(from_cur_code + "_" + to_cur_code) == false || rtnData.Contains(":") == false)
                return cURRENCY_RATE;
            string[] stringSeparators = new string[] { ":" };
            // Stripping the braces and splitting on colons turns {"USD_EUR":0.92} into
            // "\"USD_EUR\"" and "0.92", so element 1 holds the rate text.
            string[] resultString = rtnData.Replace("{", "").Replace("}", "").Split(stringSeparators, StringSplitOptions.None);
            if (resultString == null || resultString.Length < 2)
                return cURRENCY_RATE;
            return IntegrationConvert.ToDouble(resultString[1]);
        }
    }
}
