/*
 * Shared helpers that turn JSON into dynamic tokens or typed objects and back, parse numbers and
 * dates with the invariant culture, and find per-kind folders under the program's base directory.
 * The parsing helpers never throw: bad input gives null, zero or DBMinimumDate, so callers test
 * for those values instead of catching exceptions.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Data;
using System.Globalization;
using System.IO;

namespace Integration
{
    /// <summary>
    /// The library's conversions: JSON, numbers, the library's date text and its folders.
    /// </summary>
    public static class IntegrationConvert
    {
        /// <summary>
        /// The library's date text, e.g. "2020-03-05T14:07:09".
        /// </summary>
        private const string DateTimeFormat = "yyyy-MM-dd'T'HH:mm:ss";

        public static readonly DateTime DBMinimumDate = new DateTime(1900, 1, 1);

        public static dynamic JsonToDynamicObject(string json)
        {
            try
            {
                // Returns a JToken (an object, array or value) typed as dynamic, so members
                // resolve at run time; null or malformed JSON is caught and gives null.
                return JToken.Parse(json);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static string ClassToJson(object value)
        {
            return JsonConvert.SerializeObject(value);
        }

        public static object JsonToClass(Type type, string json)
        {
            try
            {
                return JsonConvert.DeserializeObject(json, type);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static string DataTableToJSon(DataTable table)
        {
            return JsonConvert.SerializeObject(table);
        }

        public static string ToString(object value)
        {
            return value == null ? "" : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public static double ToDouble(object value)
        {
            double result;
            // NumberStyles.Any allows signs, thousands separators, exponents and spaces, so
            // "1,499.00" gives 1499; unparsable or null input gives 0.
            return double.TryParse(ToString(value), NumberStyles.Any, CultureInfo.InvariantCulture, out result) ? result : 0;
        }

        public static int ToInt32(object value)
        {
            int result;
            // Only integers parse: "12.5" and "1,000" give 0, as does a value outside the int
            // range.
            return int.TryParse(ToString(value).Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : 0;
        }

        public static string LeftString(string value, int length)
        {
            value = value ?? "";
            // Null becomes empty, and LeftString("abcdef", 3) gives "abc"; a negative length
            // throws from Substring.
            return value.Length > length ? value.Substring(0, length) : value;
        }

        public static string ToBase64String(byte[] bytes)
        {
            return Convert.ToBase64String(bytes);
        }

        public static string ToDateTimeString(DateTime value)
        {
            return value.ToString(DateTimeFormat, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Reads a date text; DBMinimumDate when it is blank or not a date.
        /// </summary>
        public static DateTime ToDateTimeFromString(this string value)
        {
            DateTime result;
            // The exact formats are tried first, so slash dates are read day first. Only after
            // that does the general parse run, and in the invariant culture it reads them month
            // first. Blank text fails both.
            if (DateTime.TryParseExact(ToString(value).Trim(), new[] { DateTimeFormat, "yyyy-MM-dd", "dd-MM-yyyy", "dd/MM/yyyy", "dd-MMM-yyyy" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out result)
                || DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out result))
                return result;
            return DBMinimumDate;
        }

        public static DateTime ToDateTime_DayStart(DateTime value)
        {
            return value.Date;
        }

        public static DateTime ToDateTime_DayEnd(DateTime value)
        {
            // This is the last whole second of the day, 23:59:59; times later within that second
            // fall outside it.
            return value.Date.AddDays(1).AddSeconds(-1);
        }

        public static string ToDateTime_DayStart(string value)
        {
            // Normalises any accepted date text to the library's format at the start of its day;
            // unreadable text gives the start of DBMinimumDate's day.
            return ToDateTimeString(ToDateTime_DayStart(ToDateTimeFromString(value)));
        }

        public static string ToDateTime_DayEnd(string value)
        {
            return ToDateTimeString(ToDateTime_DayEnd(ToDateTimeFromString(value)));
        }

        /// <summary>
        /// The folder of the running program for that kind of file, made when missing.
        /// </summary>
        internal static string GetServiceExecutionDirectory(AbFilePath path, bool withSeparator)
        {
            // The enum member's name is the folder name, so AbFilePath.ServiceLog gives a
            // ServiceLog folder beside the program; CreateDirectory leaves an existing folder
            // alone.
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path.ToString());
            Directory.CreateDirectory(folder);
            return withSeparator ? folder + Path.DirectorySeparatorChar : folder;
        }
    }
}
