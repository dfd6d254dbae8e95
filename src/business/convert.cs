/*
 * Extension methods that turn strings and objects into numbers, booleans and dates without
 * throwing, and format values back into strings. Variants without a trailing underscore return a
 * default on failure: 0, false, DateTime.MinValue or, for an object date, the current time.
 * Variants with a trailing underscore return null on failure, but a null string still converts
 * through Convert to 0, false or MinValue. The double conversions use stringify.decimal_separator,
 * and date formatting uses model.entity.dt_format.
 */
using System;
using System.Net.Http.Headers;
using System.Globalization;

namespace DORROLOR.business
{
    public static class convert
    {
        /// <summary>
        /// Non-numeric or out-of-range text throws and becomes 0, so "abc", "12.5" and "3000000000"
        /// all give 0. A null string gives 0 as well.
        /// </summary>
        public static int _to_int(this string str)
        {
            var i = 0;
            try
            {
                i = Convert.ToInt32(str);
            }
            catch (Exception)
            {
            }
            return i;
        }
        /// <summary>
        /// A boxed double is rounded to even, so 2.5 gives 2 and 3.5 gives 4. A null object gives
        /// 0.
        /// </summary>
        public static int _to_int(this object str)
        {
            var i = 0;
            try
            {
                i = Convert.ToInt32(str);
            }
            catch (Exception)
            {

            }
            return i;
        }

        /// <summary>
        /// Only a failing conversion leaves null. A null string passes through Convert as 0, so the
        /// result is 0, not null.
        /// </summary>
        public static int? _to_int_(this string str)
        {
            int? i = null;
            try
            {
                i = Convert.ToInt32(str);
            }
            catch (Exception)
            {

            }
            return i;
        }
        public static int? _to_int_(this object str)
        {
            int? i = null;
            try
            {
                i = Convert.ToInt32(str);
            }
            catch (Exception)
            {

            }
            return i;
        }

        /// <summary>
        /// Same pattern as _to_int but for the full Int64 range, so "3000000000" converts instead
        /// of falling to 0.
        /// </summary>
        public static Int64 _to_long(this string str)
        {
            Int64 i = 0;
            try
            {
                i = Convert.ToInt64(str);
            }
            catch (Exception)
            {

            }
            return i;
        }
        public static Int64 _to_long(this object str)
        {
            Int64 i = 0;
            try
            {
                i = Convert.ToInt64(str);
            }
            catch (Exception)
            {

            }
            return i;
        }

        public static Int64? _to_long_(this string str)
        {
            Int64? i = null;
            try
            {
                i = Convert.ToInt64(str);
            }
            catch (Exception)
            {

            }
            return i;
        }
        public static Int64? _to_long_(this object str)
        {
            Int64? i = null;
            try
            {
                i = Convert.ToInt64(str);
            }
            catch (Exception)
            {

            }
            return i;
        }

        /// <summary>
        /// "1" is taken as true. Otherwise Convert.ToBoolean accepts only "True" or "False" in any
        /// case, and anything else, such as "0" or "yes", ends as false.
        /// </summary>
        public static bool _to_bool(this string str)
        {
            bool i = false;
            if (str == "1")
            {
                i = true;
            }
            else
            {
                try
                {
                    i = Convert.ToBoolean(str);
                }
                catch (Exception)
                {

                }
            }
            return i;
        }
        public static bool _to_bool(this object str)
        {
            bool i = false;
            // Only the string "1" matches here, not the integer 1. A boxed number still converts,
            // with any non-zero value giving true, so 2 gives true.
            if ("1".Equals(str))
            {
                i = true;
            }
            else
            {
                try
                {
                    i = Convert.ToBoolean(str);
                }
                catch (Exception)
                {

                }
            }
            return i;
        }

        /// <summary>
        /// "1" is not special-cased, so it gives null here while _to_bool gives true. A null string
        /// gives false.
        /// </summary>
        public static bool? _to_bool_(this string str)
        {
            bool? i = null;
            try
            {
                i = Convert.ToBoolean(str);
            }
            catch (Exception)
            {

            }
            return i;
        }
        public static bool? _to_bool_(this object str)
        {
            bool? i = null;
            try
            {
                i = Convert.ToBoolean(str);
            }
            catch (Exception)
            {

            }
            return i;
        }

