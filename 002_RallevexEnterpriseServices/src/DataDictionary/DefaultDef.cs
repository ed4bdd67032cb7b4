/*
 * A default constraint: a physical name from NamePair plus a default value checked at construction
 * to be null or one of the listed types, so Value never returns anything else.
 */
using System;
using Rallevex.Utils;

namespace Rallevex.EnterpriseServices.DataDictionary
{
    /// <summary>
    /// 缺省约束
    /// </summary>
    public sealed class DefaultDef : NamePair
    {
        private readonly object mValue;

        public DefaultDef(string phyName, object value)
            : base(phyName)
        {
            ValidDefaultValue(value);
            mValue = value;
        }

        /// <summary>
        /// The tests are on exact types, so values such as char, sbyte or the unsigned integers are
        /// rejected, and the exception names the offending type.
        /// </summary>
        private static void ValidDefaultValue(object value)
        {
            if (value != null
                && !(value is string)
                && !(value is bool)
                && !(value is Int16)
                && !(value is Byte)
                && !(value is double)
                && !(value is Int32)
                && !(value is Int64)
                && !(value is DateTime)
                && !(value is decimal)
                && !(value is float))
                throw new RallevexLibException("DefaultValue的类型只能是string/bool/Byte/Int16/Int32/Int64/DateTime/decimal/double/Single，而不能是: " + ReflectionUtil.SafeTypeName(value));
        }

        public object Value
        {
            get { return mValue; }
        }
    }
}
