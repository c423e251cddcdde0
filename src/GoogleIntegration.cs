/*
 * Looks up Google geocoding data over HTTP and wraps the outcome in an IntegrationRetObject.
 * GetCoodinates and GetLocation check their input, then call postData with a url_type. postData
 * fills in the matching URL template, sends a GET and returns the raw JSON text, or an empty
 * string if anything throws. The callers parse that text with
 * IntegrationConvert.JsonToDynamicObject and require status "OK" before reading the first result.
 * Failures are logged through ABLogger and returned as Error objects that carry the response text.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net;
using System.Reflection;

namespace Integration
{
    public static class GoogleIntegration
    {
        /// <summary>
        /// Chooses which template GetURL returns and which placeholders postData replaces.
        /// </summary>
        enum url_type
        {
            GetLocation,
            GetCoordinates,
        }
        /// <summary>
        /// Any value outside the two enum members gives an empty string.
        /// </summary>
        static string GetURL(url_type urltype)
        {
            switch (urltype)
            {
                case url_type.GetLocation:
                    // postData fills the angle-bracket placeholders with plain string Replace, so
                    // values go into the URL exactly as given, with no URL encoding.
                    return "https://maps.google.com/maps/api/geocode/json?latlng=<Latitude>,<Longitude>&sensor=false&key=<APIKey>";
                case url_type.GetCoordinates:
                    return "https://maps.googleapis.com/maps/api/geocode/json?address=<PINCODE>&key=YOUR_GOOGLE_API_KEY";
                default:
                    return "";
            }
        }

        /// <summary>
        /// api_key, latitude and longitude are substituted only for GetLocation, and pin_code only
        /// for GetCoordinates. Arguments for the other kind are ignored.
        /// </summary>
        private static string postData(url_type urltype, string api_key, string longitude = "", string latitude = "", string pin_code = "")
        {
            string URL = GetURL(urltype);
            if (urltype == url_type.GetLocation)
            {
                URL = URL.Replace("<APIKey>", api_key);
                URL = URL.Replace("<Latitude>", latitude);
                URL = URL.Replace("<Longitude>", longitude);
            }
            else if (urltype == url_type.GetCoordinates)
            {
                URL = URL.Replace("<PINCODE>", pin_code);
            }
            string rtnStr = string.Empty;

            System.Net.WebResponse response = null;
            System.IO.Stream dataSt = null;
            try
            {
                // This setting is process-wide on ServicePointManager, so it also applies to other
                // requests made by the process.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                WebRequest request = WebRequest.Create(URL);
                request.Timeout = 12000000;
                request.ContentType = "application/json";
                request.Method = "GET";
                rtnStr = string.Empty;
                // Disposing the reader also closes the response stream it wraps.
                using (StreamReader reader = new StreamReader(request.GetResponse().GetResponseStream()))
                {
                    rtnStr = reader.ReadToEnd();
                }
                // On success the method returns here. Any exception lands in the empty catch and
                // falls through to return string.Empty. This includes an HTTP error status, which
                // WebRequest raises as a WebException.
                return rtnStr;
            }
            catch (Exception)
            {
            }
            finally
            {
                if (dataSt != null)
                {
                    dataSt.Close();
                }
                if (response != null)
                {
                    response.Close();
                }
            }
            return rtnStr;
        }
        /// <summary>
        /// Geocodes a pin code into latitude and longitude. A null or whitespace pin code returns
        /// Error without sending any request.
        /// </summary>
        public static IntegrationRetObject GetCoodinates(string pin_code)
        {
            if (string.IsNullOrWhiteSpace(pin_code))
            {
                return new IntegrationRetObject(IntegrationReturnCode.Error, "pin_code missing");
            }
            else
            {
                string responseString = postData(url_type.GetCoordinates, "", "", "", pin_code);
                dynamic responseObject = IntegrationConvert.JsonToDynamicObject(responseString);
                if (responseObject == null)
                {
                    ABLogger.LogException(MethodBase.GetCurrentMethod(), null, "Google API Get Coordinates Failure : " + responseString, "");
                    return new IntegrationRetObject(IntegrationReturnCode.Error, "unable to cast in response, Response is " + responseString);
                }
                else
                {
                    // Any status other than "OK", such as a reply with no matches, is logged and
                    // returned as Error with the whole response text appended.
                    if (responseObject.status != "OK")
                    {
                        ABLogger.LogException(MethodBase.GetCurrentMethod(), null, "Google API Get Coordinates Failure : " + responseString, "");
                        return new IntegrationRetObject(IntegrationReturnCode.Error, "Google API Get Coordinates : Status is not OK " + responseString);
                    }
                    else
                    {
                        IntegrationRetObject _returnObject = new IntegrationRetObject(IntegrationReturnCode.Ok, "");
                        // Latitude goes into JsonDataTable and longitude into JsonDataTableExtn.
                        // Both come from results[0] only, and any later results are ignored.
                        _returnObject.JsonDataTable = responseObject.results[0].geometry.location.lat;//lat
                        _returnObject.JsonDataTableExtn = responseObject.results[0].geometry.location.lng;//lng
                        return _returnObject;
                    }
                }
            }
        }
        /// <summary>
        /// Reverse geocoding. Only the key is validated, so blank coordinates are still sent to the
        /// service.
        /// </summary>
        public static IntegrationRetObject GetLocation(string google_api_key,string longitude,string latitude)
        {
            if (string.IsNullOrWhiteSpace(google_api_key))
            {
                return new IntegrationRetObject(IntegrationReturnCode.Error, "google_api_key missing");
            }
            else
            {
                string responseString = postData(url_type.GetLocation,google_api_key,longitude,latitude);
                // An empty string here also covers any exception inside postData, because postData
                // returns string.Empty in that case.
                if(string.IsNullOrWhiteSpace(responseString))
                {
                    return new IntegrationRetObject(IntegrationReturnCode.Error, "Blank Response from Google API");
                }
                else
                {
                    dynamic responseObject = IntegrationConvert.JsonToDynamicObject(responseString);
                    if (responseObject == null)
                    {
                        ABLogger.LogException(MethodBase.GetCurrentMethod(), null, "Google API Get Location Failure : " + responseString, "");
                        return new IntegrationRetObject(IntegrationReturnCode.Error, "unable to cast in response, Response is " + responseString);
                    }
                    else
                    {
                        // Same status rule as GetCoodinates: anything but "OK" is logged and
                        // returned as Error with the full response.
                        if (responseObject.status != "OK")
                        {
                            ABLogger.LogException(MethodBase.GetCurrentMethod(), null, "Google API Get Location Failure : " + responseString, "");
                            return new IntegrationRetObject(IntegrationReturnCode.Error, "Google API Get Location : Status is not OK " + responseString);
                        }
                        else
                        {
                            IntegrationRetObject _returnObject = new IntegrationRetObject(IntegrationReturnCode.Ok, "");
                            // Only the formatted_address of the first result is returned. The
                            // other address components and any later results are dropped.
                            _returnObject.JsonDataTable = responseObject.results[0].formatted_address;
                            return _returnObject;
                        }
                    }
                }
            }
        }
    }
}
