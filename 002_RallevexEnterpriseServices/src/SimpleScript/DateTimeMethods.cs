/*
 * Static DateTime wrappers: the current local date or time, components read from a value passed as
 * the [ThisArg] parameter, and construction from three, five or six integers.
 */
using System;

using Rallevex.Utils;


namespace Rallevex.EnterpriseServices.SimpleScript
{
    /// <summary>
    /// Metaclass with class members
    /// </summary>
    internal static class DateTimeMethods
    {
        /// <summary>
        /// The time part is midnight; Now below also carries the current time.
        /// </summary>
        public static DateTime Today()
        {
            return DateTime.Today;
        }

        public static DateTime Now()
        {
            return DateTime.Now;
        }

        public static int Year([ThisArg]DateTime self)
        {
            return self.Year;
        }

        public static int Month([ThisArg]DateTime self)
        {
            return self.Month;
        }

        public static int Day([ThisArg]DateTime self)
        {
            return self.Day;
        }

        public static int Hour([ThisArg]DateTime self)
        {
            return self.Hour;
        }

        public static int Minute([ThisArg]DateTime self)
        {
            return self.Minute;
        }

        public static int Second([ThisArg]DateTime self)
        {
            return self.Second;
        }

        /// <summary>
        /// Out-of-range parts, such as month 13 or February 30, make the DateTime constructor throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static DateTime Ctor3(int year, int month, int day)
        {
            return new DateTime(year, month, day);
        }

        /// <summary>
        /// Seconds are fixed at zero.
        /// </summary>
        public static DateTime Ctor5(int year, int month, int day, int hour, int minute)
        {
            return new DateTime(year, month, day, hour, minute, 0);
        }

        public static DateTime Ctor6(int year, int month, int day, int hour, int minute, int second)
        {
            return new DateTime(year, month, day, hour, minute, second);
        }
    }
}
