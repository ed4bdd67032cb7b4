/*
 * Renders a constant directly into the SQL text rather than as a parameter. Build checks the
 * value's type against a fixed list and then formats it by type: null as NULL, strings quoted with
 * embedded quotes doubled, bools as 1 or 0, DateTime and byte arrays through Converter helpers,
 * and the remaining numeric types with ToString.
 */
using System;
using Rallevex.Utils;

namespace Rallevex.EnterpriseServices.SqlDoms
{
    /// <summary>
    /// Sql常量
    /// </summary>
    [Serializable]
    internal sealed class ConstValueDom : ISqlDom
    {
        private readonly object mValue = null;

        public ConstValueDom(object value)
        {
            // DBNull is stored as null, so it also renders as NULL.
            if (value != DBNull.Value)
                mValue = value;
        }

        #region ISqlDom Members
        // 将对象编译成字符串
        public BuildStates Build(BuildContext context)
        {
            context.Append(GetSqlString());
            return BuildStates.None;
        }

        internal string GetSqlString()
        {
            ValidValueType();

            if (mValue == null)
            {
                return "NULL";
            }
            if (mValue is string)
            {
                // For example, O'Neil becomes 'O''Neil'.
                return '\'' + ((string) mValue).Replace("'","''") + '\'';
            }
            if (mValue is bool)
            {
                return (bool)mValue ? "1" : "0";
            }
            if (mValue is DateTime)
            {
                return Converter.ToSqlDateTimeConstant((DateTime) mValue);
            }
            if (mValue is byte[])
            {
                return Converter.BytesToHexString((byte[]) mValue, "0x");
            }

            // 针对 int,short,byte,long等数字类型
            return mValue.ToString();
        }
        #endregion

        private void ValidValueType()
        {
            if (mValue != null && !(mValue is string) && !(mValue is int) && !(mValue is byte) &&
                !(mValue is short) && !(mValue is double) && !(mValue is long) &&
                !(mValue is bool) && !(mValue is DateTime) && !(mValue is decimal) &&
                !(mValue is float) && !(mValue is byte[]))
            {
                // Any other type, such as char or Guid, throws; the message appends the value's
                // type name.
                throw new RallevexLibException("只支持Byte/Int16/Int32/Int64/String/Bool/DateTime/decimal/Single/Double/byte[]类型的Sql常量" + ReflectionUtil.SafeTypeName(mValue));
            }
        }
    }
}
