// Stand-in for SQL Server: a TDS server over SQLite (see Program.cs).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    /// <summary>
    /// Values between the client and SQLite: the SQL Server type of a result column (from its declared type or
    /// its values), the value sent for it, and the form a parameter is stored in.
    /// </summary>
    internal static class Values
    {
        private static readonly DateTime mBase1900 = new DateTime(1900, 1, 1);

        public static object GetRaw(SqliteDataReader r, int i)
        {
            if (r.IsDBNull(i))
                return null;
            try
            {
                return r.GetValue(i);
            }
            catch (Exception)
            {
            }
            try
            {
                return r.GetString(i);
            }
            catch (Exception)
            {
            }
            try
            {
                return r.GetDouble(i);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static Column MakeColumn(string name, string declared, List<object[]> rows, int i)
        {
            Column col = FromDeclared(name, declared ?? string.Empty) ?? Infer(name, declared, rows, i);
            if (col.Kind == ColumnKind.NVarChar || col.Kind == ColumnKind.VarBinary)
            {
                foreach (object[] row in rows)
                {
                    string s = row[i] as string;
                    byte[] b = row[i] as byte[];
                    if ((s != null && s.Length > 4000) || (b != null && b.Length > 8000))
                        col.Max = true;
                }
            }
            return col;
        }

        /// <summary>The column of a SQL Server type name such as "NVarChar(50)" or "Decimal(18, 2)"; null for other names.</summary>
        public static Column FromDeclared(string name, string declared)
        {
            string type = declared;
            int p = -1, s = -1;
            bool max = false;
            int paren = declared.IndexOf('(');
            if (paren >= 0)
            {
                type = declared.Substring(0, paren);
                string[] args = declared.Substring(paren + 1).TrimEnd(')', ' ').Split(',');
                max = args[0].Trim().Equals("max", StringComparison.OrdinalIgnoreCase);
                int.TryParse(args[0].Trim(), out p);
                if (p > 8000)
                    max = true;
                if (args.Length > 1)
                    int.TryParse(args[1].Trim(), out s);
            }
            type = type.Trim();
            // Identity columns are SQLite's INTEGER PRIMARY KEY: their values decide between int and bigint.
            if (type.Equals("INTEGER", StringComparison.OrdinalIgnoreCase))
                return null;
            switch (type.ToLowerInvariant())
            {
                case "int": case "integer": return new Column(name, ColumnKind.Int);
                case "bigint": return new Column(name, ColumnKind.BigInt);
                case "smallint": return new Column(name, ColumnKind.SmallInt);
                case "tinyint": return new Column(name, ColumnKind.TinyInt);
                case "bit": return new Column(name, ColumnKind.Bit);
                case "float": case "double": return new Column(name, ColumnKind.Float);
                case "real": return new Column(name, ColumnKind.Real);
                case "decimal": case "numeric":
                    return new Column(name, ColumnKind.Decimal) { Precision = p > 0 ? p : 18, Scale = s > 0 ? s : 0 };
                case "money": case "smallmoney": return new Column(name, ColumnKind.Money);
                case "datetime": case "smalldatetime": return new Column(name, ColumnKind.DateTime);
                // date and datetimeoffset are described as datetime2, unlike SQL Server, which
                // returns each as its own type.
                case "datetime2": case "date": case "datetimeoffset": return new Column(name, ColumnKind.DateTime2);
                case "time": return new Column(name, ColumnKind.Time);
                // varchar, char and nchar are all described as nvarchar, unlike SQL Server, which
                // returns each as its own type.
                case "nvarchar": case "varchar": case "nchar": case "char": case "sysname":
                    return new Column(name, ColumnKind.NVarChar) { Max = max };
                case "ntext": case "text": case "xml":
                    return new Column(name, ColumnKind.NVarChar) { Max = true };
                case "varbinary": case "binary": case "timestamp": case "rowversion":
                    return new Column(name, ColumnKind.VarBinary) { Max = max };
                case "image": return new Column(name, ColumnKind.VarBinary) { Max = true };
                case "uniqueidentifier": return new Column(name, ColumnKind.Guid);
            }
            return null;
        }

        private static Column Infer(string name, string declared, List<object[]> rows, int i)
        {
            bool any = false, isString = false, isBlob = false, isDouble = false, isBig = false, isDate = false, isGuid = false, isDecimal = false, isBool = false;
            foreach (object[] row in rows)
            {
                object v = row[i];
                if (v == null || v is DBNull)
                    continue;
                any = true;
                if (v is string) isString = true;
                else if (v is byte[]) isBlob = true;
                else if (v is double || v is float) isDouble = true;
                else if (v is decimal) isDecimal = true;
                else if (v is DateTime) isDate = true;
                else if (v is Guid) isGuid = true;
                else if (v is bool) isBool = true;
                else
                {
                    long l = Convert.ToInt64(v, CultureInfo.InvariantCulture);
                    if (l > int.MaxValue || l < int.MinValue)
                        isBig = true;
                }
            }
            if (isString || (!any && declared == "TEXT"))
                return new Column(name, ColumnKind.NVarChar);
            if (isBlob) return new Column(name, ColumnKind.VarBinary);
            if (isDouble) return new Column(name, ColumnKind.Float);
            if (isDecimal) return new Column(name, ColumnKind.Decimal) { Precision = 38, Scale = 10 };
            if (isDate) return new Column(name, ColumnKind.DateTime);
            if (isGuid) return new Column(name, ColumnKind.Guid);
            if (isBool) return new Column(name, ColumnKind.Bit);
            return new Column(name, isBig ? ColumnKind.BigInt : ColumnKind.Int);
        }

        public static object Coerce(ColumnKind kind, object v)
        {
            if (v == null || v is DBNull)
                return null;
            CultureInfo inv = CultureInfo.InvariantCulture;
            switch (kind)
            {
                case ColumnKind.Int: case ColumnKind.BigInt: case ColumnKind.SmallInt: case ColumnKind.TinyInt: case ColumnKind.Bit:
                    if (v is bool) return (bool)v ? 1L : 0L;
                    if (v is string)
                    {
                        long l;
                        if (long.TryParse((string)v, NumberStyles.Integer, inv, out l))
                            return l;
                        // A string with a fraction such as "1.5" becomes 1 here, whereas SQL
                        // Server fails with a conversion error when such a string is converted to
                        // an integer type.
                        return (long)double.Parse((string)v, inv);
                    }
                    if (v is double || v is float || v is decimal)
                        return (long)Convert.ToDouble(v, inv);
                    return Convert.ToInt64(v, inv);
                case ColumnKind.Float: case ColumnKind.Real:
                    return v is bool ? ((bool)v ? 1.0 : 0.0) : Convert.ToDouble(v, inv);
                case ColumnKind.Decimal: case ColumnKind.Money:
                    if (v is string) return decimal.Parse((string)v, NumberStyles.Float, inv);
                    if (v is bool) return (bool)v ? 1m : 0m;
                    return Convert.ToDecimal(v, inv);
                case ColumnKind.DateTime: case ColumnKind.DateTime2:
                    if (v is DateTime) return v;
                    if (v is string) return ParseDate((string)v);
                    return mBase1900.AddDays(Convert.ToDouble(v, inv));
                case ColumnKind.Time:
                    if (v is DateTime) return ((DateTime)v).TimeOfDay;
                    if (v is TimeSpan) return v;
                    return TimeSpan.Parse(Convert.ToString(v, inv), inv);
                case ColumnKind.NVarChar:
                    if (v is DateTime) return SqlRewriter.FormatDate((DateTime)v);
                    if (v is double) return ((double)v).ToString("R", inv);
                    if (v is bool) return (bool)v ? "1" : "0";
                    if (v is byte[]) return Encoding.UTF8.GetString((byte[])v);
                    if (v is Guid) return ((Guid)v).ToString().ToUpperInvariant();
                    return Convert.ToString(v, inv);
                case ColumnKind.VarBinary:
                    if (v is byte[]) return v;
                    if (v is Guid) return ((Guid)v).ToByteArray();
                    return Encoding.UTF8.GetBytes(Convert.ToString(v, inv));
                case ColumnKind.Guid:
                    if (v is Guid) return v;
                    if (v is byte[]) return new Guid((byte[])v);
                    return new Guid(Convert.ToString(v, inv));
            }
            return v;
        }

        public static DateTime ParseDate(string s)
        {
            return DateTime.Parse(s, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces);
        }

        /// <summary>The form a client value is stored in: integers, doubles, text (dates, GUIDs) and blobs.</summary>
        public static object ToSqlite(object value)
        {
            if (value == null || value is DBNull)
                return DBNull.Value;
            if (value is bool)
                return (bool)value ? 1L : 0L;
            if (value is byte || value is short || value is int || value is long)
                return Convert.ToInt64(value, CultureInfo.InvariantCulture);
            if (value is float || value is double)
                return Convert.ToDouble(value, CultureInfo.InvariantCulture);
            if (value is decimal)
            {
                decimal d = (decimal)value;
                // A decimal with a fraction is stored as a double and can lose digits, unlike SQL
                // Server, which keeps decimal values exact.
                if (d == decimal.Truncate(d) && d <= long.MaxValue && d >= long.MinValue)
                    return (long)d;
                return (double)d;
            }
            if (value is DateTime)
                return SqlRewriter.FormatDate((DateTime)value);
            if (value is TimeSpan)
                return ((TimeSpan)value).ToString();
            if (value is Guid)
                return ((Guid)value).ToString().ToUpperInvariant();
            return value;
        }
    }
}
