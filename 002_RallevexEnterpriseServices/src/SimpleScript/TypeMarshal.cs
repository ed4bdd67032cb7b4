using System;
using System.Collections;
using System.Globalization;

namespace Rallevex.EnterpriseServices.SimpleScript
{
    /// <summary>
    /// Conversions between script values and .NET values. A script number is a decimal: Normalize
    /// turns the other .NET number types into decimal where values enter a script (literals,
    /// results of calls, items of a for loop, dictionary keys).
    /// </summary>
    internal static class TypeMarshal
    {
        private static bool IsNumberType(TypeCode code)
        {
            switch (code)
            {
                case TypeCode.SByte:
                case TypeCode.Byte:
                case TypeCode.Int16:
                case TypeCode.UInt16:
                case TypeCode.Int32:
                case TypeCode.UInt32:
                case TypeCode.Int64:
                case TypeCode.UInt64:
                case TypeCode.Single:
                case TypeCode.Double:
                case TypeCode.Decimal:
                    return true;
                default:
                    return false;
            }
        }

        public static object Normalize(object val)
        {
            if (val != null && !(val is decimal) && IsNumberType(Convert.GetTypeCode(val)))
            {
                return Convert.ToDecimal(val, CultureInfo.InvariantCulture);
            }
            return val;
        }

        /// <summary>
        /// Only numbers convert; null (a blank) and text do not.
        /// </summary>
        public static bool TryAsNumber(object val, out decimal result)
        {
            if (val != null && IsNumberType(Convert.GetTypeCode(val)))
            {
                result = Convert.ToDecimal(val, CultureInfo.InvariantCulture);
                return true;
            }
            result = 0;
            return false;
        }

        /// <summary>
        /// Null counts as 0; any other value that is not a number is an error.
        /// </summary>
        public static decimal AsNumber(object val)
        {
            decimal result;
            if (TryAsNumber(val, out result))
            {
                return result;
            }
            if (val == null)
            {
                return 0;
            }
            throw new ExecutionException(ErrorCode.FunctionError, "'" + val + "'不是数值。");
        }

        public static DateTime AsDateTime(object val)
        {
            if (val is DateTime)
            {
                return (DateTime)val;
            }
            throw new ExecutionException(ErrorCode.FunctionError, "'" + val + "'不是日期。");
        }

        /// <summary>
        /// Null is false and a number is true when it is not 0.
        /// </summary>
        public static bool AsBool(object val)
        {
            if (val is bool)
            {
                return (bool)val;
            }
            if (val == null)
            {
                return false;
            }
            decimal num;
            if (TryAsNumber(val, out num))
            {
                return num != 0;
            }
            throw new ExecutionException(ErrorCode.FunctionError, "'" + val + "'不是逻辑值。");
        }

        public static string AsString(object val)
        {
            return val == null ? null : Convert.ToString(val, CultureInfo.InvariantCulture);
        }

        public static IEnumerable AsList(object val)
        {
            var list = val as IEnumerable;
            if (list == null)
            {
                throw new ExecutionException(ErrorCode.RequireList, "'" + val + "'不是列表。");
            }
            return NormalizeItems(list);
        }

        private static IEnumerable NormalizeItems(IEnumerable list)
        {
            foreach (object x in list)
            {
                yield return Normalize(x);
            }
        }

        /// <summary>
        /// Converts a script value for a .NET parameter of the given type; a value the type already
        /// accepts passes unchanged.
        /// </summary>
        public static object ChangeType(object val, Type type)
        {
            if (val == null || type.IsInstanceOfType(val))
            {
                return val;
            }

            TypeCode code = Type.GetTypeCode(type);
            if (IsNumberType(code))
            {
                return Convert.ChangeType(AsNumber(val), code, CultureInfo.InvariantCulture);
            }
            switch (code)
            {
                case TypeCode.String:
                    return AsString(val);
                case TypeCode.Boolean:
                    return AsBool(val);
                case TypeCode.DateTime:
                    return AsDateTime(val);
            }
            if (typeof(IEnumerable).IsAssignableFrom(type))
            {
                throw new ExecutionException(ErrorCode.FunctionError, "'" + val + "'不是列表。");
            }
            return val;
        }
    }
}
