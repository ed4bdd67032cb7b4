// Stand-in for SQL Server: a TDS server over SQLite (see Program.cs).
using System;
using System.Globalization;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    /// <summary>
    /// T-SQL functions that SQLite lacks, registered as SQLite functions.
    /// </summary>
    internal static class SqlFunctions
    {
        public static void Register()
        {
            foreach (Type owner in new Type[] { typeof(SqlFunctions), typeof(Catalog) })
                foreach (Type t in owner.GetNestedTypes())
                    if (t.IsSubclassOf(typeof(SqliteFunction)))
                        SqliteFunction.RegisterFunction(t);
        }

        private static DateTime? Date(object v)
        {
            if (v == null || v is DBNull)
                return null;
            if (v is DateTime)
                return (DateTime)v;
            if (v is string)
                return Values.ParseDate((string)v);
            return new DateTime(1900, 1, 1).AddDays(Convert.ToDouble(v, CultureInfo.InvariantCulture));
        }

        private static string Part(object v)
        {
            string p = Convert.ToString(v, CultureInfo.InvariantCulture).ToLowerInvariant();
            switch (p)
            {
                case "yy": case "yyyy": return "year";
                case "qq": case "q": return "quarter";
                case "mm": case "m": return "month";
                case "dy": case "y": return "dayofyear";
                case "dd": case "d": return "day";
                case "wk": case "ww": return "week";
                case "dw": case "w": return "weekday";
                case "hh": return "hour";
                case "mi": case "n": return "minute";
                case "ss": case "s": return "second";
                case "ms": return "millisecond";
            }
            return p;
        }

        private static long DatePart(string part, DateTime d)
        {
            switch (part)
            {
                case "year": return d.Year;
                case "quarter": return (d.Month - 1) / 3 + 1;
                case "month": return d.Month;
                case "dayofyear": return d.DayOfYear;
                case "day": return d.Day;
                // Weeks and weekdays always start on Sunday here, unlike SQL Server, where SET
                // DATEFIRST moves the first day of the week (Sunday is only the us_english
                // default).
                case "week": return (d.DayOfYear + (int)new DateTime(d.Year, 1, 1).DayOfWeek - 1) / 7 + 1;
                case "weekday": return (int)d.DayOfWeek + 1;
                case "hour": return d.Hour;
                case "minute": return d.Minute;
                case "second": return d.Second;
                case "millisecond": return d.Millisecond;
            }
            // Parts such as iso_week, microsecond and nanosecond reach this throw, though SQL
            // Server serves them.
            throw new ArgumentException("datepart " + part + " is not served by the stand-in");
        }

        /// <summary>
        /// The part of a date argument; null when the argument is null.
        /// </summary>
        private static object DatePartOf(string part, object date)
        {
            DateTime? d = Date(date);
            return d == null ? null : (object)DatePart(part, d.Value);
        }

        [SqliteFunction(Name = "len", Arguments = 1, FuncType = FunctionType.Scalar)]
        public sealed class Len : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                if (args[0] == null || args[0] is DBNull)
                    return null;
                return (long)Convert.ToString(args[0], CultureInfo.InvariantCulture).TrimEnd(' ').Length;
            }
        }

        [SqliteFunction(Name = "getdate", Arguments = 0, FuncType = FunctionType.Scalar)]
        public sealed class GetDate : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                // The date comes back as text with up to seven fractional digits, unlike SQL
                // Server, whose GETDATE returns a datetime value.
                return SqlRewriter.FormatDate(DateTime.Now);
            }
        }

        [SqliteFunction(Name = "getutcdate", Arguments = 0, FuncType = FunctionType.Scalar)]
        public sealed class GetUtcDate : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                return SqlRewriter.FormatDate(DateTime.UtcNow);
            }
        }

        [SqliteFunction(Name = "newid", Arguments = 0, FuncType = FunctionType.Scalar)]
        public sealed class NewId : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                return Guid.NewGuid().ToString().ToUpperInvariant();
            }
        }

        [SqliteFunction(Name = "charindex", Arguments = 2, FuncType = FunctionType.Scalar)]
        public sealed class CharIndex : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                if (args[0] is DBNull || args[1] is DBNull || args[0] == null || args[1] == null)
                    return null;
                // An empty search string gives 1 here, unlike SQL Server, which returns 0; the
                // optional third start argument of CHARINDEX is not served.
                return (long)Convert.ToString(args[1], CultureInfo.InvariantCulture).IndexOf(Convert.ToString(args[0], CultureInfo.InvariantCulture), StringComparison.OrdinalIgnoreCase) + 1;
            }
        }

        [SqliteFunction(Name = "year", Arguments = 1, FuncType = FunctionType.Scalar)]
        public sealed class Year : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                return DatePartOf("year", args[0]);
            }
        }

        [SqliteFunction(Name = "month", Arguments = 1, FuncType = FunctionType.Scalar)]
        public sealed class Month : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                return DatePartOf("month", args[0]);
            }
        }

        [SqliteFunction(Name = "day", Arguments = 1, FuncType = FunctionType.Scalar)]
        public sealed class Day : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                return DatePartOf("day", args[0]);
            }
        }

        [SqliteFunction(Name = "datepart", Arguments = 2, FuncType = FunctionType.Scalar)]
        public sealed class DatePartFunction : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                return DatePartOf(Part(args[0]), args[1]);
            }
        }

        [SqliteFunction(Name = "datename", Arguments = 2, FuncType = FunctionType.Scalar)]
        public sealed class DateName : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                DateTime? d = Date(args[1]);
                if (d == null)
                    return null;
                string part = Part(args[0]);
                if (part == "weekday")
                    return d.Value.DayOfWeek.ToString();
                if (part == "month")
                    return CultureInfo.InvariantCulture.DateTimeFormat.GetMonthName(d.Value.Month);
                return DatePart(part, d.Value).ToString(CultureInfo.InvariantCulture);
            }
        }

        [SqliteFunction(Name = "dateadd", Arguments = 3, FuncType = FunctionType.Scalar)]
        public sealed class DateAdd : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                DateTime? d = Date(args[2]);
                if (d == null || args[1] == null || args[1] is DBNull)
                    return null;
                double n = Convert.ToDouble(args[1], CultureInfo.InvariantCulture);
                DateTime v = d.Value;
                switch (Part(args[0]))
                {
                    case "year": v = v.AddYears((int)n); break;
                    case "quarter": v = v.AddMonths(3 * (int)n); break;
                    case "month": v = v.AddMonths((int)n); break;
                    case "week": v = v.AddDays(7 * (int)n); break;
                    case "hour": v = v.AddHours((int)n); break;
                    case "minute": v = v.AddMinutes((int)n); break;
                    case "second": v = v.AddSeconds((int)n); break;
                    case "millisecond": v = v.AddMilliseconds((int)n); break;
                    // An unrecognised part adds days here, unlike SQL Server, which rejects a
                    // datepart it does not know.
                    default: v = v.AddDays((int)n); break;
                }
                return SqlRewriter.FormatDate(v);
            }
        }

        // SQL Server counts the boundaries crossed between the two dates.
        [SqliteFunction(Name = "datediff", Arguments = 3, FuncType = FunctionType.Scalar)]
        public sealed class DateDiff : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                DateTime? a = Date(args[1]);
                DateTime? b = Date(args[2]);
                if (a == null || b == null)
                    return null;
                DateTime x = a.Value, y = b.Value;
                switch (Part(args[0]))
                {
                    case "year": return (long)(y.Year - x.Year);
                    case "quarter": return (long)(y.Year * 4 + (y.Month - 1) / 3 - x.Year * 4 - (x.Month - 1) / 3);
                    case "month": return (long)(y.Year * 12 + y.Month - x.Year * 12 - x.Month);
                    case "week": return (long)((y.Date.AddDays(-(int)y.DayOfWeek) - x.Date.AddDays(-(int)x.DayOfWeek)).Days / 7);
                    // Results are long, so spans too large for int still give a number, unlike SQL
                    // Server's DATEDIFF, which returns int and fails with an overflow error.
                    case "hour": return (y.Ticks / TimeSpan.TicksPerHour) - (x.Ticks / TimeSpan.TicksPerHour);
                    case "minute": return (y.Ticks / TimeSpan.TicksPerMinute) - (x.Ticks / TimeSpan.TicksPerMinute);
                    case "second": return (y.Ticks / TimeSpan.TicksPerSecond) - (x.Ticks / TimeSpan.TicksPerSecond);
                    case "millisecond": return (y.Ticks / TimeSpan.TicksPerMillisecond) - (x.Ticks / TimeSpan.TicksPerMillisecond);
                    // Unknown parts count days here instead of raising an error as SQL Server
                    // does.
                    default: return (long)(y.Date - x.Date).Days;
                }
            }
        }

        // object_id('[dbo].[T]') looks the name up without brackets and schema.
        [SqliteFunction(Name = "objectname", Arguments = 1, FuncType = FunctionType.Scalar)]
        public sealed class ObjectName : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                string s = Convert.ToString(args[0], CultureInfo.InvariantCulture);
                int dot = s.LastIndexOf("].", StringComparison.Ordinal);
                if (dot >= 0)
                    s = s.Substring(dot + 2);
                else if (s.LastIndexOf('.') >= 0 && !s.StartsWith("["))
                    s = s.Substring(s.LastIndexOf('.') + 1);
                return s.Trim('[', ']');
            }
        }
    }
}
