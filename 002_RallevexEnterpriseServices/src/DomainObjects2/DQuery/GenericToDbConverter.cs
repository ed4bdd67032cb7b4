/*
 * Turns an application value into one the database layer accepts. Null becomes DBNull.Value, and
 * money, named-value, lookup-value and entity-key wrappers are unwrapped to their underlying
 * value. In DEBUG builds the result is then checked against a set of primitive types.
 */
using System;
using System.Diagnostics;
using Rallevex.Utils;
using Rallevex.Utils.Data;

namespace Rallevex.EnterpriseServices.DomainObjects2.DQuery
{
    public static class GenericToDbConverter
    {
        /// <summary>将值转换为数据库类型</summary>
        public static object Convert(object val)
        {
            if (val == null)
            { return DBNull.Value; }
            else
            {
                // The || chain stops at the first matching wrapper, so at most one unwrap happens
                // per call. For example, an IMoney yields money.Value and the remaining checks are
                // skipped. The body is empty because each conversion writes its result through the
                // ref argument.
                if (AsMoney(ref val) || AsNamedValue(ref val) || AsLookupValue(ref val) || AsEntityKey(ref val))
                {
                    // NOP
                }

                CheckDBValue(val);

                return val;
            }
        }

        private static bool AsEntityKey(ref object val)
        {
            // Using as with a nullable struct gives a value only when val is a boxed EntityKey.
            var key = val as EntityKey?;

            if (key.HasValue)
            {
                // Entity keys reach the database as Int64.
                val = key.Value.ToInt64();
                return true;
            }
            return false;
        }

        private static bool AsLookupValue(ref object val)
        {
            var value = val as LookupValue?;

            if (value.HasValue)
            {
                // Lookup values reach the database as Int32.
                val = value.Value.ToInt32();
                return true;
            }
            return false;
        }

        private static bool AsNamedValue(ref object val)
        {
            var namedValue = val as INamedValue;
            if (namedValue != null)
            {
                val = namedValue.Value;
                return true;
            }
            return false;
        }

        private static bool AsMoney(ref object val)
        {
            var money = val as IMoney;
            if (money != null)
            {
                val = money.Value;
                return true;
            }
            return false;
        }

        /// <summary>
        /// The Conditional attribute removes calls to this method from non-DEBUG builds, so release
        /// builds skip the check.
        /// </summary>
        [Conditional("DEBUG")]
        private static void CheckDBValue(object val)
        {
            switch (System.Convert.GetTypeCode(val))
            {
                case TypeCode.DBNull:
                case TypeCode.Boolean:
                case TypeCode.Char:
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
                case TypeCode.DateTime:
                case TypeCode.String:
                    break;
                // byte[] and Guid fall into this branch because GetTypeCode reports Object for
                // them. They are accepted, and any other type fails through PCheck.Fail with its
                // type name.
                default:
                    // 处理非System.Convert.GetTypeCode支持的类型
                    if (val is byte[])
                    { } // NOP
                    else if (val is Guid)
                    { }
                    else
                        PCheck.Fail("无法将{0}转换为数据库类型", ReflectionUtil.SafeTypeName(val));
                    break;
            }
        }
    }
}
