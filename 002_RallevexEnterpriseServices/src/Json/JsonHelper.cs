/*
 * Turns a DateTime into the wire string "\/datetime(n)\/", where n is the seconds since
 * 1970-01-01, and parses that string back into a DateTime. Both directions use the same epoch and
 * the invariant culture, so the decimal point is always '.'.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Rallevex.Json
{
    /// <summary>
    /// Date strings on the wire: "\/datetime(seconds since 1970-01-01)\/", the form that
    /// Rallevex.Utils.Json uses.
    /// </summary>
    public static class JsonHelper
    {
        private static readonly Regex mDateTimeRegex = new Regex(@"^\\/datetime\((-?\d+(\.\d+)?)\)\\/$",
                                        RegexOptions.Singleline | RegexOptions.CultureInvariant);

        private static readonly DateTime DateTimeEpoch = new DateTime(1970, 1, 1);

        public static string EncodeDateTime(DateTime val)
        {
            // The seconds can have a fraction and can be negative. For example, 1970-01-01
            // 00:00:01.5 gives "\/datetime(1.5)\/".
            return string.Format(CultureInfo.InvariantCulture, "\\/datetime({0})\\/", (val - DateTimeEpoch).TotalSeconds);
        }

        public static DateTime DecodeDateTime(string str)
        {
            Match m = mDateTimeRegex.Match(str);
            if (!m.Success)
            {
                throw new FormatException("Invalid datetime: " + str);
            }
            double sec = double.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture);
            // The seconds are rounded to whole ticks: "-1.5" gives -15,000,000 ticks, which is
            // 1969-12-31 23:59:58.5. A sum outside the DateTime range throws
            // ArgumentOutOfRangeException.
            return DateTimeEpoch + new TimeSpan((long)Math.Round(sec * TimeSpan.TicksPerSecond));
        }
    }
}