        /// <summary>
        /// Commas and dots are rewritten to one separator, and spaces dropped, before parsing with
        /// the invariant culture. If that parse throws, the raw string is tried once more, and 0 is
        /// returned if both attempts fail.
        /// </summary>
        public static double _to_double(this string str)
        {
            double i = 0;
            try
            {
                // Spaces group thousands and are dropped; every comma and dot is replaced, so input
                // like "1.234,5" ends up with more than one separator and falls to the fallback parse.
                var _str = str.Replace(",", stringify.decimal_separator);
                _str = _str.Replace(".", stringify.decimal_separator);
                _str = _str.Replace(" ", "");
                i = Convert.ToDouble(_str, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                try
                {
                    i = Convert.ToDouble(str, CultureInfo.InvariantCulture);
                }
                catch (Exception)
                {

                }
            }
            return i;
        }
        public static double _to_double(this object obj)
        {
            double i = 0;
            try
            {
                // A null obj throws here. The fallback then converts null to 0.
                var str = obj.ToString();
                var _str = str.Replace(",", stringify.decimal_separator);
                _str = _str.Replace(".", stringify.decimal_separator);
                _str = _str.Replace(" ", "");
                i = Convert.ToDouble(_str, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                try
                {
                    // The fallback converts numeric objects directly, without going through their
                    // text.
                    i = Convert.ToDouble(obj,CultureInfo.InvariantCulture);
                }catch (Exception)
                {

                }
            }
            return i;
        }

        public static double? _to_double_(this string str)
        {
            double? i = null;
            try
            {
                // Commas and spaces are not rewritten as in _to_double, and a null string gives 0
                // rather than null.
                i = Convert.ToDouble(str, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
            }
            return i;
        }
        public static double? _to_double_(this object str)
        {
            double? i = null;
            try
            {
                // A null object throws on ToString and yields null. Numeric objects are converted
                // through their current-culture text.
                i = Convert.ToDouble(str.ToString(), CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
            }
            return i;
        }

        public static DateTime _to_datetime(this string str)
        {
            DateTime dt = DateTime.MinValue;
            try
            {
                // Parsing follows the current culture. Unparseable text and a null string both
                // give DateTime.MinValue.
                dt = Convert.ToDateTime(str);
            }
            catch (Exception)
            {

            }
            return dt;
        }
        public static DateTime _to_datetime(this object str)
        {
            // This default differs from the string overload. Unparseable input gives the current
            // time, while a null object converts to MinValue.
            var dt = DateTime.Now;
            try
            {
                dt = Convert.ToDateTime(str);
            }
            catch (Exception)
            {

            }
            return dt;
        }

        public static DateTime? _to_datetime_(this string str)
        {
            DateTime? dt = null;
            try
            {
                dt = Convert.ToDateTime(str);
            }
            catch (Exception)
            {

            }
            return dt;
        }
        public static DateTime? _to_datetime_(this object str)
        {
            DateTime? dt = null;
            try
            {
                dt = Convert.ToDateTime(str);
            }
            catch (Exception)
            {

            }
            return dt;
        }

        public static string _to_string(this bool b)
        {
            // Flags become "1" or "0", the same "1" that _to_bool reads back as true.
            string str = "0";
            if (b == true)
            {
                str = "1";
            }
            return str;
        }
        public static string _to_string(this bool? b)
        {
            // Null becomes the literal text "NULL", not a null reference.
            if (b == null)
                return "NULL";
            string str = "0";
            if (b == true)
            {
                str = "1";
            }
            return str;
        }
        public static string _to_string(this DateTime dt)
        {
            string str = null;
            try
            {
                // A format string that DateTime rejects throws and leaves null.
                str = dt.ToString(model.entity.dt_format);
            }
            catch (Exception)
            {

            }
            return str;
        }
        public static string _to_string(this int? i)
        {
            string str = null;
            if (i == null)
                return "NULL";
            try
            {
                str = i.ToString();
            }
            catch (Exception)
            {

            }
            return str;
        }
        public static string _to_string(this double num)
        {
            string str = "0";
            try
            {
                // F2 rounds to two fixed decimals with no group separators, so 3.14159 gives
                // "3.14" and 1234.5 gives "1234.50".
                str = num.ToString("F2", CultureInfo.InvariantCulture).Replace(",",".");
            }
            catch (Exception)
            {
            }
            return str;
        }

    }
}
